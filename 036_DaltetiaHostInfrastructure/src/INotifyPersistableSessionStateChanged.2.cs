/*
 * Contract raising SessionStateChanged when state that is persisted with a session changes.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public interface INotifyPersistableSessionStateChanged
{
    event EventHandler SessionStateChanged;
}
