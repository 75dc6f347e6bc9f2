/*
 * Limiter feature initialised with several output DSP channels at once.
 */
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IMultipleOutputDeviceLimiterFeature
    {
        void Init(IEnumerable<IOutputDspModel> channels);
    }
}
