/*
 * P/Invoke wrappers that split a command line into managed strings by Windows rules, using shell32
 * and kernel32.
 */
namespace Microsoft.Shell {
  using System;
  using System.Runtime.InteropServices;
  using System.Security;
  using System.ComponentModel;

  [SuppressUnmanagedCodeSecurity]
  internal static class NativeMethods {
    public delegate IntPtr MessageHandler(
    Wm uMsg,
    IntPtr wParam,
    IntPtr lParam,
    out bool handled);

    [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
    private static extern IntPtr _CommandLineToArgvW(
        [MarshalAs(UnmanagedType.LPWStr)]
        string cmdLine,
        out int numArgs);

    [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
    private static extern IntPtr _LocalFree(IntPtr hMem);

    public static string[] CommandLineToArgvW(string cmdLine) {
      var argv = IntPtr.Zero;

      try {
        int numArgs;
        argv = _CommandLineToArgvW(cmdLine, out numArgs);

        if (argv == IntPtr.Zero) {
          throw new Win32Exception();
        }

        var result = new string[numArgs];

        for (var i = 0; i < numArgs; i++) {
          // argv is an array of pointers, so entry i sits i pointer-widths in; in a 64-bit
          // process, entry 2 is read at offset 16.
          var currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
          result[i] = Marshal.PtrToStringUni(currArg);
        }

        return result;
      } finally {
        // CommandLineToArgvW allocated the array, and it is freed with LocalFree. The strings were
        // already copied into managed memory above, so freeing the array here cannot invalidate
        // the result.
        var ptr = _LocalFree(argv);
      }
    }
  }
}
