/*
 * Records an entity's numbering and identity properties in an exception's Data dictionary under
 * prefixed keys, using the base class's SetEntry so that a failing getter spoils only its own key.
 */
using System.ComponentModel.Composition;
using System;
using Daltetia.Data;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(IAppendEntityInfoToExceptionDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class AppendEntityInfoExceptionDataProvider
        : AppendExceptionDataProviderBase
        , IAppendEntityInfoToExceptionDataProvider
    {
        public void Append(EntityBase entity, Exception exception, string dataKeyPrefix = "entity")
        {
            var dataPrefix = FormatPrefix(dataKeyPrefix);
            var d = exception.Data;

            SetEntry(d, dataPrefix + "ObjectNumber", () => entity.ObjectNumber);
            SetEntry(d, dataPrefix + "MethodNumber", () => entity.MethodNumber);
            SetEntry(d, dataPrefix + "LayerNumber", () => entity.LayerNumber);
            SetEntry(d, dataPrefix + "MethodDataType", () => entity.MethodDataType);
            // With the default prefix keys read like "entity.ObjectNumber"; the "type" key holds
            // the runtime class name, not the declared EntityBase.
            SetEntry(d, dataPrefix + "type", () => entity.GetType().Name);
            SetEntry(d, dataPrefix + "Index", () => entity.Index);
            SetEntry(d, dataPrefix + "QuantisedSequenceKey", () => entity.QuantisedSequenceKey);
        }
    }
}
