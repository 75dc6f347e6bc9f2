/*
 * Generic contract receiving deadband changes and raising an event carrying them.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public interface IRelativeDeadbandObserver<T>
{
    void OnDeadbandChanged(T relativeDeadbandValueEvent);

    event EventHandler<T> RelativeDeadbandChanged;
}
