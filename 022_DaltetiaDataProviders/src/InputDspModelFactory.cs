/*
 * Builds a device's channel models from its logical map, resolving each item key through the
 * parser's Select, which throws when a key has no entity. Physical inputs and input DSPs are built
 * in ascending channel number. Each input DSP receives its entities, equalizer curve groups,
 * preset number and stereo link, and its entities are then pointed back at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// NonShared makes the container create a new factory for every import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(InputDspModelFactory))]
    internal sealed class InputDspModelFactory
    {
        internal IReadOnlyList<PhysicalInputChannelModel> CreatePhysicalInputs(DeviceLogicalMap map, EntitiesParserProvider parser)
        {
            var physicalInputs = new List<PhysicalInputChannelModel>();
            // The cast in the foreach means an element of another type throws
            // InvalidCastException.
            foreach (PhysicalInputSourceChannelLogicalMap psChannel in map.PhysicalInputSourceChannels.OrderBy(i => i.ChannelNumber))
            {
                var physicalInput = new PhysicalInputChannelModel()
                                        {
                                            ChannelNo = psChannel.ChannelNumber, Values = parser.Select(psChannel.Items)
                                        };
                physicalInputs.Add(physicalInput);
            }
            return physicalInputs.AsReadOnly();
        }

        internal List<InputDspModel> CreateDsps(DeviceLogicalMap map, EntitiesParserProvider parser,
                                                List<SupportedFilter> highPassFilters)
        {
            // One read-only list is built here and shared by every input DSP returned.
            var highPassFilterModels = highPassFilters.Select(i => i.AsReadonly()).ToList().AsReadOnly();

            var inputChannels = new List<InputDspModel>();
            var inputChannelMaps = map.InputChannels.OrderBy(i => i.ChannelNumber).ToList();
            var stereoLinks = parser.Select(map.NonChannelItems).OfType<StereoLink>();
            foreach (var inputChanMap in inputChannelMaps)
            {
                // Zero-based device channel 0 becomes "A", and channel 2 becomes "C".
                var logicalName = (char)('A' + inputChanMap.ChannelNumber);
                var entities = parser.Select(inputChanMap.Items);
                var eqCurves = new List<EntityGroupBase>();
                // Null when the channel has no PresetNumber entity.
                var presetNo = entities.OfType<PresetNumber>().FirstOrDefault();

                #region Establish EqCurve Objects

                // Curve groups are added by type in a fixed order (high-pass, FIR high-shelf,
                // low-shelf, bell), so eqCurves is grouped by type rather than following the map's
                // order.
                inputChanMap.EqCurves.OfType<InputHighPassFilterEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    var eqEntities = new InputHighPassEqParameters(i.Index, parser.Select(i.Items));
                    eqCurves.Add(eqEntities);
                });
                inputChanMap.EqCurves.OfType<FirHighShelfEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    var eqEntities = new FirHighShelfEqParameters(i.Index, parser.Select(i.Items));
                    eqCurves.Add(eqEntities);
                });
                inputChanMap.EqCurves.OfType<LowShelfEqCurveParamsLogicalMap>().ToList().ForEach(i => eqCurves.Add(new LowShelfEqParameters(i.Index, parser.Select(i.Items))));
                inputChanMap.EqCurves.OfType<BellEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    var eqEntities = new BellEqParameters(i.Index, parser.Select(i.Items));
                    eqCurves.Add(eqEntities);
                });

                #endregion
                // ChannelNo is one-based, so device channel 0 shows as 1. The stereo link is the
                // one whose Index is half the channel number rounded down, so channels 2 and 3
                // share link 1.
                var inputDsp = new InputDspModel()
                                   {
                                       HighPassFilters = highPassFilterModels,
                                       LogicalName = logicalName.ToString(),
                                       Id = Guid.NewGuid(),
                                       ChannelNo = 1 + inputChanMap.ChannelNumber,
                                       DeviceChannelNo = inputChanMap.ChannelNumber,
                                       Values = entities.AsReadOnly(),
                                       EqCurveParameters = eqCurves.AsReadOnly(),
                                       PresetNumber = presetNo,
                                       StereoLink = stereoLinks != null ? stereoLinks.FirstOrDefault(i => i.Index == (int)Math.Floor(inputChanMap.ChannelNumber / 2.0)) : null,
                                   };
                // Back-references can only be set once the model exists; every channel entity and
                // every curve entity then points at this channel.
                entities.ForEach(i => i.Channel = inputDsp);
                eqCurves.ForEach(i => i.Values.ToList().ForEach(x => x.Channel = inputDsp));
                inputChannels.Add(inputDsp);
            }
            return inputChannels;
        }
    }
}
