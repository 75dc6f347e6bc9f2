using System;

namespace Almevio.NET;

/// <summary>
/// Marks a static managed method which native code calls back through a
/// delegate of the type named here.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
internal sealed class MonoPInvokeCallbackAttribute : Attribute {
    /// <summary>
    /// Pass the delegate type through which native code calls the marked method.
    /// </summary>
    public MonoPInvokeCallbackAttribute(Type delegateType) =>
        DelegateType = delegateType;

    public Type DelegateType { get; }
}
