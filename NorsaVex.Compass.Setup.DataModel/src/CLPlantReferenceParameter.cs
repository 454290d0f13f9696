/*
 * A path reference to an element that is found under Root, either by name, by database id or by
 * LocalKey. The Val setter looks up names, and GetDBValue and SetDBValue exchange the element's
 * NodeId as a string, with "0" meaning no reference. A parameter named ControllingSM is handled
 * specially: the found state machine is given to the owning machine instead of being stored in
 * Reference.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeNameAttribute("CLPlantReferenceParameter")]
    public class CLPlantReferenceParameter : CLPathReferenceParameter
    {
        #region Construction
        #endregion Construction

        #region IMember Member
        override public string GetXmlName()
        {
            return "PlantReferenceParameter";
        }
        #endregion IMember Member
        #region Properties
        #endregion Properties

        #region  CLPathReferenceParameter methods and properties

        protected override string GetReferencePath(CLElementBase elem)
        {
            // Reads _Reference rather than elem. Both callers in the base class pass _Reference,
            // so the two agree there.
            if (_Reference != null)
                return _Reference.LocalKey;
            else
                return string.Empty;
        }

        /// <summary>
        /// Find a NamedElement by his name when set Val and resolve Reference separately
        /// </summary>
        public override string Val
        {
            set
            {
                // Skips only when the reference is already resolved and the text is unchanged. An
                // unresolved name that is set again is looked up again.
                if (_Reference != null && _Val == value)
                    return;

                _Val = value;
                // The error is reset before each lookup. An unknown name sets ReferencePathError,
                // while a missing Root only logs a warning and leaves Reference as it was.
                _ErrorCode = EParameterErrors.NoError;
                if (String.IsNullOrEmpty(_Val))
                {
                    Reference = null;
                }
                else if (Root != null)
                {
                    Reference = Root.FindNodeByName(_Val);
                    if (Reference == null)
                    {
                        _ErrorCode = EParameterErrors.ReferencePathError;
                    }
                }
                else
                {
                    Logger.Warn("Val setter error");
                }
            }
        }
        #endregion  CLPathReferenceParameter methods and properties

        #region Format Database values
        override public string GetDBValue()
        {
            if (_Reference != null)
                return _Reference.NodeId.ToString();
            else
                return "0";
        }

        override public void SetDBValue(string dbValue)
        {
            // "0" clears the reference and counts as a valid, empty value.
            if (dbValue == "0")
            {
                Reference = null;
                _ErrorCode = EParameterErrors.NoError;
                return;
            }

            // If the text does not convert, id stays -1 and the lookup below still runs with it.
            int id = -1;
            try
            {
                id = Convert.ToInt32(dbValue);
            }
            catch (Exception)
            {
                Logger.Warn("SetDBValue conversion error");
            }

            if (Root != null)
            {
                CLElementBase e = Root.FindNodeById(id);
                // For ControllingSM, a found CLSMM is marked CVM-compatible and its machine state
                // setup is refreshed. The owning machine's ControllingSm is then set, to null when
                // the element is not a CLSMM.
                if (Name == "ControllingSM")
                {
                    CLSMM sm = e as CLSMM;
                    if (null != sm)
                    {
                        sm.IsCvmCompatible = true;
                        sm.UpdateMachineStateSetup();
                    }
                    (Owner as CLMachine).ControllingSm = sm;
                }
                else
                {
                    Reference = e;
                }
            }
            // Any case that leaves Reference null, such as an unknown id or a missing Root, ends
            // with ReferencePathError.
            if (Reference == null)
            {
                _ErrorCode = EParameterErrors.ReferencePathError;
            }
        }
        #endregion Format Database values
    }
}
