/*
 * Copies presets read from a device into a folder level of the preset library, creating one
 * repository entry and one folder entry per dropped preset. Apply gathers each preset's data plus
 * its component-name entities. For a physical device, a refresh provider first fills them and the
 * work continues in its Completed callback; otherwise it goes straight to CreatePresets.
 * CreatePresets builds each preset, or a blank placeholder, and stores it through
 * StorePresetInRepository or EmptyPresetConfigurator, collecting per-preset failures as it goes.
 * Callers learn the outcome through the Progress, CompleteDevice and Complete events rather than
 * through a return value.
 */
using Prism.Events;

using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.Exceptions;
using Daltetia.UserModulePreset.Features.Module.Properties;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    /// <summary>
    /// Exported as its own type with a new instance per import, so event subscriptions and the
    /// cached exception event on one instance are not shared with another import.
    /// </summary>
    [Export(typeof(CopyDevicePreset2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDevicePreset2FolderLevelProvider
    {
        /// <summary>
        /// Raised after each preset is handled, successfully or not, with its zero-based position
        /// in the dropped sequence.
        /// </summary>
        public event EventHandler<int> Progress;

        /// <summary>
        /// Carries the source device and its list of failures; the list is empty when every preset
        /// was stored, and holds a single entry on the load-error and timeout paths.
        /// </summary>
        public event EventHandler<CopyDevicePreset2FolderResult> CompleteDevice;

        /// <summary>
        /// Raised right after CompleteDevice, with null event args.
        /// </summary>
        public event EventHandler Complete;

        #region Imports

        [Import] private ExportFactory<ObjectNamingStrategyProvider> _namingProviderFactory = null;

        [Import] private ExportFactory<IRefreshEntitiesProvider> _entitiesProvider = null;

        [Import] private ExportFactory<IDevicePresetFactory> _devicePresetFactory = null;

        [Import] private INewDriveModuleLibraryPresetFactory _newDriveModuleFactory = null;

        [Import] private IEventAggregator _eventAggregator = null;

        #endregion

        /// <summary>
        /// Assigned at the start of Apply and read at the end of CreatePresets, so CreatePresets
        /// may only run after Apply has fetched it.
        /// </summary>
        private InsertUserFriendlyExceptionEvent _insertUserFriendlyExceptionEvent;

        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        /// <summary>
        /// The entities to refresh are each preset's own data followed by all of its component-name
        /// entries, flattened into one list; two presets with 3 and 2 component names give 2 + 5 =
        /// 7 entities.
        /// </summary>
        public void Apply(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            _insertUserFriendlyExceptionEvent = _eventAggregator.GetEvent<InsertUserFriendlyExceptionEvent>();
            var entities = presets.Select(i => i.PresetData).ToList<EntityBase>();

            var items = presets.Select(i => i.PresetComponentNameIndices);
            entities.AddRange(items.SelectMany(presetComponentNames => presetComponentNames));

            // Only the first entity's device decides the branch; a physical device must have its
            // presets loaded before they can be copied.
            if (entities.First()?.Device is IPhysicalDevice)
            {
                var provider = _entitiesProvider.CreateExport().Value;
                // Runs once the refresh has filled the entities; a cancellation or any exception
                // escaping CreatePresets is reported as one failure for the whole device, and both
                // completion events are raised here.
                provider.Completed += (s, e) =>
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        CreatePresets(presets, device, destination, cancellationToken);
                        (provider as IDisposable)?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
                        {
                            Device = device,
                            Exceptions = new List<DropCopyDevicePresetToFolderLevelException>()
                            {
                                new DropCopyDevicePresetToFolderLevelException("Error loading presets from device", ex)
                            }
                        });
                        Complete?.Invoke(this, null);
                    }
                };
                // A timeout is reported the same way as a load error, with a TimeoutException as
                // the inner cause, and no presets are created.
                provider.TimedOut += (s, e) =>
                {
                    CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
                    {
                        Device = device,
                        Exceptions = new List<DropCopyDevicePresetToFolderLevelException>()
                        {
                            new DropCopyDevicePresetToFolderLevelException("Error loading presets from device",
                                new TimeoutException())
                        }
                    });
                    Complete?.Invoke(this, null);
                };

                // Starts the refresh; the rest of the work happens in one of the two handlers
                // above.
                provider.Fill(entities);
            }
            else
            {
                // Non-physical devices need no refresh, so presets are created synchronously on
                // the caller's thread and a cancellation exception reaches the caller.
                CreatePresets(presets, device, destination, cancellationToken);
            }
        }

        /// <summary>
        /// One preset factory and one naming provider serve the whole batch and are disposed when
        /// the method returns.
        /// </summary>
        private void CreatePresets(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            using var presetFactoryContext = _devicePresetFactory.CreateExport();
            using var namingFactoryContext = _namingProviderFactory.CreateExport();
            var exceptions = new List<DropCopyDevicePresetToFolderLevelException>();
            var presetTypeIsDsp = presets.FirstOrDefault();
            IDriveModuleLibraryPreset presetType = null;
            try
            {
                // The first preset serves as the template for placeholders. Its creation is
                // attempted when it has more than one data element or is not named "(Empty)". Any
                // failure, including a null first preset from an empty sequence, is swallowed and
                // leaves the template null.
                presetType = presetTypeIsDsp is { PresetData.Value.Length: > 1 } || presetTypeIsDsp.Name != "(Empty)"
                    ? presetFactoryContext.Value.CreateDaltetiaPreset(presetTypeIsDsp.PresetData.Value, device, presetTypeIsDsp.PresetData.Index, presetTypeIsDsp.Name, presetTypeIsDsp.PresetComponentNameIndices)
                    : null;
            } catch (Exception ) { /* Not a valid Dsp Preset*/}
            // Without a template, placeholders get 2 output channels and no authorisation; with
            // one, for example a first preset that has 4 output channels, every placeholder in the
            // batch gets 4.
            int defaultOutputCount = presetType == null ? 2 : presetType.OutputChannels.Count;
            var defaultAuth = presetType == null ? null : presetType.Authorisation;
            // 1) Create the corresponding presets in repository
            foreach (var (deviceDragDropPreset, i) in presets.Select((dd,i) => (dd, i)))
            {
                // Checked before each preset and outside the inner try, so a cancellation ends the
                // loop and skips the completion events below.
                cancellationToken.ThrowIfCancellationRequested();
                // Creates and stores in repository
                try
                {
                    // Single-element data or the "(Empty)" name marks an unused slot and becomes a
                    // placeholder in slot position plus one, so the third preset (i = 2) lands in
                    // slot 3; real presets keep their own SlotNumber.
                    if (deviceDragDropPreset.PresetData.Value.Length == 1 || deviceDragDropPreset.Name == "(Empty)")
                    {
                        EmptyPresetConfigurator.Create(_newDriveModuleFactory, defaultOutputCount, defaultAuth, destination, i + 1);
                    }
                    else
                    {
                        IDriveModuleLibraryPreset preset = presetFactoryContext.Value.CreateDaltetiaPreset(deviceDragDropPreset.PresetData.Value, device, deviceDragDropPreset.PresetData.Index, deviceDragDropPreset.Name, deviceDragDropPreset.PresetComponentNameIndices);
                        // Storage failures come back as a value rather than a throw, while
                        // failures creating the preset are caught below; both end up in the same
                        // list.
                        var exception = StorePresetInRepository(deviceDragDropPreset.Name, deviceDragDropPreset.SlotNumber, preset, destination, namingFactoryContext.Value, cancellationToken);
                        if (exception != null)
                        {
                            exceptions.Add(exception);
                        }

                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add(
                        new DropCopyDevicePresetToFolderLevelException(
                            $"{deviceDragDropPreset.SlotNumber} - {deviceDragDropPreset.Name.Trim()}", ex));
                }
                // Also raised for failed presets, so three presets yield 0, 1 and 2 unless a
                // cancellation stops the loop.
                Progress?.Invoke(this, i);
            }

            // All failures are published once, as a single AggregateException whose messages are
            // joined by commas, rather than once per preset.
            if (exceptions.Any())
            {
                _insertUserFriendlyExceptionEvent.Publish(new LogUserFriendlyExceptionInfo()
                {
                    Exception = new AggregateException(exceptions),
                    Title = "Error loading presets from device",
                    UserFriendlyMessage = $"The following preset(s) were incompatible with this version of System Engineer. {string.Join(",", exceptions.Select(i => i.UserFriendlyMessage))}"
                });
            }

            // Raised even when the failure list is empty, so listeners can tell that the device
            // has finished.
            CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult
            {
                Device = device,
                Exceptions = exceptions
            });
            Complete?.Invoke(this, null);
        }

        /// <summary>
        /// Public and static, so it needs no provider instance. Returns null on success. Any
        /// exception, including a failed cast of the root provider or a cancellation, comes back as
        /// a DropCopyDevicePresetToFolderLevelException labelled with slot and trimmed name; slot 4
        /// and " Bass " give "4 - Bass".
        /// </summary>
        public static DropCopyDevicePresetToFolderLevelException StorePresetInRepository(string name, int slotNumber, IDriveModuleLibraryPreset preset, Folder destination, ObjectNamingStrategyProvider namingProvider,
            CancellationToken cancellationToken)
        {
            try
            {
                // Names are checked for uniqueness against sibling presets; folder names are ignored.
                var existingNames = destination.SubItems.OfType<DriveModulePresetInfo>().Select(i => i.Name);
                var nextName = namingProvider.NextName(existingNames, name);

                var destinationPersistence = (IDriveModulePresetLibraryAmendable)destination.Root.Provider;
                // Only the channels, authorisation, input channel, unique name and slot are
                // carried into the new repository object.
                var newPreset = new NewDriveModuleLibraryPreset
                {
                    OutputChannels = preset.OutputChannels,
                    Authorisation = preset.Authorisation,
                    InputChannel = preset.InputChannel,
                    Name = nextName,
                    SlotNumber = slotNumber, 
                };
                // The stored object returned by Insert supplies the id and output count for the
                // folder entry.
                var actualPreset = destinationPersistence.Insert(newPreset);
                // The token is checked after the insert has already run and again inside the
                // invoked callback; a cancellation at either point becomes the returned exception.
                cancellationToken.ThrowIfCancellationRequested();
                SafeGuiInvoker.TryInvoke(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    destination.AddPreset(nextName, actualPreset.OutputChannels.Count, actualPreset.Id, slotNumber);
                }, true);
                return null;
            }
            catch (Exception ex)
            {
                return new DropCopyDevicePresetToFolderLevelException(
                    $"{slotNumber} - {name.Trim()}", ex);
            }
        }
    }

    /// <summary>
    /// Payload of CompleteDevice: the device the presets came from, together with its failures.
    /// </summary>
    internal sealed class CopyDevicePreset2FolderResult
    {
        public IDevice Device { get; set; }
        public List<DropCopyDevicePresetToFolderLevelException> Exceptions { get; set; }
    }
}
