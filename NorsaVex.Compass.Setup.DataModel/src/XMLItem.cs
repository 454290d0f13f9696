/*
 * Connects the XML layer to the data model. CLXmlNodeNameAttribute attaches an XML node name to a
 * class or field and looks it up by reflection. CLXmlSetup is the XmlSerializer root, whose single
 * Item takes its XL type from the child element's name. Its static CreateElement overloads turn a
 * file path or XmlDocument into an XL object through CLLayoutFileProvider. They then pick the
 * model class matching that object's exact type and let the new object fill itself through
 * ReadFromXmlClass.
 */
#region
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System.Xml.Serialization;
#endregion

namespace NorsaVex.Compass.Setup.DataModel
{
    #region	XMLSetup
    /// <summary>
    /// Allowed on classes and fields, and only once per target, because AllowMultiple keeps its
    /// default of false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class CLXmlNodeNameAttribute : Attribute
    {
        private string _XmlName;

        public CLXmlNodeNameAttribute(string nodeName)
            : base()
        {
            _XmlName = nodeName;
        }

        public string XmlName
        {
            get { return _XmlName; }
        }

        /// <summary>
        /// Returns null when the type carries no attribute. Attribute.GetCustomAttribute searches
        /// base classes here, so a subclass without its own attribute reports its parent's name.
        /// </summary>
        public static string GetXmlName(Type type)
        {
            Attribute attribute = GetCustomAttribute(type, typeof(CLXmlNodeNameAttribute));
            if (null == attribute)
            {
                return null;
            }
            return (attribute as CLXmlNodeNameAttribute).XmlName;
        }

        /// <summary>
        /// Same lookup on the runtime type of owner. A null owner returns null.
        /// </summary>
        public static string GetXmlName(object owner)
        {
            if (null == owner)
            {
                return null;
            }
            Attribute attribute = GetCustomAttribute(owner.GetType(), typeof(CLXmlNodeNameAttribute));
            if (null == attribute)
            {
                return null;
            }
            return (attribute as CLXmlNodeNameAttribute).XmlName;
        }

        /// <summary>
        /// Looks only at non-public instance fields, so a public field, a property, or a field
        /// without the attribute gives null. With these flags Type.GetField also does not find
        /// private fields declared in a base class.
        /// </summary>
        public static string GetXmlName(object owner, string memberName)
        {
            if (null == owner)
            {
                return null;
            }
            FieldInfo fi = owner.GetType().GetField(memberName, BindingFlags.NonPublic | BindingFlags.Instance);
            if ((null != fi) && (memberName == fi.Name))
            {
                Attribute attribute = GetCustomAttribute(fi, typeof(CLXmlNodeNameAttribute));
                if (null == attribute)
                {
                    return null;
                }
                return (attribute as CLXmlNodeNameAttribute).XmlName;
            }
            return null;
        }

    }

    [XmlRoot("Compass6000Setup", Namespace = "", IsNullable = false)]
    public class CLXmlSetup : XLElementBase
    {
        /// <summary>
        /// Each XmlElement maps an element name to the XL type created for Item, and only one child
        /// element is held. XLMeasurement, XLComplexParameter, XLParameterBase and XLLayoutBase are
        /// listed here but have no branch in CreateElement, so they reach its unknown-type
        /// exception.
        /// </summary>
        [XmlElement("Plant", typeof(XLPlant))]
        [XmlElement("VC6000", typeof(XLVC6000))]
        [XmlElement("SMM", typeof(XLSMM))]
        [XmlElement("ResourceGroup", typeof(XLResourceGroup))]
        [XmlElement("Vim", typeof(XLVim))]
        [XmlElement("ImexNode", typeof(XLImexNode))]
        [XmlElement("Channel", typeof(XLChannel))]
        [XmlElement("Measurement", typeof(XLMeasurement))]
        [XmlElement("PrimaryMeasurement", typeof(XLPrimaryMeasurement))]
        [XmlElement("AdaptedMeasurement", typeof(XLAdaptedMeasurement))]
        [XmlElement("CMM", typeof(XLCMM))]
        [XmlElement("MachineGroup", typeof(XLMachineGroup))]
        [XmlElement("Machine", typeof(XLMachine))]
        [XmlElement("MachineStateSetup", typeof(XLMachineStateSetup))]
        [XmlElement("ControllingMeasurement", typeof(XLControllingMeasurement))]
        [XmlElement("MachineStateLimit", typeof(XLMachineStateLimit))]
        [XmlElement("BooleanParameter", typeof(XLBooleanParameter))]
        [XmlElement("CommentParameter", typeof(XLCommentParameter))]
        [XmlElement("ComplexParameter", typeof(XLComplexParameter))]
        [XmlElement("ExpressionParameter", typeof(XLExpressionParameter))]
        [XmlElement("DoubleParameter", typeof(XLDoubleParameter))]
        [XmlElement("FormulaParameter", typeof(XLFormulaParameter))]
        [XmlElement("IntegerParameter", typeof(XLIntegerParameter))]
        [XmlElement("LookupParameter", typeof(XLLookupParameter))]
        [XmlElement("CheckboxParameter", typeof(XLCheckboxParameter))]
        [XmlElement("PhysicalParameter", typeof(XLPhysicalParameter))]
        [XmlElement("ParameterBase", typeof(XLParameterBase))]
        [XmlElement("ReferenceParameter", typeof(XLReferenceParameter))]
        [XmlElement("IndexReferenceParameter", typeof(XLIndexReferenceParameter))]
        [XmlElement("SMMReferenceParameter", typeof(XLSMMReferenceParameter))]
        [XmlElement("ChannelTaskReferenceParameter", typeof(XLChannelTaskReferenceParameter))]
        [XmlElement("MachineReferenceParameter", typeof(XLMachineReferenceParameter))]
        [XmlElement("PlantReferenceParameter", typeof(XLPlantReferenceParameter))]
        [XmlElement("StringParameter", typeof(XLStringParameter))]
        [XmlElement("ValuePairParameter", typeof(XLValuePairParameter))]
        [XmlElement("SMMLayout", typeof(XLSMMLayout))]
        [XmlElement("PropertyLayout", typeof(XLPropertyLayout))]
        [XmlElement("ViewLayout", typeof(XLViewLayout))]
        [XmlElement("LayoutBase", typeof(XLLayoutBase))]
        public XLSetupBase Item;

