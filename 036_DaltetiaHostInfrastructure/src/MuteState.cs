/*
 * Enum of four mute states, implicitly numbered 0 to 3.
 */
namespace Daltetia.Host.Infrastructure;

public enum MuteState {
    GroupMute,
    MuteAll,
    StandardMuteOff,
    StandardMuteOn
}
