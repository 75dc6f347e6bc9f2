/*
 * Holds the shared, bindable session choices for the drive-module view, raising change
 * notifications through Prism's SetProperty and tracking whether any of them changed since the
 * last Unalter call.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.Host.Infrastructure {
    [Export(typeof(ApplicationSession))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ApplicationSession : BindableBase {
        private DriveModuleQuickView _driveModuleQuickView;
        private bool _nonCriticalsAltered;
        private DriveModuleDisplayChoice _driveModuleDisplayChoice;

        public DriveModuleQuickView DriveModuleQuickView {
            get => _driveModuleQuickView;
            set {
                // SetProperty returns true only on a real change, so the OR keeps the flag set
                // once raised; assigning an equal value never clears it.
                _nonCriticalsAltered= SetProperty(ref _driveModuleQuickView, value) || _nonCriticalsAltered;
            }
        }

        public DriveModuleDisplayChoice DriveModuleDisplayChoice {
            get => _driveModuleDisplayChoice;
            set {
                _nonCriticalsAltered = SetProperty(ref _driveModuleDisplayChoice, value) || _nonCriticalsAltered;
            }
        }

        /// <summary>
        /// Only this resets the flag, so changes count from the most recent call here.
        /// </summary>
        internal void Unalter() {
            _nonCriticalsAltered = false;
        }
    }
}
