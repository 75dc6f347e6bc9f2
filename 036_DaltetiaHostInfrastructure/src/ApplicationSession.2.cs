/*
 * Shared bindable holder of drive module view options that records whether any option changed
 * since the last Unalter call.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof (ApplicationSession))]
    [PartCreationPolicy(CreationPolicy.Shared)]

    public sealed class ApplicationSession : BindableBase
    {
        private DriveModuleQuickView _driveModuleQuickView;

        public DriveModuleQuickView DriveModuleQuickView
        {
            get => _driveModuleQuickView;
            // SetProperty sits left of || so it always runs; it is true only on a real change, and
            // the OR keeps the flag set until Unalter.
            set => _nonCriticalsAltered = SetProperty(ref _driveModuleQuickView, value) || _nonCriticalsAltered;
        }

        private bool _nonCriticalsAltered;

        private DriveModuleDisplayChoice _driveModuleDisplayChoice;

        public DriveModuleDisplayChoice DriveModuleDisplayChoice
        {
            get => _driveModuleDisplayChoice;
            set => _nonCriticalsAltered = SetProperty(ref _driveModuleDisplayChoice, value) || _nonCriticalsAltered;
        }

        internal void Unalter() => _nonCriticalsAltered = false;
    }
}
