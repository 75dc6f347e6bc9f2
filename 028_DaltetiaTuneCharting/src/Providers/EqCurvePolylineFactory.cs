/*
 * Creates response-curve polylines with a fixed 3-unit stroke in the curve's resting color, each
 * tagged with a unique Uid from NextName.
 */
namespace Daltetia.Tune.Charting.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Daltetia.Data;
    using Daltetia.Tune.Charting.Config;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class EqCurvePolylineFactory
    {
        private int _nextIdx;

        private readonly object _padlock;

        private readonly Random _randy;

		public Polyline Create(IEqCurveColors colors)
		{
			// Built through the application dispatcher, so the Polyline is created on the UI
			// thread whichever thread calls Create.
			return Application.Current.Dispatcher.Invoke(
									() => {
										Polyline polyline = new Polyline
										{
											Uid = NextName(),
											Stroke = colors.RestingStroke,
											StrokeThickness = 3,
											SnapsToDevicePixels = true,
											UseLayoutRounding = true,
											ClipToBounds = true,
											StrokeLineJoin = PenLineJoin.Round,
											Visibility = Visibility.Visible
										};
										return polyline;
									});
        }

        public EqCurvePolylineFactory()
        {
            this._padlock = new object();
            this._randy = new Random(DateTime.Now.Second);
        }

        public string NextName()
        {
            // The lock makes the read-and-increment of _nextIdx and the Random call atomic, so
            // concurrent callers of this shared instance get distinct indexes.
            lock (this._padlock)
            {
                return String.Format("RespCurve/{0}/{1}", this._nextIdx++, this._randy.Next());
            }
        }
    }
}
