/*
 * Tracks which input channels belong to a group and which of them are active or immobilised, and
 * derives a GroupParticipationLevel from these. Three concurrent dictionaries act as sets, with
 * each channel stored as both key and value. The all-members set holds every channel, and each
 * member is kept in at most one of the active and immobilised sets. Every mutator returns the
 * level recomputed by Resolve.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(ParticipationLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class ParticipationLevelProvider
    {
        /// <summary>
        /// Members currently active; Add and Restore put channels here.
        /// </summary>
        readonly ConcurrentDictionary<IInputChannel, IInputChannel> _activatedMembers = 
            new ConcurrentDictionary<IInputChannel, IInputChannel>();
        readonly ConcurrentDictionary<IInputChannel, IInputChannel> _allMembers=
            new ConcurrentDictionary<IInputChannel, IInputChannel>();
        /// <summary>
        /// Members that Immobilize moved out of the active set.
        /// </summary>
        readonly ConcurrentDictionary<IInputChannel, IInputChannel> _imobilizedMembers =
            new ConcurrentDictionary<IInputChannel, IInputChannel>();

        public ParticipationLevelProvider()
        {
            // A new provider has no members, so it starts at None.
            Level = GroupParticipationLevel.None;
        }

        public string Name { get; set; }

        public GroupParticipationLevel Level { get; private set; }

        /// <summary>
        /// Enumerates the dictionary through the LINQ Count extension.
        /// </summary>
        public int ActiveMembersCount() => _activatedMembers.Count();

        public List<IInputChannel> CopyAllMembers() => _allMembers.Keys.ToList();

        bool IsMember(IInputChannel channel)
        {
            return _allMembers.ContainsKey(channel);
        }

        /// <summary>
        /// Any immobilized member makes the level Partial (with active members) or Imobilized. Otherwise the
        /// level is Full when at least one member is active, and None when none are.
        /// </summary>
        void Resolve()
        {
            if (_imobilizedMembers.Any())
            {
                Level = _activatedMembers.Any() ? GroupParticipationLevel.Partial :
                                                  GroupParticipationLevel.Imobilized;
            }
            else
            {
                Level = _activatedMembers.Any() ? GroupParticipationLevel.Full:
                                                  GroupParticipationLevel.None;
            }
        }

        public GroupParticipationLevel Add(IInputChannel channel)
        {
            // Adding the same channel twice throws; the channel is left as it was.
            if (!_allMembers.TryAdd(channel, channel)) throw new System.InvalidOperationException(TechnicalMessages.AlreadyMemberOfGroupExMsg);

            // New members start active, so one Add on an empty group gives Full.
            _activatedMembers.TryAdd(channel, channel);
            Resolve();
            return Level;
        }

        /// <summary>
        /// Moves a member back to active; for example, with two members, one of them immobilised
        /// (Partial), restoring it gives Full.
        /// </summary>
        public GroupParticipationLevel Restore(IInputChannel channel)
        {
            if (!IsMember(channel)) return Level;

            IInputChannel garbage;

            _imobilizedMembers.TryRemove(channel, out garbage);
            _activatedMembers.TryAdd(channel, channel);
            Resolve();
            return Level;
        }

        /// <summary>
        /// A member moved out of the active set; immobilising both of two members gives Imobilized.
        /// </summary>
        public GroupParticipationLevel Immobilize(IInputChannel channel)
        {
            if (!IsMember(channel)) return Level;

            IInputChannel garbage;

            _activatedMembers.TryRemove(channel, out garbage);
            _imobilizedMembers.TryAdd(channel, channel);
            Resolve();
            return Level;
        }

        /// <summary>
        /// Drops the channel from all three sets; removing the last member gives None.
        /// </summary>
        public GroupParticipationLevel Remove(IInputChannel channel)
        {
            if (!IsMember(channel)) return Level;

            IInputChannel garbage;

            _activatedMembers.TryRemove(channel, out garbage);
            _imobilizedMembers.TryRemove(channel, out garbage);
            _allMembers.TryRemove(channel, out garbage);
            Resolve();
            return Level;
        }
    }
}
