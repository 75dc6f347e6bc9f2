/*
 * Enum that chooses between keeping session values and using device values.
 */
namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    public enum GroupValuesResolution {
        KeepSessionValues,
        UseDeviceValues
    }
}
