using System;
using System.Text;
using System.Runtime.Serialization;
using System.Drawing;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// A coloured text annotation placed at a point of a plot.
    /// </summary>
    [Serializable]
    public class PlotAnnotation : ISerializable
    {
        /// <summary>
        /// Fields are only set in the constructors, so an annotation never changes once built.
        /// </summary>
        private double x;
        private double y;
        private Color color;
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotAnnotation"/> class.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="color">The color.</param>
        /// <param name="text">The text.</param>
        public PlotAnnotation(double x, double y, Color color, string text)
        {
            this.x = x;
            this.y = y;
            this.color = color;
            this.text = text;
        }

        /// <summary>
        /// Gets the X.
        /// </summary>
        /// <value>The X.</value>
        public double X
        {
            get { return x; }
        }
        /// <summary>
        /// Gets the Y.
        /// </summary>
        /// <value>The Y.</value>
        public double Y
        {
            get { return y; }
        }
        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get { return color; }
        }
        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return text; }
        }

        #region ISerializable Members

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotAnnotation"/> class.
        /// Used when serialized.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected PlotAnnotation(SerializationInfo info, StreamingContext context)
        {
            // Keys must match GetObjectData; a missing one throws during deserialization.
            x = info.GetDouble("x");
            y = info.GetDouble("y");
            color = (Color)info.GetValue("color", typeof(Color));
            text = info.GetString("text");
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Renaming any of these keys stops previously saved annotations from loading.
            info.AddValue("x", x);
            info.AddValue("y", y);
            info.AddValue("color", color);
            info.AddValue("text", text);
        }

        #endregion
    }
}
