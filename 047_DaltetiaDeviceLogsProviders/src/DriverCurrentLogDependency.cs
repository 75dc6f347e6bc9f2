using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    /// <summary>
    /// Driver current log in amps: the raw range 0 to 10000 is 0 to 50 A (raw / 200).
    /// </summary>
    internal sealed class DriverCurrentLogDependency : LogEntityDependencyBase<AmpCurrentLog>
    {
        public ExportLifetimeContext<IBlobArrayToParameterArrayProvider> Blob2Params
        {
            get { return Blob2ParamsExport; }
            set { Blob2ParamsExport = value; }
        }

        public override double MinValue => 0;

        public override double MaxValue => 50;

        protected override byte[] Blob => _logSource.Value;
    }
}
