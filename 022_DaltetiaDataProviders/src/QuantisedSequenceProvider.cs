namespace Daltetia.Data.Providers
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using global::Daltetia.Diagnostics;
    using global::Daltetia.Xml;


    /// <summary>
    /// Provides quantised value sequences for Daltetia entities, exactly as stored in the embedded tables
    /// </summary>
    internal sealed class QuantisedSequenceProvider : IQuantisedSequenceProvider
    {
        /// <summary>
        /// Maps entity types onto table keys. Filled once in the constructor and not changed
        /// afterwards.
        /// </summary>
        private readonly Dictionary<System.Type, int> _associations;
        private readonly Dictionary<int, IReadOnlyList<IQuantisedItem>> _quants;


        /// <summary>
        /// Default Ctor
        /// </summary>
        public QuantisedSequenceProvider()
        {
            {
                // Read the master index of all embedded quantised tables
                QuantizedTablesResourcesMasterIndex masterIndex =
                    FetchCompressedResource.Fetch<QuantizedTablesResourcesMasterIndex>("Daltetia.Data.Providers.Resources.quantised.values.master.index.gz");

                // Short tables first, then the (more numerous) double tables in parallel
                var loaded = masterIndex.ShortItems.Select(
                    r => new {r.Key, Quants = FetchShorties(r.ResourceKey)}).ToList();

                // AsParallel loads the double tables concurrently and gives no result order.
                // AddRange waits for all of them. Order does not matter because the list is keyed
                // next.
                loaded.AddRange(
                    masterIndex.DoubleItems.AsParallel().Select(
                        r => new {r.Key, Quants = FetchDoubleDs(r.ResourceKey)}));

                // ToDictionary throws ArgumentException if any two tables, short or double, share
                // a Key. Every key in the master index must therefore be unique.
                _quants = loaded.ToDictionary(k => k.Key, v => v.Quants);

                // Map entity types onto their table keys
                EntityTypeToQuantizedTableAssociations typeAssociations =
                    FetchCompressedResource.Fetch<EntityTypeToQuantizedTableAssociations>("Daltetia.Data.Providers.Resources.entity.type.to.quantized.table.associations.gz");

                _associations = new Dictionary<System.Type, int>();

                var entityAssembly = System.Reflection.Assembly.GetAssembly(typeof (InputGain));
                // Assembly.GetType returns null for a name not found in the entity assembly, and
                // Dictionary.Add then throws. A duplicate type also throws. Either failure aborts
                // construction.
                typeAssociations.CommonAssociations.ToList().ForEach(a => _associations.Add(entityAssembly.GetType(a.EntityType), a.Key));
            }
        }


        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(EntityBase entity)
        {
            return Fetch(entity.QuantisedSequenceKey);
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(System.Type type)
        {
            int seqKey;

            if (!_associations.TryGetValue(type, out seqKey))
            {
                // An unmapped type is an error rather than an empty result. The type name is
                // carried in the exception's Data.
                var ex = new UnrecognisedQuantisedSequenceException(Daltetia.Data.Providers.Properties.Resources.UnrecognizedQuantisedSequenceExMsg);
                ex.Data.Add("Type", type?.FullName ?? "(null)");

                throw ex;
            }

            return Fetch(seqKey);
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(int key)
        {
            IReadOnlyList<IQuantisedItem> res;

            // Callers that expect missing keys should use TryFetch, which returns false instead of
            // throwing.
            if (_quants.TryGetValue(key, out res))
                return res;

            var ex = new UnrecognisedQuantisedSequenceException(Daltetia.Data.Providers.Properties.Resources.UnrecognizedQuantisedSequenceExMsg);
            ex.Data.Add(Daltetia.Data.Providers.Properties.Resources.ResourceKeyDataKey, key);

            throw ex;
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.TryFetch
        /// </summary>
        public bool TryFetch(int key, out IReadOnlyList<IQuantisedItem> res)
        {
            return _quants.TryGetValue(key, out res);
        }


        private IReadOnlyList<IQuantisedItem> FetchDoubleDs(string resourceKey)
        {
            var sequence = FetchCompressedResource.Fetch<EmbedDoubleQuantizedSequence>(resourceKey);

            // Item order and Index values are kept exactly as stored in the resource. The list is
            // wrapped read-only, so callers cannot reorder it.
            return sequence.Values.Select(
                v => new DoubleQuantizedItem() {Index = v.Index, GarsanixValue = v.GarsanixValue, Value = v.Value}).ToList().AsReadOnly();
        }


        private IReadOnlyList<IQuantisedItem> FetchShorties(string resourceKey)
        {
            var sequence = FetchCompressedResource.Fetch<EmbedShortQuantizedSequence>(resourceKey);

            // Short tables carry no Garsanix value, so ShortQuantizedItem gets only Index and Value.
            return sequence.Values.Select(
                v => new ShortQuantizedItem() { Index = v.Index, Value = v.Value}).ToList().AsReadOnly();
        }
    }


    /// <summary>
    /// Provides quantised value sequences for Daltetia entities
    /// </summary>
    [Export(typeof(IQuantisedSequenceProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class QuantisedSequenceProvider_AllPassFilterHack : IQuantisedSequenceProvider
    {
        /// <summary>
        /// Bypass entry inserted at Index 0 of the BellGainOutput table. GarsanixValue is the link
        /// representation and Value the matching table value.
        /// </summary>
        internal const short AllPassFilterGarsanixValue = -3040;
        internal const double AllPassFilterValue = -15.2;

        /// <summary>
        /// CreationPolicy.Shared makes the container build one instance. The tables therefore load,
        /// and the bypass entry is inserted, once per container.
        /// </summary>
        private readonly Dictionary<System.Type, int> _associations;
        private readonly Dictionary<int, IReadOnlyList<IQuantisedItem>> _quants;


        /// <summary>
        /// Default Ctor
        /// </summary>
        public QuantisedSequenceProvider_AllPassFilterHack()
        {
            {
                // Load from pre-baked Resource.
                
                // 1. Read the quantised table master index
                QuantizedTablesResourcesMasterIndex index =
                    FetchCompressedResource.Fetch<QuantizedTablesResourcesMasterIndex>("Daltetia.Data.Providers.Resources.quantised.values.master.index.gz");

                // 2. Load all table quantities
                var tables = index.ShortItems.Select(
                    i => new {i.Key, Quants = FetchShorties(i.ResourceKey)}).ToList();

                // 2.1 Parallelise the processing of what is potentially the greater number of tables
                tables.AddRange(
                    index.DoubleItems.AsParallel().Select(
                        i => new {i.Key, Quants = FetchDoubleDs(i.ResourceKey) }));
                
                // Same rule as above: ToDictionary throws if two tables share a Key. This must be
                // filled before the bypass step runs.
                _quants = tables.ToDictionary(k => k.Key, v => v.Quants);

                // 3. Populate entity to table key association dictionary - this allows the the Get() calls to utilise
                //    the strongly typed resource names (those auto-generated in the Resources class) rather than
                //    hard coding integers
                EntityTypeToQuantizedTableAssociations associations =
                    FetchCompressedResource.Fetch<EntityTypeToQuantizedTableAssociations>("Daltetia.Data.Providers.Resources.entity.type.to.quantized.table.associations.gz");

                _associations = new Dictionary<System.Type, int>();

                var assembly = System.Reflection.Assembly.GetAssembly(typeof (InputGain));
                // Null or duplicate types throw here. BellGainOutput must be among the
                // associations, or the bypass step below fails.
                associations.CommonAssociations.ToList().ForEach(i => _associations.Add(assembly.GetType(i.EntityType), i.Key));
            }

            // Allpass filters need to include the bypass and nominal curves, but they are not included 
            // in the quantised tables...}
            this.ApplyAllPassFilterMagicValue_HACK();
        }


        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(EntityBase entity)
        {
            return Fetch(entity.QuantisedSequenceKey);
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(System.Type type)
        {
            int seqKey;

            if (!_associations.TryGetValue(type, out seqKey))
            {
                var ex = new UnrecognisedQuantisedSequenceException(Daltetia.Data.Providers.Properties.Resources.UnrecognizedQuantisedSequenceExMsg);
                ex.Data.Add("Type", type?.FullName ?? "(null)");
                
                throw ex;
            }

            return Fetch(seqKey);
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.Fetch
        /// </summary>
        public IReadOnlyList<IQuantisedItem> Fetch(int key)
        {
            IReadOnlyList<IQuantisedItem> res;

            if (_quants.TryGetValue(key, out res))
                return res;

            UnrecognisedQuantisedSequenceException ex = new UnrecognisedQuantisedSequenceException(Daltetia.Data.Providers.Properties.Resources.UnrecognizedQuantisedSequenceExMsg);
            ex.Data.Add(Daltetia.Data.Providers.Properties.Resources.ResourceKeyDataKey, key);

            throw ex;
        }

        /// <summary>
        /// Implements IQuantisedSequenceProvider.TryFetch
        /// </summary>
        public bool TryFetch(int key, out IReadOnlyList<IQuantisedItem> res)
        {
            return _quants.TryGetValue(key, out res);
        }


        private IReadOnlyList<IQuantisedItem> FetchDoubleDs(string resourceKey)
        {
            var ds = FetchCompressedResource.Fetch<EmbedDoubleQuantizedSequence>(resourceKey);

            return ds.Values.Select(
                i => new DoubleQuantizedItem() {Index = i.Index, GarsanixValue = i.GarsanixValue, Value = i.Value}).ToList().AsReadOnly();
        }


        private IReadOnlyList<IQuantisedItem> FetchShorties(string resourceKey)
        {
            var ds = FetchCompressedResource.Fetch<EmbedShortQuantizedSequence>(resourceKey);

            return ds.Values.Select(
                i => new ShortQuantizedItem() { Index = i.Index, Value = i.Value}).ToList().AsReadOnly();
        }



        /// <summary>
        /// Rebuilds the BellGainOutput table with the bypass entry first. It runs from the
        /// constructor after both dictionaries are filled. Example: a table with Index 0, 1, 2
        /// becomes the bypass at 0 followed by the old items at 1, 2, 3.
        /// </summary>
        private void ApplyAllPassFilterMagicValue_HACK()
        {
            // Throws KeyNotFoundException if BellGainOutput has no association or its key has no
            // loaded table, aborting construction.
            int key = _associations[typeof (BellGainOutput)];

            // OfType keeps only DoubleQuantizedItem entries. The Index shift below changes these
            // same item objects, not copies.
            var adjustedList = _quants[key].OfType<DoubleQuantizedItem>().ToList();

            // Shift before inserting; otherwise the new item would be moved to 1 as well. Calling
            // this method twice would shift and insert again.
            adjustedList.ForEach(x => x.Index = x.Index + 1);
            adjustedList.Insert(0, new DoubleQuantizedItem(){GarsanixValue = AllPassFilterGarsanixValue, Value = AllPassFilterValue, Index = 0});

            //Remove acting as fail-safe check that we put a cat amongst the pigeons...
            _quants.Remove(key);
            // Add throws ArgumentException if the key is still present.
            _quants.Add(key, adjustedList.AsReadOnly());
        }
    }
}
