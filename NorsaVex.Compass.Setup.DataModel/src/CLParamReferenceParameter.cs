/*
 * Wraps a reference to another parameter: the parameter itself is kept in _ReferencedParameter,
 * while the base Reference is set to that parameter's owner element. The display value _Val joins
 * the owner's reference name and the parameter's caption with a backslash. A logic index is
 * resolved with Module.FindParameterByLogicIndex for this parameter's NodeTab, and
 * GetReferenceIndex reads the index back from the referenced parameter's NodeTabs. Because
 * Reference cannot be set directly, the parameter and its owner are always changed together
 * through ReferencedParameter or an index.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeNameAttribute("CLParamReferenceParameter")]
    public class CLParamReferenceParameter : CLIndexReferenceParameter
    {
        #region Construction
        #endregion Construction

        #region IMember Member
        override public string GetXmlName()
        {
            return "ReferenceParameter";
        }
        #endregion IMember Member

        #region members
        private CLParameterBase _ReferencedParameter;
        #endregion Members

        #region properties

        /// <summary>
        /// Setting Reference always throws, so the owner element can never drift away from
        /// _ReferencedParameter.
        /// </summary>
        override public CLElementBase Reference
        {
            set
            {
                throw new NotSupportedException(
                    String.Format("{0} does not allow setting Reference. Use ReferencedParameter instead", this.GetType()));
            }
        }

        public CLParameterBase ReferencedParameter
        {
            get => _ReferencedParameter;
            set 
            { 
                if  (value == null)
                {
                    _ReferencedParameter = null;
                    // Clearing goes through SetReference too, so the base reference and the stored
                    // parameter are both emptied.
                    SetReference((CLElementBase)null);
                }
                else
                {
                    _ReferencedParameter = value;
                    // When the new parameter has the same owner as the current reference, _Val is
                    // rebuilt here from that owner, so it names the new parameter's caption.
                    if (_Reference == value.Owner)
                    {
                        _Val = FindReferenceName(_Reference);
                    }
                    SetReference((CLElementBase)value.Owner);
                }
            }
        }
        #endregion properties

        #region  CLReferenceParameter methods and properties

        protected override string FindReferenceName(CLElementBase element)
        {
            return FindReferenceName(element, ReferencedParameter);
        }

        private string FindReferenceName(CLElementBase element, CLParameterBase parameter)
        {
            String paramName = GetParameterDisplayString(parameter);
            if (paramName != string.Empty)
            {
                // For example, a base name "Tank1" and a caption "Level" give "Tank1\Level". A
                // null parameter yields an empty caption, and then only the element's name is
                // returned.
                return String.Format(@"{0}\{1}", base.FindReferenceName(element), paramName);
            }
            else
            {
                return base.FindReferenceName(element);
            }
        }

        /// <summary>
        /// Returning an empty string for a null parameter is what makes FindReferenceName fall back
        /// to the element name alone.
        /// </summary>
        protected virtual string GetParameterDisplayString(CLParameterBase parameter)
        {
            if (parameter == null )
            {
                return string.Empty;
            }
            // New strategy since 2017-03-15: No localization, just use user defined caption.
            return parameter.Caption;
        }

        protected override void ChangeReference(CLElementBase value)
        {
            base.ChangeReference(value);

            if (value == null)
            {
                // Once the owner reference is cleared, the stored parameter is dropped as well, so
                // no parameter outlives its owner.
                _ReferencedParameter = null;
            }
        }

        override public bool OwnerReferenceRecreated(CLElementBase elem)
        {
            // Unsubscribes from the owner's CreatingReferences event and returns false, so the
            // reference is found again through the logic index instead.
            elem.CreatingReferences -= OnReferenceReturns;
            // IndexParameters prefer to find Reference themselves using the LogicIndex
            return false;
        }
        #endregion  CLReferenceParameter methods and properties

        /// <summary>
        /// CopyFrom
        /// </summary>
        /// <param name="source">CLMemberBase as source</param>
        override public void CopyFrom(CLMemberBase source)
        {
            CLParamReferenceParameter myparam = source as CLParamReferenceParameter;
            if (myparam == null)
                return;
            // Only the logic index is copied, and it is resolved against this instance's own
            // Module. Sources of any other type are ignored.
            SetReference(myparam._ReferenceIndex);
        }

        /// <summary>
        /// Access ReferenceIndex property for subclasses that are allow their own index computation
        /// </summary>
        /// <returns>the Reference Index or 0 if Reference or Reference.ParentTab is null.</returns>
        protected override int GetReferenceIndex()
        {
            // Returning 0 means "no reference", because ResolveReferenceIndex ignores any index of
            // 0 or less.
            if (_Reference == null)
                return 0;

            if (_ReferencedParameter == null)
                return 0;

            return _ReferencedParameter.NodeTabs[NodeTab];
        }

        /// <summary>
        /// Resolves an absolute element reference with a logic index
        /// </summary>
        /// <param name="referenceIndex">The index</param>
        protected override void SetReference(int referenceIndex)
        {
            // The out argument writes _ReferencedParameter directly and bypasses the property
            // setter. _Val is then rebuilt from the resolved element and parameter.
            SetReference(ResolveReferenceIndex(referenceIndex, out _ReferencedParameter));
            _Val = FindReferenceName(Reference, _ReferencedParameter);

        }

        /// <summary>
        /// Find the parameter using index and retrieve reference from it.
        /// </summary> 
        /// <param name="index">The index</param>
        /// <returns>The element asociated with this index</returns>
        override protected CLElementBase ResolveReferenceIndex(int index, out CLParameterBase logicIndexParameter)
        {
            logicIndexParameter = null;
            // With no index or no Module, the out parameter stays null and nothing is resolved.
            if (index <= 0 || Module == null)
            {
                // Ignore zero index
                return null;
            }
            CLParameterBase param = Module.FindParameterByLogicIndex(NodeTab, index);
            if (param != null)
            {
                // We use variable assignment, not property here.
                logicIndexParameter = param;
                // If the owner is not a CLElementBase, null is returned even though the out
                // parameter is already set.
                return param.Owner as CLElementBase;
            }
            return null;
        }

        override protected void ResolveOpcIndex()
        {
            CLParameterBase param;
            // Works on a local parameter, so Reference and _ReferencedParameter stay untouched.
            // OPCVal changes only when the OPC index resolves.
            CLElementBase reference = ResolveReferenceIndex(_OPCIndex, out param);
            if (reference != null)
            {
                {
                    OPCVal = FindReferenceName(reference, param);
                }
            }
        }

    }
}
