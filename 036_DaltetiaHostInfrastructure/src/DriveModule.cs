/*
 * Groups the output DSP channels driven by one input channel of a source device, keeping them in
 * ascending channel-number order and raising RouteAdded or RouteRemoved after each change.
 * CanApply decides whether a library preset may be applied by checking the output count first and
 * then the account checks. The full-wiring constructor hands the module the lifetime context of
 * the channel's group membership, which Dispose ends. The file also holds event-argument types for
 * modules and the string keys of the flyouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Shows LogicalName with the internal Description, for example "Drive Module: A 2-way, 1-3".
    /// </summary>
    [DebuggerDisplay("Drive Module: {LogicalName} {Description}")]
    public sealed class DriveModule : IDriveModule, IDisposable
    {
        /// <summary>
        /// Set only by the full-wiring constructor; it owns GroupMembership and is disposed
        /// together with the module.
        /// </summary>
        readonly ExportLifetimeContext<InputChannelGroupMembership> _membershipExport;
        /// <summary>
        /// Kept sorted by ChannelNo through Add, and also used as the lock for changes and for the
        /// count check in CanApply.
        /// </summary>
        readonly List<IOutputDspModel> _outputs;
        bool _isDisposed;

        /// <summary>
        /// The empty starting handlers let Add and Remove raise these events without a null check.
        /// </summary>
        public event EventHandler<OuputDspAddedEventArgs> RouteAdded = (a, b) => { };
        public event EventHandler<OuputDspRemovedEventArgs> RouteRemoved = (a, b) => { };

        /// <summary>
        /// This constructor leaves GroupContribution, GroupMembership and the membership export
        /// null.
        /// </summary>
        public DriveModule(IDevice device, IInputChannel inputDsp)
        {
            _outputs = new List<IOutputDspModel>();
            SourceDevice = device;
            Input = inputDsp;
        }

        /// <summary>
        /// Full wiring: the module takes the input channel's group membership (owned through its
        /// export lifetime context) and its group-contribution model. Disposing the module
        /// disposes the lifetime context.
        /// </summary>
        public DriveModule(IDevice device, IInputChannel inputDsp, ExportLifetimeContext<InputChannelGroupMembership> membershipExport, IInputChannelGroupsContributionModel groupContribution)
            : this(device, inputDsp)
        {
            GroupContribution = groupContribution;
            GroupMembership = membershipExport.Value;
            _membershipExport = membershipExport;
        }

        public string LogicalName => Input.LogicalName;

        /// <summary>
        /// A module counts as active once at least one output is routed to it.
        /// </summary>
        public bool IsActive => _outputs.Any();

        public IInputChannel Input { get; }

        /// <summary>
        /// The input channel's group-contribution model, supplied by the full-wiring constructor.
        /// </summary>
        public IInputChannelGroupsContributionModel GroupContribution { get; }

        public IDevice SourceDevice { get; }

        public IEnumerable<IOutputDspModel> Outputs => _outputs;

        public void Add(IOutputDspModel dsp)
        {
            lock (_outputs)
            {
                // The new output goes before the first one with a higher channel number, and after
                // any with an equal number. With outputs 1, 3, 5, adding 4 finds 5 at index 2 and
                // gives 1, 3, 4, 5; adding 6 finds none and appends.
                var nextItem = _outputs.FirstOrDefault(i => i.ChannelNo > dsp.ChannelNo);

                if (nextItem == null)
                {
                    _outputs.Add(dsp);
                }
                else
                {
                    var index = _outputs.IndexOf(nextItem);
                    _outputs.Insert(index, dsp);
                }
            }

            // The event is raised after the lock is released, so handlers never run while the list
            // is locked.
            RouteAdded(this, new OuputDspAddedEventArgs() { OutputDsp = dsp });
        }

        public void Remove(IOutputDspModel dsp)
        {
            lock (_outputs)
            {
                // Removes the first matching entry; when the output is absent the list stays
                // unchanged, but RouteRemoved is still raised.
                _outputs.Remove(dsp);
            }

            RouteRemoved(this, new OuputDspRemovedEventArgs() { OutputDsp = dsp });
        }

        public bool CanApply(IDriveModuleLibraryPreset preset, out DriveModulePresetApplicationReason reason)
        {
            lock (_outputs)
            {
                // A count mismatch rejects the preset before any account or debug check can allow
                // it.
                if (preset.OutputChannels.Count() != _outputs.Count)
                {
                    reason = DriveModulePresetApplicationReason.OutputChannelsMismatched;
                    return false;
                }
            }

            // The first passing check returns OperationAllowed. Checks run in this order: the device
            // brand among the preset account's OEM secondary accounts, then a debugger or debug
            // session, then a direct account and brand match.
            if (CurrentUserSecuityPrincipal.OemSecondaryAccountIds.TryGetValue(preset.Authorisation.AccountId, out IEnumerable<string> oemSecondaryAccountIds))
            {
                // A miss here is not a rejection; control falls through to the debug and
                // direct-match checks.
                if (oemSecondaryAccountIds.Contains(SourceDevice.DeviceInfo.OemBrandId))
                {
                    reason = DriveModulePresetApplicationReason.OperationAllowed;
                    return true;
                }
            }

            // A debugger or a debug-mode session allows any preset that passed the count check.
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                reason = DriveModulePresetApplicationReason.OperationAllowed;
                return true;
            }

            // The last check compares the preset's account id directly with the device's OEM brand
            // id.
            if (preset.Authorisation.AccountId != SourceDevice.DeviceInfo.OemBrandId)
            {
                reason = DriveModulePresetApplicationReason.OemMismatched;
                return false;
            }

            reason = DriveModulePresetApplicationReason.OperationAllowed;
            return true;
        }

        public InputChannelGroupMembership GroupMembership { get; }

        /// <summary>
        /// With outputs 1, 2 and 5 this reads "3-way, 1-2-5"; with none it uses the
        /// UnusedDriveModuleDesc resource text.
        /// </summary>
        internal string Description => _outputs.Any() ? $"{_outputs.Count}-way, {string.Join("-", _outputs.Select(i => i.ChannelNo))}" : $"{Properties.TechnicalMessages.UnusedDriveModuleDesc}";

        void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The membership's lifetime ends with the module.
                    _membershipExport.DisposeOf();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Carries a module and the single output channel that was added to it.
    /// </summary>
    public sealed class DriveModuleAddedEventArgs : EventArgs
    {
        public DriveModule Module { get; set; }
        public IOutputDspModel AddedChannel { get; internal set; }
    }

    public sealed class DriveModuleRemovedEventArgs : EventArgs
    {
        public DriveModule Module { get; internal set; }
        public IOutputDspModel RemovedChannel { get; internal set; }
    }

    /// <summary>
    /// String keys that name flyouts; each key's text is the name it is looked up by.
    /// </summary>
    public static class FlyoutNames
    {
        public static string AboutFlyout = "AboutFlyout";
        public static string UpdatesFlyout = "UpdatesFlyout";
        public static string ShellSettingsFlyout = "ShellSettingsFlyout";
        public static string OutputFlyout = "OuputFlyout";
        public static string VirtualDevicesSelectorFlyout = "VirtualDevicesSelectorFlyout";
        public static string GarsanixInspectorFlyout = "GarsanixInspectorFlyout";
        public static string BackgroundTasksFlyout = "BackgroundTasksFlyout";
    }
}
