/*
 * Generic contract that takes a T through OnDeadbandChanged and raises RelativeDeadbandChanged
 * carrying a T.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public interface IRelativeDeadbandObserver<T> {
        void OnDeadbandChanged(T relativeDeadbandValueEvent);

        event EventHandler<T> RelativeDeadbandChanged;
    }
}
