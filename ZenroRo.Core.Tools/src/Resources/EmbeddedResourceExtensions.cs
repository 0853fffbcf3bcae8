/*
 * Opens the one manifest resource whose name ends with the suffix, so "data.json" matches
 * "App.Resources.data.json". Zero or several matches make Single throw, and that is rethrown as an
 * ApplicationException listing every resource name. The caller disposes the returned stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZenroRo.Core.Tools.Resources;

public static class EmbeddedResourceExtensions
{
    public static Stream GetEmbeddedResourceByNameEndsWith(this Assembly assembly, string resourceNameSuffix, StringComparison stringComparison = StringComparison.Ordinal)
    {
        string resourceName;
        try
        {
            resourceName = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceNameSuffix, stringComparison)).Single();
        }
        catch (InvalidOperationException e)
        {
            throw new ApplicationException("resourceNameSuffix " + resourceNameSuffix + " not found in " + string.Join(", ", assembly.GetManifestResourceNames()), e);
        }
        var stream = assembly.GetManifestResourceStream(resourceName);
        ArgumentNullException.ThrowIfNull(stream);
        return stream;
    }

}
