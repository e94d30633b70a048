// Stands in for the NGUI kit: BetterList<T>, NGUI's growable list with a public buffer.
using System;

/// <summary>
/// A list whose backing array and count are public fields.
/// </summary>
public class BetterList<T>
{
    public T[] buffer;
    public int size;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void AllocateMore()
    {
        var newList = buffer != null ? new T[Math.Max(buffer.Length << 1, 32)] : new T[32];
        if (buffer != null && size > 0) Array.Copy(buffer, newList, size);
        buffer = newList;
    }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) AllocateMore();
        buffer[size++] = item;
    }

    public void AddRange(T[] items)
    {
        if (items == null) return;
        foreach (var item in items) Add(item);
    }

    public bool Remove(T item)
    {
        for (int i = 0; i < size; i++)
        {
            if (!Equals(buffer[i], item)) continue;
            --size;
            Array.Copy(buffer, i + 1, buffer, i, size - i);
            buffer[size] = default(T);
            return true;
        }
        return false;
    }

    public void Clear()
    {
        size = 0;
    }

    /// <summary>Makes room for at least count items without changing size.</summary>
    public void Reserve(int count)
    {
        if (buffer == null || buffer.Length < count) Array.Resize(ref buffer, count);
    }

    /// <summary>Sets size to count, growing the buffer when needed.</summary>
    public void Resize(int count)
    {
        Reserve(count);
        size = count;
    }

    /// <summary>Sets size to count with a buffer of exactly that length.</summary>
    public void ResizeTrimmed(int count)
    {
        Array.Resize(ref buffer, count);
        size = count;
    }

    public T[] ToArray()
    {
        var list = new T[size];
        if (size > 0) Array.Copy(buffer, list, size);
        return list;
    }
}
