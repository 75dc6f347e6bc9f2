namespace Daltetia.Security
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Daltetia.Branding;

    /// <summary>
    /// Every brand of the OEM list, as the brand types OemInfo2AuthorisedBrandInfoConverter maps
    /// them to. Read once when the part is created.
    /// </summary>
    [Export(typeof(AllAuthorisedBrandInfoCollection))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AllAuthorisedBrandInfoCollection : IEnumerable<AuthorisedBrandInfoBase>
    {
        private readonly List<AuthorisedBrandInfoBase> _items;

        [ImportingConstructor]
        internal AllAuthorisedBrandInfoCollection(IOemBrandingInfoProvider oemsProvider)
        {
            var converter = new OemInfo2AuthorisedBrandInfoConverter();
            this._items = oemsProvider.Fetch().Select(converter.ToBrand).ToList();
        }

        public IEnumerator<AuthorisedBrandInfoBase> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }
    }
}
