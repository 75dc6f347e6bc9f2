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

    private void StartUpException(Exception exception) {
    }
    /// <summary>
    /// Errors from Dispose are swallowed so base.OnExit always runs.
    /// </summary>
    protected override void OnExit(ExitEventArgs e) {
      try {
        try {
          _bootstrapper.Dispose();
        }
        catch (Exception) {
        }
      }
      finally {
        base.OnExit(e);
      }
    }

    public bool SignalExternalCommandLineArgs(IList<string> args) {
      return true;
    }

    /// <summary>
    /// This cannot stop the process from ending; it only publishes the error. EventAggregator stays
    /// null until CreateShell has run.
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
      // Marking it handled keeps the dispatcher pumping messages instead of ending the
      // application.
      ev.Handled = true; //do not crash. full stop.
      var eventHub = _bootstrapper.EventAggregator.GetEvent<InsertExceptionEvent>();
      eventHub.Publish(new LogExceptionInfo {
        Title = Daltetia.Host.Properties.Resources.UnhandledExceptionTitle,
        Details = Daltetia.Host.Properties.Resources.DispatcherUnhandledEx,
        Exception = ev.Exception
      });
    }

    void OnUnobservedTaskException(object s, UnobservedTaskExceptionEventArgs ev) {
      // Marking it observed stops the runtime from escalating it when the faulted task is
      // finalized.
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
