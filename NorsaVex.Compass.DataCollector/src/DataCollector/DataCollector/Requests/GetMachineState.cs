/*
 * Wraps a LogViewServer call that fetches current machine states for a set of keys. The base
 * Request runs DoRequest, which stores the array that GetResults later returns.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
    public class GetMachineState : Request
    {
        private readonly string[] keys;
        private CurMachineState[] retVal;
        private readonly LogViewServer request;

        public GetMachineState(string[] keys, string server)
            : base(server)
        {
            this.keys = keys;
            request = new LogViewServer();
            // The service URL is resolved per server from the proxy's default URL.
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        protected override void DoRequest()
        {
            retVal = request.GetMachineState(keys);
        }

        public CurMachineState[] GetResults()
        {
            return retVal;
        }
    }
}
