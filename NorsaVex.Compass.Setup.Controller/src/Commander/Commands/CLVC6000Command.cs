/*
 * Creates and deletes VC6000 elements under an OPC server as undoable commands. Create builds the
 * element from the VC6000 layout, applies the name and any equipment id or IP address, then adds
 * it to the server. Both commands record the element's index just before removing it, so the
 * reinsert on redo or undo puts it back in the same position.
 */
namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
	#region Using Directives
	using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
	using DM = NorsaVex.Compass.Setup.DataModel;
	using System;
    #endregion

    #region CLCreateVC6000Command

    /// <summary>
    /// CLCreateVC6000Command
    /// </summary>
    public class CLCreateVC6000Command : CLCommandBase
	{
		#region private

		/// <summary>
		/// The OPCServer
		/// </summary>
		private DM.CLOPCServer OPCServer;

		/// <summary>
		/// The VC6000
		/// </summary>
		private DM.CLVC6000 VC6000;

		/// <summary>
		/// The VC6000 Name
		/// </summary>
		private string VC6000Name;

        private string EquipmentId;

        private string IPAddress;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

        /// <summary>
        /// Empty strings for equipment id and IP address keep the values that the layout gives the
        /// new element.
        /// </summary>
        public CLCreateVC6000Command(DM.CLOPCServer opcServer, string vc6000Name) : this(opcServer, vc6000Name, string.Empty, string.Empty) { }

        public CLCreateVC6000Command(DM.CLOPCServer opcServer, string vc6000Name, string equipmentId) : this(opcServer, vc6000Name, equipmentId, string.Empty) { }

        public CLCreateVC6000Command(DM.CLOPCServer opcServer, string vc6000Name, string equipmentId, string ipAddress)
		{
			OPCServer = opcServer;
			VC6000Name = vc6000Name;
            EquipmentId = equipmentId;
            IPAddress = ipAddress;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // Without a VC6000 layout, execute returns -1 and nothing is created or added.
            XLSetupBase xlvc6000 = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLVC6000));

            if (xlvc6000 == null)
            {
                // No layout data => exit
                return -1;
            }
            // Any exception in this block is logged through ErrorHandler, and execute still
            // returns 0 afterwards.
            try
            {
                VC6000 = DM.CLXmlSetup.CreateElement(xlvc6000) as DM.CLVC6000;
                VC6000.NodeName = VC6000Name;
                // A null or empty value leaves the layout's value in place, so an equipment id of
                // "" never overwrites it.
                if (EquipmentId != null && EquipmentId.Length > 0) VC6000.EquipmentId = EquipmentId;
                if (IPAddress != null && IPAddress.Length > 0) VC6000.IPAddress = IPAddress;             
                // IsLoaded is set on the VC6000 itself only; child elements from the layout are
                // not walked here.
                VC6000.IsLoaded = true;
                OPCServer.Add(VC6000);
            }
            catch (Exception exc)
            {
                ErrorHandler.GetInstance().Error("CreateVC6000Command", exc);
            }
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			// The index is read before removal, because it no longer gives the position once the
			// element is out of the server. For example, an element at index 2 is reinserted by
			// redo with Insert(2, ...).
			Index = VC6000.Index;
			OPCServer.Remove(VC6000);
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			OPCServer.Insert(Index, VC6000);
			return 0;
		}

		/// <summary>
		/// CreatedVC6000
		/// </summary>
		public DM.CLVC6000 CreatedVC6000
		{
			get
			{
				return VC6000;
			}
		}
		#endregion
	}
	#endregion

	#region CLDeleteVC6000Command

	/// <summary>
	/// CLDeleteVC6000Command
	/// </summary>
	public class CLDeleteVC6000Command : CLCommandBase
	{
		#region private

		/// <summary>
		/// The OPCServer
		/// </summary>
		private DM.CLOPCServer OPCServer;

		/// <summary>
		/// The VC6000
		/// </summary>
		private DM.CLVC6000 VC6000;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

		/// <summary>
		/// CLDeleteVC6000Command CTor
		/// </summary>
		/// <param name="opcServer"></param>
		/// <param name="vc6000"></param>
		public CLDeleteVC6000Command(DM.CLOPCServer opcServer, DM.CLVC6000 vc6000)
		{
			OPCServer = opcServer;
			VC6000 = vc6000;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The position must be read before Remove, so that undo can reinsert the element where
            // it was.
            Index = VC6000.Index;
            OPCServer.Remove( VC6000 );
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			OPCServer.Insert( Index, VC6000 );
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			// Redo repeats execute, so the index is read again from the element's current position
			// before it is removed.
			return Execute();
		}
		#endregion
	}
	#endregion
}
