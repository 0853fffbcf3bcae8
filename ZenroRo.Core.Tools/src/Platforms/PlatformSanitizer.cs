/*
 * Lets Windows-style paths be taken apart on Linux and macOS, where System.IO.Path treats a
 * backslash as an ordinary file-name character. On other platforms each method calls the matching
 * Path method unchanged. On Linux and macOS each method first swaps every backslash for a forward
 * slash.
 */
namespace ZenroRo.Core.Tools.Platforms;
using System;
using System.IO;
using System.Runtime.InteropServices;

public static class PlatformSanitizer
{
    public static string? GetDirectoryName(this string? path)
    {
        // Null input returns null here and in the next two methods; GetRelativePath has no such
        // check.
        if (path is null)
        {
            return default;
        }
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return Path.GetDirectoryName(path);
        }
        // Example on Linux: dir\sub\a.txt becomes dir/sub/a.txt, so this returns dir/sub,
        // GetFileName returns a.txt and GetFileNameWithoutExtension returns a.
        return Path.GetDirectoryName(string.Join("/", path.Split(@"\", StringSplitOptions.None)));
    }

    public static string? GetFileNameWithoutExtension(string? path)
    {
        if (path is null)
        {
            return default;
        }
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return Path.GetFileNameWithoutExtension(path);
        }
        return Path.GetFileNameWithoutExtension(string.Join("/", path.Split(@"\", StringSplitOptions.None)));
    }

    public static string? GetFileName(string? path)
    {
        if (path is null)
        {
            return default;
        }
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return Path.GetFileName(path);
        }
        return Path.GetFileName(string.Join("/", path.Split(@"\", StringSplitOptions.None)));
    }

    public static string GetRelativePath(string relativeTo, string path)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return Path.GetRelativePath(relativeTo, path);
        }
        // Both arguments are normalized, so paths written with either separator still compare as
        // the same path.
        return Path.GetRelativePath(string.Join("/", relativeTo.Split(@"\", StringSplitOptions.None)), string.Join("/", path.Split(@"\", StringSplitOptions.None)));
    }
}
