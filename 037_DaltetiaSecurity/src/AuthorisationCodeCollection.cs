/*
 * Reads the embedded authorisation codes XML resource on each construction, deserialises it
 * through XmlFile and exposes the resulting items as an enumerable sequence; BootstrapProvider
 * enumerates it several times while checking it.
 */
namespace Daltetia.Security
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using Daltetia.Xml;

    internal sealed class AuthorisationCodeCollection : IEnumerable<AuthorisationCode>
    {
        private List<AuthorisationCode> _items;
        
        public AuthorisationCodeCollection()
        {
            // GetManifestResourceStream returns null when no resource has this exact name, so the
            // name must match the embedded resource path.
            using (var sr = GetType().Assembly.GetManifestResourceStream("Daltetia.Security.Resources.authorisation.codes.xml"))
            {
                var data = XmlFile.Deserialize<AuthorisationCodes>(sr);
                this._items = data.Items;
            }
        }

        public IEnumerator<AuthorisationCode> GetEnumerator()
        {
            return (IEnumerator<AuthorisationCode>)this._items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }
    }
}
