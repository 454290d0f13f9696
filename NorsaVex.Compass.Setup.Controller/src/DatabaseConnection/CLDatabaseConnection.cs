using System;
using System.Collections;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    /// <summary>
    /// Entry point for loading, saving, unpacking and deleting plant setups on the server or in
    /// local files.
    /// </summary>
    public class CLDatabaseConnection
    {
        /// <summary>
        /// Load the plant with the given nodekey
        /// (creates a new one if a plant with the given nodekey does not exist....)
        /// </summary>
        /// <param name="nodeKey"></param>
        public void LoadPlant(NodeKey nodeKey, bool fromServer)
        {
            // get the plant from the DB
            CLDBHandler.LoadPlant(nodeKey, fromServer);
        }

        /// <summary>
        /// Save the given plant...
        /// </summary>
        /// <param name="plant"></param>
        public bool SavePlantToServer(CLPlant plant)
        {
            // Each step depends on the previous one: nothing is committed if saving fails, and
            // nothing is reset if the commit fails.
            if (!CLDBHandler.SavePlant(plant))
                return false;

            if (!SetupModel.Instance.Command.Commit(plant.GetNodeKey()))
                return false;

            // reset the "send all 'Modules' spectrum" checkbox to false
            ArrayList measurementElements = plant.FindElementsByType(typeof(CLMeasurement), false);
            if (measurementElements != null)
            {
                foreach (CLMeasurement measurement in measurementElements)
                {
                    if (measurement != null)
                    {
                        // The send-all-spectrums checkbox is cleared only after a successful
                        // commit, so it applies to one server save only.
                        CLCheckboxParameter sendAllSpectrumsCheckbox = measurement.ParameterList[EMeasurementParameterNames.SEND_SPECTRUMS_VIA_STORAGE_SERVICE] as CLCheckboxParameter;
                        if (sendAllSpectrumsCheckbox != null)
                        {
                            sendAllSpectrumsCheckbox.B = false;
                        }
                    }
                }
            }

            // Modified flags are cleared only after both the save and the commit succeed.
            CLController.Instance.DataModel.ClearModified();
            CLController.Instance.DataModel.ClearDeviceModified();

            // let all the model listener's know the plant was saved
            plant.OnPlantSaved(true);

            return true;
        }

        public bool SavePlantLocally(CLPlant plant)
        {
            return SavePlantLocally(plant, null);
        }

        /// <summary>
        /// A null fileName saves to the file handler's default location for the plant's database.
        /// </summary>
        public bool SavePlantLocally(CLPlant plant, string fileName)
        {
            bool success;

            // check if we need to reset the spectrum index for modules
            if (plant.IsDeviceModified)
            {
                // Before files are rewritten, every device-modified module gets its switch-matrix
                // selection set to -1.
                ArrayList moduleList = plant.FindElementsByType(typeof(CLModule), false);
                foreach (CLModule module in moduleList)
                {
                    if (module.IsDeviceModified)
                    {
                        module.ParameterList[ESMMParameterNames.SWITCHMATRIX_SELECTION].I = -1;
                    }
                }
            }

            // Old setup files for this plant are cleaned up before the plant is saved and the new
            // files are written.
            SetupModel.Instance.FileHandler.CleanupFiles(plant.GetNodeKey());

            // If this save fails, no setup files are written and false is returned.
            if (!CLDBHandler.SavePlant(plant))
                return false;

            if (fileName == null)
            {
                success = SetupModel.Instance.FileHandler.SaveSetupFiles(plant.GetNodeKey().Database);
            }
            else
            {
                success = SetupModel.Instance.FileHandler.SaveSetupFiles(plant.GetNodeKey().Database, fileName);
            }

            // Modified flags are cleared only for plants flagged LocallyDB; otherwise they stay
            // set after a local save.
            if (plant.LocallyDB)
            {
                CLController.Instance.DataModel.ClearDeviceModified();
                CLController.Instance.DataModel.ClearModified();
            }

            // let all the model listener's know the plant was saved
            plant.OnPlantSaved(false);

            return success;
        }

        /// <summary>
        /// Just remove the plant with the given nodekey from our collection of plants....
        /// </summary>
        /// <param name="nodeKey"></param>
        public void DeletePlant(NodeKey nodeKey)
        {
            SetupModel.Instance.DeletePlant(nodeKey, true);
        }

        public void LoadElement(CLElementBase element)
        {
        }

        public NodeKey UnpackSetupFile(string filename, string newdb)
        {
            NodeKey plantKey = null;

            // An ApplicationException is logged and the method returns null, so callers must check
            // for null.
            try
            {
                plantKey = SetupModel.Instance.FileHandler.UnpackSetupFile(filename, newdb);
            }
            catch (System.ApplicationException ex)
            {
                ErrorHandler.GetInstance().Debug("UnpackSetupFile", ex);
            }

            return plantKey;
        }

        public string ExtractPlantNameFromSetupFile(string filename)
        {
            string plantName = null;

            // As with unpacking, an ApplicationException is logged and null is returned.
            try
            {
                plantName = SetupModel.Instance.FileHandler.ExtractPlantNameFromSetupFile(filename);
            }
            catch (System.ApplicationException ex)
            {
                ErrorHandler.GetInstance().Debug("UnpackSetupFile", ex);
            }

            return plantName;
        }

        /// <summary>
        /// A plant counts as saved when its database exists in the file handler.
        /// </summary>
        public bool WasPlantSaved(CLPlant plant)
        {
            return SetupModel.Instance.FileHandler.DoesDatabaseExist(plant.GetNodeKey().Database);
        }

        public bool IsViewAllowed(NodeKey plantNodeKey, Guid setupGuid)
        {
            return SetupModel.Instance.IsViewAllowed(plantNodeKey, setupGuid);
        }

        public void ClosePlant(NodeKey nodeKey)
        {

        }
    }
}
