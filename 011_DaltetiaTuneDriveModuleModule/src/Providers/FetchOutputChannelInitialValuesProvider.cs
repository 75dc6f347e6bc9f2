/*
 * Builds a fresh device model through a MEF factory, runs the initializer over each EQ curve
 * parameter group of the model's first output DSP, and returns those groups. Both exports are
 * created on every call and disposed when Fetch leaves its using blocks, on the return path as
 * well. The part is registered under a named contract and is not shared, so each import gets its
 * own instance.
 */
using Prism.Logging;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  [Export("output.dsp.chan.ini.values", typeof(IFetchChannelInitialValuesProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class FetchOutputChannelInitialValuesProvider : IFetchChannelInitialValuesProvider
  {

    ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;
    ExportFactory<IDeviceModelFactory> _dataModelFactory;

    [ImportingConstructor]
    public FetchOutputChannelInitialValuesProvider(ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider, ExportFactory<IDeviceModelFactory> dataModelFactory)
    {
      _initializerProvider = initializerProvider;
      _dataModelFactory = dataModelFactory;
    }

    public IReadOnlyList<EntityGroupBase> Fetch()
    {
      using (var dataModelFactoryOwner = _dataModelFactory.CreateExport())
      using (var ownedInitializerProvider = _initializerProvider.CreateExport())
      {

        var curve = dataModelFactoryOwner.Value
                                          .Create(3548, 1, false);

        // If the first output DSP is null, control falls past the using blocks to the
        // InvalidOperationException below.
        var outputDsp = (IOutputDspModel)curve.OutputDsps[0];

        if (outputDsp != null)
        {
          foreach (var parameters in outputDsp.EqCurveParameters.Select(i => i.Values))
          {
            ownedInitializerProvider.Value
                        .Parse(3548, 1, parameters);
          }
         
          // The returned groups are the same objects whose values the loop passed to Parse.
          return outputDsp.EqCurveParameters;
        }
      }

      throw new InvalidOperationException();
    }
  }
}
