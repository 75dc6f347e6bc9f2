/*
 * Extension helpers for reference types. DisposeOf disposes an object only if it implements
 * IDisposable, and IsType runs a callback only when the cast to T succeeds.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public static class TypeExtensions
    {
        public static void DisposeOf<T>(this T @object)
            where T : class
        {
            var disposable = @object as IDisposable;
            // Null and non-disposable objects are silently skipped.
            if (disposable != null) disposable.Dispose();
        }

        public static bool IsType<T>(this object @object, Action<T> yes)
             where T : class
        {
            var tType = @object as T;
            // A null object or a failed cast returns false without calling the callback.
            if (tType == null) return false;
            yes(tType);
            return true;
        }
    }
}
