/*
 * Pastes copied output-channel EQ settings onto an output channel's curves: one low shelf, eight
 * bells and one high shelf, matched by Index. Source and destination parameter sets are joined per
 * curve type, and an InvalidOperationException is thrown unless exactly 1, 8 and 1 pairs match. A
 * paste policy from the injected factory is initialised with the clipboard's device and user info
 * and the target device's OEM brand id. Apply is then called once per property, with a hide-flag
 * selector and a copy action. The gain action (low shelf, bell) or frequency action (high shelf)
 * also flattens or unflattens the matching curve view model.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security.Converters;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  /// <summary>
  /// Exported as a non-shared MEF part, tagged with EqPastePolicy for OutputEqClipboardData sources
  /// and IOutputDspModel targets.
  /// </summary>
  [Export(typeof(IEqPasteProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [EqPastePolicy(typeof(OutputEqClipboardData), typeof(IOutputDspModel))]
  internal sealed class PasteOutputEq2OutputChannel : IEqPasteProvider
  {
    /// <summary>
    /// A fresh policy export is created from this factory and disposed within each Paste call.
    /// </summary>
    private ExportFactory<IPastePolicyProvider> _copyPastePolicyFactory;

    /// <summary>
    /// MEF supplies the factory exported under the contract name
    /// "Paste.if.both.entities.visible.policy".
    /// </summary>
    [ImportingConstructor]
    public PasteOutputEq2OutputChannel(
      [Import("Paste.if.both.entities.visible.policy")]
      ExportFactory<IPastePolicyProvider> copyPastePolicyFactory)
    {
      _copyPastePolicyFactory = copyPastePolicyFactory;
    }

    /// <summary>
    /// Source must be an OutputEqClipboardData and channel an IOutputDspModel, or the casts throw
    /// InvalidCastException; channelCurves supplies the curve view models that receive flat and
    /// all-pass state.
    /// </summary>
    public void Paste(EqClipboardDataTransferObjectBase source, object channel, IEnumerable<object> channelCurves)
    {
      var pasteData = (OutputEqClipboardData)source;
      var outputChannel = (IOutputDspModel)channel;
      var channelDspModels = outputChannel.EqCurveParameters;
      var isConcealedConverter = new IsConcealedConverter();

      var device = (IDevice) outputChannel.Device;

      // An inner join on Index pairs each clipboard low shelf with the channel's. A curve on only
      // one side yields no pair, and duplicate indexes multiply pairs. The query is deferred, so
      // Count and First each re-run it.
      var lowShelfs =
        from sourceParams in pasteData.EqParameters.OfType<LowShelfEqParameters>()
        join destinatinationParam in channelDspModels.OfType<LowShelfEqParameters>() on sourceParams.Index equals destinatinationParam.Index
        select (ValuesToPaste: sourceParams.Values, ValuesToModify: destinatinationParam.Values, Index: destinatinationParam.Index);

      // All three count checks run before the policy is created, so a mismatched layout throws
      // before any value is written.
      if (lowShelfs.Count() != 1)
        throw new System.InvalidOperationException( "Expecting 1 low shelfs" );

      var bells =
       from sourceParams in pasteData.EqParameters.OfType<BellEqParameters>()
       join destinatinationParam in channelDspModels.OfType<BellEqParameters>() on sourceParams.Index equals destinatinationParam.Index
       select (ValuesToPaste: sourceParams.Values, ValuesToModify: destinatinationParam.Values, Index: destinatinationParam.Index);

      if (bells.Count() != 8)
        throw new System.InvalidOperationException("Expecting 8 bell curves");

      var highShelfs =
        from sourceParams in pasteData.EqParameters.OfType<HighShelfEqParameters>()
        join destinatinationParam in channelDspModels.OfType<HighShelfEqParameters>()
          on sourceParams.Index equals destinatinationParam.Index
        select (ValuesToPaste: sourceParams.Values, ValuesToModify: destinatinationParam.Values, Index: destinatinationParam.Index);

      if (highShelfs.Count() != 1)
        throw new System.InvalidOperationException("Expecting 1 High Shelf");

      using (var ccp = this._copyPastePolicyFactory.CreateExport())
      {
        // Init must run before any Apply on this policy instance.
        ccp.Value.Init(isConcealedConverter, pasteData.DeviceInfo, pasteData.UserInfo, device.DeviceInfo.OemBrandId);
        var lowShelf = lowShelfs.First();
        var lowShelfProvider = new EntityPickerProvider(lowShelf.ValuesToPaste);
        var lowShelfProviderW = new EntityPickerProvider(lowShelf.ValuesToModify);
        // Gain is not assigned to valueToModify here, unlike slope and frequency. The curve view
        // model takes it instead: it is flattened from the stored flat state, or unflattened with
        // the pasted gain. First throws if no flat state or view model has the low shelf's index.
        ccp.Value.Apply<EqLowShelfGainOutput, EqLowShelfHideGainOutput>(lowShelfProvider, lowShelfProviderW, (EqLowShelfHideGainOutput hide) => hide.Value,
          (valueToPaste, valueToModify) =>
          {
            var sourceFlatState = pasteData.FlattenedStates
              .OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.LowShelf && i.Index == lowShelf.Index);

            var curveParameter =
              channelCurves.OfType<OutputLowShelfResponseCurveParamViewModel>().First(i => i.Index == lowShelf.Index);

            if (sourceFlatState.IsFlat)
              curveParameter.FlattenCurve(sourceFlatState);
            else
              curveParameter.UnflattenCurve(valueToPaste.Value);
            
          });

        ccp.Value.Apply<EqLowShelfSlopeOutput, EqLowShelfHideSlopeOutput>(lowShelfProvider, lowShelfProviderW,
          (EqLowShelfHideSlopeOutput hide) => hide.Value,
          (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

        ccp.Value.Apply<EqLowShelfFrequencyOutput, EqLowShelfHideFrequencyOutput>(lowShelfProvider, lowShelfProviderW,
          (EqLowShelfHideFrequencyOutput hide) => hide.Value,
          (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

        // Each bell builds its own read and write pickers, and its own counter, from its joined
        // pair.
        foreach (var (ValuesToPaste, ValuesToModify, Index) in bells)
        {
          var pickerProvider = new EntityPickerProvider(ValuesToPaste);
          var pickerProviderW = new EntityPickerProvider(ValuesToModify);
          // Counts how many of this bell's three callbacks Apply actually invoked.
          int updateCount = 0;
          ccp.Value.Apply<BellGainOutput, BellHideGain>(pickerProvider, pickerProviderW, (BellHideGain hide) => hide.Value,
            (valueToPaste, valueToModify) =>
            {
              var sourceFlatState = pasteData.FlattenedStates
                .OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.Bell && i.Index == Index);

              var curveParameter =
                channelCurves.OfType<OutputBellResponseCurveParamViewModel>().First(i => i.Index == Index);

              if (sourceFlatState.IsFlat)
                curveParameter.FlattenCurve(sourceFlatState);
              else
                curveParameter.UnflattenCurve(valueToPaste.Value);

              // Incremented after the flatten or unflatten call, so a throw above leaves this
              // callback uncounted.
              updateCount++;
            });

          ccp.Value.Apply<BellWidthOutput, BellHideWidth>(pickerProvider, pickerProviderW, (BellHideWidth hide) => hide.Value,
            (valueToPaste, valueToModify) =>
            {
              updateCount++;
              valueToModify.Value = valueToPaste.Value;
            });

          ccp.Value.Apply<BellFrequencyOutput, BellHideFrequency>(pickerProvider, pickerProviderW, (BellHideFrequency hide) => hide.Value,
            (valueToPaste, valueToModify) =>
            {
              updateCount++;
              valueToModify.Value = valueToPaste.Value;
            });

          // All-pass mode is copied only when gain, width and frequency were all pasted. For
          // example, if Apply skips width, the count is 2 and the bell's all-pass mode stays
          // unchanged.
          if (updateCount == 3)
          {
            // First throws if the clipboard holds no all-pass state for this bell's Index.
            var pasteAllPass =
              pasteData.AllPassStates.OfType<AllPassStateClipboardTransferObject>()
                .First(i => i.Index == Index);

            var curveParameter =
              channelCurves.OfType<OutputBellResponseCurveParamViewModel>()
                .First(i => i.Index == Index);

            curveParameter.IsAllPassFilterMode = pasteAllPass.IsAllPassFilterMode;
          }
        }

        var highShelf = highShelfs.First();
        var highShelfProvider = new EntityPickerProvider(highShelf.ValuesToPaste);
        var highShelfProviderW = new EntityPickerProvider(highShelf.ValuesToModify);
        // For the high shelf, frequency rather than gain carries the flatten or unflatten step;
        // gain and slope below are plain copies.
        ccp.Value.Apply<EqHighShelfFrequencyOutput, EqHighShelfHideFrequencyOutput>(highShelfProvider, highShelfProviderW, (EqHighShelfHideFrequencyOutput hide) => hide.Value,
          (valueToPaste, valueToModify) =>
          {
            var sourceFlatState = pasteData.FlattenedStates
              .OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.HighShelf && i.Index == highShelf.Index);

            var curveParameter =
              channelCurves.OfType<OutputHighShelfResponseCurveParamViewModel>().First(i => i.Index == highShelf.Index);

            if (sourceFlatState.IsFlat)
              curveParameter.FlattenCurve(sourceFlatState);
            else
              curveParameter.UnflattenCurve(valueToPaste.Value);
          });

        ccp.Value.Apply<EqHighShelfGainOutput, EqHighShelfHideGainOutput>(highShelfProvider, highShelfProviderW, (EqHighShelfHideGainOutput hide) => hide.Value,
          (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

        ccp.Value.Apply<EqHighShelfSlopeOutput, EqHighShelfHideSlopeOutput>(highShelfProvider, highShelfProviderW, (EqHighShelfHideSlopeOutput hide) => hide.Value,
          (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
      }
    }
  }
}
