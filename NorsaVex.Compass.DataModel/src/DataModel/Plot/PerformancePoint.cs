using System;
using System.Collections;
using System.Drawing;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Serialization-class for the Performance-Map.
    /// </summary>
    /// <remarks>
    /// The attribut Serializable has been used to enable serialization with binaryFormatter.
    /// It means that all properties only should implement basic types.
    /// </remarks>
    [Serializable] 
    public class PerformanceBackgroundMap
    {
#pragma warning disable 1591
        public string Name;
        /// <summary>
        /// Untyped list, so readers must cast each item themselves.
        /// </summary>
        public ArrayList Background = new ArrayList();

        public bool Passive;
        public string Server;
#pragma warning restore 1591
    }

    /// <summary>
    /// Serialization-class for the Performance-Map.
    /// </summary>
    /// <remarks>
    /// The attribut Serializable has been used to enable serialization with binaryFormatter.
    /// It means that all properties only should implement basic types.
    /// </remarks>
    [Serializable] 
    public class BackgroundArea
    {
#pragma warning disable 1591
        /// <summary>
        /// A colour string in the form read by ColorObject.GetColor.
        /// </summary>
        public string BackgroundColor;
        public int Transparency;
        public ArrayList Points = new ArrayList();
#pragma warning restore 1591
    }

    /// <summary>
    /// Wrapper class for Color.
    /// </summary>
    /// <remarks>
    /// This class is only needed because the Color is not serializable.
    /// </remarks>
    public class ColorObject
    {
        /// <summary>
        /// Both fields are fixed at construction; name is kept so ToString returns the exact input.
        /// </summary>
        private readonly Color color;
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorObject"/> class.
        /// </summary>
        /// <param name="colorString">The color string.</param>
        public ColorObject(string colorString)
        {
            name = colorString;
            color = GetColor(colorString);
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="colorString">The color string.</param>
        /// <returns></returns>
        public static Color GetColor(string colorString)
        {
            // Only the part after the first '.' is matched, without regard to case, e.g.
            // "Color.Red" gives "red". Without a dot "none" is looked up.
            string[] test = colorString.Split(new char[] {'.'});
            string strColor = test.Length > 1 ? test[1] : "none";
            strColor = strColor.Trim().ToLower();

            CompassColor cc = new CompassColor();

            // GetProperties returns public static and instance properties alike. When nothing
            // matches, the result is CompassColor.Green.
            foreach (System.Reflection.PropertyInfo pi in cc.GetType().GetProperties())
            {
                if (pi.Name.ToLower() == strColor)
                    return (Color)pi.GetValue(cc, null);
            }
            return CompassColor.Green;
        }

        /// <summary>
        /// Returns the color as string
        /// Used when serialized
        /// <see cref="IUserSetup.Serialize"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the original string, so it goes back through GetColor to the same colour.
            return name;
        }
    }
}
