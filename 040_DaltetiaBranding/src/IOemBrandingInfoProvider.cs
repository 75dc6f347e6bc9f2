/*
 * Supplies a sequence of OEM records plus one designated default OEM record.
 */
using System.Collections.Generic;

namespace Daltetia.Branding
{
    public interface IOemBrandingInfoProvider
    {
        IEnumerable<IOemInfo> Fetch();

        IOemInfo DefaultOem { get; }
    }
}
