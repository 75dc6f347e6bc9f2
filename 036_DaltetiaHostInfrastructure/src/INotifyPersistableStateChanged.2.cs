/*
 * Contract raising StateChanged when state that is persisted changes.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public interface INotifyPersistableStateChanged
{
    event EventHandler StateChanged;
}
