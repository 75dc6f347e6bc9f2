using System.ComponentModel.Composition; using Daltetia.Branding; using System; using System.Windows; using System.Windows.Media;
using System.Windows.Automation; using System.Windows.Controls; using System.Windows.Input; using System.Windows.Interop;
using Prism.Regions;
using System.Linq;
using Daltetia.Diagnostics;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using Daltetia.Session;
using Daltetia.Host.ViewModel;

namespace Daltetia.Host.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellView : MetroWindow
    {
        [ImportingConstructor]
        public ShellView(IRegionManager regionManager, Lazy<Daltetia.Session.ISaveWindowStateProvider> windowState,
            Daltetia.Host.Infrastructure.Providers.DialogProvider dialogProvider, Prism.Events.IEventAggregator eventAggregator)
        {
            this.InitializeComponent();
            // Every key going down or up in the window is published, so CtrlShiftPressState can
            // follow the Ctrl and Shift keys.
            this.PreviewKeyDown += (s, e) => eventAggregator.GetEvent<Daltetia.Host.Infrastructure.Events.KeyPressedEvent>().Publish(e);
            this.PreviewKeyUp += (s, e) => eventAggregator.GetEvent<Daltetia.Host.Infrastructure.Events.KeyPressedEvent>().Publish(e);
            // The view model finishes its set-up (event handles, first screen, UI scale) once the
            // window is loaded; MEF has set it as DataContext by then.
            this.Loaded += (s, e) => ((ShellViewModel)this.DataContext).InitializeCommand.Execute(null);
            // Cancel is set before the first await, because the Closing event is over once the
            // handler returns at that await. Window state is saved on every close attempt, even if
            // the user answers No.
            this.Closing += new System.ComponentModel.CancelEventHandler(async (s, e) =>
            {
                windowState.Value.Save(this);
                e.Cancel = true;
                MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings();
                settings.AffirmativeButtonText = "Yes";
                settings.NegativeButtonText = "No";
                MessageDialogResult response = await dialogProvider.ShowMessageAsync("Exiting System Engineer", "Are you sure you want to exit?", MessageDialogStyle.AffirmativeAndNegative, settings);
                // Only Yes ends the app, through Application.Shutdown; any other answer leaves the
                // window open.
                if (response == MessageDialogResult.Affirmative)
                {
                    // Need to do this to prevent a shutdown exception caused by the client trying to get logfile path
                    // We shutdown the client immediately here so the exceptions cease and there is no dialog invoking a priority event!
                    if (Application.Current is App app)
                        app.DeregisterExceptionHandlers();
                    Application.Current.Shutdown();
                }
            });

            // The handler is attached to a static event and is never detached, so this shared
            // window stays referenced for the life of the app.
            CurrentSessionConfiguration.StaticPropertyChanged += StaticPropertyChanged;
        }

        private void StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UIScaleRatio" || e.PropertyName == "UIScalePercent")
                SetUIScale(sender);
            else if (e.PropertyName == "AlmevioLoggingLevel")
                SetLoggingLevel(sender);
        }

        private void SetUIScale(object sender)
        {
            // A LayoutTransform on the root content makes the layout reflow at the new size
            // instead of only scaling the rendered image.
            double factor = CurrentSessionConfiguration.CalculatedUIScale();
            if (Content is FrameworkElement element)
                element.LayoutTransform = new ScaleTransform(factor, factor);
        }

        private void SetLoggingLevel(object sender)
        {
            string logLevel = CurrentSessionConfiguration.AlmevioLoggingLevel;

            log4net.Repository.Hierarchy.Hierarchy loggerRepository = 
                (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

            // The name must match a level name exactly. If nothing matches, Off is kept, which is
            // above Fatal, so the range is empty and the appender drops every event.
            var logLevelObj = log4net.Core.Level.Off;    // Default
            foreach (var level in loggerRepository.LevelMap.AllLevels)
            {
                if (level.Name == logLevel)
                {
                    logLevelObj = level;
                    break;
                }
            }

            // Only the first root appender that implements IAlmevioLoggingProvider is used; it must
            // also derive from AppenderSkeleton, or no filter changes.
            var almevioLoggingProvider = loggerRepository.Root.Appenders
                .OfType<IAlmevioLoggingProvider>()
                .FirstOrDefault();

            var foundAppender = almevioLoggingProvider as log4net.Appender.AppenderSkeleton;
            if (foundAppender != null)
            {
                // Existing filters are cleared first so repeated level changes do not pile up.
                // Events inside the range are accepted, and the trailing DenyAllFilter rejects
                // whatever reaches it.
                foundAppender.ClearFilters();
                var filter = new log4net.Filter.LevelRangeFilter
                {
                    LevelMin = logLevelObj,
                    LevelMax = log4net.Core.Level.Fatal,
                    AcceptOnMatch = true
                };
                foundAppender.AddFilter(filter);
                foundAppender.AddFilter(new log4net.Filter.DenyAllFilter());
            }
        }


    /// <summary>
    /// MEF sets this property after construction, which makes the shared ShellViewModel the
    /// window's DataContext.
    /// </summary>
    [Import]
        private ShellViewModel ViewModel { set { this.DataContext = value; } }
    }
}
