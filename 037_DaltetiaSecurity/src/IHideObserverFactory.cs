/*
 * Builds a hide observer from an entity and a getter for its level, and combines several observers
 * into one aggregate.
 */
namespace Daltetia.Security
{
  using Daltetia.Data;
  using System;

  public interface IHideObserverFactory
  {
    IHideObserver Create<TEntityBase>(
    TEntityBase hideEntity,
    Func<TEntityBase, int> valueGetter)
    where TEntityBase : EntityBase;

    IAggregateHideObservers Create(params IHideObserver[] hides);
  }
}
