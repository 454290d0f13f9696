/*
 * Builds the "printMenu" submenu of setup reports for the tree node the user right-clicked, then
 * opens a report form with the data set that matches the clicked item. The constructor registers
 * AddSubContextMenuHandler with the context menu service, and Unload removes that same
 * registration. Each time the menu opens, the handler looks up the data-model element behind the
 * node and stores it in the shared element field. It then adds only the report items that suit
 * that element's type. Both click handlers read that field later, so a click always reports on the
 * element from the most recent menu opening.
 */
using System;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass;
using PerpetuumSoft.Reporting.DOM;
using PerpetuumSoft.Reporting.Export.Excel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class ReportContextMenuHandler
    {
        /// <summary>
        /// Subfolder under the setup path where the bundled .rst report layouts are kept.
        /// </summary>
        private const string ReportDirectory = "Report";

        private ITreeNodeContextMenuService ContextMenuService;
        /// <summary>
        /// The item fields are overwritten each time the menu is built, so each one holds only the
        /// most recently created item of its kind.
        /// </summary>
        private ToolStripMenuItemEx resourceSetupMenu = null;
        private ToolStripMenuItemEx inventorySetupMenu = null;
        private ToolStripMenuItemEx opcMappingMenu = null;
        private ToolStripMenuItemEx analyzerSetupMenu = null;
        private ToolStripMenuItemEx machineSetupMenu = null;
        private ToolStripMenuItemEx modBusLayoutMenu = null;
        private ToolStripMenuItemEx testReportMenu = null;
        /// <summary>
        /// Element found for the node when the menu was last opened; the click handlers build their
        /// data sets from it.
        /// </summary>
        private CLElementBase element = null;

        public ReportContextMenuHandler(ITreeNodeContextMenuService contextMenuService, INodeService nodeService)
        {
            ContextMenuService = contextMenuService;
            // register the subcontextMenu to appropriate treeviewnodes
            ContextMenuService.RegisterSubMenuItemHandler("printMenu", AddSubContextMenuHandler);
        }

        private GenericTreeElement ContextTreeNode
        {
            get { return ContextMenuService.GetContextObject() as GenericTreeElement; }
        }

        public void Unload()
        {
            // Must match the handler name and the callback registered in the constructor so the
            // same submenu hook is removed.
            ContextMenuService.UnRegisterSubMenuItemHandler("printMenu", AddSubContextMenuHandler);
        }

        private void AddSubContextMenuHandler(object sender, NorsaVex.Compass.CommonDataModel.EventArgs<ToolStripMenuItemEx> eventArgs)
        {
            // The node key is resolved through the controller's data model, so the menu is built
            // from the model element rather than from the tree node itself.
            NodeKey key = ContextTreeNode.Key;
            element = CLController.Instance.DataModel.FindNodeByKey(key);
            AddContextMenuItems(eventArgs.Value);
        }

        private const string ReportFileFilter = "Setup Reports|*.rst";
        private const string ReportFileExtension = ".rst";

        /// <summary>
        /// Adds items according to the element's type. For example, a CLVC6000 gets inventory,
        /// resource, Modbus and OPC items, a CLCMM gets only the analyzer item, and a plant not
        /// flagged VC6000Only gets all six. An element matching no rule gets only the diagnostics
        /// item, and only if diagnostics are shown.
        /// </summary>
        private void AddContextMenuItems(ToolStripMenuItemEx toolStripMenuItem)
        {
            CLElementBase element1 = element;
            {
                // The handler may be raised for other submenus, so items are added only under the
                // "printMenu" parent.
                if (toolStripMenuItem.Name == "printMenu")
                {
                    if ((element1 is CLPlant && !((element1 as CLPlant).VC6000Only)) || (element1 is CLCMM))
                    {
                        // Item text comes from the text repository, and SetupReport_Click later
                        // compares against these same texts to decide which data set to build.
                        analyzerSetupMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.analyzerSetupMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(analyzerSetupMenu);
                    }

                    if ((element1 is CLPlant || element1 is CLOPCServer || element1 is CLVC6000 || element1 is CLSMM || element1 is CLResourceGroup || element1 is CLVim))
                    {
                        inventorySetupMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.inventorySetupMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(inventorySetupMenu);

                        resourceSetupMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.resourceSetupMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(resourceSetupMenu);
                    }

                    if (((element1 is CLPlant && !((element1 as CLPlant).VC6000Only))) ||
                        (element1 is CLMachine || element1 is CLMachineGroup))
                    {
                        machineSetupMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.machineSetupMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(machineSetupMenu);
                    }

                    if ((element1 is CLPlant || element1 is CLOPCServer || element1 is CLVC6000 || element1 is CLSMM))
                    {
                        modBusLayoutMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.modBusLayoutMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(modBusLayoutMenu);

                        opcMappingMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.opcMappingMenu.Text"), SetupReport_Click);
                        toolStripMenuItem.DropDownItems.Add(opcMappingMenu);
                    }

                    // Diagnostics add the test report for any element type, routed to
                    // TestReport_Click instead of SetupReport_Click.
                    if (CLController.Instance.ShowDiagnostics)
                    {
                        testReportMenu = new ToolStripMenuItemEx(CLTextRepository.Instance.GetText("C6k_SetupReport.testReportMenu.Text"), TestReport_Click);
                        toolStripMenuItem.DropDownItems.Add(testReportMenu);
                    }
                }
            }
        }

        private void SetupReport_Click(object sender, EventArgs e)
        {
            // The report is identified by the sender's string form, which is compared below with
            // the localized item texts.
            string menuItemText = sender.ToString();
            string fileName = System.IO.Path.Combine(System.IO.Path.Combine(GlobalSettings.GetSetupPath, ReportDirectory), "Setup_Report.rst");
                      
            // Masking keeps only Shift and Control, so other held keys don't matter. Holding only
            // Shift leaves Shift, which is not equal to Shift|Control, so the default layout is
            // used.
            Keys controlModifierKey = Control.ModifierKeys & (Keys.Shift | Keys.Control);

            if (controlModifierKey == (Keys.Shift | Keys.Control))
            {
                // ask for new report file
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = ReportFileFilter;
                openFileDialog.DefaultExt = ReportFileExtension;
                openFileDialog.AddExtension = true;
                openFileDialog.RestoreDirectory = true;
                // If the dialog is cancelled, fileName keeps the default Setup_Report.rst path.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = openFileDialog.FileName;
                }
            }

            ReportForm newform = new ReportForm()
            {
                Report = menuItemText
            };
            newform.FileSetupReport.ReportName = menuItemText;
            newform.FileSetupReport.FilePath = fileName;

            ReportDataSet reportData = null;

            // The checks are separate ifs rather than else-ifs, so if two texts were equal the
            // last match would decide the data set.
            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.analyzerSetupMenu.Text"))
            {
                reportData = new AnalyzerDataSet(element);
            }

            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.inventorySetupMenu.Text"))
            {
                reportData = new InventoryDataSet(element);
            }

            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.machineSetupMenu.Text"))
            {
                reportData = new MachineDataSet(element);
            }
            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.modBusLayoutMenu.Text"))
            {
                reportData = new ModbusDataSet(element);
            }
            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.opcMappingMenu.Text"))
            {
                reportData = new OpcMappingDataSet(element);
            }
            if (menuItemText == CLTextRepository.Instance.GetText("C6k_SetupReport.resourceSetupMenu.Text"))
            {
                reportData = new ResourceDataSet(element);
            }

            // If the text matched no report, the form is created but never shown.
            if (reportData != null)
            {
                // Clearing first leaves "SetupDataSet" as the only data source the layout can bind
                // to.
                newform.ReportManager.DataSources.Clear();
                newform.ReportManager.DataSources.Add("SetupDataSet", reportData.CreateDataSet(menuItemText));
                newform.ShowDialog();
            }
        }
        
        /// <summary>
        /// Always uses a resource data set named "Test Report" and its own layout file. The file is
        /// set on FileTestReport rather than FileSetupReport, and there is no modifier-key choice
        /// of file.
        /// </summary>
        private void TestReport_Click(object sender, EventArgs e)
        {
            string reportDir = System.IO.Path.Combine(GlobalSettings.GetSetupPath, ReportDirectory);

            ResourceDataSet testData = new ResourceDataSet(element);

            ReportForm newform = new ReportForm()
            {
                Report = CLTextRepository.Instance.GetText("C6k_SetupReport.testReportMenu.Text")
            };
            newform.ReportManager.DataSources.Clear();
            newform.ReportManager.DataSources.Add("SetupDataSet", testData.CreateDataSet("Test Report"));
            newform.FileTestReport.FilePath = System.IO.Path.Combine(reportDir, "Setup_ParameterDetails.rst");
            newform.ShowDialog();
        }
    }
}
