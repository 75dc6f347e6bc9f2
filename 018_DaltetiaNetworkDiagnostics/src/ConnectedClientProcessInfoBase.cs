/*
 * Records, once at construction, whether a process id belongs to a running process and what that
 * process is named, so derived connection records expose a fixed snapshot that is never refreshed
 * later.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace Daltetia.NetworkDiagnostics
{
    /// <summary>
    /// Provides methods to retrieve information of the process that is connected to the 
    /// network.
    /// </summary>
    public abstract class ConnectedClientProcessInfoBase
    {
        [DisplayName("Process Id")]
        public int ProcessId => _processId;

        [DisplayName("Process Name")]
        public string ProcessName => _processName;
        
        [DisplayName("Process Executing")]
        public bool IsProcessExecuting => _isExecuting;


        #region private state

        private readonly int _processId;
        private readonly string _processName;
        private readonly bool _isExecuting;
        #endregion

        public override string ToString()
        {
            return _isExecuting ? $"Process [{_processId}] {_processName}" : $"Process [{_processId}] Terminated";
        }

        protected ConnectedClientProcessInfoBase(int pId)
        {
            _processId = pId;
            // The lookup runs only here; if it fails, _processName stays null and ToString prints
            // Terminated instead of a name.
            _isExecuting = ExecutingProcesses.TryGetProcess(pId, out var process);

            if (_isExecuting)
            {
                _processName = process.ProcessName; 
            }
        }
    }
}
