using Daltetia.Branding;
using System;
using System.Security;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Checks that a preset or id belongs to the one brand this guard was built for.
    /// </summary>
    internal sealed class OemLibraryGuardProvider
    {
        IOemInfo _permittedBrand;

        public OemLibraryGuardProvider(IOemInfo oemInfos)
        {
            _permittedBrand = oemInfos;
        }

        /// <summary>
        /// Returns true if the provider was initialised with a brand id preset that matches the specified value.
        /// </summary>
        /// <param name="oemId">An id presented host from the System.Environment.Current user security principal.</param>
        /// <returns>Returns true if the id matches the 3rd party vendor this instance is registered to service.</returns>
        public Boolean IsBrandAllowed(String oemId)
        {
            return _permittedBrand.Id == oemId;
        }

        /// <summary>
        /// Throws SecurityException with the brand's name when the id does not match.
        /// </summary>
        private void Assert(String oemId)
        {
            if (!IsBrandAllowed(oemId))
            {
                throw new SecurityException(String.Format(Properties.Resources.ExpectedOemBrandsExMsg, _permittedBrand.OemName));
            }
        }

        /// <summary>
        /// paramName is not used; only the preset's account id is checked.
        /// </summary>
        public void Assert(NewDriveModuleLibraryPreset preset, string paramName)
        {
            Assert(preset.Authorisation.AccountId);
        }

        public void Assert(IDriveModuleLibraryPreset preset, String paramName)
        {
            Assert(preset.Authorisation.AccountId);
        }
    }
}
