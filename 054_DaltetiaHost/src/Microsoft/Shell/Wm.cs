namespace Microsoft.Shell {
  /// <summary>
  /// Window message numbers, as NativeMethods.MessageHandler receives them; no caller names one.
  /// </summary>
  internal enum Wm {
  }
}
