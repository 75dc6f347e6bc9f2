/*
 * Builds a fresh device model and returns the EQ curve parameter groups of its first input
 * channel, after each group's values have been filled with their initial settings. The same fixed
 * arguments are passed to the model factory and to the initialiser. Both factory exports are
 * created and disposed within a single call.
 */
using Daltetia.Data;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export("input.dsp.chan.ini.values", typeof(IFetchChannelInitialValuesProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FetchInputChannelInitialValuesProvider : IFetchChannelInitialValuesProvider
    {
        #region Constructor

        [ImportingConstructor]
        public FetchInputChannelInitialValuesProvider(
                        ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider,
                        ExportFactory<IDeviceModelFactory> dataModelFactory)
        {
            _initializerProvider = initializerProvider;
            _dataModelFactory = dataModelFactory;
        }

        #endregion

        #region Publics

        public IReadOnlyList<EntityGroupBase> Fetch()
        {
            using (var provider = _dataModelFactory.CreateExport())
            using (var initialiser = _initializerProvider.CreateExport())
            {
                var channel = provider.Value.Create(3548, 1, false);
                // If the first input channel is not an input DSP model, control leaves both using
                // blocks and an InvalidOperationException is thrown.
                if (channel.InputChannels[0] is IInputDspModel input)
                {
                    // ToList materialises the value collections before the initialiser runs over
                    // each of them.
                    input
                            .EqCurveParameters
                            .Select(i => i.Values)
                            .ToList()
                            .ForEach(i => initialiser.Value.Parse(3548, 1, i));
                    // Returns the groups whose values were just initialised in place.
                    return input.EqCurveParameters;
                }
            }

            throw new System.InvalidOperationException();
        }
        #endregion

        /// <summary>
        /// Creates the initialiser export used to fill parameter values.
        /// </summary>
        private ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;

        /// <summary>
        /// Creates the device model export used to build the channel.
        /// </summary>
        private ExportFactory<IDeviceModelFactory> _dataModelFactory;
    }
}
