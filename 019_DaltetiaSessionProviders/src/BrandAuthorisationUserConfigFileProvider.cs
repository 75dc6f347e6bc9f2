/*
 * Keeps a persisted list of brand identifiers in the BrandAuthorisation user setting and exports
 * it as a single shared registry. Add and Remove edit the cached list in place and save only when
 * membership actually changes. As a result Add never stores a duplicate, and removing an absent id
 * writes nothing.
 */
using Daltetia.Session.Providers.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IBrandAuthorisationRegisterProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class BrandAuthorisationUserConfigFileProvider : IBrandAuthorisationRegisterProvider
    {
        readonly Base64SettingsValueProvider<Settings, List<string>> _provider;

        public void Add(string brandId)
        {
            if (!_provider.Value.Contains(brandId))
            {
                _provider.Value.Add(brandId);
                _provider.Save();
            }
        }

        public void Remove(string brandId)
        {
            if (_provider.Value.Contains(brandId))
            {
                _provider.Value.Remove(brandId);
                _provider.Save();
            }
        }

        /// <summary>
        /// Returns the live cached list rather than a copy, so callers see later changes. If
        /// reading the value throws, the registry is reset to an empty list and saved.
        /// </summary>
        public IEnumerable<string> FetchAll()
        {
            try
            {
                return _provider.Value;
            }
            catch (Exception)
            {
                _provider.Value = new List<string>(); // empty registry
                _provider.Save();
                return _provider.Value;
            }
        }

        public void Clear()
        {
            _provider.Value = new List<string>();
            _provider.Save();
        }

        public BrandAuthorisationUserConfigFileProvider()
        {
            // The default factory yields an empty list, so a missing or unreadable setting starts
            // out as an empty registry.
            _provider = new Base64SettingsValueProvider<Settings, List<string>>(Settings.Default,
                p => p.BrandAuthorisation,
                (t, v) => t.BrandAuthorisation = v,
                () => new List<string>());

        }
    }
}
