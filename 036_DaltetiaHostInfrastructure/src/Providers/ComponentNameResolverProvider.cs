using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// The component name resolver helps to find the component name for a speaker and output.
    /// </summary>
    [Export(typeof(ComponentNameResolverProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ComponentNameResolverProvider
    {
        private readonly IOemComponentNamesProvider _oemComponentNamesProvider;

        /// <summary>
        /// Constructor for the resolver.
        /// </summary>
        /// <param name="oemComponentNamesProvider">The component names provider.</param>
        [ImportingConstructor]
        public ComponentNameResolverProvider(IOemComponentNamesProvider oemComponentNamesProvider)
        {
            _oemComponentNamesProvider = oemComponentNamesProvider;
        }
        /// <summary>
        /// Resolves the component name for an output.
        /// </summary>
        /// <param name="outputDspModel">An output for which to resolve the component name.</param>
        /// <param name="changeSubscriber">An event raised when the component names change.</param>
        /// <returns>The component name for the provided <paramref name="outputDspModel"/> otherwise returns the empty string.</returns>
        public string ResolveName(IOutputDspModel outputDspModel, PropertyChangedEventHandler changeSubscriber)
        {
            // Returns the empty string when the output has no IDevice attached.
            var associatedDevice = outputDspModel.Device as IDevice;
            if (associatedDevice is IDevice device)
            {
                // Single throws unless the output has exactly one InfoBandName value. The
                // subscription is made before the name is checked, so the caller is told of
                // changes even when a fallback name is returned.
                var infoBandName = outputDspModel.Values.OfType<InfoBandName>().Single();
                infoBandName.PropertyChanged -= changeSubscriber;
                infoBandName.PropertyChanged += changeSubscriber;
                // Null characters count as blank here, so a band name of only "\0\0" falls through
                // to the component names; a non-blank name is returned as stored, nulls included.
                if (!string.IsNullOrWhiteSpace(infoBandName?.Value?.Replace('\0', ' ')))
                {
                    return infoBandName.Value;
                }
                var componentNames = DeviceComponentNames(device);
                // The number indexes the device layout's ComponentName entries; an out-of-range
                // number gives the empty string.
                var userDefinedNumber = ResolveComponentNumber(outputDspModel).Value;
                if(userDefinedNumber < componentNames.Count)
                {
                    var componentName = componentNames[(int)userDefinedNumber];
                    var name = componentName.Value;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        // Only a non-blank layout name is watched; the internal fallback names are
                        // not observed.
                        componentName.PropertyChanged -= changeSubscriber;
                        if (changeSubscriber != null) componentName.PropertyChanged += changeSubscriber;
                        return name;
                    }
                    else
                    {
                        // A blank layout name falls back to the brand's built-in name at the same
                        // index.
                        var internalNames = InternalComponentNames(device);
                        if(userDefinedNumber < internalNames.Count)
                            return internalNames[(int)userDefinedNumber].Name;
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Resolves the component name for a channel.
        /// </summary>
        /// <param name="componentNameIndex">The index of the component to resolve.</param>
        /// <param name="changeSubscriber">An event raised when the component names change.</param>
        /// <param name="destinationDevice">A device for which to resolve the component name.</param>
        public string ResolveName(int componentNameIndex, PropertyChangedEventHandler changeSubscriber, object destinationDevice)
        {
            var associatedDevice = destinationDevice as IDevice;
            if (associatedDevice is IDevice device)
            {
                var componentNames = DeviceComponentNames(device);
                if (componentNameIndex < componentNames.Count)
                {
                    var componentName = componentNames[componentNameIndex];
                    var name = componentName.Value;
                    
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        componentName.PropertyChanged -= changeSubscriber;
                        if (changeSubscriber != null) componentName.PropertyChanged += changeSubscriber;
                        return name;
                    }
                    else
                    {
                        var internalNames = InternalComponentNames(device);
                        if(componentNameIndex < internalNames.Count)
                            return internalNames[componentNameIndex].Name;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Built-in names for the device's brand, then for the "evtalin" entry; gives an empty list
        /// if neither is found.
        /// </summary>
        private List<IComponentNameInfo> InternalComponentNames(IDevice device)
        {
            var oemNames = _oemComponentNamesProvider.Fetch();
            var component = oemNames.FirstOrDefault(i => i.Id == device.DeviceInfo.OemBrandId);
            component ??= oemNames.FirstOrDefault(i => i.Id == "evtalin");
            var names = component?.ComponentNames;
            if(names == null)
            {
                names = Enumerable.Empty<IComponentNameInfo>();
            }

            return names.ToList();
        }

        /// <summary>
        /// Resolves the component names for a device layout.
        /// </summary>
        /// <param name="device">A device containing a layout to search.</param>
        /// <returns>The <c>List</c> of component names for the provided <paramref name="device"/> otherwise returns an empty list.</returns>
        public List<ComponentName> DeviceComponentNames(IDevice device)
        {
            return device.Layout.AllEntities.OfType<ComponentName>().ToList();
        }

        /// <summary>
        /// Resolves the component number from the provided <paramref name="outputDspModel"/>.
        /// </summary>
        /// <param name="outputDspModel">An output containing an info component number.</param>
        /// <returns>The <see cref="InfoComponentNumber"/> for the channel.</returns>
        public InfoComponentNumber ResolveComponentNumber(IOutputDspModel outputDspModel)
        {
            // Throws unless the output holds exactly one InfoComponentNumber.
            return outputDspModel.Values.OfType<InfoComponentNumber>().Single();
        }
        /// <summary>
        /// Removes the subscription to the component name provider.
        /// </summary>
        /// <param name="outputDspModel">An output for which to resolve the component name.</param>
        /// <param name="changeSubscriber">An event raised when the component names change.</param>
        public void RemoveSubscription(IOutputDspModel outputDspModel, PropertyChangedEventHandler changeSubscriber)
        {
            var associatedDevice = outputDspModel.Device as IDevice;
            if (associatedDevice is IDevice device)
            {
                foreach (var infoBandName in outputDspModel.Values.OfType<InfoBandName>())
                    infoBandName.PropertyChanged -= changeSubscriber;
                var componentNames = DeviceComponentNames(device);
                var componentNameNumber = ResolveComponentNumber(outputDspModel).Value;
                if (componentNameNumber < componentNames.Count)
                {
                    var componentName = componentNames[(int)componentNameNumber];
                    componentName.PropertyChanged -= changeSubscriber;
                }
            }
        }
    }
}
