/*
 * Contract for a child panel hosted in a container window: it reports size changes, accepts select
 * and maximize handlers, gives a default size and title, and can suspend or resume its layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.Compass
{
    public interface IContainerChild
    {
        event EventHandler ChildSizeChanged;

        void InitEvents(EventHandler select, EventHandler maximize);

        Size GetDefaultSize();

        string Title { get; set; }

        bool CloseVisible { get; }

        bool MaximizeVisible { get; }

        bool Locked { get; }

        bool Shouldserialize { get; }

        void DisplayDocuWindow(object content, Panel docuPanel, Plugin.IWindowService windowService);

        void SuspendResumeLayout(bool suspend);
    }
}
