using Daltetia.Branding;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;

namespace Daltetia.Security
{
    /// <summary>
    /// Representa al usuario actual en caso de que hubiere señal del nivel de acceso
    /// </summary>
    public static class CurrentUserSecuityPrincipal
    {
        /// <summary>
        /// Propiedad estatica que notifica cambios de valor, en una de sus propiedades (nombre de la propiedad)
        /// </summary>
        /// <param name="propertyName"></param>
        private static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null) =>
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Propiedad estatica que notifica cambios de valor, en una de sus propiedades
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        private static AuthorisedUserType _userType;
        private static string _accountName;
        private static string _accountId;
        private static bool _isStarted;
        private static bool _isPowerUser;
        private static int _hideLevel;
        /// <summary>
        /// Replaced with a fresh empty instance on every Reset.
        /// </summary>
        private static SecureString _devicePassword;
        private static IEnumerable<IOemInfo> _oemsInfo;
        private static IOemInfo _defaultOem;

        /// <summary>
        /// Nivel OCULTO del método. 0 no oculto. 
        /// </summary>
        public static int HideLevel
        {
            get => _hideLevel;
            private set
            {
                if (_hideLevel == value) return;
                _hideLevel = value;
                NotifyStaticPropertyChanged();
            }
        }
        /// <summary>
        /// True si es administrador de OEM o del fabricante y requiere de acciones adicionales para continuar
        /// </summary>
        public static bool IsPowerUser
        {
            get => _isPowerUser;
            private set
            {
                if (_isPowerUser == value) return;
                _isPowerUser = value;
                NotifyStaticPropertyChanged();
            }
        }
        /// <summary>
        /// Tipo de acceso (aceptado)
        /// </summary>
        public static AuthorisedUserType UserType
        {
            get => _userType;
            private set
            {
                if (_userType == value) return;
                _userType = value;
                NotifyStaticPropertyChanged();
            }
        }
        /// <summary>
        /// Nombre de la cuenta de acceso
        /// </summary>
        public static string AccountName
        {
            get => _accountName;
            private set
            {
                if (_accountName == value) return;
                _accountName = value;
                NotifyStaticPropertyChanged();
            }
        }
        /// <summary>
        /// Id de la cuenta de acceso
        /// </summary>
        public static string AccountId
        {
            get => _accountId;
            private set
            {
                if (_accountId == value) return;
                _accountId = value;
                NotifyStaticPropertyChanged();
            }
        }
        private static Dictionary<string, IEnumerable<string>> _oemSecondaryAccountIds;
        /// <summary>
        /// Lista de cuenta ids de OEMs autorizados para servicios de sus obras
        /// </summary>
        public static Dictionary<string, IEnumerable<string>> OemSecondaryAccountIds
        {
            get => _oemSecondaryAccountIds;
            private set
            {
                if (_oemSecondaryAccountIds == value) return;
                _oemSecondaryAccountIds = value;
            }
        }

        /// <summary>
        /// True si ya fue inicilizado al menos 1 vez. El inicializador enciende una bandera que marca el inidializador como usado.
        /// </summary>
        internal static bool IsStarted
        {
            get => _isStarted;
            private set
            {
                if (_isStarted == value) return;
                _isStarted = value;
                NotifyStaticPropertyChanged();
            }
        }

        /// <summary>
        /// Enciende la bandera de inidializado.
        /// </summary>
        internal static void MakeStarted() => IsStarted = true;

        /// <summary>
        /// Se genera si el valor de la propiedad <see cref="AccountId"/> cambia a través de <see cref="ChangeToOemAccount(string)"/> o de <see cref="Reset"/>.
        /// </summary>
        public static event EventHandler<SecuityPrincipalChangeEventArgs> SessionChanged;

