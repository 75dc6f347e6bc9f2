/*
 * Authorization outcome: violation texts, warning texts and the OEM brand id of the source.
 */
using System.Collections.Generic;

namespace Daltetia.IO
{
    public interface IRestoreDeviceStateAuthorizationResult
    {
        IReadOnlyList<string> Violations { get; }

        IReadOnlyList<string> Warnings { get; }

        string SourceOemBrandId { get; }
    }
}
