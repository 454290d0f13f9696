// Stand-in for the ASP.NET host (AspHosting.dll) that served the client's local web services
// ("/LocalWebservices", the local preference service). That host is not available here; the
// client's own replacement lives in 011 (NorsaVex.Compass.Setup.InternalAspServer, setup contract
// only). Start reports that no host is there, and PreferenceConnector logs it and goes on.
using System;

namespace NorsaVex.Compass.Util
{
    public class InternalAspServer
    {
        private readonly string virtualPath;

        public InternalAspServer(string physicalDirectory, string port, string virtualPath)
        {
            this.virtualPath = virtualPath;
        }

        public string Start()
        {
            throw new NotSupportedException("No ASP.NET host for " + virtualPath);
        }
    }
}
