/*
 * Lists an enum's members as option records holding each member's name, value and underlying
 * numeric id.
 */
using System;
using System.Linq;

namespace ZenroRo.Core.Tools.Enums
{
    public static class ExtensionsEnums
    {
        public static OptionEnum<TEnum>[] EnumAsOptions<TEnum>() where TEnum : struct, System.Enum
        {
            // Works only for int-backed enums; any other underlying type fails the type check in
            // the general overload.
            return EnumAsOptions<TEnum, int>().Select(x => new OptionEnum<TEnum>(x.Name, x.Value, x.Id)).ToArray();
        }

        public static OptionEnum<TEnum,U>[] EnumAsOptions<TEnum,U>() where TEnum : struct, System.Enum where U : IConvertible, IComparable
        {
            var enumUnderlyingType = System.Enum.GetUnderlyingType(typeof(TEnum));
            // U must match the underlying type exactly; a byte-backed enum asked for with U = int
            // throws here.
            if (enumUnderlyingType != typeof(U))
            {
                throw new InvalidOperationException($"Underlying type of the enum is not the same as the provided type. {enumUnderlyingType} is not {typeof(U)} ");
            }
            string[] names = System.Enum.GetNames<TEnum>();
            TEnum[] values = System.Enum.GetValues<TEnum>();
            U[] ids = System.Enum.GetValuesAsUnderlyingType<TEnum>().Cast<U>().ToArray();
            // The three arrays are zipped by position, so each record takes the name, value and id
            // found at the same index.
            return names.Zip(values, (name, value) => (name, value))
                        .Zip(ids, (zip1, id) => new OptionEnum<TEnum,U>(zip1.name, zip1.value, id))
                        .ToArray();
        }
    }
}
