namespace NorsaVex.Compass
{
    using System;

    /// <summary>
    /// Represents the command used within the MenuService and ToolbarService.
    /// </summary>
    public class Command
    {
        #region Fields

        public readonly string Caption;

        public readonly EventHandler Callback;

        #endregion
        #region Constructors

        /// <summary>
        /// Neither argument is checked, so a null caption or callback is stored as given.
        /// </summary>
        public Command(string caption, EventHandler callback)
        {
            Caption = caption;
            Callback = callback;
        }

        #endregion
    }
}
