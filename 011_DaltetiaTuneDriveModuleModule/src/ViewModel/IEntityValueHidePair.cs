/*
 * Pairs a value entity with its hide entity and a device OEM brand identifier; both type
 * parameters are covariant.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IEntityValueHidePair<out TValueEntity, out THideEntity>
        where TValueEntity : EntityBase where THideEntity : EntityBase
    {
        string DeviceOemBrandId { get; }

        TValueEntity ValueItem { get; }

        THideEntity HideItem { get; }
    }
}
