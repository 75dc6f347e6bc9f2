/*
 * Contract that joins parsed bindings, an endpoint with its connection, and a traffic journal.
 */
namespace Daltetia.IO.Providers
{
    using System.ComponentModel.Composition;
    using sysIo = System.IO;
    using Daltetia.Data;
    using Newtonsoft.Json;
    using Daltetia.Xml;
    using Daltetia.IO;
    using static Daltetia.Data.DeviceIdMappingRule;

    interface IGarsanixConnectionMediator
    {
        /// <summary>
        /// Attach has three overloads; which one runs depends on the argument type passed.
        /// </summary>
        void Attach(BindingsParserResult bindings);
        void Attach(IGarsanixEndpoint endpoint, IConnection connection);
        void Attach(GarsanixTrafficJournal journal);
        /// <summary>
        /// Inbound and outbound traffic each have their own start and stop, so either direction can
        /// run alone.
        /// </summary>
        void StartInbound();
        void StopInbound();
        void StopOutbound();
        void StartOutbound();
    }
}
