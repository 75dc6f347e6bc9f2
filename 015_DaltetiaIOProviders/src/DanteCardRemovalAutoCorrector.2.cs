/*
 * When the device reports no Dante card installed, this corrector rewrites any fall-over route or
 * input selector whose value is a Dante option, setting it to a non-Dante default. It reads the
 * fall-over and selector entities from the layout, sorted by object number. It then gets the
 * option lists from an enums provider that is created for this call and disposed when the call
 * ends. Each fall-over item is checked, and so is the selector with the same Index. Each change
 * goes into two texts: a technical diagnostic and a user warning. Each text is published only if
 * it is non-empty.
 */
namespace Daltetia.IO.Providers {
    using Prism.Events;
    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Performs 'auto correction' of device input channels.  Not all endpoint methods are supported
    /// by all devices.
    /// </summary>
    /// <seealso cref="Daltetia.Data.IDeviceValuesAutoCorrectProvider" />
    [Export(typeof(IDeviceValuesAutoCorrectProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DanteCardRemovalAutoCorrector : IDeviceValuesAutoCorrectProvider {
        /// <summary>
        /// Initializes a new instance of the <see cref="DanteCardRemovalAutoCorrector"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="enumsProvider">The enums provider.</param>
        [ImportingConstructor]
        public DanteCardRemovalAutoCorrector(IEventAggregator eventAggregator,
            ExportFactory<IDeviceInputChannelEnumsProvider> enumsProvider) {

            this._eventAggregator = eventAggregator;
            this._enumsProvider = enumsProvider;
        }

        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The enums provider
        /// </summary>
        private readonly ExportFactory<IDeviceInputChannelEnumsProvider> _enumsProvider;

        /// <summary>
        /// Parses the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        public void Parse(IDevice device) {
            const string dante = "Dante";

            // With a Dante card present, Dante options are valid, so nothing is changed or
            // published.
            if (device.DeviceInfo.IsDanteInstalled) {
                return;
            }

            var fallOverItems = device.Layout.AllEntities.OfType<RouteInputAuto>().OrderBy(i => i.ObjectNumber).ToList();
            var selectors = device.Layout.AllEntities.OfType<RouteSelect>().OrderBy(i => i.ObjectNumber).ToList();
            using (var factory = _enumsProvider.CreateExport()) {
                // All option groups are flattened and only the first entry per Value is kept. If
                // two groups both hold value 3, that value counts once.
                var canDefault = factory.Value.FetchFallOverEnumValues(device.DeviceInfo.ModelNo, device.DeviceInfo.InterfaceNo)
                    .SelectMany(c => c.Items)
                    .GroupBy(i => i.Value)
                    .Select(g => g.First())
                    .ToList();

                var inputChannels = factory.Value.FetchInputTypeEnumValues(device.DeviceInfo.ModelNo).ToList();
                var dantes = canDefault.Where(i => i.Key.Contains(dante)).ToList();
                // The default is the first non-Dante option in that order. First throws
                // InvalidOperationException when every option is Dante or there are no options.
                var defaultValue = canDefault.Except(dantes).First();
                var values = dantes.Select(i => i.Value).ToList();

                // builder holds the technical detail with object and method numbers and raw
                // values. builder1 holds the user text with option keys.
                var builder = new StringBuilder();
                var builder1 = new StringBuilder();
                foreach (var fallOverItem in fallOverItems) {
                    if (values.Contains(fallOverItem.Value)) {
                        var original = fallOverItem.Value;
                        builder.AppendLine(string.Format(CultureInfo.CurrentCulture, "Fall-over route channel {0} defaulted to {1} from {2}.  ObjNo: {3}, Meth: {4}",
                            fallOverItem.Index, defaultValue.Value, original, fallOverItem.ObjectNumber, fallOverItem.MethodNumber));
                        builder1.AppendLine(string.Format(CultureInfo.CurrentCulture, "Fall over route on Channel {0} defaulted to {1}", fallOverItem.Index, defaultValue.Key));
                        // The old value was saved in original before this overwrite, so the
                        // message can report both values.
                        fallOverItem.Value = defaultValue.Value;
                    }

                    // Input-type channels are matched with an offset of one, so Index 0 matches
                    // ChannelNumber 1. First throws if no channel matches.
                    var items = inputChannels.Where(i => i.ChannelNumber == fallOverItem.Index + 1).First().Items;
                    var danters = items.Where(i => i.Key.Contains(dante)).ToList();
                    var defaulters = items.Except(danters).First();
                    var valued = danters.Select(i => i.Value).ToList();
                    // The selector is paired by equal Index, not by list position. First throws if
                    // there is none.
                    var selector = selectors.First(i => i.Index == fallOverItem.Index);
                    // This check runs for every fall-over item, whether or not its fall-over value
                    // was changed.
                    if (valued.Contains(selector.Value)) {
                        var original = selector.Value;
                        selector.Value = defaulters.Value;
                        builder.AppendLine(string.Format(CultureInfo.CurrentCulture, "Input Type for channel {0} defaulted to {1} from {2}.  ObjNo: {3}, Meth: {4}", selector.Index, defaulters.Value, original, selector.ObjectNumber, selector.MethodNumber));
                        builder1.AppendLine(string.Format(CultureInfo.CurrentCulture, "Input type on Channel {0} defaulted to {1}", selector.Index, defaulters.Key));
                    }
                }

                // Both events use the same title resource and go out only when at least one value
                // changed.
                if (builder.Length > 0) {
                    _eventAggregator.GetEvent<DiagnosticEvent>().Publish(new DiagnosticEventInfo {
                        Title = Properties.Resources.String10,
                        Details = builder.ToString()
                    });
                }

                if (builder1.Length > 0) {
                    _eventAggregator.GetEvent<InsertWarningEvent>().Publish(new LogInformation {
                        Title = Properties.Resources.String10,
                        Details = builder1.ToString()
                    });
                }
            }
        }
    }
}
