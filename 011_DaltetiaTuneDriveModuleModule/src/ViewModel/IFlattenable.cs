/*
 * A curve that can be flattened and unflattened, keeping its flat flag and previous gain and
 * exporting its flat state.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IFlattenable
    {
        bool IsFlat { get; set; }

        double PreviousGain { get; set; }

        CurveFlatStateClipboardTransferObject FetchFlatState();

        void FlattenCurve(CurveFlatStateClipboardTransferObject flatState);

        void UnflattenCurve(double gain);
    }
}
