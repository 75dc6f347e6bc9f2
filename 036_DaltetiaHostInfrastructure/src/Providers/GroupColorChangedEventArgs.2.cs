using System;

namespace Daltetia.Host.Infrastructure.Providers
{

    /// <summary>
    /// It holds informations about the changed group colors 
    /// </summary>
    public sealed class GroupColorChangedEventArgs : EventArgs
    {
        public int GroupNumber { get; internal set; }

        public string OldColor { get; internal set; }

        public string NewColor { get; internal set; }

    }
}
