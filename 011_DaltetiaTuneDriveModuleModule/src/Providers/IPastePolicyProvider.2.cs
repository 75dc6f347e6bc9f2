/*
 * Declares a paste policy. Init receives a concealment converter, source device info, user
 * security info and an OEM device id. The Apply overloads take the entities to paste and the
 * entities to change as EntityPickerProvider instances, delegates that read an int hide value from
 * hide entities, and a delegate that copies one value entity onto another; they return a bool. The
 * second overload lets source and destination use different entity types.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security.Converters;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    interface IPastePolicyProvider
    {
        void Init(IsConcealedConverter converter, SourceDeviceInfoTransferData source, UserSecurityPrincipalDataInfoTransferData userInfo, string oemDeviceId);
        bool Apply<TEntityValue, TEntityHide>(EntityPickerProvider valuesToPaste, EntityPickerProvider valuesToChange, Func<TEntityHide, int> getHideValue, Action<TEntityValue, TEntityValue> setEntityValue)
            where TEntityHide : EntityBase
            where TEntityValue : EntityBase;
        bool Apply<TSourceEntityValue, TSourceEntityHide, TDestinationEntityValue, TDestinationEntityHide>(EntityPickerProvider valuesToPaste, EntityPickerProvider valuesToChange, Func<TSourceEntityHide, int> getSourceHideValue, Func<TDestinationEntityHide, int> getDestinationHideValue, Action<TSourceEntityValue, TDestinationEntityValue> setEntityValue)
            where TSourceEntityHide : EntityBase
            where TSourceEntityValue : EntityBase
            where TDestinationEntityHide : EntityBase
            where TDestinationEntityValue : EntityBase;
    }
}
