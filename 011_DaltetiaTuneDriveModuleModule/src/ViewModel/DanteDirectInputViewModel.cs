/*
 * Wraps an input channel for display, pairing a locally set name with a logical name read from the
 * wrapped channel.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class DanteDirectInputViewModel : InputChannelViewModelBase
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Read from Subject on each get rather than stored.
        /// </summary>
        public string LogicalName => Subject.LogicalName;
        public IInputChannel Subject { get; }

        public DanteDirectInputViewModel(IInputChannel subject)
        {
            Subject = subject;
        }
    }
}
