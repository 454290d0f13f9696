using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    #region IOwner interface
	/// <summary>
	/// IOwner interface
	/// </summary>
	public interface IOwner 
    {
        #region Interface Implementation Requirements

        /// <summary>
        /// This method stores the member into the XML element.
        /// </summary>
        /// <param name="element">The XML element reference.</param>
        void SaveToXml(CLXmlElement element);

        /// <summary>
        /// This method identifies the item list element of this item.
        /// </summary>
        /// <param name="member">The item to search for.</param>
        /// <returns>The list member of the current list owner.</returns>
        IList ListOf(IMember member);

        /// <summary>
        /// Method to identify the list member of the owner.
        /// </summary>
        /// <param name="member">The list member instance.</param>
        /// <returns>Negative value for not found.</returns>
        int IndexOf(IMember member);

        /// <summary>
        /// Method to add a member to the owners list.
        /// </summary>
        /// <param name="member">The member to add.</param>
        void Add(IMember member);

        /// <summary>
        /// This method inserts a member into the list.
        /// </summary>
        /// <param name="index">The position into which to add the member.</param>
        /// <param name="member">The member instance.</param>
        void Insert(int index, IMember member);

        /// <summary>
        /// Move physically the member to the specified position.
        /// </summary>
        /// <param name="member">Member to be removed.</param>
        /// <param name="index">The index of the new member.</param>
        void Move(IMember member, int index);

        /// <summary>
        /// Method remove the given member from the collection.
        /// </summary>
        /// <param name="member">Member to remove.</param>
        void Remove(IMember member);
        #endregion

        #region Interface Class Properties
        /// <summary>
        /// This property defines or returns the owner of this member. The only time when the property set method is assessed 
        /// is to set the current plant as an owner of plant.
        /// </summary>
        IOwner Owner
        {
            // The documented rule is the same as on IMember: the setter is meant only for making
            // the current plant the owner of a plant. An owner can itself have an owner, so
            // lookups such as Plant or Module can walk up through several levels.
            get;
            set;
        }

        /// <summary>
        /// This member returns the data model that houses the plant.
        /// </summary>
        CLDataModel DataModel
        {
            // These members repeat the IMember tree lookups, so an element can answer them whether
            // it is used as a member or as an owner.
            get;
        }

        /// <summary>
        /// This member returns the plant the member belongs to.
        /// </summary>
        CLPlant Plant
        {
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
        /// This member returns the channel the member belongs to.
        /// </summary>
        CLChannel Channel
        {
            // Only owners expose Channel. A member reaches its channel through Owner.Channel.
            get;
        }

        /// <summary>
        /// This member returns the root element the member belongs to.
        /// </summary>
        CLElementBase Root
        {
            // This is typed CLElementBase, so the root need not be a plant.
            get;
        }

        /// <summary>
        /// This property indicates the result of device ASDU processing. If PE_NO_ERROR, then the contents of ASDU was successfully processed 
        /// and updated to element. If another value, then an error occurred while processing the device ASDU.
        /// </summary>
        XmlTransmitter.EParameterErrors ErrorCode { get; }
        #endregion
	}
	#endregion
}
