// Stand-in for the client's sign-in (the login dialog and user administration are not in this
// repository): the user configured in App.config "UserName" logs in through the backend's
// userServer, with no password; whoever the server lets in holds every permission.
namespace NorsaVex.Compass
{
    using System;
    using System.Configuration;
    using log4net;

    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.WebServiceDef.UserService;

    /// <summary>
    /// The logged-in user (IUserService), as a plain stand-in for the sign-in: Login logs the
    /// configured user in through the backend's UserServer and raises NewUserLoggedIn when the
    /// server accepts it.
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

        /// <summary>The token the server gave at login.</summary>
        public int Token { get; private set; }

        /// <summary>The stand-in's user may do everything once the server has let it in.</summary>
        public bool HasPermission(GlobalEnum.CompassPermissions permission)
        {
            return AlreadyLoggedIn;
        }

        /// <summary>Logs the configured user in on ServerName; true when the server accepted it.</summary>
        public bool Login()
        {
            try
            {
                UserServer server = new UserServer();
                server.Url = GlobalSettings.GetServiceUrl(server.Url);
                UMDMessages answer;
                Token = server.Login(LoginUserName, out answer);
                AlreadyLoggedIn = answer == UMDMessages.UMDOK;
                log.Info("Login of " + LoginUserName + " on " + GlobalSettings.ServerName + ": " + answer);
            }
            catch (Exception e)
            {
                AlreadyLoggedIn = false;
                log.Error("Login of " + LoginUserName + " on " + GlobalSettings.ServerName + " failed: " + e.Message);
            }
            if (AlreadyLoggedIn && NewUserLoggedIn != null)
            {
                NewUserLoggedIn();
            }
            return AlreadyLoggedIn;
        }
    }
}
