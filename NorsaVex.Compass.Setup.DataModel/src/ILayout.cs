using System.Drawing;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Core Layout information interface.
    /// </summary>
    public interface ILayout
    {
        #region Public Properties
        /// <summary>
        /// This member defines the caption of the layout item.
        /// </summary>
        string Caption
        {
            // The caption is only text; where it is drawn is set by CaptionVisible below.
            get;
            set;
        }

        /// <summary>
        /// This member defines the location of the layout item.
        /// </summary>
		Point GridLocation
        {
            // Point is a value type, so the getter hands back a copy. Changing X or Y on that copy
            // does not compile, so assign a whole new Point to move the item.
            get;
            set;
        }

        /// <summary>
        /// This member defines the size of the layout item.
        /// </summary>
		Size GridSize
        {
            // Size is a value type too. Assign a whole new Size rather than trying to change Width
            // or Height on the returned value.
            get;
            set;
        }

        /// <summary>
        /// This member defines the caption foreground colour of the layout item.
        /// </summary>
		Color CaptionForeColor
        {
            get;
            set;
        }

        /// <summary>
        /// This member defines the caption background colour of the layout item.
        /// </summary>
		Color CaptionBackColor
        {
            get;
            set;
        }

        /// <summary>
        /// This member defines the caption alignment of the layout item.
        /// </summary>
        ECaptionAlignment CaptionVisible
        {
            // Despite its name, this property holds an ECaptionAlignment, not a bool. Set it to a
            // member of that enumeration.
            get;
            set;
        }

        /// <summary>
        /// This member defines whether the value of the layout item is enabled.
        /// </summary>
        bool ValueEnabled
        {
            // This flag covers only the value part of the item. The caption settings above are
            // separate from it.
            get;
            set;
        }
        #endregion
    }
}
