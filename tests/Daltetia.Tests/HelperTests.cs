/*
 * Starts the Helper executable as a separate process, under mono when the Mono runtime is
 * detected, and checks its restart command against real processes. Each test builds a throwaway
 * shell script that touches a marker file, so the marker appearing shows that the application was
 * started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J2: the Helper program's restart command, started as its users start it.</summary>
    public class HelperTests
    {
        static readonly string Helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Daltetia.Helper.exe");

        static Process RunHelper(params string[] args)
        {
            // Type.GetType("Mono.Runtime") is non-null only under Mono; there mono is the program
            // and the Helper path becomes its first argument.
            var onMono = Type.GetType("Mono.Runtime") != null;
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument.
            var line = string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\""));
            var info = new ProcessStartInfo(onMono ? "mono" : Helper, onMono ? "\"" + Helper + "\" " + line : line)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }

        static string MarkerScript(out string marker)
        {
            // A fresh GUID folder keeps each test's marker apart from every other run's.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            marker = Path.Combine(dir, "started");
            var script = Path.Combine(dir, "app.sh");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            // Waiting for chmod makes the script executable before the Helper is asked to start
            // it.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            return script;
        }

        [Fact]
        public void Restart_ends_the_process_and_starts_the_application()
        {
            var victim = Process.Start(new ProcessStartInfo("sleep", "120") { UseShellExecute = false });
            var app = MarkerScript(out var marker);

            var helper = RunHelper("restart", victim.Id.ToString(), app);
            Assert.True(helper.WaitForExit(30000));

            Assert.True(victim.WaitForExit(10000), "the process given by pid was not ended");
            // Polls up to 100 times at 100 ms, about ten seconds, since the application may touch
            // the marker after the Helper has exited.
            for (var i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(marker), "the application was not started");
        }

        [Fact]
        public void Restart_with_pid_zero_starts_nothing()
        {
            var app = MarkerScript(out var marker);

            var helper = RunHelper("restart", "0", app);
            Assert.True(helper.WaitForExit(30000));

            // The pause gives a wrongly started script time to create the marker before the check.
            Thread.Sleep(500);
            Assert.False(File.Exists(marker));
        }
    }
}
