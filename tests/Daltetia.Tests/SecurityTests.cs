/*
 * Tests security start-up, OEM sign-in, the developer login, brand codes and hide-level evaluation
 * against parts resolved from one MEF container per test. The state under test lives in the static
 * CurrentUserSecuityPrincipal and CurrentBrandPrincipal, and NotStarted clears their started flag
 * by reflection to reach the refused-before-start paths. Sign-in results are also read from the
 * info events the parts publish on the shared EventAggregator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Security;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Security;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J1 security start-up, J37 OEM sign-in and J38 brand codes: Daltetia.Security composed by MEF beside the
    /// branding providers, as the Host does (a type catalog: under Mono the whole assembly's converters need WPF).
    /// The signed-in user is process-wide, so every test that needs it runs the start-up itself.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own container, and
        /// Dispose disposes it.
        /// </summary>
        readonly CompositionContainer _container;
        /// <summary>
        /// Given to the composed parts through the container, so a test can subscribe to the events
        /// they publish.
        /// </summary>
        readonly EventAggregator _events = new EventAggregator();

        public SecurityTests()
        {
            var security = typeof(BootstrapProvider).Assembly;
            // The true argument makes the container thread-safe.
            _container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(
                    typeof(BootstrapProvider), typeof(OemUserAutenticationProvider), typeof(OemPasswordAutenticationProvider),
                    typeof(DevOemUserAutenticationProvider), typeof(BrandAutenticationProvider), typeof(HideLevelEvaluatorProvider),
                    security.GetType("Daltetia.Security.SecureStringToStringConverter", true)),
                new AssemblyCatalog(typeof(Branding.Providers.OemInfo).Assembly)), true);
            // Composed before any Get call, so every part that imports an event aggregator
            // receives this instance.
            _container.ComposeExportedValue<IEventAggregator>(_events);
        }

        public void Dispose() => _container.Dispose();

        T Get<T>() => _container.GetExportedValue<T>();

        void StartUp() => Get<BootstrapProvider>().Execute();

        /// <summary>
        /// SecureString has no constructor that takes a string, so characters are added one at a
        /// time.
        /// </summary>
        static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
                secure.AppendChar(c);
            return secure;
        }

        /// <summary>Puts the process back to "security start-up not run yet".</summary>
        static void NotStarted() =>
            typeof(CurrentUserSecuityPrincipal).GetField("_isStarted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

        [Fact]
        public void Start_up_checks_the_embedded_passwords_and_codes_and_begins_as_the_default_user_of_the_default_brand()
        {
            StartUp();

            // After start-up the user is the default user with hide level zero and no power-user
            // rights, and the account, the OEM info, the current brand and the seed brand all
            // carry the same brand id.
            Assert.Equal(AuthorisedUserType.DefaultUser, CurrentUserSecuityPrincipal.UserType);
            Assert.Equal(0, CurrentUserSecuityPrincipal.HideLevel);
            Assert.False(CurrentUserSecuityPrincipal.IsPowerUser);
            Assert.Equal("evtalin", CurrentUserSecuityPrincipal.AccountId);
            Assert.Equal("evtalin", CurrentUserSecuityPrincipal.OemInfo.Id);
            Assert.Equal("evtalin", CurrentBrandPrincipal.CurrentBrandId);
            Assert.Equal("evtalin", CurrentBrandPrincipal.SeedBrand.Id);
        }

        [Fact]
        public void Oem_sign_in_asks_for_a_password_and_with_the_shipped_list_rejects_it_leaving_the_default_user()
        {
            StartUp();
            var logged = new List<LogInformation>();
            // Sign-in outcomes are published as info events; this list gathers them so they can be
            // counted.
            _events.GetEvent<InsertInfoEvent>().Subscribe(logged.Add);
            var signIn = Get<OemUserAutenticationProvider>();

            // An empty password fails before any check and logs nothing.
            var empty = signIn.Authenticate(new SecureString());
            Assert.False(empty.IsAuthenticated);
            Assert.Equal("Password expected", empty.Reason);
            Assert.Empty(logged);

            // A non-empty password that the shipped list rejects logs exactly one entry and leaves
            // the user as it was.
            var rejected = signIn.Authenticate(Secure("evtalin"));
            Assert.False(rejected.IsAuthenticated);
            Assert.Equal("Password rejected", rejected.Reason);

            Assert.Single(logged);
            Assert.Equal(AuthorisedUserType.DefaultUser, CurrentUserSecuityPrincipal.UserType);
            Assert.Equal("evtalin", CurrentUserSecuityPrincipal.AccountId);
        }

        [Fact]
        public void Developer_oem_login_is_refused_outside_a_debug_session()
        {
            StartUp();

            // Outside a debug session the developer login throws rather than returning a failed
            // result, and the user stays the default user.
            Assert.Throws<InvalidOperationException>(() => Get<DevOemUserAutenticationProvider>().Authenticate(CurrentBrandPrincipal.SeedBrand));

            Assert.Equal(AuthorisedUserType.DefaultUser, CurrentUserSecuityPrincipal.UserType);
        }

        [Fact]
        public void Brand_code_is_refused_before_the_start_up_and_an_unknown_code_registers_no_brand()
        {
            // The provider is resolved before the flag is cleared, so what is refused is
            // Authenticate itself, not composition.
            var brands = Get<BrandAutenticationProvider>();
            NotStarted();

            Assert.Throws<InvalidOperationException>(() => brands.Authenticate(Secure("AWMJXUZC"), out _));

            StartUp();
            // After start-up an unknown code returns false with a null brand, and the current
            // brand is unchanged.
            Assert.False(brands.Authenticate(Secure("AWMJXUZC"), out var brand));
            Assert.Null(brand);
            Assert.Equal("evtalin", CurrentBrandPrincipal.CurrentBrandId);
        }

        [Fact]
        public void Default_user_sees_only_features_without_a_hide_level()
        {
            var evaluator = Get<HideLevelEvaluatorProvider>();
            var states = new[] { 0 };
            var shown = new List<bool>();
            // The evaluator reads levels through FetchState and reports through the two callbacks;
            // the lambda captures the local variable, so reassigning states changes what the next
            // Evaluate reads.
            evaluator.FetchState = () => states;
            evaluator.MakeVisible = () => shown.Add(true);
            evaluator.MakeHidden = () => shown.Add(false);
            evaluator.DeviceOemId = "evtalin";
            NotStarted();

            // Evaluating before start-up throws.
            Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate());

            StartUp();
            foreach (var levels in new[] { new[] { -1, 0 }, new[] { 0, 1 } })
            {
                states = levels;
                evaluator.Evaluate();
            }
            // With the default user's hide level of zero, the levels -1 and 0 made the feature
            // visible and the levels 0 and 1 hid it.
            Assert.Equal(new[] { true, false }, shown);

            // An empty state array throws as well.
            states = new int[0];
            Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate());
            evaluator.Dispose();
        }
    }
}
