// Stand-in for the trace viewer SimpList.exe (not in this repository), which the CMM control panel
// starts beside itself with the CMM's log file: shows the file's lines, read-only.
using System;
using System.IO;
using System.Windows.Forms;

namespace SimpList
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : string.Empty;
            string text;
            try
            {
                // The CMM keeps writing the log: read it without locking it.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    text = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                text = e.Message;
            }
            // One item a line, added at once: a TextBox with a log of some minutes (a megabyte) takes minutes under Mono.
            var box = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };
            box.BeginUpdate();
            box.Items.AddRange(text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
            box.EndUpdate();
            var form = new Form { Text = Path.GetFileName(file) + " - SimpList", Width = 900, Height = 600 };
            form.Controls.Add(box);
            Application.Run(form);
        }
    }
}
