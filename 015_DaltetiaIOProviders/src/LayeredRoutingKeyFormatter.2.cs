namespace Daltetia.IO.Providers {
    using Daltetia.Data;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Used to convert a routing key in various implementations
    /// </summary>
    [Export("layered.key.formatter", typeof(IRoutingKeyFormatter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LayeredRoutingKeyFormatter : IRoutingKeyFormatter {
        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>a routing key string</returns>
        public string Format(EntityBase entity)
            => string.Format("{0}_{1}_{2}", entity.ObjectNumber, entity.MethodNumber, entity.LayerNumber);

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// a routing key string
        /// </returns>
        public string Format(GarsanixBinaryMessageEventArgs message)
            => string.Format("{0}_{1}_{2}", message.ObjectNumber, message.MethodNumber, message.LayerNumber);

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// a routing key string
        /// </returns>
        public string Format(GarsanixScalarMessageEventArgs message)
            => string.Format("{0}_{1}_{2}", message.ObjectNumber, message.MethodNumber, message.LayerNumber);
    }
}
