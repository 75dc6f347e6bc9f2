/*
 * Controls the type names written and read when data contract serialization handles entity groups
 * and bindings. TryResolveType writes short names for the two entity group collection types under
 * a resource namespace. Every other type is written under its plain CLR name and namespace.
 * ResolveName maps those names back, loads binding types by name and passes the rest to the
 * known-type resolver.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml;

namespace Daltetia.Data.Providers
{
    internal sealed class GroupedEntitiesDataContractResolverProvider : DataContractResolver
    {
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType,
            DataContractResolver knownTypeResolver)
        {
            switch (typeName)
            {
                case "ReadOnlyCollection":
                    return typeof (ReadOnlyCollection<EntityGroupBase>);
                case "List":
                    return typeof (System.Collections.Generic.List<EntityGroupBase>);
                // Any List<T> is written under its CLR name List`1 by TryResolveType and read back
                // here as ReadOnlyCollection<EntityBase>.
                case "List`1":
                    return typeof (ReadOnlyCollection<EntityBase>);
                default:
                    if (declaredType == typeof (InboundBindingBase) || declaredType == typeof (OutboundBindingBase))
                    {
                        // Loads the type from an assembly named after its namespace: name Foo in
                        // namespace A.B becomes "A.B.Foo,A.B".
                        return Type.GetType(typeNamespace + "." + typeName + "," + typeNamespace);
                    }
                    break;
            }
            // Passes no declared type or resolver, so the known-type lookup works from the name
            // and namespace alone.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, null, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
            out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (type == typeof (ReadOnlyCollection<EntityGroupBase>))
            {
                var dictionary = new XmlDictionary();
                typeName = dictionary.Add("ReadOnlyCollection");
                typeNamespace = dictionary.Add(Properties.Resources.DataContractResolverNameSpace);
                return true;
            }
            if (type == typeof (System.Collections.Generic.List<EntityGroupBase>))
            {
                var dictionary = new XmlDictionary();
                typeName = dictionary.Add("List");
                typeNamespace = dictionary.Add(Properties.Resources.DataContractResolverNameSpace);
                return true;
            }
            else
            {
                // Every other type is accepted under its own Name and Namespace, so this method
                // never returns false.
                XmlDictionary dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.Name);
                typeNamespace = dictionary.Add(type.Namespace);
                return true;
            }
        }
    }
}
