/*
 * Event data that carries one untyped parameter object for a go-to-file-location command.
 */
namespace Daltetia.Host.Infrastructure.Commands
{
    using System;

    public sealed class GotoFileLocationCommandEventArgs : EventArgs
    {
        #region Properties

        public Object Parameter { get; set; }
        #endregion Properties
    }
}
