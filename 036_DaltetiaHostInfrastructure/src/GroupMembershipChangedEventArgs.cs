namespace Daltetia.Host.Infrastructure
{
    using System;

    /// <summary>
    ///     An <see cref="EventArgs"/> class to contain group membership transformations.
    /// </summary>
    public sealed class GroupMembershipChangedEventArgs : EventArgs
    {
        /// <summary>Gets the group number associated with the change.</summary>
        /// <value>The group number.</value>
        public int GroupNumber { get; }

        /// <summary>
        ///  Gets a value indicating whether this <see cref="GroupMembershipChangedEventArgs"/> is 
        ///  adding to the group represented by <see cref="GroupNumber"/>.
        /// </summary>
        /// <value><c>true</c> if adding; <c>false</c> if removing.</value>
        public bool IsAdding { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMembershipChangedEventArgs"/> class.
        /// </summary>
        /// <param name="groupNumber">The number of the group.</param>
        /// <param name="isAdding">A flag indicating whether <see cref="Daltetia.Data.IInputChannel"/> is being Added to a group or removed.</param>
        public GroupMembershipChangedEventArgs(int groupNumber, bool isAdding)
        {
            // The group number is passed through unchanged; callers get the same number that the
            // membership map uses.
            this.GroupNumber = groupNumber;
            this.IsAdding = isAdding;
        }
    }
}
