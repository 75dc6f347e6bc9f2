/*
 * Holds one group's disagreement between the values read from a device and the values held in the
 * session. It also carries the channel lists and ready-made summary and difference text for
 * display, and GroupNumber exposes the raw group id.
 */
using System.Collections.Generic;

using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    public sealed record GroupValuesConflict(
        GroupId Group,
        string GroupName,
        string DeviceKey,
        string DeviceName,
        string DeviceLabel,
        IReadOnlyList<int> Channels,
        int SourceChannel,
        GroupValues DeviceValues,
        GroupValues SessionValues,
        bool IsLegacyGroup,
        string DeviceSummary,
        string SessionSummary,
        IReadOnlyList<string> Differences)
    {
        public int GroupNumber => Group.Value;

        public bool SessionHasValues => !SessionValues.IsDefaultValues;

        public bool OfferedChannelsAreMembers { get; init; }

        public IReadOnlyList<int> OtherChannels { get; init; } = [];
    }
}
