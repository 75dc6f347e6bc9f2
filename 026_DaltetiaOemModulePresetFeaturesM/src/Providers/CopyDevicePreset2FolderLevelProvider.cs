/*
 * Reads presets from device slots and stores them as library presets in a destination folder.
 * Apply gathers the preset data and component name entities; for a physical device it asks a
 * refresh provider to fill them and runs CreatePresets when that completes, otherwise it runs
 * CreatePresets directly. CreatePresets creates the first preset early to take a channel count and
 * authorisation for placeholder modules in empty slots, then handles each slot in order,
 * collecting per-slot errors instead of stopping. It raises Progress per slot, publishes one
 * aggregated user-facing error if any slot failed, and ends with CompleteDevice followed by
 * Complete.
 */
namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    using Prism.Events;

    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.Providers;
    using Daltetia.IO;
    using Daltetia.ModuleConfig;
    using Daltetia.ModulePreset.Infrastructure;
    using Daltetia.ModulePreset.Infrastructure.Exceptions;

    /// <summary>The copy device preset 2 folder level provider.</summary>
    [Export(typeof(CopyDevicePreset2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDevicePreset2FolderLevelProvider
    {
        /// <summary>The naming provider.</summary>
        [Import]
        private ObjectNamingStrategyProvider _namingProvider;

        /// <summary>
        /// Creates a refresh provider that reloads entity data from a physical device.
        /// </summary>
        [Import]
        private ExportFactory<IRefreshEntitiesProvider> _entitiesProvider;

        /// <summary>
        /// Turns raw device preset data into library presets.
        /// </summary>
        [Import]
        private IDevicePresetFactory _devicePresetFactory;

        /// <summary>
        /// Used to build placeholder modules for empty slots.
        /// </summary>
        [Import]
        private INewDriveModuleLibraryPresetFactory _newDriveModuleFactory;

        /// <summary>The event aggregator.</summary>
        [Import]
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Set at the start of Apply; CreatePresets publishes through it, so it must run only after
        /// Apply has assigned this.
        /// </summary>
        private InsertUserFriendlyExceptionEvent _insertUserFriendlyExceptionEvent;

        /// <summary>Progress event handler.</summary>
        public event EventHandler<int> Progress;

        /// <summary>Event handler completion event.</summary>
        public event EventHandler<CopyDevicePreset2FolderResult> CompleteDevice;

        /// <summary>A folder has been copied to another folder.</summary>
        public event EventHandler Complete;

        /// <summary>Provider title.</summary>
        /// <returns>The <see cref="string" />.</returns>
        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        /// <summary>The apply.</summary>
        /// <param name="presets">The presets.</param>
        /// <param name="device">Target device.</param>
        /// <param name="destination">The destination folder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void Apply(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            this._insertUserFriendlyExceptionEvent = this._eventAggregator.GetEvent<InsertUserFriendlyExceptionEvent>();

            // The entity list holds each preset's data followed by all of its component name
            // entries, flattened into one list.
            List<EntityBase> entities = presets.Select(i => i.PresetData).ToList<EntityBase>();
            entities.AddRange(presets.Select(i => i.PresetComponentNameIndices).SelectMany(presetComponentNames => presetComponentNames));

            // The first entity's device decides the path; a physical device needs its entities
            // refreshed before presets can be built.
            if (entities.First()?.Device is IPhysicalDevice)
            {
                IRefreshEntitiesProvider provider = this._entitiesProvider.CreateExport().Value;

                // A cancellation or any failure while creating presets is reported as a single
                // load error through CompleteDevice, followed by Complete.
                provider.Completed += (s, e) =>
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            this.CreatePresets(presets, device, destination, cancellationToken);
                            provider.DisposeOf();
                        }
                        catch (Exception ex)
                        {
                            this.CompleteDevice?.Invoke(
                                this,
                                new CopyDevicePreset2FolderResult
                                {
                                    Device = device,
                                    Exceptions = new List<DropCopyDevicePresetToFolderLevelException>
                                    {
                                        new DropCopyDevicePresetToFolderLevelException(global::Daltetia.OemModulePreset.Features.Module.Properties.Resources.ErrLoadingPresetFomDeviceLogMsg, ex)
                                    }
                                });
                            this.Complete?.Invoke(this, null);
                        }
                    };

                // A refresh that times out is reported the same way, wrapping a TimeoutException.
                provider.TimedOut += (s, e) =>
                    {
                        this.CompleteDevice?.Invoke(
                            this,
                            new CopyDevicePreset2FolderResult
                            {
                                Device = device,
                                Exceptions = new List<DropCopyDevicePresetToFolderLevelException>
                                {
                                    new DropCopyDevicePresetToFolderLevelException(global::Daltetia.OemModulePreset.Features.Module.Properties.Resources.ErrLoadingPresetFomDeviceLogMsg, new TimeoutException())
                                }
                            });
                        this.Complete?.Invoke(this, null);
                    };

                // The handlers are attached before Fill so that neither outcome is missed.
                provider.Fill(entities);
            }
            else
            {
                this.CreatePresets(presets, device, destination, cancellationToken);
            }
        }

        private void CreatePresets(IEnumerable<DeviceDragDropPreset> presets, IDevice device, Folder destination, CancellationToken cancellationToken)
        {
            List<DropCopyDevicePresetToFolderLevelException> exceptions = new List<DropCopyDevicePresetToFolderLevelException>();
            DeviceDragDropPreset first = presets.FirstOrDefault();
            IDriveModuleLibraryPreset promotedPreset = null;
            try
            {
                // The promoted preset is null when there are no presets, when the first slot is
                // empty, or when reading it throws.
                promotedPreset = first == null || DevicePresetSlot.IsEmpty(first) ? null : this._devicePresetFactory.CreateDaltetiaPreset(first.PresetData.Value, device, first.PresetData.Index, first.Name, first.PresetComponentNameIndices);
            }
            catch (Exception)
            {
                // A failed read leaves the promoted preset null; the preset is read again and its error recorded in the loop below.
            }

            // Empty slots contain no channels so 2 is chosen as a sensible default.
            int channelCount = promotedPreset == null ? 2 : promotedPreset.OutputChannels.Count;
            // The placeholder modules share a clone of the promoted preset's authorisation, or
            // null when there is no promoted preset.
            AuthorisationInfo authorisation = (AuthorisationInfo)promotedPreset?.Authorisation?.Clone();

            // Each item is paired with its zero-based index: the index feeds Progress and, plus
            // one, the placeholder position, so the third item builds a placeholder at position 3.
            foreach ((DeviceDragDropPreset dd, int i) in presets.Select((DeviceDragDropPreset dd, int i) => (dd, i)))
            {
                // This check is outside the per-slot try, so cancellation leaves the loop entirely
                // instead of being recorded as a slot error.
                cancellationToken.ThrowIfCancellationRequested();
                DeviceDragDropPreset item = dd;

                try
                {
                    if (DevicePresetSlot.IsEmpty(item))
                    {
                        // Add placeholder module for empty slots
                        EmptyPresetConfigurator.Create(this._newDriveModuleFactory, channelCount, authorisation, destination, i + 1);
                    }
                    else
                    {
                        // Index 0 reuses the promoted preset so the first slot is not read twice;
                        // if promotion failed, the slot is read again here so its error is
                        // recorded.
                        IDriveModuleLibraryPreset preset = (i == 0 && promotedPreset != null) ? promotedPreset : this._devicePresetFactory.CreateDaltetiaPreset(item.PresetData.Value, device, item.PresetData.Index, item.Name, item.PresetComponentNameIndices);
                        // Storage errors come back as a returned exception, not a throw.
                        DropCopyDevicePresetToFolderLevelException ex = StorePresetInRepository(item.Name, item.SlotNumber, preset, destination, this._namingProvider, cancellationToken);

                        if (ex != null)
                        {
                            exceptions.Add(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read failure is labelled with the slot number and trimmed name, and the
                    // loop moves on to the next slot.
                    exceptions.Add(new DropCopyDevicePresetToFolderLevelException($"{item.SlotNumber} - {item.Name.Trim()}", ex));
                }

                // Progress is raised for every slot, whether it succeeded, failed or was empty.
                this.Progress?.Invoke(this, i);
            }

            // All slot errors are published together as one aggregated message rather than one per
            // slot.
            if (exceptions.Any())
            {
                this._insertUserFriendlyExceptionEvent.Publish(
                    new LogUserFriendlyExceptionInfo
                    {
                        Exception = new AggregateException(exceptions),
                        Title = global::Daltetia.OemModulePreset.Features.Module.Properties.Resources.ErrLoadingPresetFomDeviceLogMsg,
                        UserFriendlyMessage = "The following preset(s) could not be read from the device. " + string.Join(", ", exceptions.Select(DevicePresetSlot.DescribeError))
                    });
            }

            // CompleteDevice carries the error list, which is empty when every slot was stored.
            this.CompleteDevice?.Invoke(this, new CopyDevicePreset2FolderResult { Device = device, Exceptions = exceptions });
            this.Complete?.Invoke(this, null);
        }

        /// <summary>
        /// Builds a new library preset from the given preset's channels and authorisation under a
        /// name chosen from the destination's existing preset names, inserts it into the
        /// destination's library, then adds the folder entry through the GUI invoker. Any failure,
        /// including a library that cannot accept inserts or a cancellation, is returned as an
        /// exception labelled with slot and trimmed name; null means success.
        /// </summary>
        public static DropCopyDevicePresetToFolderLevelException StorePresetInRepository(string name, int slotNumber, IDriveModuleLibraryPreset preset, Folder destination, ObjectNamingStrategyProvider namingProvider, CancellationToken cancellationToken)
        {
            try
            {
                IEnumerable<string> presetNames = destination.SubItems.OfType<DriveModulePresetInfo>().Select(i => i.Name);
                string newName = namingProvider.NextName(presetNames, name);

                IDriveModulePresetLibraryAmendable target = (IDriveModulePresetLibraryAmendable)destination.Root.Provider;

                NewDriveModuleLibraryPreset newDriveModule = new NewDriveModuleLibraryPreset
                {
                    OutputChannels = preset.OutputChannels,
                    Authorisation = preset.Authorisation,
                    InputChannel = preset.InputChannel,
                    Name = newName,
                    SlotNumber = slotNumber
                };

                IDriveModuleLibraryPreset actualPreset = target.Insert(newDriveModule);

                // A cancellation after the insert stops before the folder entry is added and comes
                // back as the returned exception.
                cancellationToken.ThrowIfCancellationRequested();

                SafeGuiInvoker.TryInvoke(
                    () =>
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            destination.AddPreset(newName, actualPreset.OutputChannels.Count, actualPreset.Id, slotNumber);
                        },
                    true);
            }
            catch (Exception ex)
            {
                return new DropCopyDevicePresetToFolderLevelException($"{slotNumber} - {name.Trim()}", ex);
            }

            return null;
        }
    }

    /// <summary>
    /// Reports which device a copy came from and the per-slot errors it produced.
    /// </summary>
    internal class CopyDevicePreset2FolderResult
    {
        public IDevice Device { get; set; }

        public List<DropCopyDevicePresetToFolderLevelException> Exceptions { get; set; }
    }
}
