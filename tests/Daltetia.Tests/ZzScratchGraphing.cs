using System;
using System.Linq;
using Daltetia.Graphing.Services;
using Xunit;
using Xunit.Abstractions;
namespace Daltetia.Tests
{
    public class ZzScratchGraphing
    {
        readonly ITestOutputHelper _o;
        public ZzScratchGraphing(ITestOutputHelper o) { _o = o; }
        [Fact]
        public void Scratch()
        {
            var f = new ResponseFreqRangeCollectionFactory();
            var range = f.Create(800, 96000, 10, new[] { 1000, 20000 }).ToList()[1];
            var resp = new FrequencyResponseCollection("x", range);
            var bell = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());
            foreach (var w in new[]{0.5,1.0,2.0}) {
              resp.Evaluate(bell.Calc(1000, 6, w));
              var max = resp.OrderByDescending(i => i.Response).First();
              _o.WriteLine($"bell w={w} max {max.Response} at {max.Frequency}; at1k {resp.First(i=>i.Frequency==1000).Response}; 10Hz {resp.First().Response}; 20k {resp.Last().Response}");
              resp.Evaluate(bell.Calc(1000, -6, w));
              var min = resp.OrderBy(i => i.Response).First();
              _o.WriteLine($"cut w={w} min {min.Response} at {min.Frequency}");
            }
            var x = new XoverCoefficientsCalculator(new BiquadConformalMapFactory());
            foreach (XoverShape s in Enum.GetValues(typeof(XoverShape))) {
              foreach (var hp in new[]{false,true}) {
                resp.Evaluate(x.Calc(s, hp, false, 1000, 0));
                _o.WriteLine($"{s} hp={hp} at1k {resp.First(i=>i.Frequency==1000).Response:F3} 10Hz {resp.First().Response:F2} 20k {resp.Last().Response:F2}");
              }
            }
            resp.Evaluate(x.Calc(XoverShape.LR4, false, false, 25000, 3));
            _o.WriteLine($"lp25k gain3: {resp.Min(i=>i.Response)} {resp.Max(i=>i.Response)}");
            resp.Evaluate(x.Calc(XoverShape.LR4, true, false, 20, 3));
            _o.WriteLine($"hp20 gain3: {resp.Min(i=>i.Response)} {resp.Max(i=>i.Response)}");
            resp.Evaluate(x.Calc(XoverShape.LR4, false, true, 20, 0));
            _o.WriteLine($"lp20 off: {resp.Min(i=>i.Response)} {resp.Max(i=>i.Response)}");
            resp.Evaluate(x.Calc(XoverShape.LR4, true, true, 25000, 0));
            _o.WriteLine($"hp25k off: {resp.Min(i=>i.Response)} {resp.Max(i=>i.Response)}");
            resp.Evaluate(x.Calc(XoverShape.LR4, false, false, 20, 0));
            _o.WriteLine($"lp20 noOff: {resp.Min(i=>i.Response)} {resp.Max(i=>i.Response)}");
            var fir = new FiniteImpulseResponseCalculator(range);
            var r1 = fir.Calc(new double[]{0,0,1});
            _o.WriteLine($"fir delayed impulse {r1.Min()} {r1.Max()}");
            var r2 = fir.Calc(new double[]{1,0,0});
            _o.WriteLine($"fir impulse {r2.Min()} {r2.Max()}");
        }
    }
}
