/*
 * Applies entity values picked for pasting onto picked destination entities, and each Apply
 * returns a bool. Init receives the concealment converter, source device data, user security
 * principal data and OEM device identifier that the policy works with.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security.Converters;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    internal interface IPastePolicyProvider
    {
        void Init(IsConcealedConverter converter,
                  SourceDeviceInfoTransferData source,
                  UserSecurityPrincipalDataInfoTransferData userInfo,
                  string oemDeviceId);

        /// <summary>
        /// Same-type form, where source and destination share value and hide entity types.
        /// getHideValue reads an integer hide value, and setEntityValue receives two value entities
        /// to transfer between.
        /// </summary>
        bool Apply<TEntityValue, TEntityHide>(EntityPickerProvider valuesToPaste,
                                              EntityPickerProvider valuesToChange,
                                              Func<TEntityHide, int> getHideValue,
                                              Action<TEntityValue, TEntityValue> setEntityValue)
            where TEntityValue : EntityBase where TEntityHide : EntityBase;

        /// <summary>
        /// Cross-type form for source and destination entities of different types. It takes a
        /// separate hide reader for each side and a setter that receives a source value and a
        /// destination value.
        /// </summary>
        bool Apply<TSourceEntityValue, TSourceEntityHide, TDestinationEntityValue, TDestinationEntityHide>(EntityPickerProvider valuesToPaste,
                                                                                   EntityPickerProvider valuesToChange,
                                                                                   Func<TSourceEntityHide, int> getSourceHideValue,
                                                                                   Func<TDestinationEntityHide, int> getDestinationHideValue,
                                                                                   Action<TSourceEntityValue, TDestinationEntityValue> setEntityValue)
            where TSourceEntityValue : EntityBase where TSourceEntityHide : EntityBase where TDestinationEntityValue : EntityBase where TDestinationEntityHide : EntityBase;
    }
}
