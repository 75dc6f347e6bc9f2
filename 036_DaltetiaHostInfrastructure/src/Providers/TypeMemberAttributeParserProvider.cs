/*
 * Reads a TAttribute from the property of T named by a selector such as x => x.Name. The member
 * name comes from the selector's body, unwrapping the Convert node present when a value-type
 * property is boxed to object. The property is then found by name, and its first TAttribute is
 * returned, including inherited ones, or null when it has none.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TypeMemberAttributeParserProvider
    {
        public TAttribute Fetch<T, TAttribute>(Expression<System.Func<T, System.Object>> memberSelector)
        {
            // a little bit gross. way too much assumption but works for now

            var body = memberSelector.Body as MemberExpression;
            // The exact case we need to check. stupid way to handle this
            var cast = memberSelector.Body as UnaryExpression;

            // A selector that is neither a member access nor a converted one leaves nothing here
            // and throws NullReferenceException, which TryFetch does not catch.
            var propName = (body ?? ((cast == null) ? null : cast.Operand) as MemberExpression).Member.Name;
            var match = typeof(T).GetProperties()
                .Where(p => propName == p.Name)
                .Select(p =>
                {
                    var params_ = p.GetCustomAttributes(typeof(TAttribute), true);
                    return (TAttribute)params_.FirstOrDefault();
                }).ToList();
            // Throws ArgumentOutOfRangeException when no public property of T has that name, the
            // only case TryFetch turns into false.
            return match[0];
        }

        public bool TryFetch<T, TAttribute>(Expression<System.Func<T, System.Object>> memberSelector, out TAttribute match)
        {
            try
            {
                match = Fetch<T, TAttribute>(memberSelector);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                match = default(TAttribute);
                return false;
            }
        }
    }
}
