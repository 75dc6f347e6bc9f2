/*
 * Builds hide observers: one reads a level from an entity through the given getter, and the other
 * combines any number of observers into an aggregate.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Security
{
    public interface IHideObserverFactory
    {
        IHideObserver Create<TEntityBase>(TEntityBase hideEntity, Func<TEntityBase, int> valueGetter)
            where TEntityBase : EntityBase;

        IAggregateHideObservers Create(params IHideObserver[] hides);
       
    }
}
