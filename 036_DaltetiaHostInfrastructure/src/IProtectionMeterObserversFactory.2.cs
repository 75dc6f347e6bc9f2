/*
 * Factory creating a protection meter observer for any subject derived from EntityBase.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.Data;

public interface IProtectionMeterObserversFactory
{
    IProtectionMeterObserver Create<T>(T subject) where T : EntityBase;
}
