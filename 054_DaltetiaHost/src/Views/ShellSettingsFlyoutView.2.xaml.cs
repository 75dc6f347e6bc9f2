using System.ComponentModel.Composition;
using System.Windows;
using MahApps.Metro.Controls;
namespace Daltetia.Host.Views
{
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.ViewModel;

    [Export(typeof(ShellSettingsFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellSettingsFlyoutView : Flyout, IFlyoutView
    {
        /// <summary>
        /// The constructor is internal, so the instance comes from MEF with its view model already
        /// injected.
        /// </summary>
        [ImportingConstructor]
        internal ShellSettingsFlyoutView(ShellSettingsFlyoutViewModel context)
        {
            InitializeComponent();
            base.DataContext = context;
        }

        /// <summary>
        /// Identifies this flyout by the shared name constant, so lookups by name find it.
        /// </summary>
        public string FlyoutName => FlyoutNames.ShellSettingsFlyout;

        private ShellSettingsFlyoutViewModel Model => (ShellSettingsFlyoutViewModel)DataContext;

        /// <summary>
        /// A password box's SecurePassword can't be bound, so the sign-in and brand code boxes hand
        /// theirs on from here; emptying a box clears the error shown for it.
        /// </summary>
        private void SignIn_Click(object sender, RoutedEventArgs e) => Model.Authenticate(SignInPassword.SecurePassword);

        private void SignInPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (SignInPassword.SecurePassword.Length == 0)
                Model.PasswordCleared();
        }

        private void Register_Click(object sender, RoutedEventArgs e) => Model.BrandRegistration.Register(BrandCode.SecurePassword);

        private void BrandCode_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (BrandCode.SecurePassword.Length == 0)
                Model.BrandRegistration.PasswordCleared();
        }
    }
}
