/*
 * Tests the Compass main window through the plug-in host's services, with no plug-ins loaded. Each
 * test opens an ApplicationWindow bound to a layout file and fetches services by the interface's
 * full type name. It then drives the window from the test thread, pumping its messages with
 * Application.DoEvents so that queued work takes effect before the asserts. The tests check where
 * a menu is placed and which sheet is selected, that a docked window survives a close and a
 * restart, and that timed status text set from another thread appears and is cleared. Every test
 * closes its window in a finally block.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.Plugin;
using WeifenLuo.WinFormsUI.Docking;
using TreeView = System.Windows.Forms.TreeView;
using Xunit;

namespace Compass.Tests
{
    /// <summary>The Compass main window and its plug-in host (run under Xvfb).</summary>
    public class ShellTests
    {
        /// <summary>
        /// The window is shown and its pending messages are run once, so its load work is done
        /// before the caller asks the host for services.
        /// </summary>
        private static ApplicationWindow OpenWindow(string layoutFile)
        {
            var window = new ApplicationWindow();
            window.LayoutFile = layoutFile;
            // The shell alone: the plug-ins load once per process (PluginHostTests).
            window.Host.PluginNames = string.Empty;
            window.Show();
            Application.DoEvents();
            return window;
        }

        /// <summary>
        /// Asserts that the host offers the service before casting it, so a missing service fails
        /// right here, naming the lookup, and not later in the test.
        /// </summary>
        private static T Service<T>(ApplicationWindow window) where T : class
        {
            IPluginHost host = window.Host;
            Assert.True(host.HasPluginService(typeof(T).FullName));
            return (T)host.GetPluginService(typeof(T).FullName);
        }

        [Fact]
        public void Host_serves_the_shell_menu_and_sheets()
        {
            // Path.GetTempFileName creates an empty file, and the appended .xml gives the layout a
            // separate path next to it.
            var window = OpenWindow(Path.GetTempFileName() + ".xml");
            try
            {
                var tools = new ToolStripMenuItemEx("Tools", "toolsMainMenu", 5);
                Service<IMenuService>(window).Add(new ArrayList { tools });
                Assert.Same(tools, Service<IMenuService>(window).Get("toolsMainMenu"));
                // Placed by its order, between File (0) and View (10).
                Assert.Equal(1, window.MainMenuStrip.Items.IndexOf(tools));

                var sheets = Service<IWorkSheetService>(window);
                var first = new TextBox();
                var second = new TextBox();
                sheets.AddSheet(first, "First");
                sheets.AddSheet(second, "Second");
                // Pumps messages so that adding the two sheets has taken effect before the
                // selection is read; the sheet added last is expected to be the selected one.
                Application.DoEvents();
                Assert.Same(second, sheets.GetSelectedSheetChild());
                sheets.SelectSheet(first);
                Assert.Same(first, sheets.GetSelectedSheetChild());
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void Layout_saved_on_close_is_restored_at_start()
        {
            string layout = Path.GetTempFileName() + ".xml";
            var window = OpenWindow(layout);
            var tree = new TreeView { Name = "notesTree" };
            var windows = Service<IWindowService>(window);
            var images = new ImageList();
            // One 16×16 image is added, so index 0 in the UpdateIcon call below is the only valid
            // icon index.
            images.Images.Add(new Bitmap(16, 16));
            windows.CreateWindow("Plant", new Size(200, 300), tree, images);
            windows.Dock(tree, DockStyle.Right);
            windows.UpdateIcon(tree, 0);
            // Closing the window is what writes the layout, so the file must exist afterwards.
            window.Close();
            Assert.True(File.Exists(layout));

            // The next start asks the plug-ins to recreate the saved window and docks it as saved.
            var next = new ApplicationWindow { LayoutFile = layout };
            next.Host.PluginNames = string.Empty;
            var restored = new TreeView();
            var nextWindows = Service<IWindowService>(next);
            // Subscribed before Show, because the saved layout is read when the window starts; a
            // handler added later would miss the restore request.
            nextWindows.RestoreWindow += (sender, persistName) =>
            {
                // The handler receives the saved control's name, "notesTree", and copies it onto
                // the new tree, so the assert shows which window was asked for.
                restored.Name = persistName;
                nextWindows.CreateWindow("Plant", new Size(200, 300), restored, new ImageList());
            };
            next.Show();
            Application.DoEvents();
            try
            {
                Assert.Equal("notesTree", restored.Name);
                // CreateWindow places the control inside a DockContent, which becomes its Parent;
                // DockRight matches the Dock(tree, DockStyle.Right) call made before the save.
                Assert.Equal(DockState.DockRight, ((DockContent)restored.Parent).DockState);
            }
            finally
            {
                next.Close();
                File.Delete(layout);
            }
        }
    
        [Fact]
        public void Timed_status_text_from_a_worker_thread_is_cleared()
        {
            var window = OpenWindow(Path.GetTempFileName() + ".xml");
            try
            {
                // The first item of the window's only status strip is the label the status bar
                // service writes its text into.
                var label = window.Controls.OfType<StatusStrip>().Single().Items[0];
                var worker = new Thread(() => Service<IStatusBarService>(window).ShowTextTimed("Saving", 1));
                worker.Start();
                // The text is set from the worker thread, so the UI thread has to keep running
                // messages for the label to change, first to "Saving" and then back to empty.
                Assert.True(PumpUntil(() => label.Text == "Saving"));
                Assert.True(PumpUntil(() => label.Text == string.Empty));
            }
            finally
            {
                window.Close();
            }
        }

        /// <summary>Runs the window's messages until the condition holds or the seconds have passed.</summary>
        internal static bool PumpUntil(Func<bool> condition, int seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
