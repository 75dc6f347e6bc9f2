/*
 * Exposes one HasConcealedMembers flag, with change notification and disposal.
 */
using System;
using System.ComponentModel;

namespace Daltetia.Security
{
    public interface IAggregateHideObservers : INotifyPropertyChanged, IDisposable
    {
        bool HasConcealedMembers { get; }
    }
}
