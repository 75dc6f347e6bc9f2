/*
 * Backs the shell's settings flyout. It signs OEM users in and out, switches the MahApps and
 * Daltetia themes and accent colours, and reads and writes display units, UI scale, ambient
 * temperature, logging level and tile-layout values. Most settings live in the static
 * CurrentSessionConfiguration or in Settings.Default rather than in fields, so getters read
 * through to them and setters call their Set methods or save. The constructor subscribes to four
 * change sources: the session-info provider, the security principal, the static configuration and
 * the user settings. It forwards their changes as PropertyChanged for the matching properties, and
 * Dispose detaches those same handlers.
 */
namespace Daltetia.Host.ViewModel
{
    using log4net;
    using log4net.Core;
    using log4net.Repository.Hierarchy;
    using MahApps.Metro;
    using Prism.Commands;
    using Prism.Mvvm;
    using Daltetia.Core.Converters;
    using Daltetia.Host.Model;
    using Daltetia.Host.Properties;
    using Daltetia.Security;
    using Daltetia.Session;
    using Daltetia.Styles;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// MEF shares one instance, so every importer sees the same sign-in state and selected brand.
    /// The [Import] properties are filled only after the importing constructor returns, so they are
    /// still null inside it.
    /// </summary>
    [Export(typeof(ShellSettingsFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ShellSettingsFlyoutViewModel : BindableBase, IDisposable
    {
        private readonly AllAuthorisedBrandInfoCollection _brands;
        /// <summary>
        /// Fetched once in the constructor. ConnectNewDevicesByDefault reads and writes this
        /// instance, and OnSessionChanged only re-raises that property.
        /// </summary>
        private readonly IDeviceConnectionSessionInfo _connectionSessionInfo;
        private readonly IDeviceConnectionSessionInfoProvider _connectionSessionInfoProvider;
        /// <summary>
        /// Each login creates a fresh authenticator through one of these factories, and the using
        /// block around CreateExport releases it when the attempt ends.
        /// </summary>
        private readonly ExportFactory<DevOemUserAutenticationProvider> _devOemAuthenticatorFactory;
        private readonly ExportFactory<OemUserAutenticationProvider> _oemAuthenticatorFactory;
        private string _authenticationError;
        /// <summary>
        /// Derived from the principal's user type: DefaultUser gives SignIn and any other type
        /// gives User. Authenticate sets Busy while it runs.
        /// </summary>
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
        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool _isDisposed;
        private System.Collections.Generic.IList<ApplicationTheme> _applicationsThemes;
        private System.Collections.Generic.IList<AccentColor> _accentColors;

        /// <summary>
        /// This is the collection's default view, so its current item is what SelectBrand moves and
        /// what any binding to the same view shows as selected.
        /// </summary>
        public ICollectionView AllAccounts { get; }

        [ImportingConstructor]
        internal ShellSettingsFlyoutViewModel(AllAuthorisedBrandInfoCollection allBrandInfos,
                                              ExportFactory<DevOemUserAutenticationProvider> devOemAuthenticator,
                                              ExportFactory<OemUserAutenticationProvider> oemAuthenticator,
                                              IDeviceConnectionSessionInfoProvider connectionSessionInfoProvider) 
        {
            _devOemAuthenticatorFactory = devOemAuthenticator;
            _oemAuthenticatorFactory = oemAuthenticator;
            _brands = allBrandInfos;

            _connectionSessionInfo = connectionSessionInfoProvider.Fetch();
            _connectionSessionInfoProvider = connectionSessionInfoProvider;
            // The static sources subscribed below hold a reference to this instance until Dispose
            // removes the handlers.
            _connectionSessionInfoProvider.SessionChanged += OnSessionChanged;

            _signInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser
                           ? SignInViews.SignIn
                           : SignInViews.User;

            CurrentUserSecuityPrincipal.SessionChanged += OnUserSessionChanged;

            // These assignments go through the properties, not the fields, so their setters run. A
            // non-null theme and accent are therefore applied to the running application and saved
            // to Settings.Default during construction.
            var tim = new ThemesInitializer();
            ApplicationThemes = tim.Themes;
            AccentColors = tim.AccentColors;
            SelectedTheme = tim.SelectedTheme;
            SelectedAccentColor = tim.SelectedAccentColor;

            _signOutCommand = new DelegateCommand(Logout);
            _oemDevLoginCommand = new DelegateCommand<AuthorisedBrandInfoBase>(OemLogin);
            _setDelayDisplayUnitsCommand = new DelegateCommand<DelayDisplayUnits?>(SetDelayDisplayUnits);
            _setBandwidthDisplayUnitsCommand = new DelegateCommand<BandwidthDisplayUnits?>(SetBandwidthDisplayUnits);
            // AllAccounts has to exist before SelectBrand runs, because SelectBrand moves its
            // current item.
            AllAccounts = CollectionViewSource.GetDefaultView(allBrandInfos);
            if (CurrentUserSecuityPrincipal.IsPowerUser)
            {
                SelectBrand(CurrentUserSecuityPrincipal.AccountId);
            }

            // The converter must be created before DisplayAmbientTemperature is assigned, because
            // that setter uses it. The assignment also writes "20c", converted to Celsius, into
            // the session configuration.
            _displayTemperatureConverter = new TemperatureConverter();
            DisplayAmbientTemperature = "20c";
            CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;
            Settings.Default.PropertyChanged += OnUserSettingChanged;
        }

        /// <summary>
        /// Relays changes to the one user setting this class exposes, so bindings update even when
        /// the value is changed somewhere other than AskBeforeReplacingGroupSettings.
        /// </summary>
        private void OnUserSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AskBeforeReplacingGroupSettings")
                RaisePropertyChanged(nameof(AskBeforeReplacingGroupSettings));
        }

        /// <summary>
        /// The event argument is not used; the getter reads the cached _connectionSessionInfo.
        /// </summary>
        private void OnSessionChanged(object sender, IDeviceConnectionSessionInfo e)
        {
            RaisePropertyChanged(nameof(ConnectNewDevicesByDefault));
        }

        /// <summary>
        /// Brings the sign-in view back in line with the new principal and tells the sign-out
        /// command to re-query whether it can run.
        /// </summary>
        private void OnUserSessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            SignInView = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser
                           ? SignInViews.SignIn
                           : SignInViews.User;

            _signOutCommand.RaiseCanExecuteChanged();

            // The constructor selects the brand only for IsPowerUser, but here the check is on the
            // new user's type being Oem.
            if (e.ToUser.UserType == AuthorisedUserType.Oem)
            {
                SelectBrand(CurrentUserSecuityPrincipal.AccountId);
            }
        }

        /// <summary>
        /// Maps the static configuration's property names to this view model's property names so
        /// bindings refresh. CurrentSortOrder and any name not listed produce no notification.
        /// </summary>
        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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
        /// A null command parameter leaves the units unchanged.
        /// </summary>
        private void SetDelayDisplayUnits(DelayDisplayUnits? units)
        {
            if (units.HasValue)
            {
                // The private setter writes to the session configuration, and the UI hears about
                // the change only through SessionPropertyChanged.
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
        ///     Cleans up resources of the instance.
        /// </summary>
        /// <param name="disposing">
        ///     Indicates if managed as well as unmanaged resources should be cleaned up
        /// </param>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_connectionSessionInfoProvider != null)
                    {
                        _connectionSessionInfoProvider.SessionChanged -= OnSessionChanged;
                    }

                    // The principal, the configuration and Settings.Default outlive this view
                    // model, so without these removals they would keep calling into a disposed
                    // instance.
                    CurrentUserSecuityPrincipal.SessionChanged -= OnUserSessionChanged;
                    CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
                    Settings.Default.PropertyChanged -= OnUserSettingChanged;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Matches on Id. When no brand has this account id, the current item of AllAccounts stays
        /// as it was.
        /// </summary>
        private void SelectBrand(string accountId)
        {
            var profileToSelect = _brands.FirstOrDefault(i => i.Id == accountId);

            if (profileToSelect != null)
            {
                AllAccounts.MoveCurrentTo(profileToSelect);
            }
        }

        /// <summary>
        /// Uses the dev-OEM authenticator with a brand, while Authenticate uses the OEM
        /// authenticator with a password. A null brand does nothing.
        /// </summary>
        private void OemLogin(AuthorisedBrandInfoBase brand)
        {
            if (brand == null)
            {
                return;
            }

            using (var authenticator = _devOemAuthenticatorFactory.CreateExport())
            {
                authenticator.Value.Authenticate(brand);
            }
        }

        /// <summary>
        /// Filled by MEF after construction, so it cannot be used from the constructor.
        /// </summary>
        [Import]
        public BrandRegistrationViewModel BrandRegistration { get; internal set; }

        [Import]
        public MeterConfigurationViewModel MeterConfiguration { get; internal set; }

        public ICommand SignOutCommand => _signOutCommand;

        public ICommand DevOEMLoginCommand => _oemDevLoginCommand;

        public ICommand SetDelayDisplayUnitsCommand => _setDelayDisplayUnitsCommand;

        public ICommand SetBandwidthDisplayUnitsCommand => _setBandwidthDisplayUnitsCommand;

        /// <summary>
        /// The setter makes a round trip. The input, such as "20c", is converted to Celsius and
        /// stored in the configuration. It is then converted back using the text of
        /// CurrentSessionConfiguration.DelayDisplayUnits as the unit name, and that result is kept
        /// for display. The field therefore holds the converter's formatted output, not the raw
        /// input.
        /// </summary>
        public string DisplayAmbientTemperature
        {
            get => _displayAmbientTemperature;
            set
            {
                var temp = _displayTemperatureConverter.ConvertToCelsius(value,
                                                                          CurrentSessionConfiguration.DelayDisplayUnits
                                                                                                     .ToString());
                CurrentSessionConfiguration.SetAmbientTemperature(temp);
                SetProperty(ref _displayAmbientTemperature, _displayTemperatureConverter.ConvertToUserSpecifiedUnits(temp,
                                                                                              CurrentSessionConfiguration
                                                                                             .DelayDisplayUnits
                                                                                             .ToString()));
            }
        }

        /// <summary>
        /// Clears any sign-in error. SignInView is not set here; it changes only in
        /// OnUserSessionChanged.
        /// </summary>
        private void Logout()
        {
            CurrentUserSecuityPrincipal.Reset();
            AuthenticationError = string.Empty;
        }

        /// <summary>
        /// Bindings can only read this. It is changed through SetDelayDisplayUnitsCommand and
        /// refreshed by SessionPropertyChanged; BandwidthDisplayUnits follows the same pattern.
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

        /// <summary>
        /// Bindings can only write this property. The private getter turns a stored 0 into 1. The
        /// setter raises its own notification, whereas UIScalePercent relies on
        /// SessionPropertyChanged for its notification.
        /// </summary>
        public double UIScaleRatio
        {
            private get => 0 == CurrentSessionConfiguration.UIScaleRatio
                            ? 1
                            : CurrentSessionConfiguration.UIScaleRatio;

            set
            {
                CurrentSessionConfiguration.SetUIScale(value);
                RaisePropertyChanged(nameof(UIScaleRatio));
            }
        }

        /// <summary>
        /// As with UIScaleRatio, a stored 0 reads as 1 through the private getter.
        /// </summary>
        public double UIScalePercent
        {
            private get => 0 == CurrentSessionConfiguration.UIScalePercent
                            ? 1
                            : CurrentSessionConfiguration.UIScalePercent;

            set => CurrentSessionConfiguration.SetUIScalePercent(value);
        }

        public bool ShowOutputFlyoutOnException
        {
            private get => CurrentSessionConfiguration.ShowOutputFlyoutOnException;

            // SessionPropertyChanged has no case for this name, so the setter raises the
            // notification itself.
            set
            {
                CurrentSessionConfiguration.SetShowOutputFlyoutOnException(value);
                RaisePropertyChanged(nameof(ShowOutputFlyoutOnException));
            }
        }

        public bool ConnectNewDevicesByDefault
        {
            // Only GreenByDefault reads as true. Setting false always writes AmberFirst.
            get => _connectionSessionInfo.ConnectionMode == DefaultConnectionMode.GreenByDefault;
            set
            {
                _connectionSessionInfo.ConnectionMode = value
                                                        ? DefaultConnectionMode.GreenByDefault
                                                        : DefaultConnectionMode.AmberFirst;
                RaisePropertyChanged(nameof(ConnectNewDevicesByDefault));
            }
        }

        /// <summary>
        /// Each write is saved to the user settings at once. OnUserSettingChanged may then raise
        /// the same notification a second time.
        /// </summary>
        public bool AskBeforeReplacingGroupSettings
        {
            get => Settings.Default.AskBeforeReplacingGroupSettings;
            set
            {
                Settings.Default.AskBeforeReplacingGroupSettings = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(AskBeforeReplacingGroupSettings));
            }
        }

        /// <summary>
        /// TUNE tile size.
        /// Parsing convention: try <see cref="NumberStyles"/> with
        /// <see cref="CultureInfo.InvariantCulture"/> first, then
        /// <see cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        public string TuneViewCellSize
        {
            // The tile getters format with the current culture, and the setters accept that text
            // back. With a comma decimal separator, "2,5" fails the invariant parse because group
            // separators are not allowed there. It is then read as 2.5 under the current culture.
            get => CurrentSessionConfiguration.TuneViewCellSize.ToString();
            set
            {
                // Text that neither culture can parse leaves the stored value as it was. These
                // setters never raise PropertyChanged themselves.
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewCellSize(parsed);
            }
        }

        /// <summary>TUNE spacing between tiles.</summary>
        public string TuneViewCellSplit
        {
            get => CurrentSessionConfiguration.TuneViewCellSplit.ToString();
            set
            {
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewCellSplit(parsed);
            }
        }

        /// <summary>TUNE grid outer inset.</summary>
        public string TuneViewCellMargin
        {
            get => CurrentSessionConfiguration.TuneViewCellMargin.ToString();
            set
            {
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewCellMargin(parsed);
            }
        }

        /// <summary>
        /// TUNE custom-cell grid width.
        /// </summary>
        public string TuneViewGridCellWidth
        {
            get => CurrentSessionConfiguration.TuneViewGridCellWidth.ToString();
            set
            {
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewGridCellWidth(parsed);
            }
        }

        /// <summary>
        /// TUNE custom-cell grid height.
        /// </summary>
        public string TuneViewGridCellHeight
        {
            get => CurrentSessionConfiguration.TuneViewGridCellHeight.ToString();
            set
            {
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewGridCellHeight(parsed);
            }
        }

        /// <summary>
        /// TUNE custom-cell grid line thickness.
        /// </summary>
        public string TuneViewGridLineThickness
        {
            get => CurrentSessionConfiguration.TuneViewGridLineThickness.ToString();
            set
            {
                if (TryParseTuneValue(value, out double parsed))
                    CurrentSessionConfiguration.SetTuneViewGridLineThickness(parsed);
            }
        }

        private static bool TryParseTuneValue(string value, out double parsed)
        {
            // Under en-US, "1,000" fails the invariant attempt and is then read as 1000, because
            // the current-culture fallback allows thousands separators.
            const NumberStyles Styles = NumberStyles.AllowLeadingWhite |
                                        NumberStyles.AllowTrailingWhite |
                                        NumberStyles.AllowLeadingSign |
                                        NumberStyles.AllowDecimalPoint |
                                        NumberStyles.AllowThousands |
                                        NumberStyles.AllowExponent;

            // The invariant culture is tried first, without group separators, so "2.5" parses the
            // same in every locale. Only text the invariant rules reject is retried with the
            // current culture. Exponents are allowed, so "1e3" gives 1000.
            return double.TryParse(value, Styles & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed)
                   || double.TryParse(value, Styles, CultureInfo.CurrentCulture, out parsed);
        }

        public System.Collections.Generic.IList<ApplicationTheme> ApplicationThemes
        {
            get => _applicationsThemes;
            set => SetProperty(ref _applicationsThemes, value);
        }

        /// <summary>
        /// Clears the sign-in error without changing the sign-in view or the principal.
        /// </summary>
        internal void PasswordCleared()
        {
            AuthenticationError = string.Empty;
        }

        public SignInViews SignInView
        {
            get => _signInView;
            private set => SetProperty(ref _signInView, value, nameof(SignInView));
        }

        public string SignInBusyMessage
        {
            get => _signInBusyMessage;
            private set => SetProperty(ref _signInBusyMessage, value, nameof(SignInBusyMessage));
        }

        public System.Collections.Generic.IList<AccentColor> AccentColors
        {
            get => _accentColors;
            set => SetProperty(ref _accentColors, value);
        }

        public string AuthenticationError
        {
            get => _authenticationError;
            private set => SetProperty(ref _authenticationError, value, nameof(AuthenticationError));
        }

        public ApplicationTheme SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                // SetProperty returns false for an equal value, so selecting the current theme
                // again neither re-applies nor re-saves it. value.Name is read below, so the new
                // value must not be null.
                if (!SetProperty(ref _selectedTheme, value, nameof(SelectedTheme)))
                    return;

                // DetectAppStyle returns the current theme and accent. Passing its accent (Item2)
                // keeps the accent while only the theme changes.
                var appstyle = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var theme = ThemeManager.GetAppTheme(value.Name);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current,
                                            appstyle.Item2,
                                            theme);
                // The theme is applied to the Daltetia styles as well as to MahApps.
                DaltetiaThemeManager.ApplyTheme(value.Name);
                Settings.Default.AppTheme = value.Name;
                Settings.Default.Save();
            }
        }

