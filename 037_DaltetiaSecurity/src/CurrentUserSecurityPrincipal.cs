using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using Daltetia.Branding;

namespace Daltetia.Security
{
    /// <summary>
    /// CurrentUserSecuityPrincipal instance is established at app start-up.
    /// Once initialised, application is only unlocked once a good sucurity principal has been made.
    /// Namely successful credentials entered to grant access to current user account.
    /// </summary>
    public static class CurrentUserSecuityPrincipal
    {
        #region private fields
        private static AuthorisedUserType _userType;
        private static string _accountName;
        private static string _accountId;
        private static bool _isStarted;
        private static bool _isPowerUser;
        private static int _hideLevel;
        /// <summary>
        /// Starts empty and is replaced by a fresh empty instance on Reset, so it is never null.
        /// </summary>
        private static SecureString _devicePassword = new SecureString();
        private static IEnumerable<IOemInfo> _oemsInfo;
        private static IOemInfo _defaultOem;
        private static IOemInfo _currentOemInfo;

        private static Dictionary<string, IEnumerable<string>> _oemSecondaryAccountIds;
        #endregion

        #region notify static property changed mechanism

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

        #region public properties

        /// <summary>
        /// Gets the level of the user that will control access to functions that are Hidden by the configuration for set user levels.
        /// See also UserLevels.
        /// </summary>
        public static int HideLevel
        {
            get
            {
                return _hideLevel;
            }
            private set
            {
                if (_hideLevel != value)
                {
                    _hideLevel = value;
                    NotifyStaticPropertyChanged("HideLevel");
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether the current logged-in user can access special controls.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is power user; otherwise, <c>false</c>.
        /// </value>
        public static bool IsPowerUser
        {
            get
            {
                return _isPowerUser;
            }
            private set
            {
                if (_isPowerUser != value)
                {
                    _isPowerUser = value;
                    NotifyStaticPropertyChanged("IsPowerUser");
                }
            }
        }

        /// <summary>
        /// Gets the type of the current user.
        /// </summary>
        public static AuthorisedUserType UserType
        {
            get
            {
                return _userType;
            }
            private set
            {
                if (_userType != value)
                {
                    _userType = value;
                    NotifyStaticPropertyChanged("UserType");
                }
            }
        }
        /// <summary>
        /// Gets the name of the account.
        /// </summary>
        public static string AccountName
        {
            get { return _accountName; }
            private set
            {
                if (_accountName != value)
                {
                    _accountName = value;
                    NotifyStaticPropertyChanged("AccountName");
                }
            }
        }

        /// <summary>
        /// Gets the user account id.
        /// </summary>
        public static string AccountId
        {
            get { return _accountId; }
            private set
            {
                if (_accountId != value)
                {
                    _accountId = value;
                    NotifyStaticPropertyChanged("AccountId");
                }
            }
        }

        /// <summary>
        /// Gets the oem secondary account ids.
        /// </summary>
        /// <value>
        /// The oem secondary account ids.
        /// </value>
        public static Dictionary<string, IEnumerable<string>> OemSecondaryAccountIds
        {
            get { return _oemSecondaryAccountIds; }
            private set
            {
                // Unlike the other setters this raises no change notification.
                if (_oemSecondaryAccountIds != value)
                {
                    _oemSecondaryAccountIds = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is started].
        /// Starts with False.
        /// When main app gui has launched and are ready for userto unlock via authentication, this is turned on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is started]; otherwise, <c>false</c>.
        /// </value>
        internal static bool IsStarted
        {
            get { return _isStarted; }
            private set
            {
                if(_isStarted != value)
                {
                    _isStarted = value;
                    NotifyStaticPropertyChanged("IsStarted");
                }
            }
        }
        /// <summary>
        /// Makes the started.
        /// </summary>
        internal static void MakeStarted()
        {
            // Only ever moves false to true here. The authentication providers throw while this is
            // false.
            IsStarted = true;
        }
        #endregion

        public static event EventHandler<SecuityPrincipalChangeEventArgs> SessionChanged;
        /// <summary>
        /// Resets this instance.
        /// </summary>
        public static void Reset()
        {
            // Already the default user: no event, and the device password is kept.
            if (UserType == AuthorisedUserType.DefaultUser)
                return;
            
            // Captured from the current values before any property below changes.
            var e = new SecuityPrincipalChangeEventArgs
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
            // Requires Initialise to have set _defaultOem. Each setter notifies as it goes, so
            // listeners can see a half-switched state. SessionChanged comes last, once all values
            // are set.
            AccountId = _defaultOem.Id;
            UserType = AuthorisedUserType.DefaultUser;
            HideLevel = 0;
            AccountName = _defaultOem.OemName; 
            IsPowerUser = false;
            OemInfo = _defaultOem;
            //dispose the secure device password as we about to log out
            if(_devicePassword != null)
            {
                // Disposed, then replaced so later readers get a usable empty instance instead of
                // a disposed one.
                _devicePassword.Dispose();
            }
            _devicePassword = new SecureString();

            if (SessionChanged != null)
                SessionChanged(null, e);
        }
        /// <summary>
        /// Initialises the specified oems information.
        /// </summary>
        /// <param name="oemsInfo">The oems information.</param>
        /// <param name="defaultOem"></param>
        /// <param name="oemSecondaryAccounts">The account ids for oems secondary access such as service engineers.</param>
        internal static void Initialise(IEnumerable<IOemInfo> oemsInfo, IOemInfo defaultOem, Dictionary<string, IEnumerable<string>> oemSecondaryAccounts)
        {
            // Goes through the setters so bindings get notified, but no SessionChanged is raised.
            // IsPowerUser keeps its false default.
            _oemsInfo = oemsInfo;
            _defaultOem = defaultOem;
            OemSecondaryAccountIds = oemSecondaryAccounts;
            AccountId = defaultOem.Id;
            UserType = AuthorisedUserType.DefaultUser;
            HideLevel = 0;
            AccountName = defaultOem.OemName;
            OemInfo = defaultOem;
        }

        internal static void ChangeToOemAccount(string accountId)
        {
            // The same account is skipped unless it is the default oem id. Logging in as the
            // default oem, e.g. AccountId "A" with _defaultOem.Id "A", still switches the user
            // type to Oem and raises SessionChanged.
            if (AccountId == accountId && accountId != _defaultOem.Id)
                return;

            var e = new SecuityPrincipalChangeEventArgs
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
            AccountId = accountId;
            UserType = AuthorisedUserType.Oem;
            IsPowerUser = true;
            HideLevel = UserLevels.OemLevel;
            // If accountId is not in the oem list, First throws after AccountId, UserType,
            // IsPowerUser and HideLevel have already changed, and SessionChanged is not raised.
            var info = _oemsInfo.First(i => i.Id == accountId);
            AccountName = info.OemName;
            OemInfo = info;
            
            if (SessionChanged != null)
                SessionChanged(null, e);
        }

        /// <summary>
        /// Gets the Oem info.
        /// </summary>
        /// <value>
        /// The oem information.
        /// </value>
        public static IOemInfo OemInfo
        {
            get { return _currentOemInfo; }
            private set 
            {
                // Reference comparison; only a different instance raises the notification.
                if(_currentOemInfo != value)
                {
                    _currentOemInfo = value;
                    NotifyStaticPropertyChanged("OemInfo");
                }
            }
        }
    }
    /// <summary>
    /// Class containing the mapping between user levels and hide levels.
    /// A hide level is a value assigned to an object allowing for the application to hide/show functionality based on configuration for each user level.
    /// Higher levels mean the user has powerful access.
    /// </summary>
    internal sealed class UserLevels
    {
        /// <summary>
        /// Reset and Initialise use the literal 0, which matches this level.
        /// </summary>
        public const int UserLevel = 0;
        /// <summary>
        /// Oem sign-in sets this level and also marks the user as a power user.
        /// </summary>
        public const int OemLevel = 1;
    }
}
