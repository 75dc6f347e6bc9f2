/*
 * A curve that toggles all-pass mode and exports that state for the clipboard.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IAllPassCurve
    {
        bool IsAllPassFilterMode { get; set; }

        AllPassStateClipboardTransferObject FetchAllPassState();
    }
}
