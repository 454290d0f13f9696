/*
 * Defines the serializable types used to keep references in user preferences. ReferenceDisplayList
 * wraps an untyped ArrayList of entries. ReferenceDisplayInfo holds the descriptive fields shown
 * for a saved reference. ReferenceSerializable packs a scalar reference's tree node, data and
 * Y-axis settings for storage and controls its own serialization. It flattens the axis into
 * separate named values and, on restore, rebuilds the axis from the category held in its display
 * info. ReferenceDisplayList and ReferenceSerializable record the preference service's current
 * version, or 0 when there is no service.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.PlotInternals;
using ChartFX.WinForms;
using log4net;
using System.Linq;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Used to serialize a list of references
    /// </summary>
    [Serializable()]
    public class ReferenceDisplayList
    {
     /// <summary>
     /// Captured once when the list is constructed, and 0 if no preference service exists; as a
     /// field of a [Serializable] class it is stored along with the list.
     /// </summary>
     private readonly int preferenceVersion = NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService == null ? 0 : NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion;

     /// <summary>
     /// The element type depends on the caller: the map saver stores name strings and builds merged
     /// results of server/name KeyValuePairs, while the reference saver stores ReferenceDisplayInfo
     /// objects.
     /// </summary>
     private ArrayList displayList;


     public ReferenceDisplayList()
     {
         displayList = new ArrayList();
     }

     public ArrayList DisplayList
     {
         get { return displayList; }
         set { displayList = value; }
     }
    }



    /// <summary>
    /// Makes a serialized reference out of a ScalarRfeerence
    /// </summary>
    [Serializable]
    public class ReferenceSerializable : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Descriptive data for the saved list; its Category decides which Y-axis is created on
        /// restore.
        /// </summary>
        private ReferenceDisplayInfo info;
        private ITreeElement node;
        private IScalarData refData;
        private IYaxis refAxis;

        /// <summary>
        /// Construction which transforms a ScalarReference
        /// </summary>
        /// <param name="fraction">the fraction will kick off the CascadedExpansion adjustment</param>
        public ReferenceSerializable(IScalarReference reference, IScalarData fraction, string name)
        {
            info = new ReferenceDisplayInfo(name, reference);
            node = reference.ReferenceMeas;
            // Profile, valid spectrum, DUT and segment measurements, and DualTime data, are kept
            // as they are; all other data is converted through ProfileSynthesizer using the given
            // fraction.
            if (node.Id.Measurement.Type.IsProfile || node.Id.Measurement.Type.IsValidSpectrum || node.Id.Measurement.Type.IsDut || reference.ReferenceData is DualTime || node.Id.Measurement.Type.IsSegData)
            {
                refData = reference.ReferenceData;
            }
            else
            {
                var ps = new ProfileSynthesizer(fraction, 400);
                ps.AddMeasurement(reference.ReferenceData, reference.ReferenceData);
                // The synthesized profile is looked up in ProfileList using the original data as
                // the key, then cast to IScalarData.
                refData = (IScalarData)ps.ProfileList[reference.ReferenceData];
            }

            // The axis object is held by reference; when serializing, only its individual settings
            // are written.
            refAxis = reference.ReferenceSettings;
        }


        /// <summary>
        /// returns a buildt ScalarReference
        /// </summary>
        public IScalarReference SavedReference
        {
            // Every read builds a new ScalarRefence over the same node, data and axis objects.
            get { return new ScalarRefence(node, refData, refAxis); }
        }

        /// <summary>
        /// The info of the list you get on the screen
        /// </summary>
        public ReferenceDisplayInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Saves the object
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The version comes from the preferenceVersion property, so it is the service's
            // current version at save time. The key names written here must match those read by
            // the restoring constructor.
            info.AddValue("preferenceVersion", preferenceVersion);
            info.AddValue("info", this.info);
            info.AddValue("node", node);
            info.AddValue("refData", refData);
            // The axis is not written as an object: each setting gets its own key and is applied
            // to a freshly created axis on restore.
            info.AddValue("log", refAxis.Log);
            info.AddValue("min", refAxis.Size.Min);
            info.AddValue("max", refAxis.Size.Max);
            // The value written under this key is UnitTextExtended, while the restoring
            // constructor assigns it to UnitText.
            info.AddValue("unittext", refAxis.UnitTextExtended);
            info.AddValue("labelscaling", refAxis.LabelScaling);
            info.AddValue("labelvalue", refAxis.LabelValue);
            info.AddValue("preferedchartyaxis", refAxis.PreferedChartYaxis);
            info.AddValue("displaynumber", refAxis.DisplayNumber);
        }

        /// <summary>
        /// Restoring the object (should the preference version change, code must be added to stay backward compatible)
        /// </summary>
        protected ReferenceSerializable(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        {
            // The SerializationInfo parameter shadows the info field, hence this.info. The field
            // must be restored first because creating the axis below reads Info.Category.
            this.info = (ReferenceDisplayInfo)info.GetValue("info", typeof(ReferenceDisplayInfo));
            node = (ITreeElement)info.GetValue("node", typeof(ITreeElement));
            refData = (IScalarData)info.GetValue("refData", typeof(IScalarData));

            // A new Y-axis is created for the saved category and then given each stored setting;
            // the stored preferenceVersion is not read back.
            refAxis = Axis.CreateYaxis(Info.Category);
            refAxis.Log = info.GetBoolean("log");
            refAxis.Size = new ScaleSize(info.GetDouble("min"), info.GetDouble("max"));
            refAxis.UnitText = info.GetString("unittext");
            refAxis.LabelScaling = info.GetDouble("labelscaling");
            refAxis.LabelValue = info.GetDouble("labelvalue");
            refAxis.PreferedChartYaxis = info.GetInt32("preferedchartyaxis");
            refAxis.DisplayNumber = info.GetInt32("displaynumber");
        }

        /// <summary>
        /// Unlike the field in ReferenceDisplayList, this is computed on every read, giving 0 when
        /// the preference service is null.
        /// </summary>
        private int preferenceVersion
        {
            get { return NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService == null ? 0 : NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion; }
        }
    }

    /// <summary>
    /// The serialized  data of the saved list.
    /// </summary>
    [Serializable]
    public class ReferenceDisplayInfo
    {
        private string referencename;
        private DateTime savedate;

        private string database;
        private string nodename;
        private string measname;
        private string machinestate;
        private string unitstring;
        private MeasurementType.CategoryEnum category;
        /// <summary>
        /// Not serialized, so a restored entry has a null server until a loader sets it, as
        /// ReferenceSaver.LoadDisplayList does.
        /// </summary>
        [NonSerialized]
        private string server;


        /// <summary>
        /// A referencename information
        /// </summary>
        public ReferenceDisplayInfo(string name, IScalarReference reference)
        {
            Referencename = name;
            // Stamped with the local time at which the info is built.
            savedate = DateTime.Now;
            // Taken from the measurement's Id, but kept only in memory because the field is not
            // serialized.
            server = reference.ReferenceMeas.Id.Server;
            DatabaseString = reference.ReferenceMeas.Id.Database;
            NodenameString = reference.ReferenceMeas.Id.NodeName;
            MeasnameString = reference.ReferenceMeas.NameInTree;
            // MeasName holds the enum form of the measurement, while MeasnameString holds its name
            // as shown in the tree.
            MeasName = reference.ReferenceMeas.Id.Measurement.Type.MeasNameEnum;
            MachinestateString = reference.ReferenceMeas.Id.MachineStateName.ToString();
            // Category comes from the reference settings' measurement and is later used to rebuild
            // the Y-axis when a ReferenceSerializable is restored.
            Category = reference.ReferenceSettings.Meas.Category;
            if (Category == MeasurementType.CategoryEnum.SpectrumTranslation)
            {

                UnitString = reference.ReferenceSettings.Units.UnitExtended;  
            }
            else
            {
                UnitString = reference.ReferenceSettings.Units.UnitExtended;
            }
        }


        public string Referencename
        {
            get { return referencename; }
            set { referencename = value; }
        }

        public MeasName MeasName { get; set; }

        public DateTime Savedate
        {
            get { return savedate; }
            set { savedate = value; }
        }

        public string DatabaseString
        {
            get { return database; }
            set { database = value; }
        }

        public string NodenameString
        {
            get { return nodename; }
            set { nodename = value; }
        }

        public string MeasnameString
        {
            get { return measname; }
            set { measname = value; }
        }

        public string MachinestateString
        {
            get { return machinestate; }
            set { machinestate = value; }
        }

        public string UnitString
        {
            get { return unitstring; }
            set { unitstring = value; }
        }

        public MeasurementType.CategoryEnum Category
        {
            get { return category; }
            set { category = value; }
        }

        public string Server
        {
            get { return server; }
            set { server = value; }
        }
    }
}
