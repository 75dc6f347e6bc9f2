/*
 * Declares a curve that can be flattened and unflattened, with a flat flag, a stored previous gain
 * and a fetchable flat state.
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
