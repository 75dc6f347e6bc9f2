namespace Daltetia.TuneDriveModule.Module.ViewModels
{
    /// <summary>
    /// States of the multi-value observers' FastFiniteStateMachine. 7 is kept free: the value
    /// observer uses it for its own value-changing state.
    /// </summary>
    internal static class FSM
    {
        public const int Closed = 0;
        public const int Starting = 1;
        public const int Active = 2;
        public const int ActiveApplying = 3;
        public const int StateChanging = 4;
        public const int Closing = 5;
        public const int Disposed = 6;
    }
}
