/*
 * Declares setting up a limiter feature from a sequence of output DSP models.
 */
using Daltetia.Data;
using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IMultipleOutputDeviceLimiterFeature
    {
        void Init(IEnumerable<IOutputDspModel> channels);
    }
}
