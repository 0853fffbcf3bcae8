using ZenroRo.Core.Tools.Collections;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// The design model's list with value equality: a <see cref="ValueList{T}"/> that lists and
/// arrays convert into.
/// </summary>
public class ValueListDV2<T> : ValueList<T>
{
    public ValueListDV2()
    {
    }

    public ValueListDV2(IEnumerable<T> collection) : base(collection)
    {
    }

    public static implicit operator ValueListDV2<T>(T[] array) => new(array);

    public static implicit operator ValueListDV2<T>(List<T> list) => new(list);
}
