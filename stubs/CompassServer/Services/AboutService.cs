// Stand-in for the backend server's SOAP service "aboutServer" (RPC/encoded): "info" tells the build,
// licence, server time, database version and the interface versions the callers compare; the CMM
// checks the CMM interface version (KCompassOutputBlock.SystemVersion), the client's setup the setup
// interface version (33) and the database version (57 or later). It holds no licence.
using System;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class AboutService : SoapService
    {
        /// <summary>The CMM interface version this backend speaks (the CMM requires 17).</summary>
        public const int CmmInterfaceVersion = 17;

        public AboutService() : base("aboutServer")
        {
            Operation("info", Info);
        }

        public string Version { get; set; } = "3.6";
        public string BuildId { get; set; } = "CompassServer stand-in 3.6.0";
        public string DatabaseVersion { get; set; } = "57 (stand-in)";
        public int InterfaceVersion { get; set; } = 1;
        public int BaseInterfaceVersion { get; set; } = 1;
        public int SetupInterfaceVersion { get; set; } = 33;
        public int MiddlewareInterfaceVersion { get; set; } = 1;

        private SoapResponse Info(SoapRequest request)
        {
            double unixTime = Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            CompassServerHost.Log("aboutServer.info");
            // Parts named and ordered as the about proxies' return value and out parameters.
            return Rpc(request,
                String("version", Version),
                String("xplBuildId", BuildId),
                String("licenceXpl", string.Empty),   // no licence held
                Double("serverTime", unixTime),
                String("compassDbVersion", DatabaseVersion),
                Int("backendInterfaceVersion", InterfaceVersion),
                Int("backendBaseIVersion", BaseInterfaceVersion),
                Int("backendSetupIVersion", SetupInterfaceVersion),
                Int("backendMWIVersion", MiddlewareInterfaceVersion),
                Int("backendCmmIVersion", CmmInterfaceVersion));
        }
    }
}
