/*
 * Holds the display scale settings of a safety object in two forms: the older class keeps manual
 * and automatic ranges plus a bool selecting automatic mode, and the V2 class adds a separate
 * DisplaySettings range and replaces the bool with a three-valued Mode. V2 controls its own
 * serialization, writing and reading the same five named values, so both sides must stay in step.
 */
using System;
using System.Runtime.Serialization;
namespace NorsaVex.Compass.DataModel
{
	[Serializable]
	public class SafetyObjectData
	{
		public ScaleSizeF Manual;
		public ScaleSizeF Auto;
		public bool Automatic;
		public ScaleSizeF DisplayScale;		// used in case of plain arrays

		/// <summary>
		/// Copies each range into a new ScaleSizeF; DisplayScale is left at its default here.
		/// </summary>
		public SafetyObjectData( ScaleSizeF man, ScaleSizeF auto, bool mode)
		{
			this.Manual    = new ScaleSizeF( man.Min, man.Max );
			this.Auto      = new ScaleSizeF( auto.Min, auto.Max );
			this.Automatic = mode;
		}

        public SafetyObjectData()
        {

        }
    }
    /// <summary>
    /// class that extends SafetyObjectData
    /// new manule mode DisplaySettings added as fourth setting
    /// in SafetyObjectData, DisplaySettings are covered by Auto setting 
    /// </summary>
    [Serializable()]
    public class SafetyObjectDataV2 : ISerializable
    {
        public enum Mode
        {
            Man,
            Auto,
            DispSet
        };

        public ScaleSizeF Manual;
		public ScaleSizeF Auto;
        public ScaleSizeF DisplaySettings;
		public ScaleSizeF DisplayScale;		// used in case of plain arrays
        public Mode VisMode;

        /// <summary>
        /// Defaults the visible mode to Auto when no mode is given.
        /// </summary>
        public SafetyObjectDataV2(ScaleSizeF man, ScaleSizeF auto, ScaleSizeF dispset) : this(man, auto, dispset, Mode.Auto)
        {
        }
        public SafetyObjectDataV2( ScaleSizeF man, ScaleSizeF auto, ScaleSizeF dispset, Mode vismode)
		{
			this.Manual    = new ScaleSizeF( man.Min, man.Max );
			this.Auto      = new ScaleSizeF( auto.Min, auto.Max );
            this.DisplaySettings = new ScaleSizeF(dispset.Min, dispset.Max);
            this.VisMode = vismode;
		}

        public SafetyObjectDataV2()
        {

        }

        #region deserialization methods
		/// <summary>
		/// Serialization Constructor
		/// </summary>
		protected SafetyObjectDataV2( SerializationInfo info, StreamingContext context )
		{
			// Each key must match a name written in GetObjectData; a missing key makes GetValue
			// throw a SerializationException.
			this.Manual		    = (ScaleSizeF)info.GetValue( "Manual", typeof( ScaleSizeF ) );
			this.Auto		    = (ScaleSizeF)info.GetValue( "Auto", typeof( ScaleSizeF ) );
			this.DisplaySettings= (ScaleSizeF)info.GetValue( "DisplaySettings", typeof( ScaleSizeF ) );
			this.DisplayScale   = (ScaleSizeF)info.GetValue( "DisplayScale", typeof( ScaleSizeF ) );
            this.VisMode        = (Mode)info.GetValue("VisMode", typeof(Mode));
		}

		/// <summary>
		/// Serialization method
		/// </summary>
		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Writes the five fields under fixed names that the serialization constructor reads
			// back, so renaming one breaks reading data stored under the old name.
			info.AddValue( "Manual", this.Manual );
			info.AddValue( "Auto", this.Auto );
			info.AddValue( "DisplaySettings", this.DisplaySettings );
			info.AddValue( "DisplayScale", this.DisplayScale );
			info.AddValue( "VisMode", this.VisMode );
		}
        #endregion deserialization methods
    }

}
