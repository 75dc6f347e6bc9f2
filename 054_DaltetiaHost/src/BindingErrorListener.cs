/*
 * Passes WPF data-binding trace lines to a callback given at construction.
 */
namespace Daltetia.Host {
  using System;
  using System.Diagnostics;

  public class BindingErrorListener : TraceListener {
    private readonly Action<string> _errorHandler;

    public BindingErrorListener(Action<string> errorHandler) {
      _errorHandler = errorHandler;
      PresentationTraceSources.DataBindingSource.Listeners.Add(this);
      // This level is set on the shared DataBindingSource, so it affects every listener there;
      // only error and critical messages pass.
      PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
    }

    public override void WriteLine(string message) {
      if (_errorHandler != null)
        _errorHandler(message);
    }

    public override void Write(string message) {
    }
  }
}
