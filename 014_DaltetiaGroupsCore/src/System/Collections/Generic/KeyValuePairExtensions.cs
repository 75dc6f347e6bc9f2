namespace System.Collections.Generic;

/// <summary>
/// Lets a KeyValuePair be split as <c>var (key, value)</c>; .NET Framework 4.8 lacks its Deconstruct.
/// </summary>
internal static class KeyValuePairExtensions
{
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
