/*
 * Base implementation of IMember for data-model members, holding the owner link plus loaded,
 * designer-mode and modification flags. Structural queries (Index, DataModel, Root, Plant, Module,
 * Channel) are forwarded to the owner, so a member reports nothing until it is attached. Lifecycle
 * hooks (reference creation and release, XML read and save, copy) mostly do nothing here apart
 * from raising events or marking the member loaded. Navigate walks a CLNavigationPath by popping
 * markers and either moving up through owners or continuing from this member.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;
using log4net;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLMemberBase : IMember
    {
        /// <summary>
        /// One logger named "DataModel", shared by all members through this static field.
        /// </summary>
        internal static readonly ILog Logger = LogManager.GetLogger("DataModel");

        /// <summary>
        /// Back-reference to the containing collection or node; null while the member is detached,
        /// which turns every forwarded query below into null or -1.
        /// </summary>
        protected IOwner _Owner;
        protected bool _LoadedFlag;
        protected bool _DesignerMode;
        protected EParameterErrors _ErrorCode;
        protected bool _ModifiedFlag;
        protected bool _DeviceModifiedFlag;
        protected bool _LayoutModifiedFlag;
        protected string _ControlClassName;
        protected string _TemplateFile;

        #region Constructor

        public CLMemberBase() 
        {
            Initialize();
        }
        
        private void Initialize()
        {
            // Nothing to do
        }
        
        #endregion

        #region Structure management

        public virtual IOwner Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        public event EventHandler ReleasingReferences;
        public event EventHandler CreatingReferences;

        public virtual void CreateReferences()
        {
            OnCreatingReferences();
        }

        public virtual void UpdateReferences()
        {
            // Nothing to do
        }

        public virtual void ReleaseReferences()
        {
            OnReleasingReferences();
        }

        /// <summary>
        /// Place to release references before closing project
        /// </summary>
        protected virtual void OnReleasingReferences()
        {
            if (ReleasingReferences != null) ReleasingReferences(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises an event indicating a creating references occured
        /// </summary>
        protected virtual void OnCreatingReferences()
        {
            if (CreatingReferences != null) CreatingReferences(this, EventArgs.Empty);
        }

        public virtual int Index
        {
            // A detached member reports -1; otherwise the position is whatever the owner's IndexOf
            // returns.
            get { return (Owner != null) ? Owner.IndexOf(this) : -1; }
            set 
            {
                // Reading Index first means Move is called only when the position would actually
                // change, so assigning the current index does nothing.
                if (Owner != null && Index != value)
                {
                    Owner.Move(this, value);
                }
            }
        }

        /// <summary>
        /// The data model the member is part of, if any
        /// </summary>
        public virtual CLDataModel DataModel 
        {
            // Forwards to the owner, so the answer comes from wherever the owner resolves it,
            // typically further up the tree.
            get { return (_Owner != null) ? _Owner.DataModel : null; }
        }

        /// <summary>
        /// The root node the member is part of, if any
        /// </summary>
        public virtual CLElementBase Root 
        {
            get 
            {
                if (_Owner != null) 
                {
                    // An attached member always takes the owner's root, even if it is an element
                    // itself.
                    return _Owner.Root;
                }
                else if (this is CLElementBase) 
                {
                    // A detached element is treated as its own root; a detached non-element member
                    // has none.
                    return this as CLElementBase;
                }
                else 
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The plant the member is part of, if any
        /// </summary>
        public virtual CLPlant Plant 
        {
            get { return (_Owner != null) ? _Owner.Plant : null; }
        }

        /// <summary>
        /// The module the member is part of, if any
        /// </summary>
        public virtual CLModule Module 
        {
            get { return (_Owner != null) ? _Owner.Module : null; }
        }

        /// <summary>
        /// The channel the member is part of, if any
        /// </summary>
        public virtual CLChannel Channel 
        {
            get { return (_Owner != null) ? _Owner.Channel : null; }
        }

        #endregion

        #region Loading

        public virtual bool IsLoaded
        {
            get { return _LoadedFlag; }
            set
            {
                _LoadedFlag = value;
                // Loaded fires on every assignment of true, including one that repeats an already
                // true value; assigning false raises nothing.
                if (_LoadedFlag) OnLoaded();
            }
        }

        public virtual bool DesignerMode
        {
            get
            {
                // While the owner is itself a CLMemberBase the flag is read from it, so the value
                // comes from the topmost member of that chain and this member's own field is
                // ignored.
                if (Owner != null && Owner is CLMemberBase)
                {
                    return ((CLMemberBase)Owner).DesignerMode;
                }
                else
                {
                    return _DesignerMode;
                }
            }
            set
            {
                if (Owner != null && Owner is CLMemberBase)
                {
                    ((CLMemberBase)Owner).DesignerMode = value;
                }
                else
                {
                    // Only a member without a CLMemberBase owner stores the flag locally; a nested
                    // member's setter writes to the top of the chain instead.
                    _DesignerMode = value;
                }
            }
        }

        public virtual EParameterErrors ErrorCode
        {
            get
            {
                // The base class reports no error whatever _ErrorCode holds, and the setter below
                // discards the value.
                return EParameterErrors.None;
            }
            set
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Returns true if the member has been modified
        /// </summary>
        public virtual bool IsModified
        {
            get { return _ModifiedFlag; }
        }

        public virtual void ClearModified()
        {
            // Resets only the general flag; the device and layout flags are cleared separately.
            _ModifiedFlag = false;
        }

        public virtual bool IsDeviceModified
        {
            get { return _DeviceModifiedFlag; }
        }

        public virtual void ClearDeviceModified()
        {
            _DeviceModifiedFlag = false;
        }

        public virtual bool IsLayoutModified
        {
            get { return _LayoutModifiedFlag; }
        }

        public virtual void ClearLayoutModified()
        {
            _LayoutModifiedFlag = false;
        }

        /// <summary>
        /// Clear structure member if its exists in the project
        /// </summary>
        public virtual void Clear()
        {
            // Nothing to do
        }

        public virtual void ReadFromXmlClass(XLSetupBase member)
        {
            // Nothing to do
        }

        public virtual void SaveToXml(CLXmlElement myself)
        {
            // Nothing to do
        }
        #endregion

        #region Rollback

        public virtual bool CanCopy(CLMemberBase source)
        {
            string reason;
            // Convenience overload that throws away the reason text.
            return CanCopy(source, out reason);
        }

        public virtual bool CanCopy(CLMemberBase src, out string reason)
        {
            reason = null;
            // The base class allows copying from any source and gives no reason.
            return true;
        }

        public virtual void CopyFrom(CLMemberBase src)
        {
            // The base copy copies no data; it only marks the member loaded, which raises Loaded.
            IsLoaded = true;
        }

        #endregion

        #region Operations

        public virtual string ControlClassName
        {
            get { return _ControlClassName; }
            set
            {
                // Changed is raised only when the name differs, compared by string value, so
                // setting the same name twice notifies once.
                if (_ControlClassName != value)
                {
                    _ControlClassName = value;
                    OnChanged();
                }
            }
        }

        public virtual string TemplateFile
        {
            get { return _TemplateFile; }
            // Unlike ControlClassName, setting the template file raises no event.
            set { _TemplateFile = value; }
        }

        #endregion

        #region Events

        // Notification for loaded
        public event EventHandler Loaded;

        /// <summary>
        /// Raises an event indicating the member has been loaded
        /// </summary>
        protected virtual void OnLoaded()
        {
            if (Loaded != null) Loaded(this, EventArgs.Empty);
        }

        // Notification for changed
        public event EventHandler Changed;

        /// <summary>
        /// Raises an event indicating the member has been changed
        /// </summary>
        protected virtual void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        // Notification for node name changed
        public event EventHandler NodeNameChanged;

        /// <summary>
        /// Raises an event indicating the node name has been changed
        /// </summary>
        protected virtual void OnNodeNameChanged()
        {
            if (NodeNameChanged != null) NodeNameChanged(this, EventArgs.Empty);
        }

        #endregion

        #region IMember Members

        public virtual string GetXmlName()
        {
            return "MemberBase";
        }
        public virtual bool HasUniqueId()
        {
            return false;
        }

        public virtual bool HasUniqueName()
        {
            return false;
        }

        public virtual bool HasGeneratedNodeName()
        {
            return false;
        }

        public virtual bool HasNodeKey()
        {
            // Base members report having a node key, but no unique id, unique name or generated
            // node name.
            return true;
        }

        public virtual IMember Navigate(CLNavigationPath path)
        {
            // The path is consumed as it is walked: markers are popped and sometimes pushed back,
            // so the caller's instance is changed by this call.
            if (path == null) throw new ArgumentNullException("path");

            // An empty path resolves to this member itself.
            IMember l_Result = this;

            try
            {
                if (path.Count > 0)
                {
                    CLNavigationPath.Marker l_Marker = path.Pop();

                    if (l_Marker is CLNavigationPath.ParentMarker)
                    {
                        // A parent step continues with the remaining path from the owner, but only
                        // when the owner is an element; otherwise the walk yields null.
                        if (Owner != null && Owner is CLElementBase)
                        {
                            l_Result = ((CLMemberBase)Owner).Navigate(path);
                        }
                        else
                        {
                            l_Result = null;
                        }
                    }
                    else if (l_Marker is CLNavigationPath.RootMarker)
                    {
                        // When the root marker matches this member's runtime type, this member
                        // counts as the root and the rest of the path is walked from here.
                        if ((l_Marker as CLNavigationPath.RootMarker).Matches(GetType()))
                        {
                            return Navigate(path);
                        }
                        else
                        {
                            // The marker is put back so the owner sees the same path, letting the
                            // search climb owner by owner until some member's type matches or an
                            // owner is not an element.
                            path.Push(l_Marker);
                            if (Owner != null && Owner is CLElementBase)
                            {
                                l_Result = ((CLMemberBase)Owner).Navigate(path);
                            }
                            else
                            {
                                l_Result = null;
                            }
                        }
                    }
                    else
                    {
                        // Any other marker kind cannot be resolved at this level and gives null.
                        l_Result = null;
                    }
                }
            }
            catch
            {
                // Any exception raised while walking, including from owners further up, is
                // swallowed and reported as null.
                l_Result = null;
            }

            return l_Result;
        }

        #endregion
    }
}
