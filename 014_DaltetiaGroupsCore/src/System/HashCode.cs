/*
 * Combines values into a hash with a multiply-by-31 scheme; Combine adds each argument in order.
 */
namespace System;

internal struct HashCode
{
    private int _hash;
    private bool _started;

    public static int Combine<T1, T2>(T1 value1, T2 value2)
    {
        HashCode hash = default;
        hash.Add(value1);
        hash.Add(value2);
        return hash.ToHashCode();
    }

    public static int Combine<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4)
    {
        HashCode hash = default;
        hash.Add(value1);
        hash.Add(value2);
        hash.Add(value3);
        hash.Add(value4);
        return hash.ToHashCode();
    }

    public void Add<T>(T value)
    {
        int itemHash = value is null ? 0 : value.GetHashCode();
        // The first value gives 527 plus its hash; for example, the ints 1 then 2 give 528 and
        // then 528*31+2 = 16370.
        _hash = _started ? _hash * 31 + itemHash : 527 + itemHash;
        _started = true;
    }

    public int ToHashCode() => _hash;
}
