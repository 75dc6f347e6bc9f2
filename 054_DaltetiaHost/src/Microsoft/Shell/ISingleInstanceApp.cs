namespace Microsoft.Shell {
  using System.Collections.Generic;

  /// <summary>
  /// An application that can be told the command line of a second instance started after it.
  /// </summary>
  public interface ISingleInstanceApp {
    bool SignalExternalCommandLineArgs(IList<string> args);
  }
}
