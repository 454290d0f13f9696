/*
 * Fetches detailed channel and measurement parameters for a set of node keys from the
 * LogViewServer service. The constructor fixes the keys, the target address and which web method
 * to use. DoRequest then either calls the older GetNodeDetailsEx2 method and copies its records
 * into the NodeDetailsEx3 shape, or calls GetNodeDetailsEx3 directly. Either way, callers read one
 * NodeDetailsEx3 array through GetResults and never need to know which method answered.
 */
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
    /// <summary>
    /// Retrieve the state of the monitored nodes
    /// </summary>
    public class GetNodeDetailsEx : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// Keys of the requested nodes
        /// </summary>
        public readonly string[] Keys;
        /// <summary>
        /// Number of entries in the response array with node states
        /// </summary>
        protected NodeDetailsEx3[] ResultList;
        /// <summary>
        /// This flag is set once in the constructor from unixCvm. When true, DoRequest uses the
        /// older web method and the conversion step.
        /// </summary>
        private bool CompatFlag;
        /// <summary>
        /// The proxy is protected, so subclasses can reach it and its resolved address.
        /// </summary>
        protected LogViewServer Request;
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="keys">Keys of the requested nodes</param>
        /// <param name="server">Server hosting the monitoring plant</param>
        /// <param name="unixCvm">if true use old web method on GAS server</param>
        public GetNodeDetailsEx(string[] keys, string server, bool unixCvm) : base(server)
        {
            // The array reference is kept as given, so the caller's later changes to its elements
            // are seen by DoRequest.
            Keys = keys;
            Request = new LogViewServer();
            Request.Url = ConnectorPlugin.Instance.GetServiceURL(Request.Url, server);
            CompatFlag = unixCvm;
        }

        /// <summary>
        /// Request the states of nodes 
        /// </summary>
        protected override void DoRequest()
        {
            if (CompatFlag)
            {
                NodeDetailsEx2[] resultList = Request.GetNodeDetailsEx2(Keys);
                ResultList = this.ConvertNodeDetailsEx2List(resultList);
            }
            else
            {
                // On this path the service's array is stored as returned, with no copy.
                ResultList = Request.GetNodeDetailsEx3(Keys);
            }
        }
        /// <summary>
        /// Get all hardware parameters of all requested nodes and all channels
        /// </summary>
        public NodeDetailsEx3[] GetResults()
        {
            // The result is null until DoRequest has run, and each call returns the same array
            // object.
            return ResultList;
        }

        /// <summary>
        /// The input must not be null; an empty array gives an empty result. Output index i is
        /// filled from input index i, so count and order match the server reply. For example, three
        /// Ex2 records give three Ex3 records in the same order.
        /// </summary>
        private NodeDetailsEx3[] ConvertNodeDetailsEx2List(NodeDetailsEx2[] resultList2) {
            NodeDetailsEx3[] resultList3 = new NodeDetailsEx3[resultList2.Length];
            for (int i = 0; i < resultList2.Length; i++) {
                // Each slot needs a new object because an array created with new holds only nulls
                // until it is filled.
                resultList3[i] = new NodeDetailsEx3();
                // Each member shared by both types is assigned by name. A member added to both
                // types must also be added here, or converted results leave it at its default.
                resultList3[i].nodeLine = resultList2[i].nodeLine;
                resultList3[i].transducer = resultList2[i].transducer;
                resultList3[i].measName = resultList2[i].measName;
                resultList3[i].integration = resultList2[i].integration;
                resultList3[i].detector = resultList2[i].detector;
                resultList3[i].scale = resultList2[i].scale;
                resultList3[i].weighting = resultList2[i].weighting;
                resultList3[i].compPhysParam = resultList2[i].compPhysParam;
                resultList3[i].userPhysParam = resultList2[i].userPhysParam;
                resultList3[i].userPhysParam0 = resultList2[i].userPhysParam0;
                resultList3[i].userPhysParam1 = resultList2[i].userPhysParam1;
                resultList3[i].userPhysParam2 = resultList2[i].userPhysParam2;
                resultList3[i].compUnit = resultList2[i].compUnit;
                resultList3[i].userUnit = resultList2[i].userUnit;
                resultList3[i].userUnit0 = resultList2[i].userUnit0;
                resultList3[i].userUnit1 = resultList2[i].userUnit1;
                resultList3[i].userUnit2 = resultList2[i].userUnit2;
                resultList3[i].formulaDescription = resultList2[i].formulaDescription;
                resultList3[i].onActive = resultList2[i].onActive;
                resultList3[i].activeText = resultList2[i].activeText;
                resultList3[i].passiveText = resultList2[i].passiveText;
                resultList3[i].delayedText = resultList2[i].delayedText;
                resultList3[i].SlashSrefKey = resultList2[i].SlashSrefKey;
                resultList3[i].SlashSrefMax = resultList2[i].SlashSrefMax;
                resultList3[i].SlashSrefMin = resultList2[i].SlashSrefMin;
                resultList3[i].SpectrumLines = resultList2[i].SpectrumLines;
                resultList3[i].SpectrumTracking = resultList2[i].SpectrumTracking;
                resultList3[i].SlashSrefMeas = resultList2[i].SlashSrefMeas;
                resultList3[i].SlashSmonKey = resultList2[i].SlashSmonKey;
                resultList3[i].SlashSmonMeas = resultList2[i].SlashSmonMeas;
                resultList3[i].TachoChannelKey = resultList2[i].TachoChannelKey;
                resultList3[i].YChannelKey = resultList2[i].YChannelKey;
                resultList3[i].SensorAngle = resultList2[i].SensorAngle;
                resultList3[i].Sensitivity = resultList2[i].Sensitivity;
                resultList3[i].DCOffset = resultList2[i].DCOffset;
                resultList3[i].SensitivityUnit = resultList2[i].SensitivityUnit;
                resultList3[i].ChannelUnit = resultList2[i].ChannelUnit;
            }
            // DoRequest stores this array as the result.
            return resultList3;
        }

    }
}
