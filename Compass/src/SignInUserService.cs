// Stand-in for the client's sign-in (the login dialog and user administration are not in this
// repository): the user configured in App.config "UserName" logs in, with no password, and holds
// every permission. The sign-in is not the licence seat (userServer Login, which each server
// connection asks for with the workstation's client id).
namespace NorsaVex.Compass
{
    using System.Configuration;
    using log4net;

    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// The logged-in user (IUserService), as a plain stand-in for the sign-in: Login logs the
    /// configured user in and raises NewUserLoggedIn.
    /// </summary>
    public class SignInUserService : IUserService
    {
        /// <summary>App.config key of the user that logs in.</summary>
        public const string UserNameKey = "UserName";

        private static readonly ILog log = LogManager.GetLogger(typeof(SignInUserService));

        public SignInUserService()
        {
            LoginUserName = ConfigurationManager.AppSettings[UserNameKey] ?? GlobalSettings.DefaultUserName;
        }

        public event GlobalDelegates.SimpleDelegate NewUserLoggedIn;

        public event GlobalDelegates.SimpleDelegate BeforeCVMSwitching;

        #region IPluginService

        public string Name
        {
            get { return typeof(IUserService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        #endregion

        public string LoginUserName { get; private set; }

        public bool AlreadyLoggedIn { get; private set; }

        /// <summary>The stand-in's user may do everything once logged in.</summary>
        public bool HasPermission(GlobalEnum.CompassPermissions permission)
        {
            return AlreadyLoggedIn;
        }

        /// <summary>Logs the configured user in.</summary>
        public bool Login()
        {
            AlreadyLoggedIn = true;
            log.Info(LoginUserName + " is logged in.");
            if (NewUserLoggedIn != null)
            {
                NewUserLoggedIn();
            }
            return AlreadyLoggedIn;
        }
    }
}
