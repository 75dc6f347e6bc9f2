/*
 * Names the two graph kinds, EQ and crossover, for a selection of multiple output channels.
 */
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [SuppressMessage("Major Code Smell", "S2344:Enumeration type names should not have \"Flags\" or \"Enum\" suffixes", Justification = "<Pending>")]
    public enum MultipleOutputChannelSelectedGraphType
    {
        Eq,
        Xover
    }
}