        /// <summary>
        /// Serialized as an attribute on the Compass6000Setup root element.
        /// </summary>
        [XmlAttribute()]
        public string Version;

        /// <summary>
        /// Reads the file through CLLayoutFileProvider and builds the model object. Any exception
        /// on the way, including an unknown XL type, is shown in a message box and the method
        /// returns null. Callers must therefore expect null rather than an exception.
        /// </summary>
        public static IMember CreateElement(string path)
        {
            try
            {
                XmlDocument xmlDocument = CLLayoutFileProvider.Instance.ReadLayoutFile(path);
                return CreateElement(xmlDocument);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Exception beim Einlesen von {0}. Message: {1}", path, ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Unlike the path overload, this one catches nothing, so conversion and unknown-type
        /// exceptions reach the caller.
        /// </summary>
        public static IMember CreateElement(XmlDocument xmlDocument)
        {
            return CreateElement(CLLayoutFileProvider.Instance.ReadLayoutFile(xmlDocument));
        }
        /// <summary>
        /// Chooses the model class by exact type equality, so a subclass of a listed XL type is not
        /// matched and hits the unknown-type exception at the end. XLBusinessRuleRef and
        /// XLSetupRuleRef both produce a CLSetupRule.
        /// </summary>
        public static IMember CreateElement(XLSetupBase xmlObject)
        {
            IMember result = null;
            Type type = xmlObject.GetType();
            if (type == typeof(XLPlant))
            {
                result = new CLPlant(false);
            }
            else if (type == typeof(XLOPCServer))
            {
                result = new CLOPCServer();
            }
            else if (type == typeof(XLVC6000))
            {
                result = new CLVC6000();
            }
            else if (type == typeof(XLSMM))
            {
                result = new CLSMM();
            }
            else if (type == typeof(XLResourceGroup))
            {
                result = new CLResourceGroup();
            }
            else if (type == typeof(XLVim))
            {
                result = new CLVim();
            }
            else if (type == typeof(XLImexNode))
            {
                result = new CLImexNode();
            }
            else if (type == typeof(XLChannel))
            {
                result = new CLChannel();
            }
            else if (type == typeof(XLPrimaryMeasurement))
            {
                result = new CLPrimaryMeasurement();
            }
            else if (type == typeof(XLMachineState))
            {
                result = new CLMachineState();
            }
            else if (type == typeof(XLAdaptedMeasurement))
            {
                result = new CLAdaptedMeasurement();
            }
            else if (type == typeof(XLCMM))
            {
                result = new CLCMM();
            }
            else if (type == typeof(XLMachineGroup))
            {
                result = new CLMachineGroup();
            }
            else if (type == typeof(XLMachine))
            {
                result = new CLMachine();
            }
            else if (type == typeof(XLMachineStateSetup))
            {
                result = new CLMachineStateSetup();
            }
            else if (type == typeof(XLControllingMeasurement))
            {
                result = new CLControllingMeasurement();
            }
            else if (type == typeof(XLMachineStateLimit))
            {
                result = new CLMachineStateLimit();
            }
            else if (type == typeof(XLPhysicalParameter))
            {
                result = new CLPhysicalParameter();
            }
            else if (type == typeof(XLValuePairParameter))
            {
                result = new CLValuePairParameter();
            }
            else if (type == typeof(XLCheckboxParameter))
            {
                result = new CLCheckboxParameter();
            }
            else if (type == typeof(XLBooleanParameter))
            {
                result = new CLBooleanParameter();
            }
            else if (type == typeof(XLCommentParameter))
            {
                result = new CLCommentParameter();
            }
            else if (type == typeof(XLDoubleParameter))
            {
                result = new CLDoubleParameter();
            }
            else if (type == typeof(XLExpressionParameter))
            {
                result = new CLExpressionParameter();
            }
            else if (type == typeof(XLFormulaParameter))
            {
                result = new CLFormulaParameter();
            }
            else if (type == typeof(XLIntegerParameter))
            {
                result = new CLIntegerParameter();
            }
            else if (type == typeof(XLLookupParameter))
            {
                result = new CLLookupParameter();
            }
            else if (type == typeof(XLReferenceParameter))
            {
                // The plain reference type is resolved further from the referenced element type. A
                // null from CreateReferenceParameter skips ReadFromXmlClass and is returned as
                // null.
                if (xmlObject is XLParameterBase)
                {
                    result = CreateReferenceParameter(xmlObject as XLParameterBase);
                }
            }
            else if (type == typeof(XLSMMReferenceParameter))
            {
                result = new CLSMMReferenceParameter();
            }
            else if (type == typeof(XLMachineReferenceParameter))
            {
                result = new CLMachineReferenceParameter();
            }
            else if (type == typeof(XLPlantReferenceParameter))
            {
                result = new CLPlantReferenceParameter();
            }
            else if (type == typeof(XLChannelTaskReferenceParameter))
            {
                result = new CLChannelTaskReferenceParameter();
            }
            else if (type == typeof(XLIndexReferenceParameter))
            {
                result = new CLIndexReferenceParameter();
            }
            else if (type == typeof(XLStringParameter))
            {
                result = new CLStringParameter();
            }
            else if (type == typeof(XLSMMLayout))
            {
                result = new CLSMMLayout();
            }
            else if (type == typeof(XLPropertyLayout))
            {
                result = new CLPropertyLayout();
            }
            else if (type == typeof(XLViewLayout))
            {
                result = new CLViewLayout();
            }
            else if (type == typeof(XLBusinessRuleRef))
            {
                result = new CLSetupRule();
            }
            else if (type == typeof(XLSetupRuleRef))
            {
                result = new CLSetupRule();
            }
            else
            {
                throw new Exception("Unknown type: " + type);
            }
            if (null != result)
            {
                result.ReadFromXmlClass(xmlObject);
                // Application.DoEvents processes pending window messages between elements, which
                // keeps the UI responsive during long loads. The current cursor is saved before
                // and restored after, so the caller's cursor is kept even if message processing
                // changed it.
                System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursor.Current;
                System.Windows.Forms.Application.DoEvents();
                System.Windows.Forms.Cursor.Current = cursor;
            }
            return result;
        }

        /// <summary>
        /// Picks the reference parameter class from CheckedValue.Reference.Type. A missing
        /// CheckedValue or Reference returns null. A type with no case throws ApplicationException,
        /// which the path overload of CreateElement turns into a message box.
        /// </summary>
        static private IMember CreateReferenceParameter(XLParameterBase xlpb)
        {
            if ((null == xlpb.CheckedValue) || (null == xlpb.CheckedValue.Reference))
            {
                return null;
            }

            switch (xlpb.CheckedValue.Reference.Type)
            {
                case XTElementReferenceType.Complex:
                case XTElementReferenceType.TaskResource:
                case XTElementReferenceType.MachineState:
                case XTElementReferenceType.RuleLookUp:
                    return new CLIndexReferenceParameter();

                case XTElementReferenceType.MachineStateSource:
                    return new CLMachineStateSourceReferenceParameter();

                case XTElementReferenceType.ChannelTask:
                case XTElementReferenceType.ConnectionPoint:
                case XTElementReferenceType.ChannelTaskOutput:
                    return new CLChannelTaskReferenceParameter();

                // Resource and MachineStateSetupElement both produce an SMM reference parameter,
                // while Machine and MachineSetupElement share the machine reference parameter.
                case XTElementReferenceType.Resource:
                    return new CLSMMReferenceParameter();
                case XTElementReferenceType.MachineStateSetupElement:
                    return new CLSMMReferenceParameter();
                case XTElementReferenceType.Machine:
                case XTElementReferenceType.MachineSetupElement:
                    return new CLMachineReferenceParameter();
                case XTElementReferenceType.Plant:
                    return new CLPlantReferenceParameter();
                default:
                    throw new ApplicationException(
                        "Unknown enum for XTElementReferenceType: " + xlpb.CheckedValue.Reference.Type);
            }
        }

    }
    #endregion



}
