/*
 * Splits a device's entities into inbound and outbound binding sets and checks that their shape is
 * acceptable, throwing DeviceCompositionException when it is not. Parse drops the excluded items
 * and keys the inbound blob and scalar bindings by the string from a freshly created routing key
 * formatter. It then collects the distinct outbound bindings by kind. The formatter export lives
 * for one Parse call only and is disposed at the end of it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(BindingsParser))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BindingsParser
    {
        private readonly ExportFactory<IRoutingKeyFormatter> _keyFormatterFactory;

        [ImportingConstructor]
        public BindingsParser([Import("layer.zero.key.formatter")]
                              ExportFactory<IRoutingKeyFormatter> keyFormatter)
        {
            _keyFormatterFactory = keyFormatter;
        }

        public BindingsParserResult Parse(IEnumerable<EntityBase> items, IEnumerable<EntityBase> excludeItems)
        {
            var result = new BindingsParserResult();

            using (var keyFormatter = _keyFormatterFactory.CreateExport())
            {
                // Except uses default equality and also drops duplicates within items, so a
                // repeated entity counts once in every check below.
                var orderedResults = items.Except(excludeItems).ToList();

                // Blob inbounds
                var blobInbounds =
                    orderedResults.Where(x => x.InboundBinding is IInboundBlobBinding)
                                  .ToDictionary(
                                      e => keyFormatter.Value.Format(e),
                                      v => (IInboundBlobBinding)v.InboundBinding
                                   );

                if (!blobInbounds.Any()) throw new DeviceCompositionException();

                // Both dictionaries come from ToDictionary, which throws ArgumentException when
                // two entities of the same kind format to the same key, so routing keys must be
                // unique within each kind.
                var scalarInbounds =
                    orderedResults.Where(x => x.InboundBinding is IInboundScalarBinding)
                                  .ToDictionary(
                                      e => keyFormatter.Value.Format(e),
                                      v => (IInboundScalarBinding)v.InboundBinding
                                   );

                if (!scalarInbounds.Any()) throw new DeviceCompositionException();

                // Every remaining item must carry either a blob or a scalar inbound binding; an
                // item with neither makes the counts differ.
                if (blobInbounds.Count + scalarInbounds.Count != orderedResults.Count)
                {
                    throw new DeviceCompositionException();
                }

                result.InboundBlobRoutes = blobInbounds;
                result.InboundScalarRoutes = scalarInbounds;

                // Outbound bindings
                var uniqueOutbounds = orderedResults.Select(e => e.OutboundBinding).Distinct().ToList();

                // Checking the abundant usecase where unique outbounds can be fewer
                // than the inbound
                if (uniqueOutbounds.Count >= blobInbounds.Count ||
                    uniqueOutbounds.Count >= scalarInbounds.Count ||
                    uniqueOutbounds.Count >= orderedResults.Count)
                {
                    // Reached when the distinct outbounds are not strictly fewer than the blob
                    // inbounds, the scalar inbounds and the item count. For example, 4 blob and 3
                    // scalar inbounds over 7 items allow at most 2 distinct outbounds, and the
                    // checks below then need at least one of each kind.
                    throw new DeviceCompositionException();
                }

                result.OutboundBlobBindings = uniqueOutbounds.OfType<IOutboundBlobBinding>().ToList();

                if (!result.OutboundBlobBindings.Any()) throw new DeviceCompositionException();

                result.OutboundScalarBindings = uniqueOutbounds.OfType<IOutboundScalarBinding>().ToList();

                if (!result.OutboundScalarBindings.Any()) throw new DeviceCompositionException();

                // Fails when any excluded item is also one of the scalar outbound bindings, with
                // both sides compared as OutboundBindingBase.
                if (excludeItems.OfType<OutboundBindingBase>()
                                .Intersect(result.OutboundScalarBindings.OfType<OutboundBindingBase>())
                                .Any())
                {
                    throw new DeviceCompositionException();
                }
            }

            return result;
        }
    }

    internal sealed class BindingsParserResult
    {
        public Dictionary<string, IInboundBlobBinding> InboundBlobRoutes { get; set; }

        public Dictionary<string, IInboundScalarBinding> InboundScalarRoutes { get; set; }

        public List<IOutboundBlobBinding> OutboundBlobBindings { get; set; }

        public List<IOutboundScalarBinding> OutboundScalarBindings { get; set; }
    }
}
