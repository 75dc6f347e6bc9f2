/*
 * Sort choice: none, or alphabetical or numeric, ascending or descending.
 */
namespace Daltetia.Tune.Groups.Module.Providers {

  public enum GroupMixerSortOrder {
    none = 0,
    abcAsc = 1,
    abcDsc = 2,
    numAsc = 3,
    numDsc = 4
  }
}
