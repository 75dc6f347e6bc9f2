/*
 * Collects the concrete classes in the assembly that defines IInterfaceInfo which derive from
 * EntityBase, InboundBindingBase or OutboundBindingBase. The parameterless Create fixes those
 * three base types and passes them to the internal overload, which does the scan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IDataContractSerializerEntityTypesProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class DataContractSerializerEntityTypesProvider :
    IDataContractSerializerEntityTypesProvider
  {
    internal IEnumerable<Type>
      Create(IEnumerable<Type> baseTypes)
    {
      var
        entityTypes = new List<Type>();
      var
        allTypes = Assembly.GetAssembly(typeof (IInterfaceInfo)).GetTypes();

      foreach (var
        baseType in baseTypes)
      {
        // IsSubclassOf is true only for strict descendants, so a base type itself is never listed.
        // Results keep the order of baseTypes, and a class that matches two of them is added
        // twice.
        var
          types = allTypes.Where(myType => myType.IsClass &&
                                           !myType.IsAbstract &&
                                           myType.IsSubclassOf(baseType));
      
        foreach (var
          type in types)
          entityTypes.Add(type);
      }

      return entityTypes;
    }

    public IEnumerable<Type> 
      Create()
    {
      var
        baseTypes = new[] { typeof(EntityBase), typeof(InboundBindingBase), typeof(OutboundBindingBase) };

      return Create(baseTypes);
    }
  }
}
