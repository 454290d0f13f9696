namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
	#region Using Directives
	using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
	using DM = NorsaVex.Compass.Setup.DataModel;
	using System;
    #endregion

    #region CLNewPlantCommand

    /// <summary>
    /// CLNewPlantCommand
    /// </summary>
    public class CLNewPlantCommand : CLCommandBase
	{
		#region Private

		/// <summary>
		/// The Plant
		/// </summary>
		private DM.CLPlant Plant;

		/// <summary>
		/// The Plant Name
		/// </summary>
		private string PlantName;

        /// <summary>
        /// The databasename
        /// </summary>
        private string DatabaseName;
		#endregion

		#region Public

		/// <summary>
		/// CLNewPlantCommand CTor
		/// </summary>
		/// <param name="plantName"></param>
		/// <param name="databaseName"></param>
		public CLNewPlantCommand(string plantName, string databaseName)
		{
			PlantName = plantName;
		    DatabaseName = databaseName;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // A new plant is built on each execute; redo is disabled, so this runs once per
            // command.
            Plant = new DM.CLPlant(PlantName, Ctrl.VC6000Only);
            Plant.DatabaseName = DatabaseName;
            // Every new plant gets a fresh identifier, and its setup version starts at zero.
            Plant.SetupGuid = Guid.NewGuid();
            Plant.SetupVersion = 0; // Initialize with 0

            // The plant is marked loaded before it is added to the model.
            Plant.IsLoaded = true;
            Ctrl.DataModel.Add( Plant );
            // Modification flags are cleared after adding, so the newly created plant does not
            // start out marked as changed.
            Ctrl.DataModel.ClearModified();
            Ctrl.DataModel.ClearDeviceModified();
            // Files stored under the new plant's node key are cleaned up so that no leftovers are
            // associated with the new plant.
            SM.Instance.FileHandler.CleanupFiles(Plant.GetNodeKey());
            return 0;
        }

		/// <summary>
		/// InvalidateUndos
		/// </summary>
		public override bool InvalidateUndos
		{
			get
			{
				// Creating a plant clears the undo history, and the command itself cannot be
				// undone or redone.
				return true;
			}
		}

		/// <summary>
		/// CanRedo
		/// </summary>
		public override bool CanRedo
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// CanUndo
		/// </summary>
		public override bool CanUndo
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// CreatedPlant
		/// </summary>
		public DM.CLPlant CreatedPlant
		{
			get
			{
				// Null until Execute has run.
				return Plant;
			}
		}
		#endregion
	}
	#endregion

	#region CLClosePlantCommand

	/// <summary>
	/// CLClosePlantCommand
	/// </summary>
	public class CLClosePlantCommand : CLCommandBase
	{
		#region Private

		/// <summary>
		/// The Plant
		/// </summary>
		private DM.CLPlant Plant;

		#endregion

		#region Public

		/// <summary>
		/// CLClosePlantCommand CTor
		/// </summary>
		/// <param name="plant"></param>
		public CLClosePlantCommand(DM.CLPlant plant)
		{
			Plant = plant;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // Closing removes the plant from the in-memory model only; since undo is disabled,
            // nothing is kept for restoring it.
            Ctrl.DataModel.Remove(Plant);
            return 0;
        }

		/// <summary>
		/// InvalidateUndos
		/// </summary>
		public override bool InvalidateUndos
		{
			get
			{
				// Closing a plant clears the undo history, because earlier commands may refer to
				// the closed plant.
				return true;
			}
		}

		/// <summary>
		/// CanRedo
		/// </summary>
		public override bool CanRedo
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// CanUndo
		/// </summary>
		public override bool CanUndo
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
	#endregion

	#region CLDeletePlantCommand

	/// <summary>
	/// CLDeletePlantCommand
	/// </summary>
	public class CLDeletePlantCommand : CLCommandBase
	{
		#region Private

		/// <summary>
		/// The Node Key
		/// </summary>
		private NorsaVex.Compass.CommonDataModel.NodeKey NodeKey;

		#endregion

		#region Public

		/// <summary>
		/// CLDeletePlantCommand CTor
		/// </summary>
		/// <param name="nodeKey"></param>
		public CLDeletePlantCommand(NorsaVex.Compass.CommonDataModel.NodeKey nodeKey)
		{
			NodeKey = nodeKey;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The plant is deleted through the database connection using its node key, and this
            // cannot be undone.
            Ctrl.DatabaseConnection.DeletePlant(NodeKey);
            return 0;
        }

		/// <summary>
		/// InvalidateUndos
		/// </summary>
		public override bool InvalidateUndos
		{
			get
			{
				// Unlike closing, deleting does not clear the undo history.
				return false;
			}
		}

		/// <summary>
		/// CanRedo
		/// </summary>
		public override bool CanRedo
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// CanUndo
		/// </summary>
		public override bool CanUndo
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
	#endregion
}
