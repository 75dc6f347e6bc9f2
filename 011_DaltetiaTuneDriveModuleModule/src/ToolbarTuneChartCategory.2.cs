/*
 * Three toolbar chart categories, Eq, Xover and Logs, valued 0 to 2.
 */
namespace Daltetia.TuneDriveModule.Module
{
    enum ToolbarTuneChartCategory
    {
        Eq,
        Xover,
        Logs,
    }
}
