/*
 * Button that carries one arbitrary object in its public Data field for the code that handles its
 * events.
 */
using System.Windows.Forms;

namespace NorsaVex.CMM.ControlPanel.Performance.Controls
{
    public class ButtonEx : System.Windows.Forms.Button
    {
        public object Data;

        public ButtonEx()
        {
        }
    }
}
