/*
 * Contract for objects that raise StateChanged with plain EventArgs.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public interface INotifyPersistableStateChanged {
        event EventHandler StateChanged; 
    }
}
