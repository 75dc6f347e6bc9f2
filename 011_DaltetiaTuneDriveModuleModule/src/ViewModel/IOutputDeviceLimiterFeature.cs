/*
 * Limiter feature for one output DSP channel, given a hides refresh mediator and an OEM
 * identifier.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IOutputDeviceLimiterFeature
    {
        void Init(IOutputDspModel channel, RefreshHidesMediator refreshHidesMediator, string oemId);
    }
}
