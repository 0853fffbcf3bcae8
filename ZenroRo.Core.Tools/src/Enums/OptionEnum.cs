/*
 * Records pair an enum member's name and value with an id; the single-parameter form fixes the id
 * to int.
 */
using System;

namespace ZenroRo.Core.Tools.Enums
{
    public record OptionEnum<TEnum>(string Name, TEnum Value, int Id) : OptionEnum<TEnum, int>(Name, Value, Id) where TEnum : struct, Enum;
    public record OptionEnum<TEnum,U>(string Name, TEnum Value, U Id) where TEnum : struct, Enum where U : IConvertible, IComparable;
}
