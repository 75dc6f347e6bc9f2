/*
 * Copies equalizer settings from clipboard data onto one input channel's EQ curves. Paste first
 * checks the source and destination parameter groups. It pairs the groups by Index for three curve
 * kinds and requires exactly 2 low shelf pairs, 6 bell pairs and 1 FIR high shelf pair. Then a
 * single policy object from the factory is Init'ed and used for every field copy. Most fields are
 * copied by plain assignment. One field per curve is copied through the curve view model instead,
 * which flattens or unflattens the curve according to the saved flat state.
 */
using System;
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
    /// Exported for composition under IEqPasteProvider, with NonShared creation so each import gets
    /// its own instance; the policy attribute names the same two types that Paste casts its
    /// arguments to.
    /// </summary>
    [Export(typeof(IEqPasteProvider))]
    [EqPastePolicy(typeof(InputEqClipboardData), typeof(IInputDspModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PasteInputEq2InputChannel : IEqPasteProvider
    {
        /// <summary>
        /// Imported by the named contract; each Paste creates and disposes its own policy export
        /// from it, so no policy state carries over between pastes.
        /// </summary>
        private ExportFactory<IPastePolicyProvider> _copyPastePolicyFactory;

        [ImportingConstructor]
        public PasteInputEq2InputChannel([Import("Paste.if.both.entities.visible.policy")] ExportFactory<IPastePolicyProvider> copyPastePolicyFactory)
        {
            _copyPastePolicyFactory = copyPastePolicyFactory;
        }
       /// <summary>
       /// source must be an InputEqClipboardData and channel an IInputDspModel, or the casts throw
       /// InvalidCastException; channelCurves must hold a view model for every pasted curve index,
       /// or First throws inside the copy lambdas.
       /// </summary>
       public void Paste(EqClipboardDataTransferObjectBase source, object channel, IEnumerable<object> channelCurves)
        {
            InputEqClipboardData pasteData = (InputEqClipboardData)source;

            IInputDspModel inputChannel = (IInputDspModel)channel;
            var eqCurveParameters = inputChannel.EqCurveParameters;

            // Only handed to the policy's Init below.
            var isConcealedConverter = new IsConcealedConverter();

            IDevice device = (IDevice)inputChannel.Device;

            // An inner join on Index, so source groups with no destination of the same index are
            // dropped and duplicate indices multiply pairs; e.g. source indices 0,1 against
            // destination 0,1 gives 2 pairs. The query is deferred, so Count() and the later
            // foreach each re-run it.
            var lowShelfPairs =
                  from sourceParams in pasteData.EqParameters.OfType<LowShelfEqParameters>()
                  join destinatinationParam in eqCurveParameters.OfType<LowShelfEqParameters>()
                        on sourceParams.Index equals destinatinationParam.Index
                  select (
                        ValuesToPaste: sourceParams.Values,
                        ValuesToModify: destinatinationParam.Values,
                        destinatinationParam.Index
                  );
            // All three count checks run before the policy is created, so a mismatched paste
            // throws without changing the channel.
            if (lowShelfPairs.Count() != 2)
            {
                throw new InvalidOperationException("Expecting 2 low shelfs");
            }

            var bellPairs =
                  from sourceParams in pasteData.EqParameters.OfType<BellEqParameters>()
                  join destinatinationParam in eqCurveParameters.OfType<BellEqParameters>()
                        on sourceParams.Index equals destinatinationParam.Index
                  select (
                        ValuesToPaste: sourceParams.Values,
                        ValuesToModify: destinatinationParam.Values,
                        destinatinationParam.Index
                  );
            if (bellPairs.Count() != 6)
            {
                throw new InvalidOperationException("Expecting 6 bell curves");
            }

            var lowHighShelfPairs =
                  from sourceParams in pasteData.EqParameters.OfType<FirHighShelfEqParameters>()
                  join destinatinationParam in eqCurveParameters.OfType<FirHighShelfEqParameters>()
                        on sourceParams.Index equals destinatinationParam.Index
                  select (
                        ValuesToPaste: sourceParams.Values,
                        ValuesToModify: destinatinationParam.Values,
                        destinatinationParam.Index
                  );
            if (lowHighShelfPairs.Count() != 1)
            {
                throw new InvalidOperationException("Expecting 1 FIR High Shelf");
            }

            // The export is disposed when the block ends, after all three curve kinds are copied;
            // Init must run before any Apply.
            using (var copyPastePolicyLifeTimeContext = _copyPastePolicyFactory.CreateExport())
            {
                // The policy gets the converter, the copied data's device and user info, and the
                // destination device's OEM brand id.
                copyPastePolicyLifeTimeContext.Value.Init(isConcealedConverter, pasteData.DeviceInfo, pasteData.UserInfo, device.DeviceInfo.OemBrandId);
                foreach (var lowShelf in lowShelfPairs)
                {
                    // Each side is wrapped once per pair and shared by the three Apply calls
                    // below.
                    var valuesToPaste = new EntityPickerProvider(lowShelf.ValuesToPaste);
                    var valuesToModify = new EntityPickerProvider(lowShelf.ValuesToModify);

                    // Apply takes the value type and its matching hide type, a selector for the
                    // hide flag, and the copy action; here the action does not assign
                    // valueToModify but sends the pasted gain through the curve view model.
                    copyPastePolicyLifeTimeContext.Value.Apply<EqLowShelfGainInput, EqLowShelfHideGainInput>(
                       valuesToPaste,
                       valuesToModify,
                       (EqLowShelfHideGainInput hide) => hide.Value,
                       (valueToPaste, valueToModify) =>
                       {
                           // Finds the saved flat state for this low shelf by curve type and
                           // index; First throws if the clipboard data lacks one.
                           var sourceCurveState = pasteData.FlattenedStates.OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.LowShelf && i.Index == lowShelf.Index);
                           var destinationCurve = channelCurves.OfType<InputLowShelfResponseCurveParamViewModel>().First(i => i.Index == lowShelf.Index);
                           // A flat source curve is flattened from its saved state; otherwise the
                           // curve is unflattened with the pasted gain value.
                           if (sourceCurveState.IsFlat)
                           {
                               destinationCurve.FlattenCurve(sourceCurveState);
                           }
                           else
                           {
                               destinationCurve.UnflattenCurve(valueToPaste.Value);
                           }
                       });

                    // Slope and frequency are copied by direct assignment, with no curve view
                    // model involved.
                    copyPastePolicyLifeTimeContext.Value.Apply<EqLowShelfSlopeInput, EqLowShelfHideSlopeInput>(
                      valuesToPaste,
                      valuesToModify,
                      (EqLowShelfHideSlopeInput hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

                    copyPastePolicyLifeTimeContext.Value.Apply<EqLowShelfFrequencyInput, EqLowShelfHideFrequencyInput>(
                      valuesToPaste,
                      valuesToModify,
                      (EqLowShelfHideFrequencyInput hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                }

                // Same three-step pattern as the low shelves, run once for each of the 6 bell
                // pairs.
                foreach (var bell in bellPairs)
                {
                    var valuesToPaste = new EntityPickerProvider(bell.ValuesToPaste);
                    var valuesToModify = new EntityPickerProvider(bell.ValuesToModify);

                    copyPastePolicyLifeTimeContext.Value.Apply<BellGainInput, BellHideGain>(
                       valuesToPaste,
                       valuesToModify,
                       (BellHideGain hide) => hide.Value,
                       (valueToPaste, valueToModify) =>
                       {
                           // Matches on EqCurveType.Bell and the bell's index, so low shelf states
                           // with the same index are not picked up.
                           var sourceCurveState = pasteData.FlattenedStates.OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.Bell && i.Index == bell.Index);
                           var destinationCurve = channelCurves.OfType<InputBellResponseCurveParamViewModel>().First(i => i.Index == bell.Index);
                           if (sourceCurveState.IsFlat)
                           {
                               destinationCurve.FlattenCurve(sourceCurveState);
                           }
                           else
                           {
                               destinationCurve.UnflattenCurve(valueToPaste.Value);
                           }
                       });

                    copyPastePolicyLifeTimeContext.Value.Apply<BellWidthInput, BellHideWidth>(
                      valuesToPaste,
                      valuesToModify,
                      (BellHideWidth hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

                    copyPastePolicyLifeTimeContext.Value.Apply<BellFrequencyInput, BellHideFrequency>(
                      valuesToPaste,
                      valuesToModify,
                      (BellHideFrequency hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                }

                foreach (var firHighShelf in lowHighShelfPairs)
                {
                    var valuesToPaste = new EntityPickerProvider(firHighShelf.ValuesToPaste);
                    var valuesToModify = new EntityPickerProvider(firHighShelf.ValuesToModify);

                    // For the FIR high shelf, the flatten/unflatten step is attached to the
                    // frequency entry rather than to gain.
                    copyPastePolicyLifeTimeContext.Value.Apply<EqHighShelfFirFrequencyInput, EqHighShelfFirHideFrequencyInput>(
                       valuesToPaste,
                       valuesToModify,
                       (hide) => hide.Value,
                       (valueToPaste, valueToModify) =>
                       {
                           var sourceCurveState = pasteData.FlattenedStates.OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.FirHighShelf && i.Index == firHighShelf.Index);
                           var destinationCurve = channelCurves.OfType<InputFirHighShelfResponseCurveParamViewModel>().First(i => i.Index == firHighShelf.Index);
                           if (sourceCurveState.IsFlat)
                           {
                               destinationCurve.FlattenCurve(sourceCurveState);
                           }
                           else
                           {
                               destinationCurve.UnflattenCurve(valueToPaste.Value);
                           }
                       });

                    // Here gain is a plain copy, unlike the low shelf and bell loops.
                    copyPastePolicyLifeTimeContext.Value.Apply<EqHighShelfFirGainInput, EqHighShelfFirHideGainInput>(
                      valuesToPaste,
                      valuesToModify,
                      (hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

                    // The enable flag is copied as well, under the same policy.
                    copyPastePolicyLifeTimeContext.Value.Apply<EqHighShelfFirEnableInput, EqHighShelfFirHideEnableInput>(
                      valuesToPaste,
                      valuesToModify,
                      (hide) => hide.Value,
                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                }
            }
        }
    }
}
