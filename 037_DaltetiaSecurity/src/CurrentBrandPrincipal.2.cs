using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Daltetia.Branding;
using Daltetia.Configuration;

namespace Daltetia.Security
{
    /// <summary>
    /// The seed brand is what was loaded when the app started. The current
    /// brand is what is currently loaded inmemory. eg if the app has just
    /// started up then the 2 will be the same.
    /// </summary>
    public static class CurrentBrandPrincipal
    {
        #region notify static feature

        /// <summary>
        /// Raised with a null sender because the class is static; bindings match on the property
        /// name.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (StaticPropertyChanged != null)
            StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region private fields
        private static AuthorisedBrandInfoBase _seedBrand;
        private static AuthorisedBrandInfoBase _currentBrand;
        private static IEnumerable<IOemInfo> _oemsInfo;
        #endregion

        #region public properties
        /// <summary>
        /// Gets the start-up brand.
        /// </summary>
        /// <value>
        /// The seed brand.
        /// </value>
        public static AuthorisedBrandInfoBase SeedBrand { get { return _seedBrand; } }

        /// <summary>
        /// Gets or sets the current brand which is inmemory. if it is changed then property change notifications are raised.
        /// Which is surfaced to view bindings etc.
        /// </summary>
        /// <value>
        /// The current brand.
        /// </value>
        public static AuthorisedBrandInfoBase CurrentBrand
        {
            get
            {
                return _currentBrand;
            }
            private set
            {
                // Only a different instance raises notifications. The two derived properties read
                // _currentBrand, so they are notified along with it.
                if (_currentBrand != value)
                {
                    _currentBrand = value;
                    NotifyStaticPropertyChanged("CurrentBrand");
                    NotifyStaticPropertyChanged("IsSeedBrandSelected");
                    NotifyStaticPropertyChanged("CurrentBrandId");
                }
            }
        }
        /// <summary>
        /// Gets the identifier of the current brand loaded in memory.
        /// </summary>
        public static string CurrentBrandId { get { return _currentBrand.Id; } }
        /// <summary>
        /// Gets a value indicating whether this instance is seed brand selected.
        /// </summary>
        public static bool IsSeedBrandSelected { get { return _currentBrand == _seedBrand; } }
        /// <summary>
        /// Gets the default oem.
        /// </summary>
        /// <value>
        /// The default oem.
        /// </value>
        public static IOemInfo DefaultOem { get; private set; }
        #endregion
        /// <summary>
        /// Occurs when [current brand changed].
        /// </summary>
        public static event EventHandler<BrandPrincipalChangeEventArgs> CurrentBrandChanged;

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public static void Reset()
        {
            // Already on the seed: nothing changes and no event is raised.
            if (_currentBrand != _seedBrand)
            {
                // Built before the assignment so FromBrand still holds the outgoing brand.
                var args = new BrandPrincipalChangeEventArgs { FromBrand = _currentBrand, ToBrand = _seedBrand };

                // The setter raises its property notifications before CurrentBrandChanged fires.
                CurrentBrand = _seedBrand;

                if (CurrentBrandChanged != null)
                    CurrentBrandChanged(null, args);
            }
        }
        /// <summary>
        /// Changes to.
        /// </summary>
        /// <param name="brandId">The brand id.</param>
        public static void ChangeTo(string brandId)
        {
            // Needs Initialise first. First throws InvalidOperationException when brandId is not
            // among the oems passed to Initialise.
            var newOemInfo = _oemsInfo.First(i => i.Id == brandId);
            // Compared by Id, so asking for the active brand id again keeps the current instance
            // and raises nothing.
            if(_currentBrand.Id != newOemInfo.Id)
            {
                // The converter throws NotImplementedException for an OemType it does not map.
                var oemInfo2AuthorisedBrandInfoConverter = new OemInfo2AuthorisedBrandInfoConverter();
                var toBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(newOemInfo);

                var args = new BrandPrincipalChangeEventArgs { FromBrand = _currentBrand, ToBrand = toBrand };
                CurrentBrand = toBrand;
            
                if (CurrentBrandChanged != null)
                    CurrentBrandChanged(null, args);
            }
        }
        /// <summary>
        /// Initialises the specified oems info.
        /// </summary>
        /// <param name="oemsInfo">The oems information.</param>
        internal static void Initialise(IEnumerable<IOemInfo> oemsInfo)
        {
            // The oem list must contain an entry of type Default, or First throws and nothing is
            // initialised.
            DefaultOem = oemsInfo.First(i => i.OemType == OemType.Default);
            var authorisationCodeCollection = new AuthorisationCodeCollection();
            _oemsInfo = oemsInfo;

            // The configured seed value is matched as an authorisation code, and that code's Id
            // picks the oem.
            var requiredSeedBrand = authorisationCodeCollection.FirstOrDefault(i => i.Code == OemSection.Default.SeedBrand);
            var oemInfo2AuthorisedBrandInfoConverter = new OemInfo2AuthorisedBrandInfoConverter();
            if (requiredSeedBrand != null)
            {
                var brandInfo = _oemsInfo.FirstOrDefault(i => i.Id == requiredSeedBrand.Id);
                if (brandInfo != null)
                {
                    // Fields are set directly, not through CurrentBrand, so start-up raises no
                    // property or brand change notifications.
                    _seedBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(brandInfo);
                    _currentBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(brandInfo);
                }
                else //default to the default oem
                {
                    // Configured code found but no oem with its Id: fall back to the default oem,
                    // same as when no code matches.
                    _currentBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(DefaultOem);
                    _seedBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(DefaultOem);
                }
            }
            else
            {
                _currentBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(DefaultOem);
                _seedBrand = oemInfo2AuthorisedBrandInfoConverter.ToBrand(DefaultOem);
            }
        }
    }
}
