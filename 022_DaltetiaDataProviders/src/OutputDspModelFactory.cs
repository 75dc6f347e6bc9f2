/*
 * Turns a device's logical map into one output DSP model per output channel, resolving each
 * channel's raw items through the entity parser. Non-master channels are built first and bridge
 * masters last, so a master can link to a partner that is already built, while bridgeable
 * non-masters queue an action that links them after every model exists. Once a model is built,
 * each parsed entity it holds gets its Channel pointed back at it, and the list is returned sorted
 * by channel number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    [Export(typeof(OutputDspModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class OutputDspModelFactory
    {
        /// <summary>
        /// Channel numbers in the map are zero-based and get 1 added: a channel with ChannelNumber
        /// 0 becomes ChannelNo 1, and a PartnerChannelNumber of 1 is looked up as ChannelNo 2.
        /// </summary>
        public List<OutputDspModel> Create(
            IDeviceModelLayout parent,
            DeviceLogicalMap map,
            EntitiesParserProvider parser,
            List<SupportedFilter> xOverHighPassFilters,
            List<SupportedFilter> xOverLowPassFilters)
        {
            // Wrapped once here, so every returned model shares the same two read-only filter
            // collections; AsReadonly also caches, so repeated calls yield the same filter
            // objects.
            ReadOnlyCollection<ISupportedFilter> pHighXOverFilters = xOverHighPassFilters.Select(i => i.AsReadonly()).ToList().AsReadOnly();
            ReadOnlyCollection<ISupportedFilter> pLowXOverFilters = xOverLowPassFilters.Select(i => i.AsReadonly()).ToList().AsReadOnly();

            // Non-masters come first and masters last, and each group keeps its source order; for
            // channel 0 as master and channel 1 as non-master, the build order becomes 1, then 0.
            List<OutputDspChannelLogicalMap> orderedOuputChannels = map.OutputChannels.Where(i => !i.BridgeConfig.IsMaster).ToList();
            orderedOuputChannels.AddRange(map.OutputChannels.Where(i => i.BridgeConfig.IsMaster));

            List<OutputDspModel> result = new List<OutputDspModel>();
            // Deferred links for bridgeable non-master channels, which run only after the loop
            // because every such channel is built before any master.
            List<Action> postBuildHookupList = new List<Action>();

            foreach (OutputDspChannelLogicalMap chan in orderedOuputChannels)
            {
                List<EntityBase> eqCurveValues = parser.Select(chan.Items);
                // Single throws unless there is exactly one TMax map and exactly one Vx map; the
                // XMax map below is optional and yields an empty list when absent.
                List<EntityBase> tmaxLimLimiterValues = parser.Select(chan.LimiterItems.OfType<TmaxLimiterItemsLogicalMap>().Single().Items);
                List<EntityBase> vxLimiterValues = parser.Select(chan.LimiterItems.OfType<VxLimiterItemsLogicalMap>().Single().Items);
                XmaxLimiterItemsLogicalMap xMax = chan.LimiterItems.OfType<XmaxLimiterItemsLogicalMap>().FirstOrDefault();
                List<EntityBase> xmaxLimiterValues = xMax == null ? new List<EntityBase>() : parser.Select(xMax.Items);
                // The channel's own values must hold exactly one route source and one Dante route
                // source, or Single throws.
                RouteSource route = eqCurveValues.OfType<RouteSource>().Single();
                RouteDanteSource danteRoute = eqCurveValues.OfType<RouteDanteSource>().Single();

                // A socket selector is optional, but more than one still makes Single throw.
                List<RouteSocketSelect> routeSocketSelectList = eqCurveValues.OfType<RouteSocketSelect>().ToList();
                RouteSocketSelect routeSocket = null;
                if (routeSocketSelectList.Any())
                    routeSocket = routeSocketSelectList.Single();

                // Curves are grouped by kind in a fixed order (high shelf, low shelf, bell,
                // crossover high pass, crossover low pass, FIR), not by their Index; within a
                // kind, source order is kept.
                List<EntityGroupBase> eqCurves = new List<EntityGroupBase>();

                chan.EqCurves.OfType<HighShelfEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    HighShelfEqParameters eq = new HighShelfEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items));
                    eqCurves.Add(eq);
                });
                chan.EqCurves.OfType<LowShelfEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                    eqCurves.Add(new LowShelfEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items))));
                chan.EqCurves.OfType<BellEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    BellEqParameters eq = new BellEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items)
                        );
                    eqCurves.Add(eq);
                });
                chan.EqCurves.OfType<XoverHighPassCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    XOverHighPassEqParameters eq = new XOverHighPassEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items));
                    eqCurves.Add(eq);
                });
                chan.EqCurves.OfType<XoverLowPassCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    XOverLowPassEqParameters eq = new XOverLowPassEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items));
                    eqCurves.Add(eq);
                });
                chan.EqCurves.OfType<OutputFirEqCurveParamsLogicalMap>().ToList().ForEach(i =>
                {
                    OutputFirEqParameters eq = new OutputFirEqParameters(
                        index: i.Index,
                        values: parser.Select(i.Items));
                    eqCurves.Add(eq);
                });

                OutputDspBridgeConfigModel bridgeCfg;
                if (chan.BridgeConfig.IsMaster)
                {
                    // A master's partner must already be in result; First throws
                    // InvalidOperationException when no built model has the partner's ChannelNo.
                    bridgeCfg = new OutputDspBridgeConfigModel
                    {
                        IsEnabled = true,
                        Values = parser.Select(chan.BridgeConfig.Values),
                        PartnerChannel = result.First(y => y.ChannelNo == chan.BridgeConfig.PartnerChannelNumber + 1)
                    };
                }
                else
                {
                    // Non-masters carry no bridge values; for a bridgeable one, the queued action
                    // fills in the partner later, and Find leaves it null if no model matches.
                    bridgeCfg = new OutputDspBridgeConfigModel
                    {
                        IsEnabled = false,
                        Values = null,
                        PartnerChannel = null
                    };

                    // Since postBuildHookupList is built following an ordered iteration (slave needs master already built)
                    if (chan.BridgeConfig.IsBridgeable)
                        postBuildHookupList.Add(() =>
                            bridgeCfg.PartnerChannel = result.Find(
                                    z => z.ChannelNo == chan.BridgeConfig.PartnerChannelNumber + 1));
                }

                // Union drops duplicates under the default equality comparer and keeps first-seen
                // order Vx, TMax, XMax, so this combined list can be shorter than the three
                // separate lists kept below.
                List<EntityBase> allLimiterValues = Enumerable.Union(Enumerable.Union(
                        vxLimiterValues,
                        tmaxLimLimiterValues),
                        xmaxLimiterValues)
                    .ToList();

                OutputDspModel dsp = new OutputDspModel
                {
                    Id = Guid.NewGuid(),
                    Parent = parent,
                    ChannelNo = chan.ChannelNumber + 1,
                    Values = eqCurveValues.AsReadOnly(),
                    EqCurveParameters = eqCurves.AsReadOnly(),
                    Route = route,
                    DanteRoute = danteRoute,
                    RouteSocket = routeSocket,
                    LimiterValues = allLimiterValues.AsReadOnly(),
                    VxLimiterValues = vxLimiterValues.ToList().AsReadOnly(),
                    XmaxLimiterValues = xmaxLimiterValues.ToList().AsReadOnly(),
                    TMaxLimiterValues = tmaxLimLimiterValues.ToList().AsReadOnly(),
                    XOverHighPassFilters = pHighXOverFilters,
                    XOverLowPassFilters = pLowXOverFilters,
                    BridgeConfiguration = bridgeCfg
                };
                result.Add(dsp);

                // Hookup channel
                eqCurveValues.ForEach(i => i.Channel = dsp);
                eqCurves.ForEach(i => i.Values.ToList().ForEach(x => x.Channel = dsp));
                route.Channel = dsp;
                danteRoute.Channel = dsp;
                allLimiterValues.ForEach(i => i.Channel = dsp);
                if (routeSocket != null)
                    routeSocket.Channel = dsp;

                if (bridgeCfg.Values != null)
                    bridgeCfg.Values.ToList().ForEach(i => i.Channel = dsp);
            }

            // Runs only once result holds every built model, so a non-master's Find can reach a
            // master that was built after it.
            postBuildHookupList.ForEach(a => a.Invoke());

            // Ordering by ChannelNo for easier navigation of values
            return result.OrderBy(y => y.ChannelNo).ToList();
        }
    }
}
