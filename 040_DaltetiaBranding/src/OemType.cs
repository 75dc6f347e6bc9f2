/*
 * Enumerates OEM categories; Default is zero, so an unset OemType reads as Default.
 */
namespace Daltetia.Branding
{
    public enum OemType
    {
        Default,
        Internal,
        External,
        Pseudo
    }
}
