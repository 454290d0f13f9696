/*
 * Two undoable commands add a CMM to a plant and delete one from it. Creation builds the CMM from
 * the layout registered for XLCMM, names it and marks it loaded before adding it. Each command
 * records the CMM's position before removing it, so that the matching reinsert puts it back in the
 * same slot.
 */
namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	using NorsaVex.Compass.Setup.DataModel;
    
    public class CLCreateCMMCommand : CLCommandBase {
        private CLPlant Plant;
        private CLCMM CMM;
        private string CMMName;
        /// <summary>
        /// Stays -1 until Undo records the position, so Redo gives the intended result only after
        /// Undo has run.
        /// </summary>
        private int    Index = -1;
        
        public CLCMM CreatedCMM {
            get {
                return CMM;
            }
        }

        public CLCreateCMMCommand(CLPlant plant, string cmmName) {
            Plant       = plant;
            CMMName     = cmmName;
        }

        /// <summary>
        /// Returns -1 and leaves both CMM and the plant untouched when no CMM layout is available.
        /// Otherwise it returns 0 after adding the new element.
        /// </summary>
        public override int Execute() {
            XLSetupBase layout = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLCMM));

            if (layout == null)
                return -1;

            CMM  = CLXmlSetup.CreateElement(layout) as CLCMM;
            CMM.NodeName = CMMName;
            CMM.IsLoaded = true;

            Plant.Add(CMM);
   
            return 0;
        }

        public override int Undo() {
            // The index is read before Remove, because Redo needs the slot the CMM held while it
            // was still in the plant.
            Index  = CMM.Index;
            Plant.Remove(CMM);

            return 0;
        }

        public override int Redo() {
            Plant.Insert(Index, CMM);
            
            return 0;
        }
    }

    /// <summary>
    /// Deletes a CMM
    /// </summary>

    public class CLDeleteCMMCommand : CLCommandBase {

        private CLPlant     Plant;
        private CLCMM       CMM;
        private int         Index = -1;

        public CLDeleteCMMCommand(CLPlant plant, CLCMM cmm) {
            Plant   = plant;
            CMM     = cmm;
        }

        public override int Execute() {
            // The index is captured here on every run, including runs through Redo, so Undo always
            // restores the most recent position.
            Index  = CMM.Index;
            Plant.Remove(CMM);

            return 0;
        }

        public override int Undo() {
            Plant.Insert(Index, CMM);
            return 0;
        }

        public override int Redo() {                 
            return Execute();
        }
    }
} // namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
