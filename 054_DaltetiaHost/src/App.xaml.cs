/*
 * Application class for the host. At startup it builds the Prism bootstrapper, then sends
 * AppDomain, dispatcher and unobserved-task exceptions to the InsertExceptionEvent of the
 * bootstrapper's EventAggregator as LogExceptionInfo records; each record has a resource title and
 * details naming its source. On exit it disposes the bootstrapper and the binding error listener,
 * then shuts down the Countly SDK.
 */
namespace Daltetia.Host {
  using System;
  using System.Windows;
  using System.Windows.Threading;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Diagnostics;
  using Microsoft.Shell;
  using Properties;

  public sealed partial class App : Application, ISingleInstanceApp {
    private const string Unique = "82E7C19E-2093-424E-B812-910244C109C4";
    private Bootstrapper _bootstrapper;
    private Providers.BindingErrorListener _bindingErrorListener;

    private void StartUpException(Exception exception) {
    }

    /// <summary>
    /// Applies the saved theme, starts collecting binding errors, shows the splash and runs the
    /// bootstrapper, which shows the shell and closes the splash. The exception handlers are
    /// registered once it has run, when the EventAggregator they publish to exists.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e) {
      base.OnStartup(e);
      new Providers.RestoreThemeProvider().Apply();
      _bindingErrorListener = new Providers.BindingErrorListener();
      Views.SplashWindow.ShowSplash();
      _bootstrapper = new Bootstrapper();
      _bootstrapper.Run();
      AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
      DispatcherUnhandledException += OnDispatcherUnhandledException;
      TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    /// <summary>
    /// Called by the shell just before it shuts the application down.
    /// </summary>
    internal void DeregisterExceptionHandlers() {
      // Removes the same three handlers that OnStartup added. The AppDomain and TaskScheduler
      // events are static, so without this they keep referencing this App while shutdown runs.
      AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;
      DispatcherUnhandledException -= OnDispatcherUnhandledException;
      TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
    }

    protected override void OnExit(ExitEventArgs e) {
      // The outer finally makes base.OnExit run even if disposing the listener or shutting down
      // analytics throws. The inner catch drops any failure from the bootstrapper's Dispose so
      // that the later steps still run.
      try {
        try {
          _bootstrapper.Dispose();
        }
        catch (Exception) {
        }
        _bindingErrorListener?.Dispose();
        CountlyAnalytics.CountlySdkSetup.Shutdown();
      }
      finally {
        base.OnExit(e);
      }
    }

    public bool SignalExternalCommandLineArgs(IList<string> args) {
      return true;
    }

    /// <summary>
    /// This handler only publishes the exception, because these event args have no way to mark it
    /// handled; the runtime's normal termination behaviour still applies.
    /// </summary>
    void OnAppDomainUnhandledException(object s, UnhandledExceptionEventArgs ev) {
      var eventHub = _bootstrapper.EventAggregator.GetEvent<InsertExceptionEvent>();
      eventHub.Publish(new LogExceptionInfo {
        Title = Daltetia.Host.Properties.Resources.UnhandledExceptionTitle,
        Details = Daltetia.Host.Properties.Resources.AppDomainCurrentDomainUnhandledEx,
        Exception = (Exception)ev.ExceptionObject
      });
    }

    void OnDispatcherUnhandledException(object s, DispatcherUnhandledExceptionEventArgs ev) {
      ev.Handled = true; //do not crash. full stop.
      var eventHub = _bootstrapper.EventAggregator.GetEvent<InsertExceptionEvent>();
      eventHub.Publish(new LogExceptionInfo {
        Title = Daltetia.Host.Properties.Resources.UnhandledExceptionTitle,
        Details = Daltetia.Host.Properties.Resources.DispatcherUnhandledEx,
        Exception = ev.Exception
      });
    }

    void OnUnobservedTaskException(object s, UnobservedTaskExceptionEventArgs ev) {
      // SetObserved stops the runtime from escalating the faulted task's exception when the task
      // is finalized.
      ev.SetObserved(); //do not crash. full stop.
      var eventHub = _bootstrapper.EventAggregator.GetEvent<InsertExceptionEvent>();
      eventHub.Publish(new LogExceptionInfo {
        Title = Daltetia.Host.Properties.Resources.UnhandledExceptionTitle,
        Details = Daltetia.Host.Properties.Resources.TaskSchedUnobservedTaskEx,
        Exception = ev.Exception
      });
    }
  }
}
