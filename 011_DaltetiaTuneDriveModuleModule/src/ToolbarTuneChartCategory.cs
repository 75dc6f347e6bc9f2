/*
 * Chart categories of the tune toolbar: EQ, crossover and logs.
 */
namespace Daltetia.TuneDriveModule.Module
{
    internal enum ToolbarTuneChartCategory
    {
        Eq,
        Xover,
        Logs
    }
}
