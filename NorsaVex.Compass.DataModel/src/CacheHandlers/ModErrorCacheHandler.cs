/*
 * Reports a non-Ok MoDResponse to the user and caches nothing. The constructor maps each handled
 * response code to a text key; Convert resolves that text, appends a server label and the server
 * of the first requested node key, then shows the message in a MessageBox and logs it as an error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.UserService;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;

namespace NorsaVex.Compass.CacheHandlers
{
    public class ModErrorCacheHandler : ICacheHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ModErrorCacheHandler));
        private static readonly string moDDataAquisitionNotStarted = "MoD.Error.DataAquisitionNotStarted.Text";
        private static readonly string moDCMMNotAlive = "MoD.Error.CMMNotAlive.Text";
        private static readonly string moDIllegalRequest = "MoD.Error.IllegalRequest.Text";
        private static readonly string moDUnknownProblem = "MoD.Error.UnknownProblem.Text";
        private static readonly string moDDatabaseError = "MoD.Error.DatabaseError.Text";

        /// <summary>
        /// A response code with no entry here makes the indexer in Convert throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<MoDResponse, string> errorMap = new Dictionary<MoDResponse, string>();
        public ModErrorCacheHandler()
        {
            this.errorMap.Add(MoDResponse.StatusNotAvailable, ModErrorCacheHandler.moDDataAquisitionNotStarted);
            this.errorMap.Add(MoDResponse.CmmError, ModErrorCacheHandler.moDCMMNotAlive);
            this.errorMap.Add(MoDResponse.IllegalArguments, ModErrorCacheHandler.moDIllegalRequest);
            this.errorMap.Add(MoDResponse.InternalError, ModErrorCacheHandler.moDUnknownProblem);
            this.errorMap.Add(MoDResponse.SqlError, ModErrorCacheHandler.moDDatabaseError);
            // Ok is mapped as well, so the lookup in Convert succeeds before the Ok check skips
            // the message.
            this.errorMap.Add(MoDResponse.Ok, string.Empty);
        }

        public void Convert(Type type, object request, object o)
        {
            var i = (MoDResponse) o;
            var nodeKeys = (List<string>) request;
            var errorText = TextRepository.Instance.GetText(this.errorMap[i]);
            var serverText = string.Empty;
            var serverName = string.Empty;
            // Only the first node key's server is named, even when several keys were requested.
            // With an empty list, both server parts stay empty.
            if (nodeKeys.Count > 0)
            {
                serverText = TextRepository.Instance.GetText("MoD.Error.Server.Text");
                var nodeKey = new NodeKey(nodeKeys[0]);
                serverName = nodeKey.Server;
            }
            if (i != MoDResponse.Ok)
            {
                // For example, a CmmError with one node key gives the CMM-not-alive text, the
                // server label and that server name, joined by spaces. MessageBox.Show blocks the
                // calling thread until the box is closed.
                var resultString = String.Format("{0} {1} {2}", errorText, serverText, serverName);
                MessageBox.Show(resultString);
                ModErrorCacheHandler.log.Error(resultString);
            }
        }

        public object Validate(object requests)
        {
            throw new NotImplementedException();
        }
    }
}
