using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>Node details of a setup (system connection) node: the server's details plus its OPC tags and online state.</summary>
    public class NodeDetailEx : NodeDetailsEx3
    {
        public string OPCTag;
        public string DHTag;
        public string AHTag;
        public string DLTag;
        public string ALTag;
        public bool Enable;
        public bool Online;
    }
}
