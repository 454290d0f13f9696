namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Interface providing methods to create the layout lists.
    /// </summary>
    public interface ILayouts
    {
        #region Public Properties
        /// <summary>
        /// This member contains the list of all layouts.
        /// </summary>
        CLLayoutList Layouts { get; }
        #endregion

        #region Public Methods
        /// <summary>
        /// This member returns the dedicated SMM type layout.
        /// </summary>
        CLSMMLayout SMMLayout { get; }

        /// <summary>
        /// This member returns the dedicated property type layout.
        /// </summary>
        CLPropertyLayout PropertyLayout { get; }

        /// <summary>
        /// This member returns the dedicated view type layout.
        /// </summary>
        CLViewLayout ViewLayout { get; }
        #endregion
    }
}
