/*
 * Declares setting up a limiter feature for one output DSP channel with a hides refresh mediator
 * and an OEM id.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IOutputDeviceLimiterFeature
    {
        void Init(IOutputDspModel channel, RefreshHidesMediator refreshHidesMediator, string oemId);
    }
}
