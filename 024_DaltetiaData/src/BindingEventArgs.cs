using System;

namespace Daltetia.Data
{
    /// <summary>A bindable data event.</summary>
    /// <typeparam name="T">The type of data being passed as an event argument.</typeparam>
    [Serializable]
    public sealed class BindingEventArgs<T> : EventArgs
    {
        /// <summary>Get or set the binding data.</summary>
        public T Data { get; set; }
    }
}
