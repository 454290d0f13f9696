using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Turns state codes into names supplied by each server. Only codes 0 to 5 have names.
    /// </summary>
    public class MachineState
    {
        public const int PrimaryMachineState = 8;
        /// <summary>
        /// Valid state indexes are 0 to ClassicNameCount - 1, which is 0 to 5.
        /// </summary>
        private const int ClassicNameCount = 6;

        private MachineState()
        {}

        private static MachineState instance;

        /// <summary>
        /// Created lazily on first access.
        /// </summary>
        public static MachineState Instance 
        {
            get
            {
                if (instance == null)
                {
                    instance = new MachineState();
                }
                return instance;
            }
        }


        public void Init()
        {
        }

        private IMachinestateNames GetMachinestateNamesFromServer(string server)
        {
            return DataModelSubsystem.ConnectionService.MachinestateNames(server);
        }



        #region public methods

        /// <summary>
        /// List of global machine states, used by the Toolbox, i.e. running the appropriate server's EC
        /// This list is the "universal" machine state list, requiring no knowledge of any servers.
        /// This list does not include support for the intermediary or error states that only
        /// exist when looking at historical data.
        /// </summary>
        /// <returns></returns>
        public MachineStateDefinition[] GetGlobalMachineStateNames(string server)
        {
            // The server must supply at least ClassicNameCount names, or the indexing below
            // throws.
            var cvmNames = GetMachinestateNamesFromServer(server);

            var ecStates = new List<MachineStateDefinition>();
            // Create the enumeration that dialog boxes can use to get ecStates
            for (var i = 0; i < ClassicNameCount; i++)
            {
                ecStates.Add(new MachineStateDefinition
                {
                    MachineStateId = i, MachineStateName = cvmNames.Names[i]
                });
            }
            return ecStates.ToArray();
        }

        public bool None(WebServiceDef.LogViewService.MachineState enu)
        {
            // Returns true for any code outside 0 to 5.
            return illegal(Convert.ToInt32(enu));
        }

        public bool None(int index)
        {
            return illegal(index);
        }

        private bool illegal(int index)
        {
            return index < 0 || index >= ClassicNameCount;
        }

        public string AsString(int index, string serverName)
        {
            // Out-of-range indexes give an empty string without asking the server for names.
            return illegal(index) ? String.Empty 
                : GetMachinestateNamesFromServer(serverName).Names[index];
        }
        /// <summary>
        /// Converts a <c>MachinestateEnum</c> enum to a human-readable string. It is
        /// assumed that it doesn't matter if the state is primary or in commissioning,
        /// i.e. regardless of capitalized letters or not.
        /// </summary>
        /// <param name="enu">The machine state we want to present</param>
        /// <returns>The machine state as a string</returns>
        public string AsString(WebServiceDef.LogViewService.MachineState enu, string server)
        {
            var names = GetMachinestateNamesFromServer(server);
            // A missing or empty name list gives an empty string instead of an exception.
            if (names == null || names.Names == null || names.Names.Count <= 0)
            {
               return String.Empty;
            }

            int index = -1;

            // Undefined enum values keep index -1 and so give an empty string. Defined values
            // above 5 also give an empty string.
            if (Enum.IsDefined(typeof(WebServiceDef.LogViewService.MachineState), enu))
            {
                index = Convert.ToInt32(enu);
            }

            return illegal(index) ? String.Empty : names.Names[index];
        }

        /// <summary>
        /// Returns Unknown for indexes outside 0 to 5, and also if parsing fails.
        /// </summary>
        public WebServiceDef.LogViewService.MachineState AsEnum(int index)
        {
            WebServiceDef.LogViewService.MachineState res = WebServiceDef.LogViewService.MachineState.Unknown;
            if (!illegal(index))
            {
                try
                {
                    res = (WebServiceDef.LogViewService.MachineState)Enum.Parse(typeof(WebServiceDef.LogViewService.MachineState), index.ToString());
                }
                catch (Exception)
                {
                    // leave res untouched
                }
            }
            return res;
        }
        #endregion
    }
}
