/*
 * Contract for objects that raise SessionStateChanged with plain EventArgs.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public interface INotifyPersistableSessionStateChanged {
        event EventHandler SessionStateChanged; 
    }
}
