using System.ComponentModel.Composition;
using Daltetia.IO;
using System;
using System.Collections.Generic;
using Daltetia.Xml;
using System.Linq;

namespace Daltetia.Security
{
    /// <summary>
    /// Provee de una clave precargada de proveedor de OEM
    /// </summary>
    [Export(typeof(IOemBrandPasswordLookupProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OemBrandPasswordLookupProvider : IOemBrandPasswordLookupProvider
    {
        /// <summary>
        /// Loaded once per container, because the export is shared.
        /// </summary>
        readonly Dictionary<string, string> _passwords;
        /// <summary>
        /// Constructor de instancia
        /// </summary>
        public OemBrandPasswordLookupProvider()
        {
            // Reads the same embedded file that SecureDevicePasswordCollection reads.
            var type = typeof(SecureDevicePasswordCollection);
            var assembly = type.Assembly;
            const string resource = "Daltetia.Security.Resources.device.passwords.xml";
            using (var specStream = assembly.GetManifestResourceStream(resource))
            {
                var definition = XmlFile.Deserialize<DevicePasswords>(specStream);
                // Upper-cased like SecureDevicePassword. ToDictionary throws if two entries share
                // an Id.
                _passwords = definition.Items
                    .ToDictionary(i => i.Id, i => i.Password.ToUpper());
            }
        }
        /// <summary>
        /// Regresa la clave del proveedor indicado por <paramref name="oemBrandId"/>
        /// </summary>
        /// <param name="oemBrandId"></param>
        /// <returns></returns>
        public string GetPassword(string oemBrandId)
        {
            // TryGetValue throws on a null key, so a null Id is answered with null here.
            if (oemBrandId == null) return null;
            return _passwords.TryGetValue(oemBrandId, out var password) ? password : null;
        }
    }
}