        public AccentColor SelectedAccentColor
        {
            get
            {
                return _selectedAccentColor;
            }
            set
            {
                if (!SetProperty(ref _selectedAccentColor, value, nameof(SelectedAccentColor)))
                    return;

                // The accent setter mirrors SelectedTheme: it keeps the current theme (Item1),
                // swaps the accent and saves the accent name.
                var appstyle = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                var accent = ThemeManager.GetAccent(value.Name);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, accent, appstyle.Item1);
                Settings.Default.AppAccentColor = value.Name;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Only the current culture is offered, and SelectedLanguage ignores writes, so choosing a
        /// language here changes nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<CultureInfo> SupportedLanguages
        {
            get { return new System.Collections.Generic.List<CultureInfo> { CultureInfo.CurrentCulture }; }
        }

        public CultureInfo SelectedLanguage
        {
            get { return CultureInfo.CurrentCulture; }
            set { }
        }
        public System.Collections.Generic.IEnumerable<Level> SupportedLoggingLevelsAlmevio
        {
            get
            {
                // The level list is rebuilt lazily on each enumeration. The cast requires the
                // default log4net repository to be a Hierarchy.
                Hierarchy h = (Hierarchy)LogManager.GetRepository();

                foreach(Level level in h.LevelMap.AllLevels)
                {
                    yield return level;
                }

            }
        }

        public Level SelectedLoggingLevelAlmevio
        {
            get
            {
                // Matches by name against the text form of the configured level, and returns null
                // when no level matches.
                var levels = SupportedLoggingLevelsAlmevio.ToList();
                return levels.FirstOrDefault(a => a.Name == CurrentSessionConfiguration
                                    .AlmevioLoggingLevel.ToString());
            }
            set
            {
                // A log4net Level's ToString gives its name, so a stored value is found again by
                // the getter's name match.
                CurrentSessionConfiguration.SetAlmevioLoggingLevel(value.ToString());

                RaisePropertyChanged(nameof(SelectedLoggingLevelAlmevio));

            }
        }

        public bool Authenticate(SecureString password)
        {
            // The copy is what reaches the authenticator, so the caller's SecureString is not
            // passed on.
            SecureString passClone = password.Copy();

            SignInView = SignInViews.Busy;

            using (var authenticator = _oemAuthenticatorFactory.CreateExport())
            {
                var result = authenticator.Value.Authenticate(passClone);

                // Success clears the error and returns true but leaves SignInView at Busy. Failure
                // restores SignIn and shows result.Reason.
                if (result.IsAuthenticated)
                {
                    AuthenticationError = "";
                    return true;
                }

                SignInView = SignInViews.SignIn;
                AuthenticationError = result.Reason;
                return false;
            }
        }

        /// <summary>
        /// Runs the managed cleanup once; the _isDisposed flag makes any further call do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
