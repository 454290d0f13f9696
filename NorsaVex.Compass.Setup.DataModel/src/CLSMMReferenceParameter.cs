/*
 * A path reference whose stored path is built by walking the owner chain up to the enclosing
 * CLSMM. Names set through Val are looked up within the Module, not the whole Root.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeNameAttribute("CLSMMReferenceParameter")]
    public class CLSMMReferenceParameter : CLPathReferenceParameter
    {
        #region Construction
        #endregion Construction

        #region IMember Member
        override public string GetXmlName()
        {
            return "SMMReferenceParameter";
        }
        #endregion IMember Member
        #region Properties
        #endregion Properties

        #region  CLPathReferenceParameter methods and properties

        protected override string GetReferencePath(CLElementBase elem)
        {
            string refPath = string.Empty;
            while (elem != null)
            {
                if (elem is CLSMM)
                {
                    refPath = "@S" + refPath;
                    break;
                }
                if (elem is CLPrimaryMeasurement)
                    refPath = String.Format(@"\=8\={0}{1}", elem.Index + 1, refPath);
                else if (elem is CLMachineState)
                    refPath = String.Format(@"\={0}{1}", elem.Index + 0, refPath);
                else
                    refPath = String.Format(@"\={0}{1}", elem.Index + 1, refPath);
                elem = elem.Owner as CLElementBase;
            }
            return refPath;
        }

        /// <summary>
        /// Find a NamedElement by his name when set Val and resolve Reference separately
        /// </summary>
        public override string Val
        {
            set
            {
                if (_Reference != null && _Val == value)
                    return;

                _Val = value;
                _ErrorCode = EParameterErrors.NoError;
                if (String.IsNullOrEmpty(_Val))
                {
                    Reference = null;
                }
                else if (Module != null)
                {
                    Reference = Module.FindNodeByName(_Val);
                    if (Reference == null)
                    {
                        _ErrorCode = EParameterErrors.ReferencePathError;
                    }
                }
                else if (Reference == null)
                {
                    _ErrorCode = EParameterErrors.ReferencePathError;
                }
            }
        }
        #endregion  CLPathReferenceParameter methods and properties
    }
}
