/*
 * Holds the application's groups keyed by group number. Start replaces the whole set; ToDictionary
 * throws ArgumentException if two groups share a number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupsSupervisorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GroupsSupervisorProvider : IDisposable
    {
        public IDictionary<int, GroupModel> Groups { get; private set; } = new Dictionary<int, GroupModel>();

        public void Start(List<GroupModel> groups)
        {
            this.Groups = groups.ToDictionary(k => k.GroupNumber);
        }

        /// <summary>
        /// Disposes each group, then leaves an empty set, so a repeated call does nothing more.
        /// </summary>
        public void Dispose()
        {
            foreach (var group in Groups.Values)
                group.Dispose();

            this.Groups = new Dictionary<int, GroupModel>();
        }
    }
}
