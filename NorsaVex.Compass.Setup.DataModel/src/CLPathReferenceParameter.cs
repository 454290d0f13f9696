/*
 * Keeps a reference target as a path string while no live Reference exists. ReadCheckedValue
 * stores the path from XML, and CreateReferences resolves it into Reference. On success the path
 * is cleared; a nonempty path that fails to resolve sets ReferencePathError. UpdateReferences
 * retries only parameters flagged with that error, and ReleaseReferences turns the live Reference
 * back into a path through the subclass's GetReferencePath. So _ReferencePath holds the target
 * only while Reference is unresolved.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    public abstract class CLPathReferenceParameter : CLReferenceParameter
    {
        #region members
        protected string _ReferencePath;
        #endregion members

        #region Construction
        #endregion Construction

        #region IMember members

        #endregion IMember members

        #region reference methods and properties
        /// <summary>
        /// Get reference index of Reference
        /// </summary>
        /// <returns>reference index</returns>
        protected abstract string GetReferencePath(CLElementBase elem);

        public string ReferencePath
        {
            get 
            { 
                return _ReferencePath; 
            }
        }

        protected virtual CLElementBase ResolveReferencePath(string path)
        {
            if (path == null || path.Length == 0)
                return null;

            // A path containing "/" is looked up as a node key. Any other path is looked up as a
            // plain path.
            if (path.Contains("/"))
                return FindTargetByNodeKey(path);
            else
                return FindTargetByPath(path);
        }

        public override void CreateReferences()
        {
            base.CreateReferences();
            // The base class resolves first, and the path is used only if it left Reference null.
            if (Reference == null)
            {
                Reference = ResolveReferencePath(_ReferencePath);
                if (Reference != null)
                {
                    _ReferencePath = null;
                }
                else if (_ReferencePath != null && _ReferencePath != string.Empty)
                {
                    ErrorCode = EParameterErrors.ReferencePathError;
                }
            }
        }

        public override void UpdateReferences()
        {
            base.UpdateReferences();
            // The retry runs only for parameters whose earlier resolution failed with
            // ReferencePathError. Any other error code is left as it is.
            if (Reference == null && _ReferencePath != null && _ReferencePath != string.Empty && 
                ErrorCode == EParameterErrors.ReferencePathError)
            {
                Reference = ResolveReferencePath(_ReferencePath);
                ShowParameterInfo("UpdateReference: ReferencePath '{1}', new Reference {2}", ToString(),
                    _ReferencePath, _Reference != null ? _Reference.NodeName : "<null>"); 
                if (Reference != null)
                {
                    _ReferencePath = null;
                }
                else
                {
                    // On failure the path is kept, so a later UpdateReferences can try again.
                    ErrorCode = EParameterErrors.ReferencePathError;
                }
            }
        }

        public override void ReleaseReferences()
        {
            // The path must be captured before Reference is cleared, because GetReferencePath
            // needs the live element. The base release runs last.
            if (Reference != null)
                _ReferencePath = GetReferencePath(_Reference);
            Reference = null;
            base.ReleaseReferences();
        }
        #endregion reference methods and properties


        #region read/write xml

        override public void ReadCheckedValue(XTCheckedValue xmlElement)
        {
            if (xmlElement == null)
                return;

            base.ReadCheckedValue(xmlElement);

            // A missing or empty Path in the XML leaves any existing _ReferencePath unchanged.
            if (xmlElement.Reference != null &&
                xmlElement.Reference.Path != null &&  xmlElement.Reference.Path.Length > 0)
            {
                _ReferencePath = xmlElement.Reference.Path;
            }
        }

        override public void SaveCheckedValue(CLXmlElement myvalue)
        {
            CLXmlElement xmlref = myvalue.AppendChild("Reference");
            xmlref.AppendAttribute("Type", _ReferenceType.ToString());
            // The saved path comes from the live reference when one exists, otherwise from the
            // stored path.
            if (Reference != null)
                xmlref.AppendAttribute("Path", GetReferencePath(_Reference));
            else
                xmlref.AppendAttribute("Path", _ReferencePath);

            base.SaveCheckedValue(myvalue);
        }
        #endregion read/write xml
        
        /// <summary>
        /// CopyFrom
        /// </summary>
        /// <param name="source">CLMemberBase as source</param>
        public override void CopyFrom(CLMemberBase source)
        {
            if (DontCopy) return;
        }
    }
}
