using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// A step of a lengthy library operation: what it is doing and how far it has got.
    /// </summary>
    public sealed class ProgressEventArgs : EventArgs
    {
        public string Message { get; set; }

        public int Progress { get; set; }
    }
}
