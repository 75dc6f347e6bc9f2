namespace Daltetia.IO.Providers {
    using Daltetia.Data;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Used to convert a routing key in various implementations
    /// </summary>
    [Export("layer.zero.key.formatter", typeof(IRoutingKeyFormatter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class LayerZeroRoutingKeyFormatter : IRoutingKeyFormatter {
        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// a routing key string
        /// </returns>
        public string Format(EntityBase entity)
            => string.Format("{0}_{1}", entity.ObjectNumber, entity.MethodNumber);

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// a routing key string
        /// </returns>
        public string Format(GarsanixBinaryMessageEventArgs message)
            => string.Format("{0}_{1}", message.ObjectNumber, message.MethodNumber);

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// a routing key string
        /// </returns>
        public string Format(GarsanixScalarMessageEventArgs message)
            => string.Format("{0}_{1}", message.ObjectNumber, message.MethodNumber);
    }
}
