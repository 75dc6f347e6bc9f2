/*
 * Mixer status: ready, still preparing, or no groups to show.
 */
namespace Daltetia.Tune.Groups.Module.ViewModel {

  public enum MixerState {
    Ready,
    Preparing,
    NoGroups
  }
}
