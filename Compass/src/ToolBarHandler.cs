/*
 * Builds the toolstrip for the tag browser's navigation and synchronization commands, and routes
 * clicks back to those commands. The constructor creates one ToolbarItem per command type, keyed
 * by type, each with a fixed index from 0 to 7 that is copied into its button's MergeIndex. Clicks
 * and refreshes find the item again through that index. AddApplicationCommands and
 * RemoveApplicationCommand attach or detach ApplicationCommand objects and then rebuild the strip,
 * which shows only items that have a command. After each rebuild and each click, every button is
 * checked and enabled from its command's Active and CanExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using NorsaVex.Compass;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Toolbar Handler 
    /// </summary>
    public class ToolBarHandler
    {
        /// <summary>
        /// Reference to view
        /// </summary>
        ToolStrip toolstrip;

        /// <summary>
        /// Used to initialize the toolbar
        /// </summary>
        private Dictionary<ApplicationCommandType, ToolbarItem> buttons = new Dictionary<ApplicationCommandType, ToolbarItem>();

        /// <summary>
        /// The Types of commands used to syncronizing the Tagbrowser
        /// </summary>
        private List<ApplicationCommandType> syncCommandTypes = new List<ApplicationCommandType>
        {
            ApplicationCommandType.SynchronizationDisabled,
            ApplicationCommandType.SynchronizationLiveDisplay,
            ApplicationCommandType.SynchronizationApplication,
            ApplicationCommandType.SynchronizationPlant,
            ApplicationCommandType.SynchronizationMachine
        };

        /// <summary>
        /// The types of commands used for navigating between Tags visited before shown in tagbrowser
        /// </summary>
        private List<ApplicationCommandType> tagBrowserCommands = new List<ApplicationCommandType>
        {
            ApplicationCommandType.Forward,
            ApplicationCommandType.Back,
            ApplicationCommandType.FindCurrentSelection
        };

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ToolBarHandler));        

        /// <summary>
        /// Class constructor
        /// </summary>
        public ToolBarHandler(ToolStrip ts)
        {
            toolstrip = ts;
            // The items must exist before any command arrives, since adding a command only fills
            // in an entry already in the dictionary.
            CreateApplicationCommandToolbarItems();
            // A click on any item of the strip, the separator included, goes to
            // ExecuteApplicationCommand.
            ts.ItemClicked += new ToolStripItemClickedEventHandler(ExecuteApplicationCommand);
        }

        /// <summary>
        /// Adds the application command.
        /// </summary>
        /// <param name="commands">The command.</param>
        public void AddApplicationCommands(List<ApplicationCommand> commands)
        {
            try
            {
                // Attaching a second command of the same type replaces the first. A type with no
                // item makes the indexer throw; the error is logged and rethrown,
                // InitializeToolbar is skipped, and commands earlier in the list stay attached.
                commands.ForEach((ApplicationCommand c) => { buttons[c.CommandType].Command = c; });
            }
            catch (Exception e)
            {
                log.ErrorFormat("ToolBarHandler.AddApplicationCommand: Caught Exception adding ApplicationCommands. Command unknown to view");
                log.Error(e.Message);
                throw;
            }
            InitializeToolbar();            
        }

        /// <summary>
        /// Removes the application command.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public void RemoveApplicationCommand(List<ApplicationCommand> commands)
        {
            try
            {
                // Commands are detached by type, not by identity, so whichever command of that
                // type is attached is removed.
                commands.ForEach((ApplicationCommand ct) => { buttons[ct.CommandType].Command = null; });
            }
            catch (Exception e)
            {
                log.ErrorFormat("ToolBarHandler.RemoveApplicationCommand: Caught Exception removing ApplicationCommands. Command unknown to view");
                log.Error(e.Message);
                throw;
            }
            InitializeToolbar();
        }

        /// <summary>
        /// Execute the application command.
        /// </summary>      
        public void ExecuteApplicationCommand(object sender, ToolStripItemClickedEventArgs e)
        {
            // The clicked button's MergeIndex holds the item's fixed index; for example, the
            // Forward button carries 1. A click that matches no item, such as one on the
            // separator, runs nothing but still refreshes the strip.
            ToolbarItem item = buttons.Values.FirstOrDefault(t => t.Index == e.ClickedItem.MergeIndex);
            if (item != null)
            {
                item.Command.Execute();
            }
            // Refreshing after the command runs shows any change it made to which commands are
            // active or can execute.
            RefreshToolbar();
        }

        /// <summary>
        /// Initialize toolbar.
        /// </summary>
        private void InitializeToolbar()
        {
            // The strip is rebuilt from scratch on every add or remove, so the buttons always
            // follow the set of attached commands.
            toolstrip.Items.Clear();
            // Navigation buttons come first, and only items with an attached command appear.
            buttons.Values.Where(e => e.Command != null && tagBrowserCommands.Contains(e.Command.CommandType)).ToList()
                .ForEach(i => toolstrip.Items.Add(CreateToolStripButton(i)));

            // Synchronization buttons appear only in Master installations, placed after a
            // separator; other installations show navigation buttons only.
            if (GlobalSettings.Installation == GlobalSettings.ProductMode.Master)
            {
                // separator
                var separator = new ToolStripSeparator();
                // The separator is added in Master mode even when no synchronization command is
                // attached.
                toolstrip.Items.Add(separator);
                
                buttons.Values.Where(e => e.Command != null && syncCommandTypes.Contains(e.Command.CommandType)).ToList()
                    .ForEach(i => toolstrip.Items.Add(CreateToolStripButton(i)));

            }
            RefreshToolbar();
        }

        /// <summary>
        /// Refreshes toolbar.
        /// </summary>
        private void RefreshToolbar()
        {
            foreach (var item in toolstrip.Items)
            {
                // Only buttons are refreshed; the separator is skipped.
                if (item is ToolStripButton)
                {
                    var button = (ToolStripButton)item;
                    // The button is matched to its item through MergeIndex, the same link that
                    // ExecuteApplicationCommand uses.
                    var b = buttons.Values.FirstOrDefault(t => t.Index == button.MergeIndex);
                    // Checked reflects the command's Active state, which shows the selected
                    // synchronization mode as pressed.
                    button.Checked = b.Command.Active;
                    button.Enabled = b.Command.CanExecute();
                }
            }
        }

        /// <summary>
        /// Creates all toolbar buttons.
        /// </summary>
        /// <returns>the toolbar button.</returns>
        private ToolStripButton CreateToolStripButton(ToolbarItem item)
        {
            var button = new ToolStripButton(item.Image);
            button.Text = item.Text;
            button.ToolTipText = item.ToolTipText;
            // MergeIndex carries the item's fixed index and is the only link from a button back to
            // its ToolbarItem.
            button.MergeIndex = item.Index;
            return button;
        }

        /// <summary>
        /// Create ApplicationCommand to view mapping.
        /// </summary>
        /// <returns></returns>
        private void CreateApplicationCommandToolbarItems()
        {
            //Navigation history Back
            ToolbarItem backButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 0);
            // Each item shows an image and a tooltip with empty text. The second constructor
            // argument is its index, unique from 0 to 7, which later becomes the button's
            // MergeIndex.
            backButton.Text = "";
            backButton.Image = ImageRepository.Instance.GetImage("ToolBarBack");
            backButton.ToolTipText = TextRepository.Instance.GetText("_Client.Common.Back.Text");
            // Items are keyed by command type, so each type maps to exactly one item; Add throws
            // if a key repeats.
            buttons.Add(ApplicationCommandType.Back, backButton);

            //Navigation history Forward
            ToolbarItem forwardButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 1);
            forwardButton.Text = "";
            forwardButton.Image = ImageRepository.Instance.GetImage("ToolBarForward");
            forwardButton.ToolTipText = TextRepository.Instance.GetText("TagBrowser.Forward.Text");
            buttons.Add(ApplicationCommandType.Forward, forwardButton);

            //Find current selection
            ToolbarItem findTagButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 2);
            findTagButton.Text = "";
            findTagButton.Image = ImageRepository.Instance.GetImage("ToolBarFind");
            findTagButton.ToolTipText = TextRepository.Instance.GetText("TagBrowser.FindTag.Text");
            // Indexes 0 to 2 are the navigation items in tagBrowserCommands, which are shown in
            // every installation.
            buttons.Add(ApplicationCommandType.FindCurrentSelection, findTagButton);

            //Synchronization disabled
            ToolbarItem syncDisabledButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 3);
            syncDisabledButton.Text = "";
            syncDisabledButton.Image = ImageRepository.Instance.GetImage("SyncDisabled");
            syncDisabledButton.ToolTipText = TextRepository.Instance.GetText("Synchronization.Disabled.Text");
            // Indexes 3 to 7 are the synchronization items in syncCommandTypes, which
            // InitializeToolbar shows only in Master mode.
            buttons.Add(ApplicationCommandType.SynchronizationDisabled, syncDisabledButton);

            //Synchronization LiveDisplays
            ToolbarItem syncLDsButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 4);
            syncLDsButton.Text = "";
            syncLDsButton.Image = ImageRepository.Instance.GetImage("SyncLiveDisplay");
            syncLDsButton.ToolTipText = TextRepository.Instance.GetText("Synchronization.LiveDisplay.Text");
            buttons.Add(ApplicationCommandType.SynchronizationLiveDisplay, syncLDsButton);

            //Synchronization CompassAppWide
            ToolbarItem syncAppButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 5);
            syncAppButton.Text = "";
            syncAppButton.Image = ImageRepository.Instance.GetImage("SyncCompassWide");
            syncAppButton.ToolTipText = TextRepository.Instance.GetText("Synchronization.ApplicationWide.Text");
            buttons.Add(ApplicationCommandType.SynchronizationApplication, syncAppButton);

           //Synchronization CompassPlantWide
            ToolbarItem syncPlantButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 6);
            syncPlantButton.Text = "";
            syncPlantButton.Image = ImageRepository.Instance.GetImage("SyncPlantWide");
            syncPlantButton.ToolTipText = TextRepository.Instance.GetText("Synchronization.PlantWide.Text");
            buttons.Add(ApplicationCommandType.SynchronizationPlant, syncPlantButton);

            //Synchronization CompassMachineWideButton
            ToolbarItem syncMachineButton = new ToolbarItem(ToolbarItem.ItemType.ApplicationCommand, 7);
            syncMachineButton.Text = "";
            syncMachineButton.Image = ImageRepository.Instance.GetImage("SyncMachineWide");
            syncMachineButton.ToolTipText = TextRepository.Instance.GetText("Synchronization.MachineWide.Text");
            buttons.Add(ApplicationCommandType.SynchronizationMachine, syncMachineButton);

        }    
    }
}