        /// <summary>
        /// Regresa el acceso al mínimo
        /// </summary>
        public static void Reset()
        {
            // Already at minimum access: nothing is cleared and SessionChanged is not raised.
            if (UserType == AuthorisedUserType.DefaultUser) return;
            // Captured before the setters below so FromUser holds the previous type and level.
            var args = new SecuityPrincipalChangeEventArgs
            {
                FromUser = new SecuityPrincipalChangeEventArgs.AccountInfo
                {
                    UserType = UserType,
                    HideLevel = HideLevel
                },
                ToUser = new SecuityPrincipalChangeEventArgs.AccountInfo
                {
                    UserType = AuthorisedUserType.DefaultUser,
                    HideLevel = 0
                }
            };
            // Needs Initialise to have run, because _defaultOem is null until then.
            AccountId = _defaultOem.Id;
            UserType = AuthorisedUserType.DefaultUser;
            HideLevel = 0;
            AccountName = _defaultOem.OemName;
            IsPowerUser = false;
            OemInfo = _defaultOem;
            // The old instance is disposed before it is replaced, so its contents are cleared.
            if (_devicePassword != null)
            {
                _devicePassword.Dispose();
            }
            _devicePassword = new SecureString();
            // Raised last so handlers such as HideLevelEvaluatorProvider read the reset UserType,
            // HideLevel and AccountId.
            SessionChanged?.Invoke(null, args);
        }

        /// <summary>
        /// Se usa para establecer el tipo de acceso. Inicializa el <see cref="CurrentUserSecuityPrincipal"/>.
        /// </summary>
        /// <param name="oemsInfo"></param>
        /// <param name="defaultOem"></param>
        internal static void Initialise(IEnumerable<IOemInfo> oemsInfo, 
            IOemInfo defaultOem,
            Dictionary<string, IEnumerable<string>> oemSecondaryAccounts)
        {
            // Raises property notices but not SessionChanged. IsStarted is set separately by
            // MakeStarted.
            _oemsInfo = oemsInfo;
            _defaultOem = defaultOem;
            OemSecondaryAccountIds = oemSecondaryAccounts;
            AccountId = defaultOem.Id;
            UserType = AuthorisedUserType.DefaultUser;
            HideLevel = 0;
            AccountName = defaultOem.OemName;
            OemInfo = defaultOem;
        }
        static CurrentUserSecuityPrincipal()
        {
            // Gives Reset an instance to dispose even before Initialise has run.
            _devicePassword = new SecureString();
        }

        /// <summary>
        /// Información de la marca. Usado por los proveedores de acceso cuando OEM inicia sesión.
        /// </summary>
        /// <param name="accountId"></param>
        internal static void ChangeToOemAccount(string accountId)
        {
            // The same non-default account is a no-op. Switching to the default OEM's Id always
            // proceeds, even when it is already the current account.
            if (AccountId == accountId && accountId != _defaultOem.Id) return;
            var args = new SecuityPrincipalChangeEventArgs
            {
                FromUser = new SecuityPrincipalChangeEventArgs.AccountInfo
                {
                    UserType = UserType,
                    HideLevel = HideLevel
                },
                ToUser = new SecuityPrincipalChangeEventArgs.AccountInfo
                {
                    UserType = AuthorisedUserType.Oem,
                    HideLevel = UserLevels.OemLevel
                }
            };
            // All state is set before SessionChanged is raised, because handlers read UserType,
            // HideLevel and AccountId.
            AccountId = accountId;
            UserType = AuthorisedUserType.Oem;
            IsPowerUser = true;
            // Matches UserLevels.OemLevel reported in ToUser; both are 1.
            HideLevel = 1;
            // accountId must be in the list given to Initialise. First throws otherwise, and by
            // then the fields above have already changed.
            var accountInfo = _oemsInfo.First(i => i.Id == accountId);
            AccountName = accountInfo.OemName;
            OemInfo = accountInfo;
            SessionChanged?.Invoke(null, args);
        }

        private static IOemInfo _currentOemInfo;
        /// <summary>
        /// Info del proveedor que ha iniciado sesión
        /// </summary>
        public static IOemInfo OemInfo
        {
            get => _currentOemInfo;
            private set
            {
                // Interface-typed comparison is by reference, so only a different IOemInfo
                // instance raises a notice.
                if (_currentOemInfo == value) return;
                _currentOemInfo = value;
                NotifyStaticPropertyChanged();
            }
        }
    }
}
