using System;
using System.Windows;
using System.Windows.Shapes;

using BindableBase = Prism.Mvvm.BindableBase;

namespace Daltetia.Tune.Charting.Curves
{
    /// <summary>
    /// Represents the base of all response curve View-Models drawn on an <see cref="EqGraphChart"/>.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Response Curve {Id}")]
    public abstract class ResponseCurveBase : BindableBase, IDisposable
    {
        private static int _nextId; //Ensure uniqueness of the 'this.Id'
        private readonly int _id;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseCurveBase"/> class.
        /// </summary>
        protected ResponseCurveBase()
        {
            _id = _nextId++;
        }

        /// <summary>
        /// Gets the Id of this instance.
        /// </summary>
        public string Id => $"curve#{_id}";

        /// <summary>
        /// Gets or Sets the FriendlyName associated with the current instance.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets the chart style this instance is drawn with.
        /// </summary>
        public ChartStyleInfo ChartStyle { get; set; }

        /// <summary>
        /// Gets or Sets an indicator of whether the client may drag this instance on the chart.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or Sets the minimum response this instance is to adhere to.
        /// </summary>
        public double MinResponse { get; set; }

        /// <summary>
        /// Gets or Sets the maximum response this instance is to adhere to.
        /// </summary>
        public double MaxResponse { get; set; }

        /// <summary>
        /// Gets the shape drawn on the chart for this instance.
        /// </summary>
        public abstract Shape Curve { get; }

        /// <summary>
        /// Gets or Sets an indicator of whether this instance is drawn on the chart or not.
        /// </summary>
        public abstract bool IsVisible { get; set; }

        /// <summary>
        /// Converts a (log-frequency, response) pair into a chart point; set by <see cref="Register"/>.
        /// </summary>
        protected Func<double, double, Point> PointsNormalizer { get; set; }

        /// <summary>
        /// Converts a chart point back into a (frequency, response) point; set by <see cref="Register"/>.
        /// </summary>
        protected Func<Point, Point> InversePointCalculator { get; set; }

        /// <summary>
        /// Registers the supplied <paramref name="normalizer"/>, which will ensure every point in the curve
        /// will normalize naturally to the frequency response graph.
        /// </summary>
        public abstract void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator);

        /// <summary>
        /// Normalizes the points of this instance to the specified chart dimensions.
        /// </summary>
        public abstract void Normalize();

        /// <summary>
        /// Updates the current instance with the supplied point.
        /// </summary>
        public abstract void Update(Point point);

        /// <summary>
        /// Updates the current instance with the supplied coordinates.
        /// </summary>
        public abstract void Update(double frequency, double gain);

        /// <summary>
        /// Releases the resources held by this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
