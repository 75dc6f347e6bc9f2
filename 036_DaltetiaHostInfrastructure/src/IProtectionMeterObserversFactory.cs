/*
 * Factory that creates a protection meter observer for any EntityBase subject and a device
 * architecture.
 */
using Daltetia.Branding;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure;

public interface IProtectionMeterObserversFactory {
    IProtectionMeterObserver Create<T>(T subject, DeviceArchitecture architecture) where T : EntityBase;
}
