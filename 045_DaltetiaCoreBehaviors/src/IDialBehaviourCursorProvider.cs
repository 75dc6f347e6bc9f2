/*
 * Contract for positioning and moving an integer cursor index by a count, exposing the last index.
 */
using System;
using System.Windows.Interactivity;

namespace Daltetia.Core.Behaviors
{
    public interface IDialBehaviourCursorProvider
    {
        void Situate();
        int MoveLeft(int count);
        int MoveRight(int count);
        int LastIndex { get; }
        int Index { get; set; }
    }
}
