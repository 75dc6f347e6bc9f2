/*
 * Disposable protection-meter observer whose single method is Emit; Inactive carries plain
 * EventArgs, Active carries ActiveProtectionChangedEventArgs, and Dispose ends its lifetime.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public interface IProtectionMeterObserver : IDisposable {
        event EventHandler<EventArgs> Inactive;
        event EventHandler<ActiveProtectionChangedEventArgs> Active;
        void Emit();
    }
}
