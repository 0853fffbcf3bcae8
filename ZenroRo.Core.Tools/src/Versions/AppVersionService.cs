using ZenroRo.Core.Tools.Abstractions.Versions;
using System;
using System.Reflection;

namespace ZenroRo.Core.Tools.Versions
{
    public class AppVersionService : IAppVersionService
    {
        // The '+' separator followed by an eight character short hash
        const int EightShortHashStringLength = 9;

        AssemblyInformationalVersionAttribute? versionAttribute;
        readonly Assembly assembly;
        public AppVersionService(Assembly assembly)
        {
            this.assembly = assembly;
            versionAttribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        }

        /// <summary>
        /// Keeps the text up to '+' plus eight hash characters: "1.2.3+abcdef0123456789" has '+' at
        /// index 5, so 5 + 9 keeps 14 characters, "1.2.3+abcdef01".
        /// </summary>
        public string GetVersionWithGitHash()
        {
            // Stays empty when the assembly has no informational version.
            string appversion = string.Empty;

            if (versionAttribute != null)
            {
            // With exactly eight hash characters the strict < check takes the fallback, which
            // returns the same text.
            var versionString = versionAttribute.InformationalVersion;

            // Find the position of the '+'
            var plusIndex = versionString.IndexOf('+');

                // Extract the Git hash
                appversion = plusIndex >= 0 && plusIndex + EightShortHashStringLength < versionString.Length
                    ? versionString.Substring(0, plusIndex + EightShortHashStringLength)
                    : versionString; // Fallback if no '+' or insufficient length
            }

            return appversion;
        }

        /// <summary>
        /// Reads the assembly passed to the constructor.
        /// </summary>
        public Version? GetVersion() => assembly.GetName().Version;
    }
}
