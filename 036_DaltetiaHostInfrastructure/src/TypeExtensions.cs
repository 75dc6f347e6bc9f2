using System;

namespace Daltetia.Host.Infrastructure
{
    public static class TypeExtensions
    {
        /// <see cref="System.IDisposable"/>
        public static void DisposeOf<T>(this T @object) where T : class
        {
            // Null input and objects that do not implement IDisposable are both silently ignored.
            var disposable = @object as IDisposable;
            // NOTE see remark on documentation for IDisposable on why we don't throw if the types does not implement it.
            // https://msdn.microsoft.com/en-us/library/system.idisposable.dispose%28v=vs.110%29.aspx
            if (disposable != null) disposable.Dispose();
        }

        /// <summary>
        /// Runs yes only when the object is a non-null T, and returns whether it ran.
        /// </summary>
        public static bool IsType<T>(this object @object, Action<T> yes) where T : class
        {
            var result = @object as T;
            if (result == null) return false;
            yes(result);
            return true;
        }
    }
}
