/*
 * Pastes one entity value from a source selection onto a destination selection only when the value
 * is concealed on neither side. Init must be called first with the concealment converter, the
 * source device data, the source user data and the destination OEM device id. Apply reads the hide
 * entities and the value entities from the two pickers. It rejects cases where source and
 * destination are the same reference by throwing an exception that carries the entity's info. It
 * then asks the converter whether each side is concealed. The source is judged against the user
 * data from Init, and the destination against the current security principal. The setter runs, and
 * true is returned, only when both sides are visible.
 */
using System.ComponentModel.Composition;
using System.Globalization;

using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Security.Converters;


namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export("Paste.if.both.entities.visible.policy", typeof(IPastePolicyProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PasteIfVisiblePolicyProvider : IPastePolicyProvider
    {
        #region Constructor

        [ImportingConstructor]
        public PasteIfVisiblePolicyProvider(ExportFactory<IAppendEntityInfoToExceptionDataProvider> exceptionDataAppender)
        {
            _exceptionDataAppender = exceptionDataAppender;
        }

        #endregion

        #region Publics
              
        /// <summary>
        /// Stores the inputs Apply depends on; calling Apply before Init dereferences null fields.
        /// </summary>
        public void Init(IsConcealedConverter converter,
                         SourceDeviceInfoTransferData source,
                         UserSecurityPrincipalDataInfoTransferData userInfo,
                         string oemDeviceId)
        {
            _source = source;
            _userInfo = userInfo;
            _converter = converter;
            _oemDeviceId = oemDeviceId;
        }

        /// <summary>
        /// Overload for the case where source and destination use the same entity types, so a
        /// single getter reads both hide values.
        /// </summary>
        public bool Apply<TEntityValue, TEntityHide>(EntityPickerProvider valuesToPaste,
                                                                      EntityPickerProvider valuesToChange,
                                                                      System.Func<TEntityHide, int> getHideValue,
                                                                      System.Action<TEntityValue, TEntityValue> setEntityValue)
                                                                                where TEntityValue : EntityBase
                                                                                where TEntityHide : EntityBase
        {
            // Forwards the one getter as both the source and destination getter, with the type
            // arguments inferred from the parameters.
            return Apply(valuesToPaste, valuesToChange, getHideValue, getHideValue, setEntityValue);
        }

        public bool Apply<TSourceEntityValue, TSourceEntityHide, TDestinationEntityValue, TDestinationEntityHide>(EntityPickerProvider valuesToPaste,
                                               EntityPickerProvider valuesToChange,
                                               System.Func<TSourceEntityHide, int> getSourceHideValue,
                                               System.Func<TDestinationEntityHide, int> getDestinationHideValue,                                              
                                               System.Action<TSourceEntityValue, TDestinationEntityValue> setEntityValue)
                                                                                where TSourceEntityValue : EntityBase
                                                                                where TSourceEntityHide : EntityBase
                                                                                where TDestinationEntityValue : EntityBase
                                                                                where TDestinationEntityHide : EntityBase
        {
            // If both pickers yield null here, the two references are equal and the exception
            // below is thrown.
            var sourceHideEntity = valuesToPaste.TryFetchOne<TSourceEntityHide>();
            var destinationHideEntity = valuesToChange.TryFetchOne<TDestinationEntityHide>();

            // The same hide entity on both sides is rejected: the exception is enriched with
            // entity data and then thrown, and the export is disposed on the way out.
            if (ReferenceEquals(sourceHideEntity, destinationHideEntity))
            {
                using (var provider = _exceptionDataAppender.CreateExport())
                {
                    var ex = new System.InvalidOperationException(Properties.Resources.HideEntitiesCannotBeSameReferenceExMsg);
                    provider.Value.Append(sourceHideEntity, ex, "entity");
                    throw ex;
                }
            }

            // The value entities are fetched and checked here, before visibility is judged, so
            // identical value references throw even when the paste would be refused anyway.
            var result = Apply(valuesToPaste, valuesToChange, setEntityValue);
            
            // Converter input order is hide value, OEM brand id, user hide level, user OEM id; the
            // destination array keeps the same order.
            var sourceParameters = new object[]
            {
                  getSourceHideValue(sourceHideEntity),
                  _source.OemBrandId,
                  _userInfo.HideLevel,
                  _userInfo.OemId
            };

            // The converter result is cast to bool, so any other result type throws
            // InvalidCastException.
            var sourceIsHidden = (bool)_converter.Convert(sourceParameters, null, null, CultureInfo.CurrentCulture);

            var destinationParameters = new object[]
            {
                getDestinationHideValue(destinationHideEntity),
                _oemDeviceId,
                CurrentUserSecuityPrincipal.HideLevel,
                CurrentUserSecuityPrincipal.OemInfo.Id
            };

            var destinationIsHidden = (bool)_converter.Convert(destinationParameters, null, null, CultureInfo.CurrentCulture);

            // If either side is concealed, nothing is written and the caller receives false.
            if (sourceIsHidden || destinationIsHidden)
            {
                return false;
            }

            setEntityValue(result.Item1, result.Item2);
            return true;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Fetches one value entity from each picker and returns them as a pair without changing
        /// anything; the public Apply calls the setter on that pair.
        /// </summary>
        private System.Tuple<TSourceEntityValue, TDestinationEntityValue> Apply<TSourceEntityValue, TDestinationEntityValue>(EntityPickerProvider valuesToPaste,
                                                                      EntityPickerProvider valuesToChange,
                                                                      System.Action<TSourceEntityValue, TDestinationEntityValue> setEntityValue)
                                                                            where TSourceEntityValue : EntityBase
                                                                            where TDestinationEntityValue : EntityBase
        {
            TSourceEntityValue sourceValue = valuesToPaste.FetchOne<TSourceEntityValue>();
            TDestinationEntityValue destinationValue = valuesToChange.FetchOne<TDestinationEntityValue>();

            // A value entity shared by both selections is rejected with the same message used for
            // the hide entities.
            if (ReferenceEquals(sourceValue, destinationValue))
            {
                using (var provider = _exceptionDataAppender.CreateExport())
                {
                    var ex = new System.InvalidOperationException(Properties.Resources.HideEntitiesCannotBeSameReferenceExMsg);
                    provider.Value.Append(sourceValue, ex, "entity");
                    throw ex;
                }
            }

            return new System.Tuple<TSourceEntityValue, TDestinationEntityValue>(sourceValue, destinationValue);
        }

        /// <summary>
        /// Decides concealment from the four-value parameter array built in Apply.
        /// </summary>
        private IsConcealedConverter _converter;

        /// <summary>
        /// Destination OEM id passed to the converter for the destination check.
        /// </summary>
        private string _oemDeviceId;

        /// <summary>
        /// Source device data whose OEM brand id is used in the source check.
        /// </summary>
        private SourceDeviceInfoTransferData _source;

        /// <summary>
        /// User data whose hide level and OEM id are used in the source check.
        /// </summary>
        private UserSecurityPrincipalDataInfoTransferData _userInfo;

        /// <summary>
        /// Creates the helper that attaches entity details to exceptions before they are thrown.
        /// </summary>
        private ExportFactory<IAppendEntityInfoToExceptionDataProvider> _exceptionDataAppender;
        #endregion

    }
}
