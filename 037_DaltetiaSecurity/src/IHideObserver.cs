/*
 * Exposes an observed hide level and whether it is concealed, with change notification.
 */
namespace Daltetia.Security
{
  using System;
  using System.ComponentModel;

  public interface IHideObserver : INotifyPropertyChanged, IDisposable
  {
    int Level { get; }

    bool IsConcealed { get; }
  }
}
