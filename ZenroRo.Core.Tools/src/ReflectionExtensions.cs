/*
 * Reads public property names and attributes of T through reflection. An unknown name, matched
 * case-sensitively, throws ArgumentException instead of returning an empty sequence.
 */
namespace ZenroRo.Core.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class ReflectionExtensions {
    public static IEnumerable<string> GetPropertyNames<T>() =>
        typeof(T).GetProperties().Select(prop => prop.Name);

    public static IEnumerable<Attribute> GetPropertyAttributes<T>(string propertyName) {
        var prop = typeof(T).GetProperty(propertyName);

        return prop is not null
            ? prop.GetCustomAttributes()
            : throw new ArgumentException($"Property {propertyName} not found on type {typeof(T).Name}");
    }
}
