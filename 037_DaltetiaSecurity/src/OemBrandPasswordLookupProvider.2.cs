/*
 * Loads OEM brand passwords from an XML resource embedded in this assembly, once per container
 * because the part is shared, and serves them by brand Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Security
{
    [Export(typeof(IOemBrandPasswordLookupProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OemBrandPasswordLookupProvider : IOemBrandPasswordLookupProvider
    {
        private readonly Dictionary<string, string> _passwords;
        

        public OemBrandPasswordLookupProvider()
        {
            using (var stream = typeof (SecureDevicePasswordCollection).Assembly.GetManifestResourceStream("Daltetia.Security.Resources.device.passwords.xml"))
            {
                var passwords = Xml.XmlFile.Deserialize<DevicePasswords>(stream);
                // ToDictionary throws on a duplicate Id, and every stored password is converted to
                // upper case.
                _passwords = passwords.Items.ToDictionary(p => p.Id, p => p.Password.ToUpper()); 
            }
        }

        public string GetPassword(string oemBrandId)
        {
            if (oemBrandId == null) return null;
            
            string text;
            // A null Id and an unknown Id both give null rather than throwing.
            return _passwords.TryGetValue(oemBrandId, out text) ? text : null;
            
        }
    }
}
