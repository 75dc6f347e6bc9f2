/*
 * Lets an item report whether it may be selected and whether it currently is.
 */
namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    interface IChannelSelectable
    {
        bool IsSelectable { set; get; }
        bool IsSelected { set; get; }
    }
}
