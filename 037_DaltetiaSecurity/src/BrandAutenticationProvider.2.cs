/*
 * Turns a secure authorisation code into an authorised brand. The code is converted to plain text
 * and matched against AuthorisationCodeCollection to get a brand Id, and that Id is looked up
 * among the brands fetched from the branding provider. The OEM type of the found brand picks the
 * brand class. Successful lookups and missing brands are reported through an InsertInfoEvent on
 * the Prism event aggregator, while unknown OEM types go to CrashLogger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using CountlyAnalytics;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Diagnostics;

namespace Daltetia.Security
{
    [Export(typeof(BrandAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BrandAutenticationProvider
    {
        #region private fields

        private readonly IEventAggregator _eva;
        private readonly IOemBrandingInfoProvider _brandInfoProvider;
        /// <summary>
        /// Each call creates its own converter from this factory and disposes it when done,
        /// matching the converter's non-shared creation policy.
        /// </summary>
        private readonly ExportFactory<ISecureStringToStringConverter> _converterFactory;
        #endregion

        [ImportingConstructor]
        internal BrandAutenticationProvider(IEventAggregator eva, IOemBrandingInfoProvider brandInfoProvider, 
            ExportFactory<ISecureStringToStringConverter> converterFactory)
        {
            _eva = eva;
            _brandInfoProvider = brandInfoProvider;
            _converterFactory = converterFactory;
        }
        /// <summary>
        /// Authenticates the specified authcode.
        /// </summary>
        /// <param name="authcode">The authcode.</param>
        /// <param name="brandInfo">The brand account.</param>
        /// <returns></returns>
        public bool Authenticate(SecureString authcode, out AuthorisedBrandInfoBase brandInfo)
        {
            brandInfo = null;
            // The user security principal must already have been marked started through
            // MakeStarted; otherwise this throws before the code is read.
            if (!CurrentUserSecuityPrincipal.IsStarted)
                throw new InvalidOperationException();
            
            using (var converter = _converterFactory.CreateExport())
            {
                string actualAuthcode = converter.Value.Parse(authcode);
                var authorisations = new AuthorisationCodeCollection();
                // Codes are compared with ordinal string equality, so case and surrounding
                // whitespace must match exactly; the first matching entry wins.
                var match = authorisations.FirstOrDefault(i => i.Code == actualAuthcode);
                if (match == null)
                {
                    brandInfo = null;
                    return false;
                }
                var all = _brandInfoProvider.Fetch();

                // A code can name a brand Id that the provider does not return; that case is
                // logged and treated as a failed authentication.
                var one = all.FirstOrDefault(i => i.Id == match.Id);
                if (one == null)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation()
                    {
                        Title = Properties.Resources.String4
                    });
                    return false;
                }
                // This mapping mirrors OemInfo2AuthorisedBrandInfoConverter, but here an unknown
                // type is crash-logged and returns false instead of throwing.
                switch(one.OemType)
                {
                    case OemType.Default:
                    case OemType.Host:
                    case OemType.Device:
                        {
                            brandInfo = new EvtalinAuthorisedBrandInfo(one.Id, one.OemName);
                            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation()
                            {
                                Title = String.Format(Properties.Resources.String3, brandInfo.Name),
                                Details = String.Format(Properties.Resources.String2, brandInfo.Id)
                            });
                            break;
                        }
                    case OemType.Device_Oem:
                        {
                            brandInfo = new OemAuthorisedBrandInfo(one.Id, one.OemName);
                            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation()
                            {
                                Title = String.Format(Properties.Resources.String1, brandInfo.Name),
                                Details = String.Format(Properties.Resources.String2, brandInfo.Id)
                            });
                            break;
                        }
                    default:
                        {
                            var comments = new Dictionary<string, string>();
                            comments.Add("OemType", String.Format("{0}", one.OemType));
                            // A null Id or name becomes an empty string, so the crash report
                            // always gets all three keys with non-null values.
                            comments.Add("OemId", one.Id ?? "");
                            comments.Add("OemName", one.OemName ?? "");
                            CrashLogger.LogException(new Exception(String.Format("Unknown OemType: [{0}]", one.OemType)), comments);
                            return false;
                        }
                }
            }
            // Reached only from the two named OEM-type cases, so true always comes with a non-null
            // brandInfo.
            return true;
        }
    }
}
