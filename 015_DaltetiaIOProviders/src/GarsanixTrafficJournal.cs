/*
 * Keeps a running tally of incoming Garsanix messages: each LogRouted and LogUnrouted overload,
 * for scalar or binary event args, adds one to a single counter whether or not the message was
 * routed.
 */
using Daltetia.Data;
using System.ComponentModel.Composition;
using System.Text;

namespace Daltetia.IO.Providers
{
    internal sealed class GarsanixTrafficJournal
    {
        /// <summary>
        /// Combined count of routed and unrouted messages of both kinds; the message argument
        /// itself is never inspected.
        /// </summary>
        private int _totalMessagesRcvdCount;

        public StringBuilder BuildReport()
        {
            return null;
        }

        public void LogRouted(GarsanixScalarMessageEventArgs message)
        {
            _totalMessagesRcvdCount++;
        }

        internal void LogSentMessage(GarsanixBinaryMessageEventArgs message)
        {
        }

        public void LogRouted(GarsanixBinaryMessageEventArgs message)
        {
            _totalMessagesRcvdCount++;
        }

        public void LogUnrouted(GarsanixScalarMessageEventArgs message)
        {
            _totalMessagesRcvdCount++;
        }

        public void LogUnrouted(GarsanixBinaryMessageEventArgs message)
        {
            _totalMessagesRcvdCount++;
        }

        public void LogSentMessage(GarsanixScalarMessageEventArgs message)
        {
        }

        public GarsanixTrafficJournal()
        {
        }
    }
}
