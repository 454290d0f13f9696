namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    #region Using Directives
    using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
    using DM = NorsaVex.Compass.Setup.DataModel;
    using System;
	#endregion

	#region CLCreateVimCommand

	/// <summary>
	/// CLCreateVimCommand
	/// </summary>
	public class CLCreateVimCommand : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Resource Group
		/// </summary>
		private DM.CLResourceGroup ResourceGroup;

		/// <summary>
		/// The Vim
		/// </summary>
		private DM.CLVim _Vim;

		/// <summary>
		/// The Vim Name
		/// </summary>
		private string VimName;

		/// <summary>
		/// The IPAddress
		/// </summary>
		private string IPAddress;

        /// <summary>
        /// Stays null unless a non-empty id was given, and then the layout default is kept.
        /// </summary>
        private string EquipmentId;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

		/// <summary>
		/// CLCreateVimCommand CTor
		/// </summary>
		/// <param name="resourceGroup"></param>
		/// <param name="vimName"></param>
		public CLCreateVimCommand(DM.CLResourceGroup resourceGroup, string vimName, string ipAddress = "", string equipmentId = null)
		{
			ResourceGroup = resourceGroup;
			VimName = vimName;
			IPAddress = ipAddress;
		    if (!string.IsNullOrEmpty(equipmentId))
		    {
		        EquipmentId = equipmentId;
		    }
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            try
            {
                // The finally block resets the cursor on every path, including the early return
                // when no layout exists.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                XLSetupBase xlvim = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLVim));
        
                if (xlvim == null)
                {
                    // No layout data => exit
                    return -1;
                }
                // If the created element is not a CLVim, the next line throws and the catch block
                // logs it and execute returns -1.
                _Vim = DM.CLXmlSetup.CreateElement(xlvim) as DM.CLVim;

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				
				_Vim.NodeName = VimName;
                if (!string.IsNullOrEmpty(IPAddress))
                {
                    _Vim.IPAddress = IPAddress;
				}

                if (!string.IsNullOrEmpty(EquipmentId))
                {
                    _Vim.EquipmentId = EquipmentId;
                }

                // Set IsLoaded for element list and all subelements
                SetElementsLoaded(_Vim);

                // The add is wrapped in StartUpdate/EndUpdate to batch change notifications; an
                // exception in between skips EndUpdate.
                Ctrl.StartUpdate();
                ResourceGroup.Add(_Vim);
                Ctrl.EndUpdate();
            }
            catch (Exception exc)
            {
                ErrorHandler.GetInstance().Error("CreateVimCommand", exc);
                return -1;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return 0;
        }

		/// <summary>
		/// Executes recursive on all DataModel.Element
		/// </summary>
		/// <param name="parentElem"></param>
		private void SetElementsLoaded(DM.CLElementBase parentElem)
		{
			// Recurses depth-first so every descendant is marked loaded before its parent; null
			// children are skipped.
			foreach (DM.CLElementBase elem in parentElem.ElementList)
			{
				if (elem != null)
				{
					SetElementsLoaded(elem);
				}
			}
			parentElem.IsLoaded = true;
		}

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			// The position is recorded at undo time so redo restores the module to where it was
			// just before removal.
			Index = _Vim.Index;
			ResourceGroup.Remove(_Vim);
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			ResourceGroup.Insert(Index, _Vim);
			return 0;
		}

		/// <summary>
		/// CreatedVim
		/// </summary>
		public DM.CLVim CreatedVim
		{
			get
			{
				return _Vim;
			}
		}
		#endregion
	}
	#endregion

	#region CLDeleteVimCommand

	/// <summary>
	/// CLDeleteVimCommand
	/// </summary>
	public class CLDeleteVimCommand : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Resource Group
		/// </summary>
		private DM.CLResourceGroup ResourceGroup;

		/// <summary>
		/// The Vim
		/// </summary>
		private DM.CLVim Vim;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

		/// <summary>
		/// CLDeleteVimCommand CTor
		/// </summary>
		/// <param name="resourceGroup"></param>
		/// <param name="vim"></param>
		public CLDeleteVimCommand(DM.CLResourceGroup resourceGroup, DM.CLVim vim)
		{
			ResourceGroup = resourceGroup;
			Vim = vim;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The index must be read before removal, because it is what undo inserts back at.
            Index = Vim.Index;
            ResourceGroup.Remove(Vim);
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			ResourceGroup.Insert(Index, Vim);
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			return Execute();
		}
		#endregion
	}
	#endregion

	#region CLSetVimEquipmentIdCommand

	/// <summary>
	/// CLSetVimEquipmentIdCommand
	/// </summary>
	public class CLSetVimEquipmentIdCommand : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Vim
		/// </summary>
		private DM.CLVim Vim;

		/// <summary>
		/// new EquipmentId
		/// </summary>
		private string NewEquipmentId;

		/// <summary>
		/// The Vim's old EquipmentId
		/// </summary>
		private string OldEquipmentId;

		#endregion

		#region public

		/// <summary>
		/// CLSetVimEquipmentIdCommand Constructor
		/// </summary>
		/// <param name="vim">CLVim</param>
		/// <param name="newId">string</param>
		public CLSetVimEquipmentIdCommand(DM.CLVim vim, string newId)
		{
			Vim = vim;
			NewEquipmentId = newId;
		}

		/// <summary>
		/// execute
		/// </summary>
		/// <returns></returns>
		public override int Execute()
		{
			// The old id is captured at execute time so undo restores the value present just
			// before this change.
			OldEquipmentId = Vim.EquipmentId;
			Vim.EquipmentId = NewEquipmentId;
			return 0;
		}

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			Vim.EquipmentId = OldEquipmentId;
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			Vim.EquipmentId = NewEquipmentId;
			return 0;
		}
		#endregion
	}
    
	#endregion
}
