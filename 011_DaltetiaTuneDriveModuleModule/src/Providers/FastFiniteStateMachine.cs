/*
 * Holds an integer state that changes only through compare-and-swap, so concurrent callers cannot
 * both leave the same state.
 */
using System.Threading;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  internal sealed class FastFiniteStateMachine
  {
    int _currentState;

    public int CurrentState => _currentState;

    public FastFiniteStateMachine(int initialState)
    {
      _currentState = initialState;
    }

    public bool TryTransition(int expectedCurrent, int newState)
    {
      // Stores newState atomically, but only when the current value equals expectedCurrent.
      // Comparing the returned prior value shows whether this caller won.
      var previous = Interlocked.CompareExchange(ref _currentState, newState, expectedCurrent);

      return previous == expectedCurrent;
    }

    public void Transition(int expectedCurrent, int newState)
    {
      if (TryTransition(expectedCurrent, newState))
      {
        return;
      }

      throw new InvalidStateTransitionException(expectedCurrent, newState);
    }
  }
}
