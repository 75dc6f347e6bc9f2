using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Event used to indicate some condition/state shall be resolved before a specific
    /// toggle method is initiated.
    /// </summary>
    public sealed class WarningEvent : PubSubEvent<WarningEventInfo>
    {

    }

    /// <summary>
    /// Warning event argument object that allows for Title and Message information.
    /// </summary>
    public sealed class WarningEventInfo
    {
        /// <summary>
        /// Title and Message may both stay null, since nothing here requires either one.
        /// </summary>
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
