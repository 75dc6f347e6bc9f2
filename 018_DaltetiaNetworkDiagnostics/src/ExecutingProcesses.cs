using System;
using System.Diagnostics;

namespace Daltetia.NetworkDiagnostics
{
    /// <summary>
    /// Provide methods checking wether a process is still executing.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal static class ExecutingProcesses
    {
        /// <summary>
        ///  Retrieves <see cref="Process"/> corresponding to the process identifier. This method does not throw an exception 
        /// if the process is not running. 
        /// </summary>
        /// <param name="processId">Process identifier.</param>
        /// <param name="process">process.</param>
        /// <returns>True if it found the process else False.</returns>
        public static bool TryGetProcess(int processId, out Process process)
        {
            // Process.GetProcessById throws rather than returning null for an unknown id, so both
            // exception types are mapped to a false result. Callers then get a plain bool and
            // never have to handle a race with a process that exits.
            try
            {
                // The returned Process belongs to the caller. It is a handle taken at this moment
                // and is not refreshed later.
                process = Process.GetProcessById(processId);
                return true;
            }
            catch (ArgumentException)
            {
                // An ArgumentException means no process with this id is running. The out value is
                // set to null so the compiler's definite assignment holds on every path.
                process = null;
                return false;
            }
            catch (InvalidOperationException)
            {
                // the process has terminated
                process = null;
                return false;
            }
        }
    }
}
