/*
 * Indexes parsed entities by their object and method numbers and returns the ones a caller asks
 * for by key. The constructor builds the index once and reports repeated key pairs. Select looks
 * keys up and throws when the match count differs from the request count, with the suspect pairs
 * stored in the exception's Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data.Providers.Properties;

namespace Daltetia.Data.Providers
{
    internal sealed class EntitiesParserProvider
    {
        private readonly Dictionary<EntityId, EntityBase> _index;

        public EntitiesParserProvider(IEnumerable<EntityBase> entities)
        {
            // Materialized with ToList so the input is enumerated only once and can be regrouped
            // inside the catch block.
            var sourceEntities = entities.Select(i =>
                new {Entity = i, Id = new EntityId {ObjectNumber = i.ObjectNumber, MethodNumber = i.MethodNumber}}).ToList();
            try
            {
                _index = sourceEntities.ToDictionary(k => k.Id, v => v.Entity);
            }
            catch (ArgumentException ex)
            {
                // ToDictionary stops at the first repeat, so the pairs are regrouped here to list
                // every duplicate; two entities at object 4, method 7 give "[4,7]".
                var duplicateEntities = sourceEntities.GroupBy(i => i.Id).Where(i => i.Count() > 1);
                if (!duplicateEntities.Any())
                    throw;

                var suspdupEntitiesStrings = duplicateEntities.Select(i => string.Format("[{0},{1}]", i.Key.ObjectNumber, i.Key.MethodNumber));
                var exception = new ArgumentException(Resources.DuplicateFoundExMsg, ex);
                exception.Data.Add(Resources.SuspectEntitiesExceptionDataKey, string.Format(Resources.DuplicateKeysDataValueFormat, string.Join(", ", suspdupEntitiesStrings)));
                throw exception;
            }
        }

        /// <summary>
        /// Select entity objects from parser based on the requested keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">Sequence contains more matches than requests</exception>
        public List<EntityBase> Select(List<EntityId> keys)
        {
            // Joins index entries to the requested keys, so the result follows the index's
            // enumeration order rather than the order of keys.
            var parsed = _index.Join(keys, e => e.Key, m => m, (e, m) => e.Value).ToList();
            var countDiff = keys.Count - parsed.Count;
            if (countDiff == 0)
                return parsed;

            var suspects = _index.Join(keys, e => e.Key, m => m, (e, m) => e).ToList();
            if (countDiff < 0)
            {
                var duplicateSusps = suspects.GroupBy(i => i.Key).Where(i => i.Count() > 1);
                var suspdupEntitiesStrings = duplicateSusps.Select(i => string.Format("({0}, {1})", i.Key.ObjectNumber, i.Key.MethodNumber))
                                                           .ToArray();
                var exception = new InvalidOperationException(Resources.TooManyEntitieFoundExMsg);
                exception.Data.Add(Resources.SuspectEntitiesExceptionDataKey, string.Format(Resources.ObjectsMethodsPrefix, string.Join(", ", suspdupEntitiesStrings)));
                throw exception;
            }
            else
            {
                // Except yields the distinct requested keys that are absent from the index; keys
                // A, B, C with only A and C indexed give a count difference of 1 and list B.
                var suspiciousIds = keys.Except(suspects.Select(i => i.Key))
                                        .Select(i => string.Format("({0}, {1})", i.ObjectNumber, i.MethodNumber))
                                        .ToArray();
                var exception = new InvalidOperationException(Resources.TooFewEntitieFoundExMsg);
                exception.Data.Add(Resources.SuspectEntitiesExceptionDataKey, string.Format(Resources.ObjectsMethodsPrefix, string.Join(", ", suspiciousIds)));
                throw exception;
            }
        }
    }
}
