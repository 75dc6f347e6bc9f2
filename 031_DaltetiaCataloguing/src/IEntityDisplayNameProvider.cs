/*
 * Resolves display names for entity types by type name, optionally per numbered instance and
 * device level.
 */
namespace Daltetia.Cataloguing
{
    public interface IEntityDisplayNameProvider
    {
        string GetDisplayNameFormat(string entityTypeName);
        string GetDisplayName(string entityTypeName, int instanceNumber, bool isDeviceLevel = false);
        bool HasDisplayName(string entityTypeName);
    }
}
