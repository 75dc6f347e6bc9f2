/*
 * States distinguishing group mute, mute-all, and standard mute on or off.
 */
namespace Daltetia.Host.Infrastructure;

public enum MuteState
{
    GroupMute = 0,
    MuteAll = 1,
    StandardMuteOff = 2,
    StandardMuteOn = 3,
}
