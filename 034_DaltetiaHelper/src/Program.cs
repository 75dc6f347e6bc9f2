/*
 * Handles a "restart" command: kills the process with the given id, then starts the named
 * application.
 */
using System;
using System.Threading;

namespace Daltetia.Helper {
    public class Program {
        static void Main(string[] args) {
            try {
                switch (args[0]) {
                    case "restart":
                        var r = new Restarter();
                        var pid = int.Parse(args[1]);
                        r.KillAndRestart(pid, args[2]);
                        break;
                }
            } catch (Exception e) {
               // Missing arguments or a bad id land here; the sleep and read keep the error on
               // screen.
               Console.WriteLine(e);
               Thread.Sleep(5000);
               Console.Read();
            }
        }
    }
}
