/*
 * Disposable contract with Active and Inactive protection events and a parameterless Emit method.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public interface IProtectionMeterObserver : IDisposable
{
    event EventHandler<EventArgs> Inactive;
    event EventHandler<ActiveProtectionChangedEventArgs> Active;

    void Emit();
}
