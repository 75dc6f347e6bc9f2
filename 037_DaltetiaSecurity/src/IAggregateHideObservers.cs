/*
 * Exposes one change-notifying, disposable flag for whether any combined member is concealed.
 */
namespace Daltetia.Security
{
  using System;
  using System.ComponentModel;

  public interface IAggregateHideObservers : INotifyPropertyChanged, IDisposable
  {

    bool HasConcealedMembers { get; }
  }
}
