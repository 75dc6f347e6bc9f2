using Daltetia.Branding;
using Daltetia.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Daltetia.Security
{
    /// <summary>
    /// Inicializa el <see cref="CurrentBrandPrincipal"/>
    /// </summary>
    public static class CurrentBrandPrincipal
    {
        /// <summary>
        /// Propiedad estatica que notifica cambios de valor, en una de sus propiedades (nombre de la propiedad)
        /// </summary>
        /// <param name="propertyName"></param>
        private static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null) =>
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Se genera cuando cambia cualquier propiedad
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        /// <summary>
        /// Set only by Initialise; nothing in this class changes it afterwards.
        /// </summary>
        private static AuthorisedBrandInfoBase _seedBrand;
        /// <summary>
        /// Marca establecida por default durante la instalación
        /// </summary>
        public static AuthorisedBrandInfoBase SeedBrand => _seedBrand;
        private static AuthorisedBrandInfoBase _currentBrand;
        /// <summary>
        /// Seleccionado por el usuario. Puede ser el mismo que <see cref="SeedBrand"/>
        /// </summary>
        public static AuthorisedBrandInfoBase CurrentBrand
        {
            get => _currentBrand;
            private set
            {
                // Equal values raise nothing, so assigning the same brand again stays silent.
                if (_currentBrand != value)
                {
                    _currentBrand = value;
                    NotifyStaticPropertyChanged();
                    // IsSeedBrandSelected and CurrentBrandId are computed from _currentBrand and
                    // have no setters, so their change notices are raised here.
                    NotifyStaticPropertyChanged("IsSeedBrandSelected");
                    NotifyStaticPropertyChanged("CurrentBrandId");
                }
            }
        }
        /// <summary>
        /// Identificador de la Marca, útil para crear condiciones en objetos y cadenas sin instalar dependencias a tipos más pesados.
        /// </summary>
        public static string CurrentBrandId => _currentBrand.Id;
        /// <summary>
        /// True si la marca seleccionada es la misma que <see cref="SeedBrand"/>. False si es diferente
        /// </summary>
        public static bool IsSeedBrandSelected => _currentBrand == _seedBrand;

        static IEnumerable<IOemInfo> _oemsInfo;

        /// <summary>
        /// Se genera si cambia el valor de <see cref="CurrentBrand"/>
        /// </summary>
        public static event EventHandler<BrandPrincipalChangeEventArgs> CurrentBrandChanged;
        /// <summary>
        /// Regresa la marca seleccionadad a la seminal <see cref="SeedBrand"/>
        /// </summary>
        public static void Reset()
        {
            // Already on the seed brand: no property notices and no CurrentBrandChanged.
            if (_currentBrand == _seedBrand) return;
            // Built before the assignment so FromBrand still holds the outgoing brand.
            var args = new BrandPrincipalChangeEventArgs
            {
                FromBrand = _currentBrand,
                ToBrand = _seedBrand
            };
            CurrentBrand = _seedBrand;
            // Raised after the property notices, so handlers already read the new CurrentBrand.
            CurrentBrandChanged?.Invoke(null, args);
        }
        /// <summary>
        /// Crea una nueva instancia del <see cref="BrandPrincipalChangeEventArgs"/>. Actualiza <see cref="CurrentBrand"/> y notifica de los cambios.
        /// </summary>
        /// <param name="brandId"></param>
        public static void ChangeTo(string brandId)
        {
            // brandId must be in the list given to Initialise. First throws otherwise, and before
            // Initialise the list is null.
            var brand = _oemsInfo.First(i => i.Id == brandId);
            // Compared by Id, so selecting the active brand again does nothing.
            if (_currentBrand.Id == brand.Id) return;
            var brandConverter = new OemInfo2AuthorisedBrandInfoConverter();
            var authBrand = brandConverter.ToBrand(brand);
            var newArgs = new BrandPrincipalChangeEventArgs
            {
                FromBrand = _currentBrand,
                ToBrand = authBrand
            };
            CurrentBrand = authBrand;
            CurrentBrandChanged?.Invoke(null, newArgs);
        }

        /// <summary>
        /// Instancia unica disponible del PROVEDOR.
        /// </summary>
        public static IOemInfo DefaultOem
        {
            get; private set;
        }

        /// <summary>
        /// Inicializador. Requerido para crear la instancia unica disponible del PROVEEDOR.
        /// </summary>
        /// <param name="oemsInfo"></param>
        internal static void Initialise(IEnumerable<IOemInfo> oemsInfo)
        {
            // The list must hold an entry of type Default, because First throws if there is
            // none.
            DefaultOem = oemsInfo.First(i => i.OemType == OemType.Default);
            var authCodesOemsInfo = new AuthorisationCodeCollection();
            // Kept for ChangeTo and for the seed lookup below.
            _oemsInfo = oemsInfo;
            // The configured seed brand is looked up as an authorisation code. The default OEM is
            // used when no code matches or when the code's Id is not in the list.
            var requiredSeedBrand = authCodesOemsInfo.FirstOrDefault(i => i.Code == OemSection.Default.SeedBrand);
            var brandConverter = new OemInfo2AuthorisedBrandInfoConverter();
            if (requiredSeedBrand is null)
            {
                // Fields are set directly, so initialising raises no change notices and no
                // CurrentBrandChanged.
                _currentBrand = brandConverter.ToBrand(DefaultOem);
                _seedBrand = brandConverter.ToBrand(DefaultOem);
            }
            else
            {
                var oemInfo = _oemsInfo.FirstOrDefault(i => i.Id == requiredSeedBrand.Id);
                if (oemInfo == null)
                {
                    _currentBrand = brandConverter.ToBrand(DefaultOem);
                    _seedBrand = brandConverter.ToBrand(DefaultOem);
                }
                else
                {
                    _seedBrand = brandConverter.ToBrand(oemInfo);
                    _currentBrand = brandConverter.ToBrand(oemInfo);
                }
            }
        }
    }
}
