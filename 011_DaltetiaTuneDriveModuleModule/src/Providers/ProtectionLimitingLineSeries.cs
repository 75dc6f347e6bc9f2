/*
 * Chart line series titled for protection limiting values in dB.
 */
using LiveCharts.Geared;

#pragma warning disable

namespace Daltetia.TuneDriveModule.Module.Providers
{
  public class ProtectionLimitingLineSeries : GLineSeries
  {
    public ProtectionLimitingLineSeries()
    {
      this.Title = "Protection Limiting (dB)";
    }
  }
}
