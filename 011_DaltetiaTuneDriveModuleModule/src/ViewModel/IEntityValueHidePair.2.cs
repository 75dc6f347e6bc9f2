/*
 * Declares a pairing of a value entity with its hide entity, both EntityBase types, plus a device
 * OEM brand id string.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IEntityValueHidePair<TValueEntity, THideEntity>
        where TValueEntity : EntityBase
        where THideEntity : EntityBase
    {
        string DeviceOemBrandId { get; }
        THideEntity HideItem { get; }
        TValueEntity ValueItem { get; }
    }
}
