using System.Collections;
using System.Collections.ObjectModel;

namespace ZenroRo.Core.Tools.Collections;

/// <summary>
/// A mutable list that compares by its items: two lists are equal when they hold equal items in the
/// same order, and equal lists hash the same. Records holding one keep their value equality.
/// </summary>
public class ValueList<T> : IList<T>, IReadOnlyList<T>, IEquatable<ValueList<T>>
{
    private readonly List<T> items;

    public ValueList() => items = [];

    public ValueList(IEnumerable<T> collection) => items = [.. collection];

    public T this[int index] { get => items[index]; set => items[index] = value; }

    public int Count => items.Count;

    public bool IsReadOnly => false;

    public void Add(T item) => items.Add(item);

    public void Clear() => items.Clear();

    public bool Contains(T item) => items.Contains(item);

    public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

    public int IndexOf(T item) => items.IndexOf(item);

    public void Insert(int index, T item) => items.Insert(index, item);

    public bool Remove(T item) => items.Remove(item);

    public void RemoveAt(int index) => items.RemoveAt(index);

    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

    public bool Equals(ValueList<T>? other) =>
        other is not null && (ReferenceEquals(this, other) || items.SequenceEqual(other.items));

    public override bool Equals(object? obj) => obj is ValueList<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in items)
        {
            hash.Add(item);
        }
        return hash.ToHashCode();
    }

    public override string ToString() => $"[{string.Join(", ", items)}]";

    public static implicit operator ValueList<T>(T[] array) => new(array);

    public static implicit operator ValueList<T>(List<T> list) => new(list);

    public static implicit operator ValueList<T>(ReadOnlyCollection<T> collection) => new(collection);
}

/// <summary>
/// A <see cref="ValueList{T}"/> of value types such as enums, which have no <see cref="IEquatable{T}"/>.
/// </summary>
public class ValueListStructs<T> : ValueList<T> where T : struct
{
    public ValueListStructs()
    {
    }

    public ValueListStructs(IEnumerable<T> collection) : base(collection)
    {
    }

    public static implicit operator ValueListStructs<T>(T[] array) => new(array);

    public static implicit operator ValueListStructs<T>(List<T> list) => new(list);
}

/// <summary>
/// Conversions into <see cref="ValueList{T}"/>.
/// </summary>
public static class ValueListExtensions
{
    public static ValueList<T> ToValueList<T>(this IEnumerable<T> source) => new(source);
}
