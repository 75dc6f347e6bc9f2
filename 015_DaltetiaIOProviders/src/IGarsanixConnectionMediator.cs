/*
 * Declares attachment of bindings, an endpoint with its connection, and a journal, plus separate
 * start and stop for inbound and outbound.
 */
namespace Daltetia.IO.Providers
{
    internal interface IGarsanixConnectionMediator
    {
        void Attach(BindingsParserResult bindings);

        void Attach(IGarsanixEndpoint endpoint, IConnection connection);

        void Attach(GarsanixTrafficJournal journal);

        void StartInbound();

        void StopInbound();

        void StopOutbound();

        void StartOutbound();
    }
}
