/*
 * One report cell or parameter, holding caption, value, grid location, format and color,
 * optionally tied to a data-model parameter.
 */
using System.Drawing;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptParameter
    {
        public RptParameter() { }

        public RptParameter(CLParameterBase dataParameter)
        {
            DataParameter = dataParameter;
            // A null data parameter leaves Name, OpcUrl, Min and Max null.
            if (dataParameter != null)
            {
                Name = DataParameter.Name;
                OpcUrl = DataParameter.OPCUrl;
                Min = DataParameter.Min;
                Max = DataParameter.Max;
            }
        }

        /// <summary>
        /// Copies every property one by one, and a null source throws when its first property is
        /// read.
        /// </summary>
        public RptParameter(RptParameter source)
        {
            DataParameter = source.DataParameter;
            Caption = source.Caption;
            Value = source.Value;
            Location = source.Location;
            Format = source.Format;
            Color = source.Color;
            Name = source.Name;
            OpcUrl = source.OpcUrl;
            Min = source.Min;
            Max = source.Max;
        }

        /// <summary>
        /// Builds a new placeholder on each call. Location (-1, 0) marks it as not placed, since
        /// real cells use non-negative grid positions.
        /// </summary>
        public static RptParameter Empty
        {
            get
            {
                return new RptParameter { Location = new Point(-1, 0) };
            }
        }

        internal CLParameterBase DataParameter { get; private set; }
        public string Caption { get; set; }
        public string Value { get; set; }
        public Point Location { get; set; }
        public RptParameterFormat Format { get; set; }
        public RptParameterColor Color { get; set; }
        public string Name { get; set; }
        public string OpcUrl { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
    }
}
