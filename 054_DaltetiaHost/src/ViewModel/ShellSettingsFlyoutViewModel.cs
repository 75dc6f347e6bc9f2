/*
 * Backs the shell settings flyout: sign-in state, brand account selection, theme and accent
 * colour, delay and bandwidth units, and the ambient temperature. Units and temperature live in
 * the static CurrentSessionConfiguration, and this class only converts and forwards them. Theme
 * and accent setters apply the change through the MahApps ThemeManager and save it to Settings.
 * The constructor derives the sign-in view from the static security principal and handles session
 * changes. It also loads themes, builds commands, wraps the brand collection in its default view,
 * and makes the user's brand current for power users. Authenticate takes a password, shows Busy,
 * and reports success or the failure reason.
 */
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Host.Model;
using Daltetia.Host.Properties;
using Daltetia.Security;
using Daltetia.Session;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(ShellSettingsFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShellSettingsFlyoutViewModel : BindableBase
    {
        private readonly AllAuthorisedBrandInfoCollection _brands;

        /// <summary>
        /// OemLogin creates its authenticator from this factory, and Authenticate uses the other
        /// one; each call gets a fresh instance.
        /// </summary>
        [Import]
        private ExportFactory<DevOemUserAutenticationProvider> _devOemAuthenticator;

        [Import]
        private ExportFactory<OemUserAutenticationProvider> _oemAuthenticator;

        private string _authenticationError;
        private SignInViews _signInView;
        private string _signInBusyMessage;
        private AccentColor _selectedAccentColor;
        private readonly TemperatureConverter _displayTemperatureConverter;
        private readonly DelegateCommand _signOutCommand;
        private readonly DelegateCommand<AuthorisedBrandInfoBase> _oemDevLoginCommand;
        private readonly DelegateCommand<DelayDisplayUnits?> _setDelayDisplayUnitsCommand;
        private readonly DelegateCommand<BandwidthDisplayUnits?> _setBandwidthDisplayUnitsCommand;
        private IList<ApplicationTheme> _applicationsThemes;
        private IList<AccentColor> _accentColors;
        private ApplicationTheme _selectedTheme;
        private string _displayAmbientTemperature;

        public ICollectionView AllAccounts { get; }

        [ImportingConstructor]
        public ShellSettingsFlyoutViewModel(AllAuthorisedBrandInfoCollection allBrandInfos)
        {
            _brands = allBrandInfos;

            // An undefined user type means nobody is signed in, so the sign-in view is shown; any
            // other type shows sign-out.
            _signInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Undefined ? SignInViews.SignIn : SignInViews.SignOut;

            // The static event keeps a reference to this shared instance. _signOutCommand is
            // assigned further down, so the handler relies on no session change being raised
            // before then.
            CurrentUserSecuityPrincipal.SessionChanged += (s, e) =>
            {
                SignInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Undefined ? SignInViews.SignIn : SignInViews.SignOut;
                _signOutCommand.RaiseCanExecuteChanged();

                // Switching to a power user makes that user's brand the current item again.
                if (e.ToUser.UserType == AuthorisedUserType.PowerUser)
                {
                    SelectBrand(CurrentUserSecuityPrincipal.AccountId);
                }
            };
            // The theme and accent are set through the properties, so a non-null value is applied
            // to the app and saved to Settings during construction.
            var i = new ThemesInitializer();
            ApplicationThemes = i.Themes;
            AccentColors = i.AccentColors;
            SelectedTheme = i.SelectedTheme;
            SelectedAccentColor = i.SelectedAccentColor;

            _signOutCommand = new DelegateCommand(Logout);
            _oemDevLoginCommand = new DelegateCommand<AuthorisedBrandInfoBase>(OemLogin);

            _setDelayDisplayUnitsCommand = new DelegateCommand<DelayDisplayUnits?>(SetDelayDisplayUnits);
            _setBandwidthDisplayUnitsCommand = new DelegateCommand<BandwidthDisplayUnits?>(SetBandwidthDisplayUnits);

            // The default view is shared by every binding to the same collection, and its current
            // item acts as the selected brand.
            AllAccounts = CollectionViewSource.GetDefaultView(allBrandInfos);

            if (CurrentUserSecuityPrincipal.IsPowerUser)
            {
                SelectBrand(CurrentUserSecuityPrincipal.AccountId);
            }

            _displayTemperatureConverter = new TemperatureConverter();
            // Goes through the setter: "20c" is converted to Celsius using the unit name taken
            // from DelayDisplayUnits, stored in the session, then converted back for display.
            DisplayAmbientTemperature = "20c"; 
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
        }

        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When DelayDisplayUnits changes, the stored Celsius value is run through the setter
            // again so the displayed text uses the new unit name.
            if(e.PropertyName == nameof(CurrentSessionConfiguration.DelayDisplayUnits))
            {
                DisplayAmbientTemperature = $"{CurrentSessionConfiguration.AmbientTemperature}c";
            }            
        }

        /// <summary>
        /// A null parameter, such as an unconvertible command parameter, leaves the units
        /// unchanged.
        /// </summary>
        private void SetDelayDisplayUnits(DelayDisplayUnits? units)
        {
            if (units.HasValue)
            {
                DelayDisplayUnits = units.Value;
            }
        }

        private void SetBandwidthDisplayUnits(BandwidthDisplayUnits? units)
        {
            if (units.HasValue)
            {
                BandwidthDisplayUnits = units.Value;
            }
        }

        /// <summary>
        /// MEF sets the imported property after the constructor, so it is null there.
        /// </summary>
        [Import]
        public BrandRegistrationViewModel BrandRegistration { get; internal set; }

        [Import]
        public MeterConfigurationViewModel MeterConfiguration { get; internal set; }

        public System.Windows.Input.ICommand SignOutCommand => _signOutCommand;

        public System.Windows.Input.ICommand DevOEMLoginCommand => _oemDevLoginCommand;

        public System.Windows.Input.ICommand SetDelayDisplayUnitsCommand => _setDelayDisplayUnitsCommand;

        public System.Windows.Input.ICommand SetBandwidthDisplayUnitsCommand => _setBandwidthDisplayUnitsCommand;
        
        public string DisplayAmbientTemperature
        {
            get => _displayAmbientTemperature;
            set
            {
                // The entered text is converted to Celsius before it is stored, and the displayed
                // text is the stored value converted back. The field therefore holds the
                // normalised string rather than what the user typed.
                var celValue = _displayTemperatureConverter.ConvertToCelsius(value, CurrentSessionConfiguration.DelayDisplayUnits.ToString());
                CurrentSessionConfiguration.SetAmbientTemperature(celValue);
                SetProperty(ref _displayAmbientTemperature, _displayTemperatureConverter.ConvertToUserSpecifiedUnits(celValue, CurrentSessionConfiguration.DelayDisplayUnits.ToString()));
            }
        }

        public DelayDisplayUnits DelayDisplayUnits
        {
            get => CurrentSessionConfiguration.DelayDisplayUnits;
            // Writes straight through to the session configuration; this class keeps no copy.
            private set => CurrentSessionConfiguration.SetDelayDisplayUnits(value);
        }

        public BandwidthDisplayUnits BandwidthDisplayUnits
        {
            get => CurrentSessionConfiguration.BandwidthDisplayUnits;
            private set => CurrentSessionConfiguration.SetBandwidthDisplayUnits(value);
        }

        public IList<ApplicationTheme> ApplicationThemes
        {
            get { return _applicationsThemes; }
            set { SetProperty(ref _applicationsThemes, value); }
        }

        private void SelectBrand(string accountId)
        {
            // Takes the first brand whose Id matches; with no match the current item stays as it
            // was.
            var brandInfo = _brands.FirstOrDefault(i => i.Id == accountId);
            if (brandInfo != null)
            {
                AllAccounts.MoveCurrentTo(brandInfo);
            }
        }

        /// <summary>
        /// A null brand is ignored.
        /// </summary>
        private void OemLogin(AuthorisedBrandInfoBase brand)
        {
            if (brand == null)
            {
                return;
            }

            var authenticator = _devOemAuthenticator.CreateExport();
            authenticator.Value.Authenticate(brand);
        }

        private void Logout()
        {
            // Clears the principal and any error text shown.
            CurrentUserSecuityPrincipal.Reset();
            AuthenticationError = string.Empty;
        }

        internal void PasswordCleared()
        {
            AuthenticationError = string.Empty;
        }

        public SignInViews SignInView
        {
            get => _signInView;
            private set => SetProperty(ref _signInView, value);
        }

        public string SignInBusyMessage
        {
            get => _signInBusyMessage;
            private set => SetProperty(ref _signInBusyMessage, value);
        }

        public IList<AccentColor> AccentColors
        {
            get { return _accentColors; }
            set { SetProperty(ref _accentColors, value); }
        }

        public string AuthenticationError
        {
            get => _authenticationError;
            private set => SetProperty(ref _authenticationError, value);
        }

        public ApplicationTheme SelectedTheme
        {
            get
            { return _selectedTheme; }

            set
            {
                // SetProperty returns false for an unchanged value, so the same theme is not
                // applied or saved again.
                if (!SetProperty(ref _selectedTheme, value))
                    return;

                //get the current current accent
                var theme = MahApps.Metro.ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var appTheme = MahApps.Metro.ThemeManager.GetAppTheme(value.Name);
                MahApps.Metro.ThemeManager.ChangeAppStyle(System.Windows.Application.Current, theme.Item2, appTheme);
                //save it for the next session.
                Settings.Default.AppTheme = value.Name;
                Settings.Default.Save();
            }
        }

        public AccentColor SelectedAccentColor
        {
            get
            { return _selectedAccentColor; }
            set
            {
                if (!SetProperty(ref _selectedAccentColor, value))
                    return;

                //get current theme
                var theme = MahApps.Metro.ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var accent = MahApps.Metro.ThemeManager.GetAccent(value.Name);
                // Item1, the current theme, is kept while the accent changes.
                MahApps.Metro.ThemeManager.ChangeAppStyle(System.Windows.Application.Current, accent, theme.Item1);
                //save it for the next session
                Settings.Default.AppAccentColor = value.Name;
                Settings.Default.Save();
            }
        }


        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Properties needed for Binding")]
        public IEnumerable<CultureInfo> SupportedLanguages
        {
            // Builds a new list on every read, always holding only the current culture.
            get
            {
                //just list what is current, 
                return new List<CultureInfo>()
                {
                    CultureInfo.CurrentCulture                    
                };
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Properties needed for Binding")]
        public CultureInfo SelectedLanguage
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }

            // The setter ignores the value, so a binding cannot change the culture.
            set
            {
            }
        }

        /// <summary>
        /// The password is copied before use. On success SignInView is not reset here and stays
        /// Busy until something else, such as the SessionChanged handler, sets it. On failure it
        /// goes back to SignIn and shows the reason.
        /// </summary>
        public bool Authenticate(SecureString password)
        {
            var secure = password.Copy();
            SignInView = SignInViews.Busy;
            // Disposing the export releases the authenticator created for this call.
            using (var authenticator = _oemAuthenticator.CreateExport())
            {
                var result = authenticator.Value.Authenticate(secure);
                if (result.IsAuthenticated == true)
                {
                    AuthenticationError = string.Empty;
                    return true;
                }
                else
                {
                    SignInView = SignInViews.SignIn;
                    AuthenticationError = result.Reason;
                    return false;
                }
            }
        }

    }

}
