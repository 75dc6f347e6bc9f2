namespace Daltetia.Host.Infrastructure.Providers
{
    using Daltetia.Data;
    using Daltetia.Host.Infrastructure.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Defines the <see cref="PartipationLevelProvider" />.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(PartipationLevelProvider))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    internal sealed class PartipationLevelProvider
    {
        #region Fields
        /// <summary>
        /// Defines the _activatedMembers.
        /// </summary>
        private readonly List<IInputChannel> _activatedMembers;

        /// <summary>
        /// Defines the _allMembers.
        /// </summary>
        private readonly List<IInputChannel> _allMembers;

        /// <summary>
        /// Defines the _imobilizedMembers.
        /// </summary>
        private readonly List<IInputChannel> _imobilizedMembers;
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="PartipationLevelProvider"/> class.
        /// </summary>
        public PartipationLevelProvider()
        {
            // Starts at None because no channel has been added yet, which is the same level
            // Resolve gives for empty lists.
            this.Level = GroupParticipationLevel.None;
            _activatedMembers = new List<IInputChannel>();
            _allMembers = new List<IInputChannel>();
            _imobilizedMembers = new List<IInputChannel>();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the Level.
        /// </summary>
        public GroupParticipationLevel Level { get; private set; }

        /// <summary>
        /// Gets the ImobilizedMembers.
        /// </summary>
        public IEnumerable<IInputChannel> ImobilizedMembers => _imobilizedMembers;

        /// <summary>
        /// Gets the ActiveMembers.
        /// </summary>
        public IEnumerable<IInputChannel> ActiveMembers => _activatedMembers;

        /// <summary>
        /// Gets the AllMembers.
        /// </summary>
        public IEnumerable<IInputChannel> AllMembers => _allMembers;
        #endregion

        #region Public methods
        /// <summary>
        /// The Add.
        /// </summary>
        /// <param name="channel">The channel<see cref="IInputChannel"/>.</param>
        /// <returns>The <see cref="GroupParticipationLevel"/>.</returns>
        public GroupParticipationLevel Add(IInputChannel channel)
        {
            // Duplicates are refused, so each channel appears at most once in every list and a
            // single Remove call fully detaches it.
            if (_allMembers.Contains(channel))
            {
                throw new InvalidOperationException(TechnicalMessages.AlreadyMemberOfGroupExMsg);
            }
            _allMembers.Add(channel);
            // A new member always joins as active; it is immobilized only by a later call to
            // Immobilize.
            _activatedMembers.Add(channel);
            this.Resolve();
            return this.Level;
        }

        /// <summary>
        /// The Restore.
        /// </summary>
        /// <param name="channel">The channel<see cref="IInputChannel"/>.</param>
        /// <returns>The <see cref="GroupParticipationLevel"/>.</returns>
        public GroupParticipationLevel Restore(IInputChannel channel)
        {
            // Throws for a channel that was never added, so the active and immobilized lists only
            // ever hold members of the group.
            this.AssertMember(channel);
            _imobilizedMembers.Remove(channel);
            // The guard makes Restore idempotent: restoring an already active channel does not add
            // it twice.
            if (!_activatedMembers.Contains(channel))
            {
                _activatedMembers.Add(channel);
            }
            this.Resolve();
            return this.Level;
        }

        /// <summary>
        /// The Immobilize.
        /// </summary>
        /// <param name="channel">The channel<see cref="IInputChannel"/>.</param>
        /// <returns>The <see cref="GroupParticipationLevel"/>.</returns>
        public GroupParticipationLevel Immobilize(IInputChannel channel)
        {
            this.AssertMember(channel);
            // A channel is kept in exactly one of the active or immobilized lists, so it leaves
            // one before it joins the other.
            _activatedMembers.Remove(channel);
            if (!_imobilizedMembers.Contains(channel))
            {
                _imobilizedMembers.Add(channel);
            }
            this.Resolve();
            return this.Level;
        }

        /// <summary>
        /// The Remove.
        /// </summary>
        /// <param name="channel">The channel<see cref="IInputChannel"/>.</param>
        /// <returns>The <see cref="GroupParticipationLevel"/>.</returns>
        public GroupParticipationLevel Remove(IInputChannel channel)
        {
            this.AssertMember(channel);
            // The channel is removed from every list before Resolve runs, so the new level no
            // longer counts it.
            _activatedMembers.Remove(channel);
            _imobilizedMembers.Remove(channel);
            _allMembers.Remove(channel);
            this.Resolve();
            return this.Level;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The AssertMember.
        /// </summary>
        /// <param name="channel">The channel<see cref="IInputChannel"/>.</param>
        private void AssertMember(IInputChannel channel)
        {
            // Guards Restore, Immobilize and Remove; a non-member gets an
            // InvalidOperationException with no message.
            if (!_allMembers.Contains(channel))
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The Resolve.
        /// </summary>
        private void Resolve()
        {
            // Level table: immobilized plus active gives Partial, only immobilized gives
            // Imobilized, only active gives Full, neither gives None. For example, 2 active and
            // 1 immobilized give Partial.
            if (_imobilizedMembers.Any())
            {
                this.Level = _activatedMembers.Any() ? GroupParticipationLevel.Partial : GroupParticipationLevel.Imobilized;
            }
            else
            {
                this.Level = _activatedMembers.Any() ? GroupParticipationLevel.Full : GroupParticipationLevel.None;
            }
        }
        #endregion
    }
}
