using System.Windows.Forms;

namespace NorsaVex.Compass.DataCollector.DataCollector.Dialog
{
    /// <summary>Asks for the name of a server to connect to (Tools menu, "new connection").</summary>
    public class NewConnection : Form
    {
        private readonly TextBox serverBox = new TextBox { Dock = DockStyle.Top };

        public NewConnection()
        {
            Text = TextRepository.Instance.GetText("NewConnectionDialog.Title");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(300, 80);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = TextRepository.Instance.GetText("Cancel"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(serverBox);
            Controls.Add(new Label { Text = TextRepository.Instance.GetText("NewConnectionDialog.Server"), Dock = DockStyle.Top });
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The server name entered.</summary>
        public string Server
        {
            get { return serverBox.Text.Trim(); }
            set { serverBox.Text = value; }
        }
    }
}
