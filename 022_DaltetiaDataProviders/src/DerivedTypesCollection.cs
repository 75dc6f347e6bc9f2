/*
 * Lists every concrete class in the assembly defining IInterfaceInfo that derives, directly or
 * indirectly, from TBaseclass. The scan runs once in the constructor, and enumeration replays the
 * stored list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daltetia.Data.Providers
{
    internal sealed class DerivedTypesCollection<TBaseclass> : IEnumerable<Type> where TBaseclass : class
    {
        private readonly List<Type> _types;

        internal DerivedTypesCollection()
        {
            _types = new List<Type>();
            var myTypes = Assembly.GetAssembly(typeof (IInterfaceInfo)).GetTypes();
            foreach (var myType in myTypes
                .Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof (TBaseclass))))
            {
                _types.Add(myType);
            }
        }

        public IEnumerator<Type> GetEnumerator()
        {
            return _types.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
