/*
 * Reads a custom attribute from a property chosen by a lambda. The selector is reduced to a member
 * name, that name is looked up among T's public properties, and the first attribute of the
 * requested type is returned.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public sealed class TypeMemberAttributeParserProvider
    {
        public TAttribute Fetch<T, TAttribute>(Expression<Func<T, object>> memberSelector)
        {
            var memberExpression = memberSelector.Body as MemberExpression;
            var unaryExpression = memberSelector.Body as UnaryExpression;
            // A value-type property selected as object arrives wrapped in a conversion node, so
            // the member expression is taken from the UnaryExpression's operand.
            var propName = (memberExpression ?? (unaryExpression != null
                ? unaryExpression.Operand as MemberExpression
                : null)).Member.Name;
            var properties = typeof(T).GetProperties();
            var types = properties
                .Where(p => propName == p.Name)
                .Select(p =>
                {
                    // Inherited attributes are included. A property without the attribute yields
                    // the type's default value rather than an exception.
                    var attributes = p.GetCustomAttributes(typeof (TAttribute), true);
                    var attribute = (TAttribute) attributes.FirstOrDefault();
                    return attribute;
                }).ToList();

            // When no public property has the name, the list is empty and the indexer throws
            // ArgumentOutOfRangeException, which TryFetch relies on.
            return types[0];
        }

        /// <summary>
        /// Returns false only for that no-matching-property case; a matching property without the
        /// attribute still returns true, with a default match.
        /// </summary>
        public bool TryFetch<T, TAttribute>(Expression<Func<T, object>> memberSelector, out TAttribute match)
        {
            try
            {
                match = Fetch<T, TAttribute>(memberSelector);
            }
            catch (ArgumentOutOfRangeException)
            {
                match = default(TAttribute);
                return false;
            }

            return true;   
        }
    }
}
