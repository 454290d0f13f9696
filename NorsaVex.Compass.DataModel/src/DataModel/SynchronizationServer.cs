/*
 * Coordinates how chart selections are shared across the application. One shared
 * SynchronizationServer holds the active sync mode, the latest selector settings for the whole
 * application and per plant and machine key, and two handler lists: one called on every
 * Synchronize and one called when the mode changes. Toolbar commands switch the mode through the
 * Activate and Deactivate handlers, and a mode change clears all stored settings.
 * GetSynchronizationState lets a caller read the settings that match its plant or machine key
 * under the current mode.
 */
namespace NorsaVex.Compass.DataModel
{
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.DataModel.Plot;
    using System;
    using System.Collections.Generic;
    using log4net;

    // Simple implementation of a Singleton pattern incl. thread synchronization.
    // see: http://msdn.microsoft.com/en-us/library/ff650316.aspx
    public class SynchronizationServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SynchronizationServer));

        /// <summary>
        /// Starts as Disabled and only changes through ExecuteSynchronizationTypeChange.
        /// </summary>
        public ApplicationCommandType ActiveCommandType { get; private set; }

        /// <summary>
        /// Handlers for Synchronize calls; the second list holds handlers for mode changes.
        /// Duplicates are not added.
        /// </summary>
        List<SynchronizationEventHandler> synchronizationEventHandlers = new List<SynchronizationEventHandler>();
        List<SynchronizationEventHandler> syncTypeChangedEventHandlers = new List<SynchronizationEventHandler>();

        /// <summary>
        /// Latest settings per machine key and per plant key; both are emptied whenever the mode
        /// changes.
        /// </summary>
        Dictionary<NodeKey, SelectorSettings> machineSelectorSettings = new Dictionary<NodeKey, SelectorSettings>();
        Dictionary<NodeKey, SelectorSettings> plantSelectorSettings = new Dictionary<NodeKey, SelectorSettings>();

        /// <summary>
        /// Next value returned by Register; it grows by one per call, whether or not any handler
        /// was new.
        /// </summary>
        private int lastSyncID = 0;
        private SelectorSettings applicationSelectorSettings;

        #region Singleton
        private static volatile SynchronizationServer instance;
        private static object syncRoot = new Object();

        private SynchronizationServer()
        {
            this.ActiveCommandType = ApplicationCommandType.Disabled;
        }

        public static SynchronizationServer Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because two threads may both pass the
                        // first check; volatile on instance makes the unlocked first read see a
                        // completed object.
                        if (instance == null)
                        {
                            instance = new SynchronizationServer();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Event handling
        /// <summary>
        /// If host has an toolbar service the Data Sync commands will be added to the toolbar
        /// </summary>
        /// <param name="host"></param>
        public void StartSyncronizationServer(IPluginHost host)
        {
            // Only logs an error when the host lacks the toolbar service or returns something
            // other than IToolbarService; in either case no commands are added.
            if (host.HasPluginService("NorsaVex.Compass.Plugin.IToolbarService"))
            {
                var toolbarService = host.GetPluginService("NorsaVex.Compass.Plugin.IToolbarService") as IToolbarService;
                if (toolbarService != null)
                {
                    PrepareToolbar(toolbarService);
                }
                else
                {
                    log.Error(string.Format("Failed to initialize Tool Service: {0}", GetType()));
                }

            }
            else
            {
                log.Error("No toolbar service was found!");
            }
        }

        /// <summary>
        /// Each of these handlers switches the mode and then logs the sender; re-selecting the
        /// active mode only logs.
        /// </summary>
        public void ActivateLiveDisplaySynchronization(object sender, EventArgs e)
        {
            this.ExecuteSynchronizationTypeChange(ApplicationCommandType.LiveDisplaySync);
            log.DebugFormat("Activate LiveDisplay Synchronization. Sender: {0}", sender);
        }

        public void ActivateApplicationWideSynchronization(object sender, EventArgs e)
        {
            this.ExecuteSynchronizationTypeChange(ApplicationCommandType.ApplicationWideSync);
            log.DebugFormat("Activate ApplicationWide Synchronization. Sender: {0}", sender);
        }

        public void ActivatePlantWideSyncronization(object sender, EventArgs e)
        {
            this.ExecuteSynchronizationTypeChange(ApplicationCommandType.PlantWideSync);
            log.DebugFormat("Activate PlantWide Syncronization. Sender: {0}", sender);
        }

        public void ActivateMachineWideSyncronization(object sender, EventArgs e)
        {
            this.ExecuteSynchronizationTypeChange(ApplicationCommandType.MachineWideSync);
            log.DebugFormat("Activate MachineWide Syncronization. Sender: {0}", sender);
        }

        public void DeactivateSynchronization(object sender, EventArgs e)
        {
            this.ExecuteSynchronizationTypeChange(ApplicationCommandType.Disabled);
            log.DebugFormat("Deactivate Synchronization. Sender: {0}", sender);
        }

        /// <summary>
        /// Register a EventHandler for getting synchronization events or for subecribing to changes
        /// of the synchronization method.
        /// </summary>
        /// <param name="eventHandler"></param>
        /// <param name="syncTypeEventHandler"></param>
        /// <returns></returns>
        public int Register(SynchronizationEventHandler eventHandler, SynchronizationEventHandler syncTypeEventHandler)
        {
            // A handler already present is not added twice, but the call still returns a new id.
            if (!this.synchronizationEventHandlers.Contains(eventHandler))
            {
                this.synchronizationEventHandlers.Add(eventHandler);
            }

            if (!this.syncTypeChangedEventHandlers.Contains(syncTypeEventHandler))
            {
                this.syncTypeChangedEventHandlers.Add(syncTypeEventHandler);
            }

            // Post-increment returns the current value and then advances it, so the first caller
            // gets 0.
            return this.lastSyncID++;
        }

        /// <summary>
        /// Removes each handler only if present, so unregistering one that was never registered
        /// changes nothing.
        /// </summary>
        public void Unregister(SynchronizationEventHandler eventHandler, SynchronizationEventHandler syncTypeEventHandler)
        {
            if (this.synchronizationEventHandlers.Contains(eventHandler))
            {
                this.synchronizationEventHandlers.Remove(eventHandler);
            }

            if (this.syncTypeChangedEventHandlers.Contains(syncTypeEventHandler))
            {
                this.syncTypeChangedEventHandlers.Remove(syncTypeEventHandler);
            }
        }

        #endregion

        public void Synchronize(SelectorSettings selectorSettings, NodeKey mk, NodeKey pk, int syncID)
        {
            // Stores the settings as the application-wide state and under the plant and machine
            // keys before calling handlers, so a handler calling GetSynchronizationState already
            // sees them. Null keys or null settings skip the per-key update.
            this.applicationSelectorSettings = selectorSettings;
            this.UpdatePlantSelectorSettings(pk, selectorSettings);
            this.UpdateMachineSelectorSettings(mk, selectorSettings);

            // Handlers run synchronously in registration order; a handler that calls Register or
            // Unregister here takes effect from the next call.
            foreach (SynchronizationEventHandler eventHandler in this.synchronizationEventHandlers.ToArray())
            {
                // Each handler gets a new args object carrying the current mode, the caller's keys
                // and syncID, with the type-changed flag false.
                eventHandler(this, new SynchronizationEventArgs(this.ActiveCommandType, selectorSettings, mk, pk, syncID, false));
            }
        }

        public void GetSynchronizationState(NodeKey mk, NodeKey pk, out SynchronizationEventArgs args)
        {
            SelectorSettings sel = null;

            // Picks the stored settings matching the mode: application-wide ones, the entry for
            // pk, or the entry for mk; an unknown key, Disabled or LiveDisplaySync leave it null,
            // and any other mode value throws.
            switch (ActiveCommandType)
            {
                case ApplicationCommandType.ApplicationWideSync:
                    sel = this.applicationSelectorSettings;
                    break;
                case ApplicationCommandType.PlantWideSync:
                    if (this.plantSelectorSettings.ContainsKey(pk))
                    {
                        sel = plantSelectorSettings[pk];
                    }
                    break;
                case ApplicationCommandType.MachineWideSync:
                    if (this.machineSelectorSettings.ContainsKey(mk))
                    {
                        sel = machineSelectorSettings[mk];
                    }
                    break;
                case ApplicationCommandType.Disabled:
                case ApplicationCommandType.LiveDisplaySync:
                    break;
                default:
                    throw new NotImplementedException(string.Format("Not Implemented Command Type: {0}", ActiveCommandType));
            }

            // The returned args carry no keys and an id of -1, so they describe state rather than
            // a specific Synchronize call.
            args = new SynchronizationEventArgs(this.ActiveCommandType, sel, null, null, -1, false);
        }

        private void PrepareToolbar(Compass.Plugin.IToolbarService toolService)
        {
            // Do nothing if not Condition Advisor mode
            if (GlobalSettings.Installation != GlobalSettings.ProductMode.ConditionAdvisor)
            {
                return;
            }

            // Builds one command per mode in a fixed order, with Disabled marked active to match
            // the initial mode set in the private constructor.
            var syncCommands = new List<ApplicationCommand>();

            var syncCommand = new SynchronizationCommand(this.DeactivateSynchronization, ApplicationCommandType.Disabled);
            syncCommand.Active = true;
            syncCommands.Add(syncCommand);

            syncCommand = new SynchronizationCommand(this.ActivateApplicationWideSynchronization, ApplicationCommandType.ApplicationWideSync);
            syncCommands.Add(syncCommand);

            syncCommand = new SynchronizationCommand(this.ActivatePlantWideSyncronization, ApplicationCommandType.PlantWideSync);
            syncCommands.Add(syncCommand);

            syncCommand = new SynchronizationCommand(this.ActivateMachineWideSyncronization, ApplicationCommandType.MachineWideSync);
            syncCommands.Add(syncCommand);

            syncCommand = new SynchronizationCommand(this.ActivateLiveDisplaySynchronization, ApplicationCommandType.LiveDisplaySync);
            syncCommands.Add(syncCommand);

            toolService.Add(syncCommands);
        }

        #region private members
        private void UpdatePlantSelectorSettings(NodeKey pk, SelectorSettings selectorSettings)
        {
            if (pk == null || selectorSettings == null)
            {
                return;
            }

            // Remove then Add replaces any earlier entry, so each key keeps only its latest
            // settings.
            this.plantSelectorSettings.Remove(pk);
            this.plantSelectorSettings.Add(pk, selectorSettings);
        }

        private void UpdateMachineSelectorSettings(NodeKey mk, SelectorSettings selectorSettings)
        {
            if (mk == null || selectorSettings == null)
            {
                return;
            }

            this.machineSelectorSettings.Remove(mk);
            this.machineSelectorSettings.Add(mk, selectorSettings);
        }
        #endregion

        #region event helper
        private void ExecuteSynchronizationTypeChange(ApplicationCommandType commandType)
        {
            // Re-selecting the current mode returns early, keeping stored settings and notifying
            // no one.
            if (this.ActiveCommandType == commandType)
            {
                return;
            }

            this.ActiveCommandType = commandType;

            // All stored settings are dropped, so GetSynchronizationState returns null settings
            // until the next Synchronize call.
            applicationSelectorSettings = null;
            this.plantSelectorSettings.Clear();
            this.machineSelectorSettings.Clear();

            // Iterates a copy, so a handler that registers or unregisters during the call does not
            // disturb the loop; each gets args with the new mode, no settings or keys, id -1 and
            // the changed flag true.
            foreach (SynchronizationEventHandler handler in this.syncTypeChangedEventHandlers.ToArray())
            {
                handler(this, new SynchronizationEventArgs(this.ActiveCommandType, null, null, null, -1, true));
            }
        }
        #endregion
    }

    #region Event infrastructure
    /// <summary>
    /// EventArgs for SynchronizationEventHandlers.
    /// </summary>
    public class SynchronizationEventArgs : EventArgs
    {
        /// <summary>
        /// All values are set once by the constructor and cannot be changed from outside.
        /// </summary>
        public ApplicationCommandType CommandType { get; private set; }

        public NodeKey MachineKey { get; private set; }

        public NodeKey PlantKey { get; private set; }

        public SelectorSettings SelectorSettings { get; private set; }

        public int SychronizationID { get; private set; }

        public bool SynchronizationTypeChanged { get; private set; }

        public SynchronizationEventArgs(ApplicationCommandType act, SelectorSettings selSet, NodeKey mk, NodeKey pk, int syncID, bool changed)
        {
            this.CommandType = act;
            this.SelectorSettings = selSet;
            this.MachineKey = mk;
            this.PlantKey = pk;
            this.SychronizationID = syncID;
            this.SynchronizationTypeChanged = changed;
        }
    }

    /// <summary>
    /// Implementation of the ApplicationCommand, adds methods that are only needed for the
    /// Synchronization Commands in the ToolbarService such as the dynamic update of the commands state
    /// </summary>
    public class SynchronizationCommand : ApplicationCommand
    {
        /// <summary>
        /// Shared across all instances and keyed by command type: the constructor drops any earlier
        /// command of the same type before adding itself, so the list holds at most one command per
        /// type and always the newest.
        /// </summary>
        private static readonly List<ApplicationCommand> synchronizationCommands = new List<ApplicationCommand>();

        public SynchronizationCommand(EventHandler action, ApplicationCommandType act)
            : base(action, act)
        {
            // New commands start inactive; PrepareToolbar then sets the Disabled one active.
            this.Active = false;
            int idx = synchronizationCommands.FindIndex(
                delegate(ApplicationCommand c)
                {
                    return c.CommandType == act;
                }
            );
            if (idx >= 0)
            {
                synchronizationCommands.RemoveAt(idx);
            }
            synchronizationCommands.Add(this);
        }

        /// <summary>
        /// Always executable, whatever the current mode.
        /// </summary>
        public override bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Runs the action first, then clears Active on every registered command and sets it on
        /// this one, so the commands behave as a single choice. Without an action nothing changes.
        /// The cast holds because only this constructor adds to the list.
        /// </summary>
        public override void Execute()
        {
            if (this.Action != null)
            {
                this.Action(this, System.EventArgs.Empty);
                synchronizationCommands.ForEach(c =>
                {
                    ((SynchronizationCommand)c).Active = false;
                });
                this.Active = true;
            }
        }
    }
    #endregion
}
