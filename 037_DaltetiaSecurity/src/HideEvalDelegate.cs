/*
 * Signature that takes an entity hide level and OEM brand id and returns a bool.
 */
namespace Daltetia.Security
{
    internal delegate bool HideEvalDelegate(int entityHideLevel, string oemBrandId);
}
