using System;
using Prism.Mvvm;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Divider between two groups of a parameter panel.
    /// </summary>
    internal sealed class AccentedSeparatorViewModel
    {
    }

    /// <summary>
    /// Heading above the bell parameters.
    /// </summary>
    internal sealed class BellLabelViewModel
    {
    }

    /// <summary>
    /// Heading above the shelf parameters.
    /// </summary>
    internal sealed class ShelfLabelViewModel
    {
    }

    /// <summary>
    /// Heading above the FIR high shelf parameters.
    /// </summary>
    internal sealed class InputFirHighShelfLabelViewModel
    {
    }

    /// <summary>
    /// The driver's impedance limits, shown under the crossover.
    /// </summary>
    internal sealed class DriverImpedanceViewModel : BindableBase
    {
        public DriverImpedanceViewModel(DriverMinImpedance minImpedance, DriverMaxImpedance maxImpedance)
        {
            MinImpedance = minImpedance;
            MaxImpedance = maxImpedance;
        }

        public string Title { get; set; }

        public DriverMinImpedance MinImpedance { get; }

        public DriverMaxImpedance MaxImpedance { get; }
    }

    /// <summary>
    /// Shared by the limiters of one channel: a limiter whose values change asks the others to
    /// evaluate their hides again.
    /// </summary>
    public sealed class RefreshHidesMediator
    {
        public event EventHandler RefreshRequested;

        public void Refresh() => RefreshRequested?.Invoke(this, EventArgs.Empty);
    }
}
