/*
 * Declares an all-pass mode flag and a call returning that state as a clipboard transfer object.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IAllPassCurve
    {
        bool IsAllPassFilterMode { get; set; }
        AllPassStateClipboardTransferObject FetchAllPassState();
    }
}
