/*
 * Two graph kinds, Eq and Xover, for a selection of several output channels.
 */
namespace Daltetia.TuneDriveModule.Module.Providers
{
    public enum MultipleOutputChannelSelectedGraphType
    {
        Eq,
        Xover,
    }
}
