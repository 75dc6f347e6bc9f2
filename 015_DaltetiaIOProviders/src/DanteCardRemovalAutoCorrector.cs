using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;

namespace Daltetia.IO.Providers
{
  /// <summary>
  /// Fixes illegal input type / fall-over channel values where Dante has been removed
  /// Invalid values are corrected without device make configuration loss, through the use of the model brief
  /// Necessary because devices may have been input-typed to Dante before their Dante cards were removed.
  /// </summary>
  [Export(typeof(IDeviceValuesAutoCorrectProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class DanteCardRemovalAutoCorrector : IDeviceValuesAutoCorrectProvider
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly ExportFactory<IDeviceInputChannelEnumsProvider> _enumsProvider;

    [ImportingConstructor]
    public DanteCardRemovalAutoCorrector(IEventAggregator eventAggregator,
                                         ExportFactory<IDeviceInputChannelEnumsProvider> enumsProvider)
    {
      _eventAggregator = eventAggregator;
      _enumsProvider = enumsProvider;
    }

    /// <summary>
    /// Does nothing when the card is reported installed. Otherwise each fall-over item is paired
    /// with the input-type item of the same Index. Any Dante value on either is reset to the first
    /// non-Dante option.
    /// </summary>
    public void Parse(IDevice device)
    {
      if (device.DeviceInfo.IsDanteInstalled) return;//no need, dante should be fully operable in software
      // Sorting by ObjectNumber keeps the audit lines in a stable order.
      var fallOverRoutingItems = device.Layout.AllEntities.OfType<RouteInputAuto>().OrderBy(i => i.ObjectNumber).ToList();
      var inputTypeItems = device.Layout.AllEntities.OfType<RouteSelect>().OrderBy(i => i.ObjectNumber).ToList();
      //get values from the model brief, which is the 'true' status of the device, in some cases cards may have been removed
      //meaning values previously written to device are now 'illegal'
      using (var thisFactory = _enumsProvider.CreateExport())
      {
        // Options from all lists are de-duplicated by Value, keeping the first key seen. For
        // example, two entries with value 3 leave one.
        List<EnumValueItem> fallOvers = thisFactory.Value.FetchFallOverEnumValues(device.DeviceInfo.ModelNo,
                                                                                         device.DeviceInfo.InterfaceNo)
                                                 .SelectMany(c => c.Items).GroupBy(i => i.Value)
                                                 .Select(g => g.First())
                                                 .ToList();

        List<InputSourceChannelItem> modelBriefDetails = thisFactory.Value.FetchInputTypeEnumValues(device.DeviceInfo.ModelNo)
                                                  .ToList();

        // Dante options are recognised only by a case-sensitive "Dante" in the key.
        var danteChannelRoutes = fallOvers.Where(i => i.Key.Contains("Dante")).ToList();
        //get a default value to replace whatever illegal value is about to be corrected
        EnumValueItem fallOverSafeDefault = fallOvers.Except(danteChannelRoutes).First();
        List<int> ordinalFallOverDanteValues = danteChannelRoutes.Select(i => i.Value).ToList();

        var auditText = new StringBuilder();
        var logText = new StringBuilder();
        //fix any illegal channel fall-over routing values
        foreach (RouteInputAuto fallOverItem in fallOverRoutingItems)
        {
          if (ordinalFallOverDanteValues.Contains(fallOverItem.Value))
          {
            int currentValue = fallOverItem.Value;
            auditText.AppendLine(
                                 $"Fall-over route channel {fallOverItem.Index} defaulted to {fallOverSafeDefault.Value} from {currentValue}.  " +
                                 $"ObjNo: {fallOverItem.ObjectNumber}, Meth: {fallOverItem.MethodNumber}");
            logText.AppendLine($"Fall over route on Channel {fallOverItem.Index} defaulted to {fallOverSafeDefault.Key}");
            fallOverItem.Value = fallOverSafeDefault.Value;//fix device value
          }

          // Model brief channels count from 1 and item Index from 0, so Index 2 looks up
          // ChannelNumber 3. First throws if that channel is absent.
          List<EnumValueItem> inputChannelValues = modelBriefDetails
                                                   .First(i => i.ChannelNumber == fallOverItem.Index + 1).Items;
          List<EnumValueItem> danteInputTypeValues =
                  inputChannelValues.Where(i => i.Key.Contains("Dante")).ToList();
          EnumValueItem inputTypeSafeDefault =
                  inputChannelValues.Except(danteInputTypeValues).First();
          var ordinalInputTypeDanteValues =
                  danteInputTypeValues.Select(i => i.Value).ToList();

          //fix any illegal channel input type values
          RouteSelect correspondingInputItem = inputTypeItems.First(i => i.Index == fallOverItem.Index);
          if (ordinalInputTypeDanteValues.Contains(correspondingInputItem.Value))
          {
            int currentValue = correspondingInputItem.Value;
            correspondingInputItem.Value = inputTypeSafeDefault.Value;
            auditText.AppendLine(
                                 $"Input Type for channel {correspondingInputItem.Index} defaulted to {inputTypeSafeDefault.Value} from {currentValue}.  " +
                                 $"ObjNo: {correspondingInputItem.ObjectNumber}, Meth: {correspondingInputItem.MethodNumber}");
            logText.AppendLine($"Input type on Channel {correspondingInputItem.Index} defaulted to {inputTypeSafeDefault.Key}");
          }
        }

        // Each event is published only when at least one value was changed.
        if (auditText.Length > 0)
          _eventAggregator.GetEvent<DiagnosticEvent>()
                          .Publish(new DiagnosticEventInfo
                                   {
                                     Title = Properties.Resources.String10,
                                     Details = auditText.ToString()
                                   });

        if (logText.Length > 0)
          _eventAggregator.GetEvent<InsertWarningEvent>()
                          .Publish(new LogInformation
                                   {
                                     Title = Properties.Resources.String10,
                                     Details = logText.ToString()
                                   });
      }
    }
  }
}
