using System;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// Panel of one output FIR. Disabling flattens the drawn response; enabling restores the
    /// response kept in the curve's memento.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OutputFirResponseCurveParamViewModel : ResponseCurveParamViewModelBase, INotifyPersistableStateChanged
    {
        private bool _isEnabled;
        private int _isFirHidden;
        private bool _isVisible = true;

        public event EventHandler StateChanged;

        /// <summary>
        /// OEM id of the preset.
        /// </summary>
        public string DeviceBrandId { get; set; }

        public OutputFirEqCurveViewModel Curve { get; set; }

        public OutputFirEqPoint Subject { get; private set; }

        /// <summary>
        /// Binds the panel to its FIR point; seeding raises no change.
        /// </summary>
        public void Init(OutputFirEqPoint point, string oemId)
        {
            Subject = point;
            DeviceBrandId = oemId;
            _isEnabled = point.IsEnabled;
            _isFirHidden = point.IsFirHidden;
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (!SetProperty(ref _isEnabled, value)) return;
                Subject.IsEnabled = value;
                if (Curve != null)
                {
                    if (value) Curve.Memento?.Restore();
                    else Curve.FrequencyResponse.Flatten();
                }
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int IsFirHidden
        {
            get => _isFirHidden;
            set
            {
                if (!SetProperty(ref _isFirHidden, value)) return;
                Subject.IsFirHidden = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// View state only: not written to Subject.
        /// </summary>
        public override bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
    }
}
