/*
 * Copies presets read from a device into a library folder. When the first entity belongs to a
 * physical device, Apply asks a refresh provider to refill the preset data and component name
 * entities. The presets are created only in its Completed callback, and a timeout is reported as a
 * failed device result. Other devices go straight to CreatePresets on the caller's thread.
 * CreatePresets turns each dropped preset into a library preset, or an empty preset, and stores it
 * under a unique name. It collects per-preset failures, publishes them as one user-friendly error,
 * and then raises CompleteDevice and Complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using CountlyAnalytics;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.Exceptions;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    [Export(typeof(CopyDevicePreset2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDevicePreset2FolderLevelProvider
    {
        [Import]
        private ObjectNamingStrategyProvider _namingProvider;
        [Import]
        private ExportFactory<IRefreshEntitiesProvider> _entitiesProvider;
        [Import]
        private IDevicePresetFactory _devicePresetFactory;
        [Import]
        private INewDriveModuleLibraryPresetFactory _newDriveModuleFactory;
        [Import]
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Set in Apply and used by CreatePresets, so CreatePresets relies on Apply having run
        /// first.
        /// </summary>
        private InsertUserFriendlyExceptionEvent _insertUserFriendlyExceptionEvent;

        /// <summary>
        /// Carries the zero-based index of each preset once it has been handled, whether it
        /// succeeded or failed.
        /// </summary>
        public event EventHandler<int> Progress;

        public event EventHandler<CopyDevicePreset2FolderResult> CompleteDevice;

        public event EventHandler Complete;

        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        public void Apply(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            _insertUserFriendlyExceptionEvent = _eventAggregator.GetEvent<InsertUserFriendlyExceptionEvent>();
            // The refresh list joins every preset's data entity with all of its component name
            // index entities, so both are refilled together.
            var presetDataList = presets.Select<DeviceDragDropPreset, EntityBase>(i => i.PresetData).ToList();
            presetDataList.AddRange(presets.SelectMany(presetComponentNames => presetComponentNames.PresetComponentNameIndices));

            // Only the device of the first entity decides whether the refresh step is used for the
            // whole batch.
            if (presetDataList.First()?.Device is IPhysicalDevice physicalDevice)
            {
               
                var entitiesProvider = _entitiesProvider.CreateExport().Value;
                // The handlers are attached before Fill is called, so a completion or timeout
                // raised during Fill is still seen.
                entitiesProvider.Completed += (s, e) =>
                {
                    try
                    {
                        // A cancellation noticed here lands in the catch below and is reported as
                        // a failed load for this device.
                        cancellationToken.ThrowIfCancellationRequested();
                        CreatePresets(presets, device, destination, cancellationToken);
                        ((IDisposable)entitiesProvider).Dispose();
                    }
                    catch (Exception exception)
                    {

                        // Any failure in this callback becomes a single exception that wraps the
                        // cause. Complete then follows with null event arguments.
                        CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
                        {
                            Device = device,
                            Exceptions = new List<DropCopyDevicePresetToFolderLevelException>
                            {
                                new DropCopyDevicePresetToFolderLevelException(
                                    Resources.ErrLoadingPresetFomDeviceLogMsg, exception)
                            }
                        });
                        Complete?.Invoke(this, null);
                    }
                };
                // On timeout, no presets are created. The result carries a wrapped
                // TimeoutException.
                entitiesProvider.TimedOut += (s, e) =>
                {
                    CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
                    {
                        Device = device,
                        Exceptions = new List<DropCopyDevicePresetToFolderLevelException>
                        {
                            new DropCopyDevicePresetToFolderLevelException(Resources.ErrLoadingPresetFomDeviceLogMsg, new System.TimeoutException())
                        }
                    });
                    Complete?.Invoke(this, null);
                };
             
                entitiesProvider.Fill(presetDataList);
            }
            else
            {
             
                // Without a physical device, presets are created synchronously. An
                // OperationCanceledException from CreatePresets reaches the caller directly.
                CreatePresets(presets, device, destination, cancellationToken);
            }
        }

        private void CreatePresets(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            var exceptions = new List<DropCopyDevicePresetToFolderLevelException>();

            // Used for the device presets, to calculate the number of channels of the source
            var firstDragDropPreset = presets.FirstOrDefault();
            // The first preset acts as a template for empty slots. If building it throws, the
            // exception is swallowed and the template stays null.
            IDriveModuleLibraryPreset firstDevicePreset = null;
            try
            {
                firstDevicePreset = (firstDragDropPreset == null ||
                                     firstDragDropPreset.PresetData.Value.Length <= 1) &&
                                    firstDragDropPreset.Name == "(Empty)"
                    ? null
                    : _devicePresetFactory.CreateDaltetiaPreset(firstDragDropPreset.PresetData.Value, device,
                                                              firstDragDropPreset.PresetData.Index,
                                                              firstDragDropPreset.Name,
                                                              firstDragDropPreset.PresetComponentNameIndices);

            }
            catch (System.Exception)
            {
            }

            // Example: if the first preset has 4 output channels, empty presets are created with 4
            // channels and its authorisation. Without a template, they get 2 channels and a null
            // authorisation.
            var channels = firstDevicePreset == null ? 2 : firstDevicePreset.OutputChannels.Count;
            var authorisation = firstDevicePreset?.Authorisation;


            // Each preset is paired with its zero-based position. That position feeds the Progress
            // event and, plus one, the empty-preset creator.
            foreach (var (dragDropPreset, progress) in presets.Select((dd, i) => (dd, i)))
            {
                // This check sits outside the per-preset try, so cancellation leaves the loop.
                // CompleteDevice and Complete are then not raised from here.
                cancellationToken.ThrowIfCancellationRequested();
                var presetData = dragDropPreset.PresetData;
                try
                {
                    //Workaround empty preset data, CNV = (Empty)
                    if (presetData.Value.Length == 1 || dragDropPreset.Name == "(Empty)")
                    {
                        // A one-byte value or the name "(Empty)" both count as an empty slot. The
                        // slot gets a fresh preset built from the template's channels and
                        // authorisation rather than from the device data.
                        EmptyPresetConfigurator.Create(_newDriveModuleFactory, channels,
                                                       authorisation, destination, progress + 1);
                    }
                    else
                    {
                        var preset = _devicePresetFactory.CreateDaltetiaPreset(presetData.Value, device,
                                                presetData.Index, dragDropPreset.Name,
                                                dragDropPreset.PresetComponentNameIndices);
                        // Storing reports failure through its return value instead of throwing. A
                        // non-null result is the only sign that this preset was not stored.
                        var storeException =
                            StorePresetInRepository(dragDropPreset.Name, dragDropPreset.SlotNumber, preset, destination,
                                                    _namingProvider, cancellationToken);
                        if (storeException != null)
                        {
                            exceptions.Add(storeException);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are labelled "slot - trimmed name", for example "3 - Lead".
                    exceptions.Add(new DropCopyDevicePresetToFolderLevelException($"{dragDropPreset.SlotNumber} - {dragDropPreset.Name.Trim()}",
                        e));
                }
                Progress?.Invoke(this, progress);
            }

            // The user-facing event is published only when at least one preset failed. Its message
            // joins every failure's UserFriendlyMessage with commas.
            if (exceptions.Any())
            {
                _insertUserFriendlyExceptionEvent.Publish(new LogUserFriendlyExceptionInfo
                {
                    Exception = new AggregateException(exceptions),
                    Title = Resources.ErrLoadingPresetFomDeviceLogMsg,
                    UserFriendlyMessage = "The following preset(s) were incompatible with this version of System Engineer. " + string.Join(",",
                                              exceptions.Select(i => i.UserFriendlyMessage))
                });
            }

            // Raised even when every preset succeeded, in which case the exception list is empty.
            CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
            {
                Device = device,
                Exceptions = exceptions
            });
            Complete?.Invoke(this, null);
        }

        /// <summary>
        /// Returns null on success, or a labelled exception on any failure; every exception is
        /// caught and returned instead of thrown. Callers must check the return value.
        /// </summary>
        public static DropCopyDevicePresetToFolderLevelException StorePresetInRepository(string name, int slotNumber, IDriveModuleLibraryPreset preset,
                                                                                    Folder destination, ObjectNamingStrategyProvider namingProvider, CancellationToken cancellationToken)
        {
            DropCopyDevicePresetToFolderLevelException dropProviderException;
            try
            {
                //Ensure unique name
                var names = destination.SubItems.OfType<DriveModulePresetInfo>().Select(i => i.Name);
                // Uniqueness is checked only against presets directly inside the destination, not
                // against presets in nested folders or sub-folder names.
                var nextName = namingProvider.NextName(names, name);

                // If the destination's library cannot be amended, this cast throws and the failure
                // is returned as a labelled exception.
                var amendableLibrary = (IDriveModulePresetLibraryAmendable) destination.Root.Provider;
                // The device preset's channels, authorisation and input channel are carried over,
                // with the unique name and the original slot number.
                var newPreset = new NewDriveModuleLibraryPreset
                {
                    OutputChannels = preset.OutputChannels,
                    Authorisation = preset.Authorisation,
                    InputChannel = preset.InputChannel,
                    Name = nextName,
                    SlotNumber = slotNumber
                };
                // The Id and channel count of the inserted preset, not of the new one, are used
                // for the folder entry.
                var actualPreset = amendableLibrary.Insert(newPreset);
                // A cancellation here or inside the invoke comes after the library insert, so the
                // inserted preset gets no folder entry. It is returned as an exception.
                cancellationToken.ThrowIfCancellationRequested();
                SafeGuiInvoker.TryInvoke(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    destination.AddPreset(nextName, actualPreset.OutputChannels.Count,
                                          actualPreset.Id, slotNumber);
                }, throwExceptionsInTest: true);
            }
            catch (Exception e)
            {
                
                dropProviderException =
                    new DropCopyDevicePresetToFolderLevelException($"{slotNumber} - {name.Trim()}", e);
                return dropProviderException;
            }

            return null;
        }
    }
}
