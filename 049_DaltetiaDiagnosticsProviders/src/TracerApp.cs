// Stand-in launcher for the external TracerApp, the tool that reads the Garsanix trace pipes; the tool itself is not part of this program.
using System;
using System.Diagnostics;
using System.IO;

namespace Daltetia.Diagnostics.Providers
{
    /// <summary>
    /// Starts TracerApp.exe from the program's folder unless it already runs. TraceAppMissing is
    /// true when the file is not there.
    /// </summary>
    internal sealed class TracerApp
    {
        private const string AppName = "TracerApp";

        public bool TraceAppMissing { get; private set; }

        public void Boot()
        {
            var exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppName + ".exe");
            TraceAppMissing = !File.Exists(exePath);
            if (TraceAppMissing || Process.GetProcessesByName(AppName).Length != 0)
                return;
            Process.Start(exePath);
        }
    }
}
