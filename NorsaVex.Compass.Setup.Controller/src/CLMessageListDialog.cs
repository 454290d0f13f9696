/*
 * Collects messages about elements and parameters of a setup data model and shows them in a
 * read-only grid beneath a caption, an icon, a text and a configurable set of buttons. Callers add
 * rows through the AddMessage and AddElement methods, which climb the element's owner chain to
 * fill the location columns, and then call Show or ShowDialog. Init binds the grid to the shared
 * row list, hides location columns that no row fills and sizes the form, and OnLoad widens the
 * error column. Double-clicking a row rebuilds the element path from the model root and selects it
 * in the tree view, and Save writes the visible columns to a semicolon-separated file. Rows should
 * be added before showing, because Init reads the list only once to set the columns, the Details
 * button and the binding.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using System.IO;
using NorsaVex.Compass.CommonDataModel;
using System.Text;
using NorsaVex.Compass;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using Point = System.Drawing.Point;

namespace NorsaVex.Compass.Setup.Controller
{
    #region Class CLMessageListDialog
    /// <summary>
    /// A modal or modeless message list whose rows live in _ItemList, which is also the grid's data
    /// source and the basis for every count and for the saved file.
    /// </summary>
    public class CLMessageListDialog : Form
    {
        /// <summary>
        /// One grid line: each string property is bound by name to a designer column through
        /// DataPropertyName, so renaming a property needs the matching column's DataPropertyName
        /// changed as well.
        /// </summary>
        public class CLGridRow
        {
            private string _CMM;
            private string _OpcServer;
            private string _Machine;
            private string _VC6000;
            private string _SMM;
            private string _Channel;
            private string _Measurement;
            private string _MachineState;
            private string _Parameter;
            private string _ErrorString;
            private MessageType _MessageType;
            /// <summary>
            /// Holds the element or parameter the row was built from; double-click navigation and
            /// OnToolTip read it back.
            /// </summary>
            private CLOwnerBase _OwnerBase;

            public string CMM
            {
                get { return _CMM; }
                set { _CMM = value; }
            }

            public string OpcServer
            {
                get { return _OpcServer; }
                set { _OpcServer = value; }
            }

            public string Machine
            {
                get { return _Machine; }
                set { _Machine = value; }
            }

            public string VC6000
            {
                get { return _VC6000; }
                set { _VC6000 = value; }
            }

            public string SMM
            {
                get { return _SMM; }
                set { _SMM = value; }
            }

            public string Channel
            {
                get { return _Channel; }
                set { _Channel = value; }
            }

            public string MachineState
            {
                get { return _MachineState; }
                set { _MachineState = value; }
            }

            public string Measurement
            {
                get { return _Measurement; }
                set { _Measurement = value; }
            }

            public string Parameter
            {
                get { return _Parameter; }
                set { _Parameter = value; }
            }

            public string ErrorString
            {
                get { return _ErrorString; }
                set { _ErrorString = value; }
            }

            public CLMessageListDialog.MessageType MessageType
            {
                get { return _MessageType; }
                set
                {
                    _MessageType = value;
                    // The indicator image is rebuilt on every assignment so the bound image column
                    // always matches the type; a row whose MessageType is never assigned keeps a
                    // null MessageTypeIndicator and shows no icon.
                    SetMessageIndicator(value);
                }
            }

            public CLOwnerBase OwnerBase
            {
                get { return _OwnerBase; }
                set { _OwnerBase = value; }
            }
 
            /// <summary>
            /// Bound to columnMessageType through the DataPropertyName "MessageTypeIndicator", so
            /// the grid shows this image rather than the enum value.
            /// </summary>
            public Image MessageTypeIndicator { get; private set; }

            private void SetMessageIndicator(CLMessageListDialog.MessageType messageType)
            {
                // Error and Warning get their own system icons, and Information or any other value
                // falls back to the information icon. The bitmap is then halved, so a 32 by 32
                // icon becomes 16 by 16 and fits the 20-pixel indicator column.
                var icon = messageType == MessageType.Error
                    ? SystemIcons.Error
                    : messageType == MessageType.Warning
                        ? SystemIcons.Warning
                        : messageType == MessageType.Information
                            ? SystemIcons.Information
                            : SystemIcons.Information;
                this.MessageTypeIndicator = ResizeImage(icon.ToBitmap(), 0.5);
            }

            /// <summary>
            /// Resize bitmap image
            /// </summary>
            /// <param name="image">Source image</param>
            /// <param name="percentage">Percentage of the new size</param>
            /// <returns>Resized bitmap</returns>
            private static Image ResizeImage(Image image, Double percentage)
            {
                try
                {
                    var sourceWidth = image.Width;
                    var sourceHeight = image.Height;
                    // The casts truncate, so a 33-pixel side at 0.5 gives 16.5 and becomes 16; a
                    // side that truncates to zero makes the Bitmap constructor throw.
                    var destWidth = (Int32)(sourceWidth * percentage);
                    var destHeight = (Int32)(sourceHeight * percentage);

                    Bitmap resultBitmap = new Bitmap(destWidth, destHeight);
                    Graphics graphics = Graphics.FromImage(resultBitmap);

                    // Bicubic interpolation keeps the shrunken icon smooth instead of dropping
                    // pixels.
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, destWidth, destHeight);

                    // Only the Graphics is released here; the new bitmap goes to the caller and
                    // stays in use as the row's indicator image.
                    graphics.Dispose();

                    return resultBitmap;
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        protected DataGridView dataGridView;
        protected IconBox pBIcon;
        protected Label lblText;
        protected Button btnSave;
        private IContainer components;
        /// <summary>
        /// Field separator for the saved file, used both between values and when trimming the
        /// trailing separator from the header line.
        /// </summary>
        protected const string _ListSep = ";";
        /// <summary>
        /// Holds CLGridRow objects only; ErrorCount, WarningCount, HideEmptyColumns, ResizeToFit
        /// and Save all cast each item to CLGridRow.
        /// </summary>
        protected ArrayList _ItemList;
        /// <summary>
        /// Written into the second line of the saved file, under the Plant heading.
        /// </summary>
        protected string _PlantName;
        protected Button btnShowDetails;
        protected Button btnNo;
        protected Button btnYes;
        protected Button btnOK;
        private DataGridViewImageColumn columnMessageType;
        private DataGridViewTextBoxColumn columnCmm;
        private DataGridViewTextBoxColumn columnOpcServer;
        private DataGridViewTextBoxColumn columnMachine;
        private DataGridViewTextBoxColumn columnVC6000;
        private DataGridViewTextBoxColumn columnSmm;
        private DataGridViewTextBoxColumn columnChannel;
        private DataGridViewTextBoxColumn columnMachineState;
        private DataGridViewTextBoxColumn columnMeasurement;
        private DataGridViewTextBoxColumn columnParameter;
        private DataGridViewTextBoxColumn columnErrorString;
        private bool _ShowToolTip;
        /// <summary>
        /// Size the form grows to when the Details button is pressed, opening it up from the
        /// compact MinimumSize used by Init.
        /// </summary>
        protected Size _OpenSize = new Size(728, 344);

        #region "Enumerations"

        public enum MessageType
        {
            Information,
            Warning,
            Error
        }

        #endregion

        public CLMessageListDialog()
        {
            // AutoGenerateColumns is switched off after the designer has created the grid, so only
            // the designer columns appear and properties such as OwnerBase do not get columns of
            // their own.
            InitializeComponent();
            this._ItemList = new ArrayList();
            dataGridView.AutoGenerateColumns = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region "Windows Form Designer generated code"

        /// <summary>
        /// Yes, No and OK all close the form through btnClose_Click and carry their own
        /// DialogResult, while OK is the accept button and No the cancel button. Each grid column's
        /// DataPropertyName must match a CLGridRow property name for binding to fill it.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnNo = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.columnMessageType = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnCmm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnOpcServer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMachine = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnVC6000 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSmm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChannel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMachineState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMeasurement = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnParameter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnErrorString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pBIcon = new NorsaVex.Compass.Setup.Controller.IconBox();
            this.lblText = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnShowDetails = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // btnNo
            // 
            this.btnNo.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnNo.Location = new System.Drawing.Point(324, 48);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(72, 23);
            this.btnNo.TabIndex = 4;
            this.btnNo.Text = "&No";
            this.btnNo.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnMessageType,
            this.columnCmm,
            this.columnOpcServer,
            this.columnMachine,
            this.columnVC6000,
            this.columnSmm,
            this.columnChannel,
            this.columnMachineState,
            this.columnMeasurement,
            this.columnParameter,
            this.columnErrorString});
            this.dataGridView.Location = new System.Drawing.Point(8, 80);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowTemplate.Height = 18;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.ShowRowErrors = false;
            this.dataGridView.Size = new System.Drawing.Size(706, 256);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.DoubleClick += new System.EventHandler(this.Grid_DoubleClick);
            // 
            // columnMessageType
            // 
            this.columnMessageType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.columnMessageType.DataPropertyName = "MessageTypeIndicator";
            this.columnMessageType.FillWeight = 20F;
            this.columnMessageType.Frozen = true;
            this.columnMessageType.HeaderText = "";
            this.columnMessageType.Name = "columnMessageType";
            this.columnMessageType.ReadOnly = true;
            this.columnMessageType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnMessageType.Width = 20;
            // 
            // columnCmm
            // 
            this.columnCmm.DataPropertyName = "CMM";
            this.columnCmm.HeaderText = "CMM";
            this.columnCmm.Name = "columnCmm";
            this.columnCmm.ReadOnly = true;
            // 
            // columnOpcServer
            // 
            this.columnOpcServer.DataPropertyName = "OpcServer";
            this.columnOpcServer.HeaderText = "OPC Server";
            this.columnOpcServer.Name = "columnOpcServer";
            this.columnOpcServer.ReadOnly = true;
            // 
            // columnMachine
            // 
            this.columnMachine.DataPropertyName = "Machine";
            this.columnMachine.HeaderText = "Machine";
            this.columnMachine.Name = "columnMachine";
            this.columnMachine.ReadOnly = true;
            // 
            // columnVC6000
            // 
            this.columnVC6000.DataPropertyName = "VC6000";
            this.columnVC6000.FillWeight = 60F;
            this.columnVC6000.HeaderText = "VC-6000";
            this.columnVC6000.Name = "columnVC6000";
            this.columnVC6000.ReadOnly = true;
            this.columnVC6000.Width = 60;
            // 
            // columnSmm
            // 
            this.columnSmm.DataPropertyName = "SMM";
            this.columnSmm.FillWeight = 60F;
            this.columnSmm.HeaderText = "SMM";
            this.columnSmm.Name = "columnSmm";
            this.columnSmm.ReadOnly = true;
            this.columnSmm.Width = 60;
            // 
            // columnChannel
            // 
            this.columnChannel.DataPropertyName = "Channel";
            this.columnChannel.FillWeight = 120F;
            this.columnChannel.HeaderText = "Channel";
            this.columnChannel.Name = "columnChannel";
            this.columnChannel.ReadOnly = true;
            this.columnChannel.Width = 120;
            // 
            // columnMachineState
            // 
            this.columnMachineState.DataPropertyName = "MachineState";
            this.columnMachineState.FillWeight = 60F;
            this.columnMachineState.HeaderText = "M.-State";
            this.columnMachineState.Name = "columnMachineState";
            this.columnMachineState.ReadOnly = true;
            this.columnMachineState.Width = 60;
            // 
            // columnMeasurement
            // 
            this.columnMeasurement.DataPropertyName = "Measurement";
            this.columnMeasurement.FillWeight = 60F;
            this.columnMeasurement.HeaderText = "Meas.";
            this.columnMeasurement.Name = "columnMeasurement";
            this.columnMeasurement.ReadOnly = true;
            this.columnMeasurement.Width = 60;
            // 
            // columnParameter
            // 
            this.columnParameter.DataPropertyName = "Parameter";
            this.columnParameter.FillWeight = 120F;
            this.columnParameter.HeaderText = "Parameter";
            this.columnParameter.Name = "columnParameter";
            this.columnParameter.ReadOnly = true;
            this.columnParameter.Width = 120;
            // 
            // columnErrorString
            // 
            this.columnErrorString.DataPropertyName = "ErrorString";
            this.columnErrorString.FillWeight = 220F;
            this.columnErrorString.HeaderText = "Error";
            this.columnErrorString.Name = "columnErrorString";
            this.columnErrorString.ReadOnly = true;
            this.columnErrorString.Width = 220;
            // 
            // pBIcon
            // 
            this.pBIcon.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pBIcon.Location = new System.Drawing.Point(8, 8);
            this.pBIcon.Name = "pBIcon";
            this.pBIcon.Size = new System.Drawing.Size(48, 40);
            this.pBIcon.TabIndex = 12;
            this.pBIcon.TabStop = false;
            // 
            // lblText
            // 
            this.lblText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblText.Location = new System.Drawing.Point(56, 8);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(658, 40);
            this.lblText.TabIndex = 0;
            this.lblText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnYes
            // 
            this.btnYes.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnYes.Location = new System.Drawing.Point(244, 48);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(72, 23);
            this.btnYes.TabIndex = 3;
            this.btnYes.Text = "&Yes";
            this.btnYes.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnSave.Location = new System.Drawing.Point(365, 48);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(72, 23);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "&Save As...";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnShowDetails
            // 
            this.btnShowDetails.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnShowDetails.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnShowDetails.Location = new System.Drawing.Point(407, 48);
            this.btnShowDetails.Name = "btnShowDetails";
            this.btnShowDetails.Size = new System.Drawing.Size(72, 23);
            this.btnShowDetails.TabIndex = 2;
            this.btnShowDetails.Text = "Details";
            this.btnShowDetails.Visible = false;
            this.btnShowDetails.Click += new System.EventHandler(this.btnShowDetails_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnOK.Location = new System.Drawing.Point(285, 48);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnClose_Click);
            //
            // MessageListDialog
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.btnNo;
            this.ClientSize = new System.Drawing.Size(722, 344);
            this.ControlBox = false;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.pBIcon);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnShowDetails);
            this.Controls.Add(this.btnOK);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(344, 112);
            this.Name = "CLMessageListDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MessageListDialog";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBIcon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Properties

        public bool ShowToolTip
        {
            get { return _ShowToolTip; }
            set { _ShowToolTip = value; }
        }

        public string PlantName
        {
            get { return this._PlantName; }
            set { this._PlantName = value; }
        }

        public int ListCount
        {
            get { return this._ItemList.Count; }
        }

        /// <summary>
        /// Scans every row on each read, so the cost grows with the list. For example, rows typed
        /// Error, Warning and Error give 2 here and 1 from WarningCount.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                var errorCount = 0;
                foreach (var row in this._ItemList)
                    if (((CLGridRow)row).MessageType == MessageType.Error)
                        errorCount++;
                return errorCount;
            }
        }

        public int WarningCount
        {
            get
            {
                var warningCount = 0;
                foreach (var row in this._ItemList)
                    if (((CLGridRow)row).MessageType == MessageType.Warning)
                        warningCount++;
                return warningCount;
            }
        }

        #endregion Properties

        /// <summary>
        /// Init runs through GlobalDelegates.InvokeCall before the modal loop starts, so buttons,
        /// icon, binding and hidden columns reflect the rows added up to this call; the form's
        /// Owner property is passed as the owner window.
        /// </summary>
        public DialogResult ShowDialog(string caption, string text, DialogButtons buttons, MessageBoxIcon icon)
        {
            GlobalDelegates.InvokeCall(delegate()
                { Init(caption, text, buttons, icon); });
            return base.ShowDialog(Owner);
        }

        public void Show(string caption, string text, DialogButtons buttons, MessageBoxIcon icon)
        {
            GlobalDelegates.InvokeCall(delegate()
                { Init(caption, text, buttons, icon); });

            // When InvokeRequired is true for ThreadTransferChannel, the parameterless Form.Show
            // is invoked through that control and this call returns at once. Init has already run
            // by then.
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new GlobalDelegates.SimpleDelegate(Show));
                return;
            }
            base.Show();
        }

        public void AddMessage(CLElementBase element, XLMessage message)
        {
            var gRow = new CLGridRow();
            QueryElementPath(element, gRow);
            AddMessage(gRow, message);
        }

        /// <summary>
        /// The row ends up owned by the parameter rather than its element, which Grid_DoubleClick
        /// later uses to choose the tree in which the path is looked up.
        /// </summary>
        public void AddMessage(CLParameterBase param, XLMessage message)
        {
            var gRow = new CLGridRow();
            QueryParameterPath(param, gRow);
            AddMessage(gRow, message);
        }

        /// <summary>
        /// The enum value is turned into display text by CLTextRepository before it is stored as
        /// the row's error string.
        /// </summary>
        public void AddElementError(CLElementBase element, Enum error)
        {
            AddElementError(element, CLTextRepository.Instance.GetEnumText(error));
        }

        public void AddElementInformation(CLElementBase element, Enum error)
        {
            AddElementInformation(element, CLTextRepository.Instance.GetEnumText(error));
        }

        /// <summary>
        /// Works like AddMessage, but the type is fixed to Error and the given string is stored
        /// directly as the row's text.
        /// </summary>
        public void AddElementError(CLElementBase element, string error)
        {
            var gRow = new CLGridRow();
            QueryElementPath(element, gRow);
            gRow.MessageType = MessageType.Error;
            gRow.ErrorString = error;
            gRow.OwnerBase = element;
            this._ItemList.Add(gRow);
        }

        /// <summary>
        /// The text goes into ErrorString even though the row is typed as Information; the grid
        /// shows it in the Error column either way.
        /// </summary>
        public void AddElementInformation(CLElementBase element, string error)
        {
            var gRow = new CLGridRow();
            QueryElementPath(element, gRow);
            gRow.MessageType = MessageType.Information;
            gRow.ErrorString = error;
            gRow.OwnerBase = element;
            this._ItemList.Add(gRow);
        }

        #region "Eventhandler"

        protected override void OnLoad(EventArgs e)
        {
            // Column sizing waits until the form loads, because ResizeToFit measures text against
            // the grid's window handle and font.
            base.OnLoad(e);
            ResizeToFit();
        }

        private void Grid_DoubleClick(object sender, EventArgs e)
        {
            // The data source is set only by Init, so before Init there is nothing to navigate and
            // the handler returns.
            var gList = dataGridView.DataSource as ArrayList;
            if (gList == null)
                return;

            var gRow = gList[dataGridView.CurrentCell.RowIndex] as CLGridRow;
            if (gRow == null)
                return;

            var elemList = new ArrayList();
            // elemList is filled from the model root downward, so its last entry is the deepest
            // element that matched the row's location names.
            GetElementAncestors(CLController.Instance.DataModel, gRow, elemList);
            if (elemList.Count == 0)
                return;

            // Walks from the deepest element upward and selects the first one that has a tree
            // node. For a list of plant, server, machine and channel, the channel is tried first,
            // then the machine if the channel has no node, and so on.
            for (var i = elemList.Count - 1; i >= 0; i--)
            {
                var elem = elemList[i] as CLElementBase;

                var setupApplicationId = GlobalSettings.SetupApplicationId;
                // Elements belonging to the machine setup live under a different application id,
                // so the node key must be built with that id or the lookup fails.
                if (IsMachinePartElement(elem, gRow.OwnerBase as CLParameterBase))
                    setupApplicationId = GlobalSettings.MachineSetupApplicationId;
                
                var nodeKey = new NodeKey(setupApplicationId, elem.NodeKey);
                var node = CLController.Instance.TreeViewService.NodeCollection.Get(nodeKey);
                if (node != null)
                {
                    CLController.Instance.TreeViewService.SelectedNode = node;
                    // With no owner form, the loop stops after selecting the node; otherwise the
                    // owner is activated so the selection becomes visible.
                    if (Owner == null)
                        break;
                    Owner.Activate();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true for machines and adapted measurements, for channels and primary
        /// measurements flagged as Imex, and for any element whenever the row's parameter has a
        /// view layout but no property layout. In that last case every ancestor is looked up with
        /// the machine application id.
        /// </summary>
        private bool IsMachinePartElement(CLElementBase elem, CLParameterBase parameter)
        {
            if (elem is CLMachine || elem is CLAdaptedMeasurement)
                return true;

            if (elem is CLChannel && (elem as CLChannel).IsImexChannel)
                return true;

            if (elem is CLPrimaryMeasurement && (elem as CLPrimaryMeasurement).IsImexMeasurement)
                return true;

            if (parameter != null && parameter.PropertyLayout == null && parameter.ViewLayout != null)
                return true;

            return false;
        }

        private void btnShowDetails_Click(object sender, EventArgs e)
        {
            // Expands the compact detail view to _OpenSize and makes it resizable; the button is
            // disabled afterwards because it only ever opens the view.
            Size = _OpenSize;
            FormBorderStyle = FormBorderStyle.Sizable;
            btnShowDetails.Enabled = false;
            CenterToScreen();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The DialogResult has already been set by the clicked button's DialogResult property,
            // so closing here hands that value back to ShowDialog's caller.
            Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        #endregion

        /// <summary>
        /// Reads flags from DialogButtons. Save and Detail each show their button, and Detail also
        /// starts the form at MinimumSize with a fixed border, with Details enabled only when rows
        /// exist. Without Detail, the form is resizable from the start.
        /// </summary>
        private void Init(string caption, string text, DialogButtons buttons, MessageBoxIcon icon)
        {
            #region Layout

            var visibleSave = ((buttons & DialogButtons.Save) == DialogButtons.Save);
            var visibleDetail = ((buttons & DialogButtons.Detail) == DialogButtons.Detail);
            this.btnSave.Visible = visibleSave;
            this.btnShowDetails.Visible = visibleDetail;
            this.btnShowDetails.Enabled = this._ItemList.Count > 0;
            if (visibleDetail)
            {
                this.Size = MinimumSize;
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
            }
            else this.FormBorderStyle = FormBorderStyle.Sizable;

            // Yes and No replace OK only when every bit of the YesNo value is set in buttons.
            if ((buttons & DialogButtons.YesNo) == DialogButtons.YesNo)
            {
                this.btnYes.Visible = true;
                this.btnNo.Visible = true;
                this.btnOK.Visible = false;
            }
            else
            {
                this.btnYes.Visible = false;
                this.btnNo.Visible = false;
                this.btnOK.Visible = true;
                // A lone OK button is centred on the form: at a width of 344 and a button width of
                // 72, it moves to x = 136.
                if (!visibleSave)
                    this.btnOK.Location = new System.Drawing.Point((Width - this.btnOK.Width) / 2, this.btnOK.Location.Y);
            }

            // GetMessageIcon returns null for any MessageBoxIcon it does not map, which leaves the
            // icon box empty.
            this.pBIcon.Icon = GetMessageIcon(icon);
            this.Text = caption;
            this.lblText.Text = text;

            // Runs after lblText.Text is assigned, because the form width is derived from
            // measuring that text.
            if (visibleDetail)
                ResizeToDialogFit();

            // Binding happens here rather than at each AddMessage, so the grid reads the list as
            // it stands now; HideEmptyColumns then works from the same contents.
            this.dataGridView.DataSource = this._ItemList;
            this.dataGridView.Update();

            HideEmptyColumns();
            #endregion
        }

        private void AddMessage(CLGridRow gRow, XLMessage message)
        {
            // Only the three known message types are mapped; any other value leaves the row's type
            // unassigned, so no indicator image is created for it.
            switch (message.MessageType)
            {
                case XTMessageType.Info:
                    gRow.MessageType = MessageType.Information;
                    break;
                case XTMessageType.Warning:
                    gRow.MessageType = MessageType.Warning;
                    break;
                case XTMessageType.Error:
                    gRow.MessageType = MessageType.Error;
                    break;
            }

            gRow.ErrorString = message.MessageString;
            this._ItemList.Add(gRow);
        }

        /// <summary>
        /// Error, Stop and Hand share one MessageBoxIcon value, as do Warning and Exclamation and
        /// Information and Asterisk, so each of those names maps too; None and any other value
        /// return null.
        /// </summary>
        private Icon GetMessageIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Hand:
                    return SystemIcons.Error;
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Measures the label text as one line up to 6000 pixels wide and widens the form only when
        /// the text is wider than MinimumSize. For example, a measured 500.6 pixels sets the width
        /// to 500 + 20 = 520.
        /// </summary>
        private void ResizeToDialogFit()
        {
            var g = Graphics.FromHwnd(this.lblText.Handle);
            var signRect = new Rectangle(0, 0, 6000, 20);
            var stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.Trimming = StringTrimming.None;
            var sizeF = g.MeasureString(this.lblText.Text, this.lblText.Font, signRect.Width, stringFormat);
            if (sizeF.Width > MinimumSize.Width)
                Width = (int)sizeF.Width + 20;

            g.Dispose();
        }

        /// <summary>
        /// Sets the error column to the widest measured error string, with 260 as the floor, plus 5
        /// pixels of margin. A longest text of 312.8 gives 312 + 5 = 317; if every text is shorter
        /// than 260, the width becomes 265.
        /// </summary>
        private void ResizeToFit()
        {
            var maxWidth = 260;  //min Width for columnErrorString

            var g = Graphics.FromHwnd(this.dataGridView.Handle);
            var signRect = new Rectangle(0, 0, 6000, 20);
            var stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.Trimming = StringTrimming.None;
            for (var i = 0; i < this._ItemList.Count; i++)
            {
                var gRow = this._ItemList[i] as CLGridRow;
                var sizeF = g.MeasureString(gRow.ErrorString, dataGridView.Font, signRect.Width, stringFormat);
                if (sizeF.Width > maxWidth)
                    maxWidth = (int)sizeF.Width;
            }
            g.Dispose();

            this.columnErrorString.Width = maxWidth + 5;
        }

        /// <summary>
        /// Only the CMM, OPC server, machine and parameter columns can be hidden; VC-6000, SMM,
        /// channel, machine state and measurement always stay visible. Columns are only ever hidden
        /// here and never shown again, so a later Init with fuller rows keeps them hidden.
        /// </summary>
        private void HideEmptyColumns()
        {
            bool isCmmDefined = false, isServerDefined = false, isMachineDefined = false, isParamDefined = false;
            // Null rows are filtered out, but Cast still requires every non-null item to be a
            // CLGridRow.
            foreach (var gridRow in _ItemList.Cast<CLGridRow>().Where(gridRow => gridRow != null))
            {
                if (!isCmmDefined && !string.IsNullOrEmpty(gridRow.CMM))
                    isCmmDefined = true;
                if(!isServerDefined && !string.IsNullOrEmpty(gridRow.OpcServer))
                    isServerDefined = true;
                if(!isMachineDefined && !string.IsNullOrEmpty(gridRow.Machine))
                    isMachineDefined = true;
                if(!isParamDefined && !string.IsNullOrEmpty(gridRow.Parameter))
                    isParamDefined = true;
            }

            if (!isCmmDefined)              columnCmm.Visible = false;
            if (!isServerDefined)           columnOpcServer.Visible = false;
            if (!isMachineDefined)          columnMachine.Visible = false;
            if (!isParamDefined)            columnParameter.Visible = false;
        }

        /// <summary>
        /// OwnerBase is assigned after QueryElementPath, which sets it to the owning element, so
        /// the row ends up owned by the parameter; reversing the order would lose that.
        /// </summary>
        protected void QueryParameterPath(CLParameterBase pb, CLGridRow gRow)
        {
            gRow.Parameter = pb.Caption;
            if (pb.Owner is CLElementBase)
                QueryElementPath(pb.Owner as CLElementBase, gRow);
            gRow.OwnerBase = pb;
        }

        /// <summary>
        /// Climbs through Owner from the given element until it reaches a plant, a null owner or a
        /// non-element owner, writing each level's NodeName into the column for its type. Because
        /// the walk goes upward, an outer ancestor that maps to the same column overwrites an inner
        /// one. The first matching type test wins, so the order of the tests matters for related
        /// types.
        /// </summary>
        protected void QueryElementPath(CLElementBase element, CLGridRow gRow)
        {
            var eachElement = element;
            while (eachElement != null)
            {
                if (eachElement is CLPlant)
                    break;
                else if (eachElement is CLOPCServer)
                    gRow.OpcServer = eachElement.NodeName;
                else if (eachElement is CLCMM)
                    gRow.CMM = eachElement.NodeName;
                else if (eachElement is CLMachine)
                    gRow.Machine = eachElement.NodeName;
                else if (eachElement is CLVC6000)
                    gRow.VC6000 = eachElement.NodeName;
                else if (eachElement is CLSMM)
                    gRow.SMM = eachElement.NodeName;
                else if (eachElement is CLResourceGroup)
                {
                    // A resource group takes the place of an OPC server in the row: a fixed marker
                    // goes into OpcServer and the group's name into VC6000, which is the column
                    // GetElementAncestors matches resource groups against.
                    gRow.OpcServer = "(Resource Group)";
                    gRow.VC6000 = eachElement.NodeName;
                }
                else if (eachElement is CLVim)
                    gRow.SMM = eachElement.NodeName;
                else if (eachElement is CLImexNode)
                    gRow.SMM = eachElement.NodeName;
                else if (eachElement is CLChannel)
                    gRow.Channel = eachElement.NodeName;
                else if (eachElement is CLMachineState)
                    gRow.MachineState = eachElement.NodeName;
                else if (eachElement is CLMachineStateLimit)
                    gRow.MachineState = eachElement.NodeName;
                else if (eachElement is CLPrimaryMeasurement)
                    gRow.Measurement = eachElement.NodeName;
                else if (eachElement is CLAdaptedMeasurement)
                    gRow.Measurement = eachElement.NodeName;

                eachElement = eachElement.Owner as CLElementBase;
            }
            gRow.OwnerBase = element;
        }

        /// <summary>
        /// Descends recursively from parent and appends each child whose NodeName equals the row's
        /// value for that type, so the list is built top-down. At each level the first matching
        /// child is taken and its siblings are skipped through break. Plants and machine groups are
        /// searched through without being added, and the loop carries on after them.
        /// </summary>
        private void GetElementAncestors(CLElementBase parent, CLGridRow eRow, ArrayList list)
        {
            foreach (object member in parent.ElementList)
            {
                var node = member as CLElementBase;
                if (node == null)
                    continue;

                if (member is CLPlant)
                    GetElementAncestors(member as CLElementBase, eRow, list);
                else if (member is CLCMM)
                {
                    if (node.NodeName != eRow.CMM)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLOPCServer)
                {
                    if (node.NodeName != eRow.OpcServer)
                        continue;

                    // An OPC server match also adds its plant first, so the plant comes before the
                    // server in the list.
                    list.Add(node.Plant);
                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLVC6000)
                {
                    if (node.NodeName != eRow.VC6000)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLSMM)
                {
                    if (node.NodeName != eRow.SMM)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLResourceGroup)
                {
                    if (node.NodeName != eRow.VC6000)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLVim)
                {
                    if (node.NodeName != eRow.SMM)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLImexNode)
                {
                    if (node.NodeName != eRow.SMM)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLChannel)
                {
                    if (node.NodeName != eRow.Channel)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLPrimaryMeasurement)
                {
                    if (node.NodeName != eRow.Measurement)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLMachine)
                {
                    if (node.NodeName != eRow.Machine)
                        continue;

                    list.Add(member);
                    GetElementAncestors(member as CLElementBase, eRow, list);
                    break;
                }
                else if (member is CLMachineGroup)
                {
                    GetElementAncestors(member as CLElementBase, eRow, list);
                }
            }

            // Unless the controller is in VC6000Only mode, a channel is also searched for a
            // machine state named like the row's MachineState. Inside that state, the first
            // adapted measurement named like the row's Measurement is appended, and the whole
            // search ends there.
            if (!CLController.Instance.VC6000Only && parent is CLChannel)
            {
                foreach (CLMachineState ms in ((CLChannel)parent).MachineStateList)
                {
                    if (ms == null || ms.NodeName != eRow.MachineState)
                        continue;

                    foreach (var mA in ms.ElementList.Cast<CLAdaptedMeasurement>())
                    {
                        if (mA == null || mA.NodeName != eRow.Measurement)
                            continue;

                        list.Add(mA);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless ShowToolTip is set and the row belongs to a parameter. In that case
        /// it returns three lines giving the parameter's OPC URL, OPC value and value; derived
        /// dialogs may override it.
        /// </summary>
        protected virtual string OnToolTip(CLGridRow gRow)
        {
            if (!ShowToolTip)
                return null;

            var pb = gRow.OwnerBase as CLParameterBase;
            if (pb != null)
            {
                return string.Format("OPCUrl={0}\nOPCValue={1}\nValue={2}", pb.OPCUrl, pb.OPCVal, pb.Val);
            }
            return null;
        }

        private void Save()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = CLTextRepository.Instance.GetText("File.Difference.Name"),
                Filter = CLTextRepository.Instance.GetText("File.CSVfile.Mask"),
                FilterIndex = 1,
                RestoreDirectory = true
            };

            var dialogResult = DialogResult.None;
            // Offers the file dialog again after any failure, until a write succeeds or the user
            // cancels. A locked file gets its own message, since the StreamWriter constructor
            // throws IOException for it.
            do
            {
                try
                {
                    dialogResult = saveFileDialog.ShowDialog();
                    if (dialogResult == DialogResult.OK)
                    {
                        // The writer belongs to Save(StreamWriter), which closes it in its finally
                        // block; that method also logs its own exceptions, so the loop here ends
                        // after the call either way.
                        var sw = new StreamWriter(saveFileDialog.FileName);
                        Save(sw);
                        break;
                    }
                }
                catch (IOException)
                {
                    MessageBox.Show(
                        string.Format("The file {0} is currently in use. Please close the file.", saveFileDialog.FileName),
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            while (dialogResult != DialogResult.Cancel);
        }

        /// <summary>
        /// Writes a Computer;Plant;Timestamp heading, then an empty computer field, the plant name
        /// and the current local time, then the visible column headers without the image column,
        /// then one line per non-null row. Values are written as they are, separated by _ListSep.
        /// </summary>
        protected virtual void Save(StreamWriter sw)
        {
            try
            {
                sw.WriteLine("Computer{0}Plant{0}Timestamp", _ListSep);
                sw.WriteLine("{1}{0}{2}{0}{3}", _ListSep, "", _PlantName, DateTime.Now);

                var colString = "";
                foreach (var objColumn in dataGridView.Columns.Cast<DataGridViewColumn>().Where(objColumn => objColumn.Visible))
                {
                    if (objColumn is DataGridViewImageColumn)
                        continue;
                    colString += objColumn.HeaderText;
                    colString += _ListSep;
                }
                // Removes the separator left after the last header, so for example
                // "CMM;VC-6000;Error;" becomes "CMM;VC-6000;Error".
                colString = colString.TrimEnd(_ListSep.ToCharArray());
                sw.WriteLine(colString);

                foreach (var gRow in _ItemList.Cast<CLGridRow>().Where(gRow => gRow != null))
                {
                    var lineBuilder = new StringBuilder();
                    // Only the columns HideEmptyColumns can hide are tested here; the other
                    // location columns are written every time, which keeps each data line in step
                    // with the header line.
                    if (columnCmm.Visible)
                        lineBuilder.Append(string.Format("{0}{1}", gRow.CMM, _ListSep));
                    if (columnOpcServer.Visible)
                        lineBuilder.Append(string.Format("{0}{1}", gRow.OpcServer, _ListSep));
                    if (columnMachine.Visible)
                        lineBuilder.Append(string.Format("{0}{1}", gRow.Machine, _ListSep));

                    lineBuilder.Append(string.Format("{0}{1}", gRow.VC6000, _ListSep));
                    lineBuilder.Append(string.Format("{0}{1}", gRow.SMM, _ListSep));
                    lineBuilder.Append(string.Format("{0}{1}", gRow.Channel, _ListSep));
                    lineBuilder.Append(string.Format("{0}{1}", gRow.MachineState, _ListSep));
                    lineBuilder.Append(string.Format("{0}{1}", gRow.Measurement, _ListSep));

                    if (columnParameter.Visible)
                        lineBuilder.Append(string.Format("{0}{1}", gRow.Parameter, _ListSep));
                    lineBuilder.Append(gRow.ErrorString);
                    sw.WriteLine(lineBuilder.ToString());
                }
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Error("Saving file", e);
            }
            finally
            {
                // The writer is flushed and closed even after a logged failure, so a partly
                // written file is released.
                sw.Flush();
                sw.Close();
            }
        }

        private void CenterDialog(Size size)
        {
            ThreadPool.QueueUserWorkItem(ResizeDialogCallBack, size);
        }

        private void ResizeDialogCallBack(object state)
        {
            var size = (Size)state;
            var sizeX = Size.Width;
            var sizeY = Size.Height;
            var locX = Location.X;
            var locY = Location.Y;

            const int delta = 2;
            dataGridView.Visible = false;

            while (true)
            {
                if (sizeX < size.Width)
                {
                    sizeX += delta * 2;
                    locX -= delta;
                }
                if (sizeY < size.Height)
                {
                    sizeY += delta * 2;
                }

                Size = new Size(sizeX, sizeY);
                Location = new Point(locX, locY);

                if (sizeX >= size.Width && sizeY >= size.Height)
                    break;

                Thread.Sleep(4);
            }
            
            dataGridView.Visible = true;
        }
    }
    #endregion CLMessageListDialog
}
