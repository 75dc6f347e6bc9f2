/*
 * Produces curve names from a running counter plus a new GUID; MEF shares one instance, so all
 * importers share the counter.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Tune.Charting
{
    public interface ICurveNameFactory
    {
        string Next();
    }
}

namespace Daltetia.Tune.Charting.Providers
{
    [Export(typeof(ICurveNameFactory))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public sealed class UniqueCurveNameFactory : ICurveNameFactory
    {
        private int _nextIdx;
        private object _padlock;
        
        public UniqueCurveNameFactory()
        {
            _padlock = new object();
        }

        public string Next()
        {
            string res;
            lock (_padlock)
            {
                // Under the lock, concurrent callers never share an index; the first call yields
                // RespCurve/0/ followed by a GUID.
                res = $"RespCurve/{_nextIdx++}/{Guid.NewGuid()}";
            }

            return res;
        }
    }
}
