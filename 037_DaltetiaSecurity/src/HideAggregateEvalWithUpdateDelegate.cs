/*
 * Signature for evaluating an aggregate hide view model and reporting a bool through a callback.
 */
using System;

namespace Daltetia.Security 
{
    internal delegate void HideAggregateEvalWithUpdateDelegate(AggregateHideObserversViewModel vm, Action<bool> update);
}
