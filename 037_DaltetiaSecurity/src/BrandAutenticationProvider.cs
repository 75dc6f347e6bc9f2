/*
 * Resolves a client-supplied secure authorisation code to an authorised brand. The user principal
 * must already be started. The code is converted to plain text through a fresh converter export
 * and matched against an AuthorisationCodeCollection to get a brand id. That id is then looked up
 * among the entries returned by the branding info provider. A Default entry becomes an
 * EvtalinAuthorisedBrandInfo and an External entry an OemAuthorisedBrandInfo, and each success is
 * logged through an InsertInfoEvent; an unknown type goes to the crash logger instead. Every false
 * result leaves brandInfo null, and no principal is changed here.
 */
using System;
using System.ComponentModel.Composition;
using Prism.Events;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Diagnostics;

namespace Daltetia.Security
{
    /// <summary>
    /// Objeto que se encarga de autenticar una marca
    /// </summary>
    [Export(typeof(BrandAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BrandAutenticationProvider
    {
        readonly IEventAggregator _eva;
        readonly IOemBrandingInfoProvider _brandInfoProvider;
        readonly ExportFactory<ISecureStringToStringConverter> _converterFactory;

        /// <summary>
        /// Constructor de instancia
        /// </summary>
        /// <param name="eva"></param>
        /// <param name="brandInfoProvider"></param>
        /// <param name="converterFactory"></param>
        [ImportingConstructor]
        internal BrandAutenticationProvider(IEventAggregator eva, 
            IOemBrandingInfoProvider brandInfoProvider,
            ExportFactory<ISecureStringToStringConverter> converterFactory)
        {
            _eva = eva;
            _brandInfoProvider = brandInfoProvider;
            _converterFactory = converterFactory;
        }

        /// <summary>
        /// Proceso que se encarga de buscar la marca que corresponde a el valor de <paramref name="authcode"/>.
        /// </summary>
        /// <param name="authcode">Código proporcionado por el cliente para buscar la marca correspondiente</param>
        /// <param name="brandInfo">Marca encontrada</param>
        /// <returns>True si encontró la marca y false si no encontró la marca</returns>
        public bool Authenticate(System.Security.SecureString authcode, out AuthorisedBrandInfoBase brandInfo)
        {
            // Assigned first so the out value is defined even when the guard below throws.
            brandInfo = null;
            // Callers must run after CurrentUserSecuityPrincipal.MakeStarted, or this throws
            // before the code is read.
            if (!CurrentUserSecuityPrincipal.IsStarted) throw new InvalidOperationException();
            string actualAuthcode;
            // The using block disposes the export, which releases the NonShared converter as soon
            // as the plain text is obtained.
            using (var exportHost = _converterFactory.CreateExport())
            {
                actualAuthcode = exportHost.Value.Parse(authcode);
            }
            var codes = new AuthorisationCodeCollection();
            // Uses exact, case-sensitive string equality, and the first matching entry wins, so a
            // duplicated code resolves to the earlier entry.
            var match = codes.FirstOrDefault(i => i.Code == actualAuthcode);
            if (match is null)
            {
                brandInfo = null;
                return false;
            }
            // Fetch is only reached once a code has matched.
            var infos = _brandInfoProvider.Fetch();
            var brand = infos.FirstOrDefault(i => i.Id == match.Id);

            // A known code whose id has no branding entry is logged and rejected, with no crash
            // report.
            if (brand is null)
            {
                var entry = new LogInformation
                {
                    Title = Properties.Resources.String4
                };
                _eva.GetEvent<InsertInfoEvent>().Publish(entry);
                return false;
            }            

            // Mirrors OemInfo2AuthorisedBrandInfoConverter: Default is an Evtalin brand, External an
            // OEM brand.
            switch (brand.OemType)
            {
                case OemType.Default:
                    // Name and Id are read back from brandInfo for the log text, so they match the
                    // object returned.
                    brandInfo = new EvtalinAuthorisedBrandInfo(brand.Id, brand.OemName);
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = String.Format(Properties.Resources.String3, brandInfo.Name),
                        Details = String.Format(Properties.Resources.String2, brandInfo.Id)
                    });
                    break;
                case OemType.External:
                    brandInfo = new OemAuthorisedBrandInfo(brand.Id, brand.OemName);
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = String.Format(Properties.Resources.String1, brandInfo.Name),
                        Details = String.Format(Properties.Resources.String2, brandInfo.Id)
                    });                    
                    break;
                // OemInfo2AuthorisedBrandInfoConverter throws for an unknown type, but here the
                // case is reported and treated as a failed match. Null Id or OemName become empty
                // strings because the crash-log dictionary takes them as values.
                default:
                    CountlyAnalytics.CrashLogger.LogException(
                        new Exception($"Unknown OemType: [{brand.OemType}]"),
                        new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "OemType", $"{brand.OemType}"},
                            { "OemId", brand.Id ?? ""},
                            { "OemName", brand.OemName ?? ""}
                        });
                    return false;
            }
            // Only reached after one of the two known cases has set brandInfo.
            return true;
        }
    }
}
