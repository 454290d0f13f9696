using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    #region IMember interface
    /// <summary>
    /// This interface defines the required methods to read/write a member from/to the database,
    /// perform data model specific actions like create/update/release reference and check whether
    /// the member contents are valid.
    /// </summary>
    public interface IMember
    {
        #region Interface Implementation Requirements

        /// <summary>
        /// This method reads the member from the xml class.
        /// </summary>
        /// <param name="member">The XL Setup class.</param>
        void ReadFromXmlClass(XLSetupBase member);

        /// <summary>
        /// This method stores the member into the XML element.
        /// </summary>
        /// <param name="element">Element where the member is stored to.</param>
        void SaveToXml(CLXmlElement element);

        /// <summary>
        /// Follows a navigation path from this member; null when the path leads nowhere.
        /// </summary>
        IMember Navigate(CLNavigationPath path);

        /// <summary>
        /// This member defines or returns the index of the member.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// This method is applied to check if the member, identified as the argument, can be overwritten by the object member.
        /// </summary>
        /// <param name="source">The member that will be power written to this (object) member.</param>
        /// <returns>True if copying is successful.</returns>
        bool CanCopy(CLMemberBase source);

        /// <summary>
        /// This method is applied to check if the member, identified as the argument, can be overwritten by the object member.
        /// </summary>
        /// <param name="source">The member that will be power written to this (object) member.</param>
        /// <param name="reason">The reason why the power copy is not possible.</param>
        /// <returns>True if copying is successful.</returns>
        bool CanCopy(CLMemberBase source, out string reason);

        /// <summary>
        /// This method is applied to write the properties of the member, identified as the argument, to the current member.
        /// </summary>
        /// <param name="source">The member that will be power written to this (object) member.</param>
        void CopyFrom(CLMemberBase source);

        /// <summary>
        /// This event is fired whenever the value of the NodeName property is changed. This event is required in order to
        /// support automatic refreshes of the elements list and element tree boxes.
        /// </summary>
        event EventHandler NodeNameChanged;
        #endregion

        #region Interface Class References
        #region Properties
        /// <summary>
        /// This property defines or returns the owner of this member. The only time when the property set method is assessed 
        /// is to set the current plant as an owner of plant.
        /// </summary>
        IOwner Owner
        {
            // The setter is meant to be used only to make the current plant the owner of a plant.
            // Other members get their owner some other way, so do not rely on assigning it here.
            get;
            set;
        }

        /// <summary>
        /// This member returns the data model that houses the plant.
        /// </summary>
        CLDataModel DataModel
        {
            // DataModel, Plant, Module and Root all describe where the member sits in the setup
            // tree. Unlike IOwner, this interface has no Channel member, so code that only holds
            // an IMember has to go through Owner to reach the channel.
            get;
        }

        /// <summary>
        /// This member returns the plant the member belongs to.
        /// </summary>
        CLPlant Plant
        {
            // The documentation says this returns the plant the member belongs to. What it returns
            // for a member with no plant above it is left to each implementation.
            get;
        }

        /// <summary>
        /// This member returns the module the member belongs to.
        /// </summary>
        CLModule Module
        {
            get;
        }

        /// <summary>
        /// This member returns the root element the member belongs to.
        /// </summary>
        CLElementBase Root
        {
            // Root is typed CLElementBase, not CLPlant, so the top of the tree may be an element
            // other than a plant.
            get;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method is used re-establish the referenced objects.
        /// </summary>
        void CreateReferences();

        /// <summary>
        /// This method is used to update the referenced objects if required.
        /// </summary>
        void UpdateReferences();

        /// <summary>
        /// This method is used to free the referenced objects.
        /// </summary>
        void ReleaseReferences();
        #endregion

        #region Events
        /// <summary>
        /// This event is called whenever the member is about to get deleted.
        /// </summary>
        event EventHandler ReleasingReferences;
        #endregion
        #endregion

        #region Interface Class Methods
        /// <summary>
        /// This method clears the current version. When the number of children reaches zero, the object returns to its original empty state.
        /// </summary>
        void Clear();
        #endregion

        #region Interface Class Properties
        /// <summary>
        /// This member defines whether the member is loaded, i.e. all the dependent referenced objects are created and up to date, else false is returned.
        /// </summary>
        bool IsLoaded { get; set; }

        /// <summary>
        /// This member indicates whether the class members are modified either while collecting data from the smart sensor or by the 
        /// user in the setup class. For example, adding a new measurement will set IsModified to true.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// This method is used to clear the IsModified flag. It is used when the smart sensor class is synched with XML 
        /// properties and the IsModified flag has to be reset, as it is not needed anymore.
        /// </summary>
        void ClearModified();

        /// <summary>
        /// This member indicates whether the class members are modified either while collecting data from the server (device) or by the 
        /// user in the setup class. For example, a new plant is created in setup while a plant is deleted from the server.
        /// </summary>
        bool IsDeviceModified { get; }

        /// <summary>
        /// This method is used to clear the IsChanged flag. It is used when the tree nodes update is done in order to get the members list
        /// synchronized with he tree nodes, and the IsChanged flag has to be reset.
        /// </summary>
        void ClearDeviceModified();

        /// <summary>
        /// This member indicates whether the class member layout is modified either while loading from XML or by the 
        /// user in the setup program.
        /// </summary>
        bool IsLayoutModified { get; }

        /// <summary>
        /// This method is used to clear the IsLayoutModified flag. It is used when the layout structure is updated from a layout template 
        /// and the IsLayoutModified flag is thus reset, as it is not needed anymore.
        /// </summary>
        void ClearLayoutModified();

        /// <summary>
        /// This property indicates the result of device ASDU processing. If PE_NO_ERROR, then the contents of ASDU was successfully processed 
        /// and updated to element. If another value, then an error occurred while processing the device ASDU.
        /// </summary>
        EParameterErrors ErrorCode { get; }

        /// <summary>
        /// This member defines the control class in which to instantiate a specific parameter/member editor. The default implementation 
        /// looks class of object, and then builds a name starting with UI and postfixed as Edit, e.g. UIBiasEdit. The designer can override 
        /// this in the setup classes constructor. Note that delegate objects use a different form of control, which is built in a similar way to
        /// parameter objects, i.e. starting with UI, but postfixed as Delegate, e.g. UIMeasAlarmDelegate. 
        /// </summary>
        string ControlClassName { get; set; }

        /// <summary>
        /// This member defines the template XML file used as create template for this member, if applicable. Initial member is always 
        /// created from embedded template, so the user sees a valid component structure by default. The user can use a different template
        /// file, either predefined or custom creaated, to create a starting point for the member structure.
        /// </summary>
        string TemplateFile { get; set; }
        #endregion
    }
    #endregion
}
