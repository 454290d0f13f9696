namespace NorsaVex.Compass
{
    using NorsaVex.Compass.Plugin;

    /// <summary>The shell's help service: the version of the installed client is the exe's assembly version.</summary>
    public class HelpService : IHelpService
    {
        public string Name
        {
            get { return typeof(IHelpService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        public string GetInstalledClientVersion()
        {
            return typeof(HelpService).Assembly.GetName().Version.ToString();
        }
    }
}
