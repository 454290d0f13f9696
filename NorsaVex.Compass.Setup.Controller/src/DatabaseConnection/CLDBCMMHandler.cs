/*
 * Maps a CMM element of the setup tree to and from a CMMSetup record, which is stored through a
 * CMMSetupProvider keyed by the handler's node key. Save builds a new record stamped with the
 * element's node id. It copies the named and generic parameters into it through TransferData, adds
 * the ids of the connected machines, then updates the provider. Load fetches the record, copies
 * its values back onto the element, marks the element loaded and links each listed machine to this
 * CMM.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using System.Collections;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    public class CLDBCMMHandler : CLDBDefaultHandler
    {
        #region CTor

        public CLDBCMMHandler(CLElementBase element)
            : base(element)
        {
        }

        #endregion

        #region methods

        public override void Save(CLDBHandler parentHandler)
        {
            // The handler's element must be a CLCMM; otherwise cmm is null and reading NodeId on
            // the next line throws.
            CLCMM cmm = _Element as CLCMM;

            CMMSetup cmmSetup = new CMMSetup();
            cmmSetup.CMMId = cmm.NodeId;

            // Parameters are copied before the machine list is added, and the database update runs
            // last on the filled record.
            TransferData(cmmSetup, Direction.Save);

            SaveMachineList(cmm, cmmSetup);

            // update the database
            (new CMMSetupProvider(_NodeKey)).Update(cmmSetup);
        }

        public override void Load(CLDBHandler parentHandler, bool fromServer)
        {
            CLCMM cmm = _Element as CLCMM;

            CMMSetupProvider cmmSetupProvider = new CMMSetupProvider(_NodeKey);

            // A request is made only when the provider has not loaded yet, and fromServer is
            // passed through to it.
            if (!cmmSetupProvider.IsLoaded)
                cmmSetupProvider.DoSRequest(fromServer);

            CMMSetup cmmSetup = cmmSetupProvider.CMM;

            TransferData(cmmSetup, Direction.Load);

            // The element is flagged loaded before machines are linked, so an unknown machine id
            // in LoadMachineList throws with the flag already set.
            _Element.IsLoaded = true;

            LoadMachineList(cmm, cmmSetup);
        }

        private void TransferData(CMMSetup setup, Direction direction)
        {
            // Each line passes the field's current value, a parameter name and the direction, and
            // stores TransferValue's result back in the field, so this one list of mappings serves
            // both Save and Load.
            setup.SetupVersion = TransferValue(setup.SetupVersion, ECMMParameterNames.CMM_VERSION, direction);
            setup.AlarmValuesRequest = TransferValue(setup.AlarmValuesRequest, ECMMParameterNames.ALARM_VALUE_REQUEST, direction);
            setup.ArrayValuesRequest = TransferValue(setup.ArrayValuesRequest, ECMMParameterNames.ARRAY_VALUE_REQUEST, direction);
            setup.ScalarValuesRequest = TransferValue(setup.ScalarValuesRequest, ECMMParameterNames.SCALAR_VALUE_REQUEST, direction);

            setup.InputBufferAlarmLimit = TransferValue(setup.InputBufferAlarmLimit, ECMMParameterNames.INPUT_BUFFER_ALARM_LIMIT, direction);
            setup.InputBufferSize = TransferValue(setup.InputBufferSize, ECMMParameterNames.INPUT_BUFFER_SIZE, direction);

            setup.OutputBufferAlarmLimit = TransferValue(setup.OutputBufferAlarmLimit, ECMMParameterNames.OUTPUT_BUFFER_ALARM_LIMIT, direction);
            setup.OutputBufferSize = TransferValue(setup.OutputBufferSize, ECMMParameterNames.OUTPUT_BUFFER_SIZE, direction);

            setup.KeepAliveInterval = TransferValue(setup.KeepAliveInterval, ECMMParameterNames.KEEP_ALIVE_INTERVAL, direction);
            setup.StorageInterval = TransferValue(setup.StorageInterval, ECMMParameterNames.STORAGE_INTERVAL, direction);

            setup.WebserviceTimeout = TransferValue(setup.WebserviceTimeout, ECMMParameterNames.WEBSERVICE_TIMEOUT, direction);

            // Generic parameters are stored in the xmlcontainer
            setup.GenericParameters = TransferGenericParameters(setup.GenericParameters, _Element.ParameterList, direction);
        }

        /// <summary>
        /// Save the machines connected to this CMM....
        /// </summary>
        /// <param name="cmm"></param>
        /// <param name="setup"></param>
        private void SaveMachineList(CLCMM cmm, CMMSetup setup)
        {
            ArrayList machineResourceList = new ArrayList();
            // The foreach casts every entry to CLMachine, and null entries are skipped below.
            foreach (CLMachine machine in cmm.ElementList)
            {
                if (machine != null)
                {
                    MachineResource machineResource = new MachineResource();
                    machineResource.MachineNodeId = machine.NodeId;
                    machineResourceList.Add(machineResource);
                }
            }
            // With no machines, MachineList keeps the value the new record was created with; two
            // machines with ids 5 and 9 give a two-element array holding those ids.
            if (machineResourceList.Count > 0)
            {
                setup.MachineList = (MachineResource[])machineResourceList.ToArray(typeof(MachineResource));
            }
        }

        /// <summary>
        /// Load all the Machine connected to this cmm and set its owner to the cmm....
        /// </summary>
        /// <param name="cmm"></param>
        /// <param name="setup"></param>
        private void LoadMachineList(CLCMM cmm, CMMSetup setup)
        {
            if ((setup.MachineList != null) && (setup.MachineList.Length > 0))
            {
                foreach (MachineResource machineResource in setup.MachineList)
                {
                    // The search starts from this element; one id that matches no machine throws
                    // and stops linking the rest.
                    CLMachine machineChild = _Element.FindNodeById(machineResource.MachineNodeId) as CLMachine;
                    if (machineChild == null)
                        throw new NorsaVex.Compass.BaseException("Error loading CMM, no machine found for this id: " + machineResource.MachineNodeId.ToString());
                    machineChild.CMM = cmm;
                }
            }
        }

        #endregion
    }
}
