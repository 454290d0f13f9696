namespace NorsaVex.Compass
{
    using System;
    using System.Windows.Forms;
    using log4net;

    /// <summary>
    /// Start of the Compass client: opens the main window, which loads the plug-ins.
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            log.Info("Compass starting");
            Application.Run(new ApplicationWindow());
            log.Info("Compass closed");
        }
    }
}
