/*
 * Provides the OK and Cancel buttons for dialogs, captioned from KResManager resources. After
 * every resize it pins both buttons to the right edge and centres them vertically. The buttons
 * stay public fields, so dialogs can reach them directly as well as through the two Enabled
 * properties.
 */
using System.Drawing;
using System.Windows.Forms;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// The OK / Cancel line at the bottom of the dialogs. OK closes its form with DialogResult.OK
  /// (a handler on btnOK may set another result), Cancel with DialogResult.Cancel.
  /// </summary>
  public class ButtonLine : UserControl
  {
    public Button btnOK;
    public Button btnCancel;

    public ButtonLine()
    {
      btnOK = new Button();
      btnCancel = new Button();
      SuspendLayout();
      btnOK.Name = "btnOK";
      btnOK.Size = new Size(75, 23);
      btnOK.DialogResult = DialogResult.OK;
      btnOK.Text = KResManager.GetResString("BTN_OK");
      btnOK.TabIndex = 0;
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new Size(75, 23);
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.Text = KResManager.GetResString("BTN_CANCEL");
      btnCancel.TabIndex = 1;
      Controls.Add(btnOK);
      Controls.Add(btnCancel);
      Name = "ButtonLine";
      Size = new Size(300, 40);
      ResumeLayout(false);
      // Places the buttons once for the starting 300 by 40 size; OnResize repositions them after
      // that.
      PlaceButtons();
    }

    public bool OKButtonEnabled
    {
      get { return btnOK.Enabled; }
      set { btnOK.Enabled = value; }
    }

    public bool CancelButtonEnabled
    {
      get { return btnCancel.Enabled; }
      set { btnCancel.Enabled = value; }
    }

    protected override void OnResize(System.EventArgs e)
    {
      base.OnResize(e);
      PlaceButtons();
    }

    private void PlaceButtons()
    {
      // Cancel sits 8 pixels from the right edge, with OK 6 pixels to its left. For example, at
      // 300 by 40 with 75 by 23 buttons, top = 17 / 2 = 8, Cancel x = 300 - 75 - 8 = 217 and OK x
      // = 217 - 75 - 6 = 136.
      int top = (Height - btnOK.Height) / 2;
      btnCancel.Location = new Point(Width - btnCancel.Width - 8, top);
      btnOK.Location = new Point(btnCancel.Left - btnOK.Width - 6, top);
    }
  }
}
