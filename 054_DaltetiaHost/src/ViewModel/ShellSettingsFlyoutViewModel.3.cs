/*
 * Backs a settings flyout by keeping a sign-in view state in step with the static security
 * principal, running OEM and development-OEM sign-in through MEF export factories, and mapping
 * display, scale, tuning and logging settings onto static CurrentSessionConfiguration getters and
 * setters. Theme and accent choices are applied to the running WPF application through MahApps
 * ThemeManager and saved to user settings straight away. The constructor subscribes to static
 * change events from the principal and the session configuration and relays them as property
 * change notifications, so bound views refresh when those settings change elsewhere.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Windows.Input;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using MahApps.Metro;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Host.Model;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(ShellSettingsFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ShellSettingsFlyoutViewModel : BindableBase
    {
        private readonly AllAuthorisedBrandInfoCollection _brands;
        /// <summary>
        /// Each development sign-in asks this factory for a new export, so no authenticator
        /// instance is reused between attempts.
        /// </summary>
        private readonly ExportFactory<DevOemUserAutenticationProvider> _devOemAuthenticatorFactory;
        /// <summary>
        /// Authenticate creates and disposes a new export from this factory for every password
        /// attempt.
        /// </summary>
        private readonly ExportFactory<OemUserAutenticationProvider> _oemAuthenticatorFactory;

        private string _authenticationError;

        private SignInViews _signInView;
        private string _signInBusyMessage;
        private AccentColor _selectedAccentColor;
        private readonly TemperatureConverter _displayTemperatureConverter;
        private readonly DelegateCommand _signOutCommand;
        private readonly DelegateCommand<AuthorisedBrandInfoBase> _oemDevLoginCommand;
        private readonly DelegateCommand<DelayDisplayUnits?> _setDelayDisplayUnitsCommand;
        private readonly DelegateCommand<BandwidthDisplayUnits?> _setBandwidthDisplayUnitsCommand;
        
        private ApplicationTheme _selectedTheme;
        private string _displayAmbientTemperature;
        private IList<ApplicationTheme> _applicationsThemes;
        private IList<AccentColor> _accentColors;

        public ICollectionView AllAccounts { get; }

        [ImportingConstructor]
        internal ShellSettingsFlyoutViewModel(AllAuthorisedBrandInfoCollection allBrandInfos,
            ExportFactory<DevOemUserAutenticationProvider> devOemAuthenticator,
            ExportFactory<OemUserAutenticationProvider> oemAuthenticator)
        {
            _devOemAuthenticatorFactory = devOemAuthenticator;
            _oemAuthenticatorFactory = oemAuthenticator;
            _brands = allBrandInfos;
            // Guests start on the sign-in view and any other user type starts on the authenticated
            // view; the SessionChanged handler below applies the same rule on every later change.
            _signInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Guest ? SignInViews.SignIn : SignInViews.Authenticated;

            // On each session change the view is recomputed, the sign-out command is told to
            // re-query CanExecute, and when the new user is an OEM the matching brand becomes the
            // current item of AllAccounts.
            CurrentUserSecuityPrincipal.SessionChanged += (s, e) =>
                                                                  {
                                                                      SignInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Guest ? SignInViews.SignIn : SignInViews.Authenticated;
                                                                      _signOutCommand.RaiseCanExecuteChanged();
                                                                      if (e.ToUser.UserType == AuthorisedUserType.Oem)
                                                                      {
                                                                          SelectBrand(CurrentUserSecuityPrincipal.AccountId);
                                                                      }
                                                                  };
            // These go through the property setters, so each value that differs from the field's
            // current value is applied to the application and written back to settings during
            // construction.
            var themeInitializer = new ThemesInitializer();
            this.ApplicationThemes = themeInitializer.Themes;
            this.AccentColors = themeInitializer.AccentColors;
            this.SelectedTheme = themeInitializer.SelectedTheme;
            this.SelectedAccentColor = themeInitializer.SelectedAccentColor;

            _signOutCommand = new DelegateCommand(Logout);
            _oemDevLoginCommand = new DelegateCommand <AuthorisedBrandInfoBase>(OemLogin);
            _setDelayDisplayUnitsCommand = new DelegateCommand<DelayDisplayUnits?>(SetDelayDisplayUnits);
            _setBandwidthDisplayUnitsCommand = new DelegateCommand<BandwidthDisplayUnits?>(SetBandwidthDisplayUnits);
            // SelectBrand moves the current item of this default view, and views bound to the same
            // collection share that current item.
            AllAccounts = System.Windows.Data.CollectionViewSource.GetDefaultView(allBrandInfos);
            // Power users get their own brand preselected, which OEM users otherwise get only
            // through the session change handler.
            if (CurrentUserSecuityPrincipal.IsPowerUser)
            {
                SelectBrand(CurrentUserSecuityPrincipal.AccountId);
            }

            _displayTemperatureConverter = new TemperatureConverter();
            // This goes through the setter, so the text is converted to Celsius, stored in the
            // session and then kept here in the converted form rather than as the literal text.
            DisplayAmbientTemperature = "20c";

            // From here on, changes made to the session configuration from anywhere reach this
            // view model's bindings through SessionPropertyChanged.
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
        }

        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each session property name to the view model property that exposes it; names
            // not listed here are ignored and raise nothing.
            switch (e.PropertyName)
            {
                case nameof(CurrentSessionConfiguration.AmbientTemperature):
                    RaisePropertyChanged(nameof(DisplayAmbientTemperature));
                    break;
                case nameof(CurrentSessionConfiguration.DelayDisplayUnits):
                    RaisePropertyChanged(nameof(DelayDisplayUnits));
                    break;
                case nameof(CurrentSessionConfiguration.BandwidthDisplayUnits):
                    RaisePropertyChanged(nameof(BandwidthDisplayUnits));
                    break;
                // Matched but left without a notification, because no property in this class
                // exposes the sort order.
                case nameof(CurrentSessionConfiguration.CurrentSortOrder):
                    break;
                case nameof(CurrentSessionConfiguration.UIScaleRatio):
                    RaisePropertyChanged(nameof(UIScaleRatio));
                    break;
                case nameof(CurrentSessionConfiguration.UIScalePercent):
                    RaisePropertyChanged(nameof(UIScalePercent));
                    break;
            }
        }

        /// <summary>
        /// A null parameter, such as a command invoked with no parameter, leaves the setting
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
        /// Looks the account up by Id; a null or unknown id leaves the current item where it was.
        /// </summary>
        private void SelectBrand(string accountId)
        {
            var brand = _brands.FirstOrDefault(i => i.Id == accountId);

            if (brand != null)
            {
                AllAccounts.MoveCurrentTo(brand);
            }
        }

        /// <summary>
        /// A null brand does nothing; otherwise a new development-OEM authenticator is created and
        /// handed the brand, and its result is not inspected here.
        /// </summary>
        private void OemLogin(AuthorisedBrandInfoBase brand)
        {
            if (brand == null)
            {
                return;
            }
            var exportLifetime = _devOemAuthenticatorFactory.CreateExport();
            var authenticator = exportLifetime.Value;
            authenticator.Authenticate(brand);
        }

        /// <summary>
        /// Clears the principal and any error text left from an earlier failed sign-in.
        /// </summary>
        private void Logout()
        {
            CurrentUserSecuityPrincipal.Reset();
            AuthenticationError = string.Empty;
        }

        [Import]
        public BrandRegistrationViewModel BrandRegistration { get; internal set; }

        [Import]
        public MeterConfigurationViewModel MeterConfiguration { get; internal set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> to sign out.
        /// </summary>
        public ICommand SignOutCommand => _signOutCommand;

        /// <summary>
        /// Gets the <see cref="ICommand"/> to sign in/-out as a development OEM.
        /// </summary>
        public ICommand DevOEMLoginCommand => _oemDevLoginCommand;

        /// <summary>
        /// Gets the <see cref="ICommand"/> to set items displayes in delay units.
        /// </summary>
        public ICommand SetDelayDisplayUnitsCommand => _setDelayDisplayUnitsCommand;

        /// <summary>
        /// Gets the <see cref="ICommand"/> to set items displayes in bandwidth units.
        /// </summary>
        public ICommand SetBandwidthDisplayUnitsCommand => _setBandwidthDisplayUnitsCommand;

        /// <summary>
        /// The setter reads the input in the current unit, converts it to Celsius for the session,
        /// then stores the Celsius value converted back to the user's unit, so the field always
        /// holds the converted text. The unit name passed to both conversions is the text of the
        /// session's DelayDisplayUnits value.
        /// </summary>
        public string DisplayAmbientTemperature
        {
            get => _displayAmbientTemperature;
            set
            {
                var c = _displayTemperatureConverter.ConvertToCelsius(value, CurrentSessionConfiguration.DelayDisplayUnits.ToString());
                CurrentSessionConfiguration.SetAmbientTemperature(c);
                SetProperty(ref _displayAmbientTemperature, _displayTemperatureConverter.ConvertToUserSpecifiedUnits(c, CurrentSessionConfiguration.DelayDisplayUnits.ToString()));
            }
        }

        /// <summary>
        /// No backing field is kept; the session holds the value, and bindings are notified only
        /// when SessionPropertyChanged reports the change.
        /// </summary>
        public DelayDisplayUnits DelayDisplayUnits
        {
            get => CurrentSessionConfiguration.DelayDisplayUnits;
            private set => CurrentSessionConfiguration.SetDelayDisplayUnits(value);
        }

        public BandwidthDisplayUnits BandwidthDisplayUnits
        {
            get => CurrentSessionConfiguration.BandwidthDisplayUnits;
            private set => CurrentSessionConfiguration.SetBandwidthDisplayUnits(value);
        }

        public double UIScaleRatio
        {
            // A stored ratio of 0 reads as 1, so an unset value means no scaling; the setter
            // raises its own notification as well as any the session may raise.
            private get => 0 == CurrentSessionConfiguration.UIScaleRatio ? 1 : CurrentSessionConfiguration.UIScaleRatio;
            set
            {
                CurrentSessionConfiguration.SetUIScale(value);
                RaisePropertyChanged(nameof(UIScaleRatio));
            }
        }

        public double UIScalePercent
        {
            // As with the ratio, a stored 0 reads as 1; this setter raises no notification itself
            // and relies on SessionPropertyChanged.
            private get => 0 == CurrentSessionConfiguration.UIScalePercent ? 1 : CurrentSessionConfiguration.UIScalePercent;
            set => CurrentSessionConfiguration.SetUIScalePercent(value);
        }

        public bool ShowOutputFlyoutOnException
        {
            private get => CurrentSessionConfiguration.ShowOutputFlyoutOnException;
            set
            {
                CurrentSessionConfiguration.SetShowOutputFlyoutOnException(value);
                RaisePropertyChanged(nameof(ShowOutputFlyoutOnException));
            }
        }

        /// <summary>
        /// The three tuning values are exposed as text for editing and parsed with the current
        /// culture; text that is not a number throws FormatException and null throws
        /// ArgumentNullException before the session is touched.
        /// </summary>
        public string TuneViewCellSize
        {
            get => $"{CurrentSessionConfiguration.TuneViewCellSize}";
            set => CurrentSessionConfiguration.SetTuneViewCellSize(double.Parse(value));
        }

        public string TuneViewCellSplit
        {
            get => $"{CurrentSessionConfiguration.TuneViewCellSplit}";
            set => CurrentSessionConfiguration.SetTuneViewCellSplit(double.Parse(value));
        }

        public string TuneViewCellMargin
        {
            get => $"{CurrentSessionConfiguration.TuneViewCellMargin}";
            set => CurrentSessionConfiguration.SetTuneViewCellMargin(double.Parse(value));
        }

        public IList<ApplicationTheme> ApplicationThemes
        {
            get => _applicationsThemes;
            set => SetProperty(ref _applicationsThemes, value);
        }

        /// <summary>
        /// Clears any shown error message when the password input is cleared.
        /// </summary>
        internal void PasswordCleared()
        {
            AuthenticationError = string.Empty;
        }

        /// <summary>
        /// Gets the current visibility state for SignIn in Flyout.
        /// </summary>
        public SignInViews SignInView
        {
            get => _signInView;
            private set => SetProperty(ref _signInView, value);
        }

        /// <summary>
        /// Gets the message to display when busy  authenticating.
        /// </summary>
        public string SignInBusyMessage
        {
            get => _signInBusyMessage;
            private set => SetProperty(ref _signInBusyMessage, value);
        }

        public IList<AccentColor> AccentColors
        {
            get => _accentColors;
            set => SetProperty(ref _accentColors, value);
        }
        
        public string AuthenticationError
        {
            get => _authenticationError;
            private set => SetProperty(ref _authenticationError, value);
        }

        public ApplicationTheme SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                if (!SetProperty(ref _selectedTheme, value)) return;
                // DetectAppStyle returns the current theme in Item1 and the accent in Item2, so
                // the theme change keeps the accent already in use.
                var currentTheme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var theme = ThemeManager.GetAppTheme(value.Name);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, currentTheme.Item2, theme);

                // Only the theme name is saved, and Save writes the settings file on every change.
                Properties.Settings.Default.AppTheme = value.Name;
                Properties.Settings.Default.Save();
            }
        }

        public AccentColor SelectedAccentColor
        {
            get => _selectedAccentColor;
            set
            {
                if (!SetProperty(ref _selectedAccentColor, value)) return;
                // Mirrors SelectedTheme: the current theme from Item1 is kept and only the accent
                // is swapped.
                var currentTheme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var accent = ThemeManager.GetAccent(value.Name);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, accent, currentTheme.Item1);

                Properties.Settings.Default.AppAccentColor = value.Name;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// The list holds a single entry, the current culture, and SelectedLanguage always reads
        /// that same culture.
        /// </summary>
        public IEnumerable<CultureInfo> SupportedLanguages
        {
            get
            {
                return new List<CultureInfo> { CultureInfo.CurrentCulture };
            }
        }

        public CultureInfo SelectedLanguage
        {
            get => CultureInfo.CurrentCulture;
            set
            {
            }
        }

        public IEnumerable<Level> SupportedLoggingLevelsAlmevio
        {
            get
            {
                // Reads the levels from the default log4net repository, which must be a Hierarchy
                // or the cast throws InvalidCastException; the level map is read again on each
                // enumeration.
                var repository = (Hierarchy)LogManager.GetRepository();
                foreach (var level in repository.LevelMap.AllLevels)
                {
                    yield return level;
                }
            }
        }

        public Level SelectedLoggingLevelAlmevio
        {
            get
            {
                var allLevels = SupportedLoggingLevelsAlmevio.ToList();
                // Levels are matched by name against the text of the session's logging level; when
                // none matches, null is returned and no level shows as selected.
                var levelIndex = allLevels.FirstOrDefault(a => a.Name == CurrentSessionConfiguration.AlmevioLoggingLevel.ToString());
                return levelIndex;
            }
            set
            {
                // log4net's Level.ToString returns the level name, which is the form the getter
                // compares against.
                CurrentSessionConfiguration.SetAlmevioLoggingLevel(value.ToString());
                RaisePropertyChanged(nameof(SelectedLoggingLevelAlmevio));
            }
        }

        /// <summary>
        /// Returns true on success; on failure it returns false, shows the sign-in view again and
        /// sets the reason as the error text.
        /// </summary>
        public bool Authenticate(SecureString password)
        {
            // The authenticator receives a copy, so the caller's SecureString is not handed over.
            var copiedPassword = password.Copy();
            // The busy view shows for the length of the synchronous authentication call below.
            SignInView = SignInViews.Busy;

            // Disposing the export lifetime releases the authenticator part after each attempt,
            // whatever the outcome.
            using (var exportLifetime = _oemAuthenticatorFactory.CreateExport())
            {
                var authenticator = exportLifetime.Value;
                var result = authenticator.Authenticate(copiedPassword);
                // On success only the error text is cleared; SignInView is not changed by this
                // method and stays on the busy view here.
                if (result.IsAuthenticated)
                {
                    AuthenticationError = "";
                    return true;
                }
                // Returning to the sign-in view lets the user try again with the failure reason
                // shown.
                SignInView = SignInViews.SignIn;
                AuthenticationError = result.Reason;
                return false;
            }
        }
    }
}
