namespace Daltetia.Security
{
  using System;
  using Daltetia.Data;

  /// <summary>
  /// This private implementation and corresponding delegates combined with HideObserverFactory allows specification
  /// of the reusable lamba to be defined once and reused.  Had there been no need to use the methods with HideObserverFactory
  /// there would have been no need for these specialized, but it's clean enough.
  /// </summary>
  /// <param name="entityHideLevel"></param>
  /// <param name="oemBrandId"></param>
  /// <returns></returns>
  internal delegate bool HideEvalDelegate(int entityHideLevel, string oemBrandId);
  /// <summary>
  /// Reports the result through update with an int and the concealment bool instead of returning
  /// it.
  /// </summary>
  internal delegate void HideEvalWithUpdateDelegate(int entityHideLevel, string oemBrandId, Action<int, bool> update);
  /// <summary>
  /// Evaluates an aggregate view model and reports one bool through update.
  /// </summary>
  internal delegate void HideAggregateEvalWithUpdateDelegate(AggregateHideObserversViewModel vm, Action<bool> update);
}
