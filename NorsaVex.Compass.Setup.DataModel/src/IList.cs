using System.Collections;

namespace NorsaVex.Compass.Setup.DataModel
{
    #region IList interface
    /// <summary>
    /// IList interface
    /// </summary>
    public interface IList : IEnumerable
    {
        #region Public
        #region Properties
        /// <summary>
        /// Returns the reference to the member at the specified index.
        /// </summary>
        IMember this[int idx] { get; }

        /// <summary>
        /// Returns the number of members in the list.
        /// </summary>
        int Count { get; }
        #endregion

        #region Methods
        /// <summary>
        /// This method returns the position of the member in the collection list.
        /// </summary>
        /// <param name="member">List member to be searched for.</param>
        /// <returns>The positional index of the member in the list.</returns>
        int IndexOf(IMember member);

        /// <summary>
        /// Add the specified member to the collection.
        /// </summary>
        /// <param name="member">Reference to the member to be added.</param>
        void Add(IMember member);

        /// <summary>
        /// This method inserts a member into the list.
        /// </summary>
        /// <param name="index">The positional index where the member is inserted.</param>
        /// <param name="member">Reference to the member to insert into the list.</param>
        void Insert(int index, IMember member);

        /// <summary>
        /// Move physically the member to the specified position.
        /// </summary>
        /// <param name="member">The member to be moved.</param>
        /// <param name="index">The index of the new member.</param>
        void Move(IMember member, int index);

        /// <summary>
        /// Method remove the given member from the collection.
        /// </summary>
        /// <param name="member">Member to remove.</param>
        void Remove(IMember member);

        /// <summary>
        /// This method removes all members from the list.
        /// </summary>
        void Clear();
        #endregion
        #endregion
    }
    #endregion
}
