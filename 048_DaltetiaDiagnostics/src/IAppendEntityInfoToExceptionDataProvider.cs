namespace Daltetia.Diagnostics
{
    using System;

    using Daltetia.Data;

    /// <summary>
    /// Adds details of an entity to an exception's data, using keys prefixed with "entity" by
    /// default.
    /// </summary>
    public interface IAppendEntityInfoToExceptionDataProvider
    {
        /// <summary>
        /// Try to append entity info to exception data.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="exception">The Exception.</param>
        /// <param name="dataKeyPrefix">The data key prefix.</param>
        void Append(
            EntityBase entity,
            Exception exception,
            string dataKeyPrefix = "entity");
    }
}
