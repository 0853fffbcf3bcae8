/*
 * Turns any object into a Blazor RenderFragment that shows its type name and then a nested
 * bulleted list of its public properties, read by reflection. RenderDTO adds the heading and
 * passes the object to RenderDTONested, which recurses into complex values and collections.
 * IsEnumerableType and IsComplexType decide, per type, whether a value is printed as text, listed
 * item by item, or expanded as a further list.
 */
using Microsoft.AspNetCore.Components;
using System.Collections;
using System.Reflection;

namespace ZenroRo.FluentUI.Common
{
    public static class DTOBlazorExtensions
    {
        private static RenderFragment RenderDTONested(object dto)
        {
            int seq = 0;
            if (dto != null)
            {
                return builder =>
                {
                    builder.OpenElement(seq++, "ul");
                    var properties = dto.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0); // indexers have no single value to show
                    foreach (var property in properties)
                    {
                        builder.OpenElement(seq++, "li");
                        // The choice uses the declared property type, not the runtime value. A
                        // property typed object that holds a list is in System, so it falls
                        // through to the plain text branch and shows its ToString.
                        if (IsEnumerableType(property.PropertyType))
                        {
                            // Render IEnumerable properties
                            var enumerable = property.GetValue(dto) as IEnumerable;
                            // A null collection value leaves this li empty, without even the
                            // property name.
                            if (enumerable != null)
                            {
                                builder.AddContent(seq++, $"{property.Name} ({property.PropertyType.Name}):");
                                int lineno = 0;
                                builder.OpenElement(seq++, "ul");
                                foreach (var item in enumerable)
                                {
                                    builder.OpenElement(seq++, "li");
                                    if (item != null && IsComplexType(item.GetType()))
                                        builder.AddContent(seq++, RenderDTONested(item));
                                    else
                                        builder.AddContent(seq++, $"[{lineno++}]: {item}");
                                    builder.CloseElement();
                                }
                                builder.CloseElement();
                            }
                        }
                        else
                        {
                            if (IsComplexType(property.PropertyType))
                            {
                                // Render nested complex properties
                                builder.AddContent(seq++, $"{property.Name} ({property.PropertyType.Name}):");
                                // A null nested value reaches the null branch of RenderDTONested
                                // and shows the word null.
                                builder.AddContent(seq++, RenderDTONested(property.GetValue(dto)));
                            }
                            else
                            {
                                builder.AddContent(seq++, $"{property.Name}: {property.GetValue(dto)}");
                            }
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                };
            }
            else
            {
                return builder =>
                {
                    builder.AddContent(0, "null");
                };
            }
        }

        public static RenderFragment RenderDTO(object dto)
        {
            if (dto != null)
            {
                return builder =>
                {
                    builder.OpenElement(0, "div");
                    builder.AddContent(1, dto.GetType().Name);
                    builder.CloseElement();

                    builder.OpenElement(0, "div");
                    builder.AddContent(5, RenderDTONested(dto));
                    builder.CloseElement();
                };
            }
            else
            {
                return builder =>
                {
                    builder.AddContent(0, "null");
                };
            }
        }
        /// <summary>
        /// Matches by simple type name, so string is shown as a scalar rather than as its
        /// characters. Any type implementing non-generic IEnumerable counts, including arrays,
        /// List&lt;T&gt; and dictionaries.
        /// </summary>
        private static bool IsEnumerableType(Type type)
        {
            //Strings are special, tecnically they are IEnumerable<char>
            return type.Name != "String" && type.GetInterface("IEnumerable") != null;
        }

        private static bool IsComplexType(Type type)
        {
            // Types in the System namespace, such as int, DateTime or Guid, print as text.
            // Anything in another namespace, or any collection, is expanded.
            return type.Namespace != "System" || IsEnumerableType(type);
        }
    }
}
