/*
 * Integer states for a multi-select interaction, running from Idle = 0 to Disposing = 9, each one
 * more than the one before. Inserting a state shifts the value of every state after it.
 */
namespace Daltetia.TuneDriveModule.Module.Providers
{
    static class MultiSelectInteractionStates
    {
        public const int Idle = 0;
        public const int Starting = Idle + 1;
        public const int Stopping = Starting + 1;
        public const int ObservingChanges = Stopping + 1;
        public const int SessionChanged = ObservingChanges + 1;
        public const int ApplyAll = SessionChanged + 1;
        public const int HidesChanging = ApplyAll + 1;
        public const int ValueChanging = HidesChanging + 1;
        public const int RegisteringEntities = ValueChanging + 1;
        public const int Disposing = RegisteringEntities + 1;
    }
}
