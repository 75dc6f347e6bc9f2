/*
 * Answers whether logging is supported for a given output DSP model.
 */
namespace Daltetia.Data
{
   public interface IOutputDspLogsQueryProvider
   {
      bool SupportsLog(IOutputDspModel dsp);
   }
}
