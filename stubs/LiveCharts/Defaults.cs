// Stand-in for LiveCharts 0.9 (not served by NuGet here): holds the chart data, draws nothing.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LiveCharts.Defaults
{
    /// <summary>An x/y point that tells listeners when either coordinate changes.</summary>
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double X
        {
            get => _x;
            set => Set(ref _x, value);
        }

        public double Y
        {
            get => _y;
            set => Set(ref _y, value);
        }

        private void Set(ref double field, double value, [CallerMemberName] string name = null)
        {
            // NaN marks a gap; NaN to NaN is no change.
            if (field.Equals(value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
