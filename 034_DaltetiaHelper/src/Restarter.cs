/*
 * Kills a process by id and relaunches an application by name through Process.Start.
 * KillAndRestart kills first, while Restart only looks the process up and prints it.
 * KillProcessTree finds descendants by asking WMI for the parent id of every running process, then
 * kills children before their parents.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Collections.Generic;

namespace Daltetia.Helper {
    class Restarter {
        public void Restart(int pid, string applicationName) {
            Process process = null;
            try {
                process = Process.GetProcessById(pid);
                Console.WriteLine(string.Format("Got Process: {0}", process));
            } catch (ArgumentException) {

            }

            Process.Start(applicationName, "");
        }

        public void KillAndRestart(int pid, string applicationName) {
                // A zero id returns before anything is killed or started.
                if (pid == 0) {
                return;
            }
            try {
                // If the id no longer names a running process, GetProcessById throws
                // ArgumentException, which is swallowed so the application still starts.
                var process = Process.GetProcessById(pid);
                process.Kill();
            } catch (ArgumentException) {
            }
            Process.Start(applicationName, "");
        }

        private void KillProcessTree(Process root) {
            if(root != null) {
                var output = new List<Process>();
                GetProcessAndChildren(Process.GetProcesses(), root, output, 1);
                foreach (var item in output) {
                    try {
                        item.Kill();
                    } catch (Exception)
                    {}
                }
            }
        }

        private int GetParentProcessId(Process p) {
            int parentId = 0;
            try
            {
                ManagementObject mo = new ManagementObject("win32_process.handle='" + p.Id.ToString() + "'");
                mo.Get();
                parentId = Convert.ToInt32(mo["ParentProcessId"]);
            }
            catch (Exception ex)
            {
                //may be it's a small process which finished just now 
               Console.WriteLine(ex.ToString());
               // A failed lookup yields 0, which matches no parent unless that parent's id is 0.
               parentId = 0;
            }
            return parentId;
        }
        
        private void GetProcessAndChildren(Process[] plist, Process parent, List<Process> output, int indent) {
            foreach (var item in plist) {
                // Recursing before the Add below puts each process after all its descendants; for
                // root, child and grandchild the list is grandchild, child, root.
                if (GetParentProcessId(item) == parent.Id) {
                    GetProcessAndChildren(plist, item, output, indent + 1);
                }
            }
            output.Add(parent);
        }
    }
}
