namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
	#region Using Directives
	using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
	using DM = NorsaVex.Compass.Setup.DataModel;
    using System;
    #endregion

    #region CLCreateResourceGroupCommand

    /// <summary>
    /// CLCreateResourceGroupCommand
    /// </summary>
    public class CLCreateResourceGroupCommand : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Plant
		/// </summary>
		private DM.CLPlant Plant;

		/// <summary>
		/// The Resource Group
		/// </summary>
		private DM.CLResourceGroup ResourceGroup;

		/// <summary>
		/// The ResourceGroup Name
		/// </summary>
		private string ResourceGroupName;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

		/// <summary>
		/// CLCreateResourceGroupCommand CTor
		/// </summary>
		/// <param name="plant"></param>
		/// <param name="resourceGroupName"></param>
		public CLCreateResourceGroupCommand(DM.CLPlant plant, string resourceGroupName)
		{
			Plant = plant;
			ResourceGroupName = resourceGroupName;
		}

        /// <summary>
        /// Returns -1 without changes when no resource group layout exists, in which case Undo
        /// would dereference a null group.
        /// </summary>
        public override int Execute()
        {
            // Get resource group layout
            XLSetupBase xlLayout = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLResourceGroup));

            if (xlLayout == null)
            {
                // No layout data => exit
                return -1;
            }
            // The group is marked loaded before it is added to the plant; its children are not
            // marked.
            ResourceGroup = DM.CLXmlSetup.CreateElement(xlLayout) as DM.CLResourceGroup;
            ResourceGroup.NodeName = ResourceGroupName;
            ResourceGroup.IsLoaded = true;
            Plant.Add(ResourceGroup);
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			// The position is recorded at undo time so redo puts the group back where it was just
			// before removal.
			Index = ResourceGroup.Index;
			Plant.Remove(ResourceGroup);
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			Plant.Insert(Index, ResourceGroup);
			return 0;
		}

		/// <summary>
		/// CreatedResourceGroup
		/// </summary>
		public DM.CLResourceGroup CreatedResourceGroup
		{
			get
			{
				return ResourceGroup;
			}
		}
		#endregion
	}
	#endregion

	#region CLDeleteResourceGroupCommand

	/// <summary>
	/// CLDeleteResourceGroupCommand
	/// </summary>
	public class CLDeleteResourceGroupCommand : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Plant
		/// </summary>
		private DM.CLPlant Plant;

		/// <summary>
		/// The Resource Group
		/// </summary>
		private DM.CLResourceGroup ResourceGroup;

		/// <summary>
		/// The index
		/// </summary>
		private int Index = -1;

		#endregion

		#region Public

		/// <summary>
		/// CLDeleteResourceGroupCommand CTor
		/// </summary>
		/// <param name="plant"></param>
		/// <param name="resourceGroup"></param>
		public CLDeleteResourceGroupCommand(DM.CLPlant plant, DM.CLResourceGroup resourceGroup)
		{
			Plant = plant;
			ResourceGroup = resourceGroup;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The index is read before removal because it is needed for undo; redo reruns this and
            // reads it again.
            Index = ResourceGroup.Index;
            Plant.Remove(ResourceGroup);
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			Plant.Insert(Index, ResourceGroup);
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
}
