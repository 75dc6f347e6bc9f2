/*
 * Observes one level value and whether it is concealed, with change notification and disposal.
 */
using Daltetia.Data;
using System;
using System.ComponentModel;

namespace Daltetia.Security
{
    public interface IHideObserver : INotifyPropertyChanged, IDisposable
    {
        int Level { get; }

        bool IsConcealed { get; }
    }
}
