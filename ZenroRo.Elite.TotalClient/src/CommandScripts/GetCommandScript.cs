/*
 * Builds PowerShell command text by loading a script embedded in this assembly and wrapping it in
 * a script block that is then invoked with parameters. Each public method reads one resource by
 * name suffix, assigns its text to $sb, sets $DebugPreference to "Continue" and calls &$sb with
 * arguments formatted from the method's inputs. String arguments go inside single quotes after
 * passing through cmdlineencode. The methods only return the text and run nothing.
 * GetTimeZoneAsync and SetTimeZoneAsync share one resource and pick the action with -Get or -Set.
 */
using System.Reflection;
using System.Text;

namespace ZenroRo.Elite.TotalClient.CommandScripts
{
    internal static class GetCommandScript
    {
        /// <summary>
        /// Looks the resource up by name suffix, so callers pass only a file name such as
        /// "Ping.ps1".
        /// </summary>
        internal static async Task<string> ReadResourceAsync(string resourceNameSuffix)
        //Reads an embedded powershell scrip or resource
        {
            var assembly = Assembly.GetExecutingAssembly();
            string resourceName;

            try
            {
                // Single throws InvalidOperationException when no resource name ends with the
                // suffix, and also when several do; the catch below handles both cases.
                resourceName = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceNameSuffix)).Single();
            }
            catch (InvalidOperationException ex)
            {
                // The new message lists every manifest resource name, joined by commas, and keeps
                // the original exception as the inner exception.
                throw new ApplicationException($"resourceNameSuffix {resourceNameSuffix} not found in {String.Join(", ", assembly.GetManifestResourceNames())}", ex);
            }

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }
        static string cmdlineencode(string s)//escapes text for a single-quoted argument; " still arrives as `" so that its captures in the cmd argument
        {
            // Null is rejected here, so most callers turn null into an empty string first; the two
            // StartProcess builders pass their paths straight in.
            if (s is null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            var sb = new StringBuilder(s.Length);
            // Each double quote first becomes a backtick followed by the quote, and then each
            // ASCII or typographic single quote is written twice, which PowerShell reads as one
            // literal quote inside a single-quoted string; for example, O'Neil becomes O''Neil.
            foreach (var c in s.Replace("\"", "`\""))
            {
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                {
                    sb.Append(c);
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        public static async Task<string> StartProcessAsync(string processpath, string workingdirectory, string processname, bool force)
        {
            //form the final command line string
            var script = await ReadResourceAsync("StartProcess.ps1");
            // In this verbatim interpolated string, {{ and }} are literal braces, so the script
            // text becomes the body of the $sb block, and "" emits a single quote mark. ${force}
            // prints as $True or $False, which gives PowerShell a boolean.
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -Force ${force} -ProcessPath '{cmdlineencode(processpath)}' -WorkingDirectory '{cmdlineencode(workingdirectory)}' -ProcessName '{cmdlineencode(processname)}';";
            return wrap;
        }
        public static async Task<string> StartProcessNoParentAsync(string processpath, string workingdirectory, string argumentlist, System.Diagnostics.ProcessWindowStyle windowStyle, TimeSpan delaytimeSpan)
        {
            //form the final command line string
            var script = await ReadResourceAsync("StartProcessNoParent.ps1");
            // -ArgumentList is added only for non-blank input. The window style prints as its enum
            // name, such as Hidden, and a 2-second delay prints as -DelayMS 2000.
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb  -ProcessPath '{cmdlineencode(processpath)}' -WorkingDirectory '{cmdlineencode(workingdirectory)}'" + (string.IsNullOrWhiteSpace( argumentlist) ? String.Empty : $@" -ArgumentList '{cmdlineencode(argumentlist)}'")+ $@" -WindowStyle {windowStyle} -DelayMS {delaytimeSpan.TotalMilliseconds} ;";

            return wrap;
        }

        public static async Task<string> GetScreenShotAsync(int? width, int? height, bool fullscreen)
        {
            //form the final command line string
            var script = await ReadResourceAsync("GetScreenShot.ps1");
            // A null width or height is sent as 1, and fullscreen prints as $True or $False.
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -Width {width ?? 1} -Height {height ?? 1} -FullScreen ${fullscreen} ;";
            return wrap;
        }
        public static async Task<string> GetTimeZoneAsync()
        {
            //form the final command line string
            var script = await ReadResourceAsync("GetTimeZone.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -Get;";
            return wrap;
        }
        public static async Task<string> SetTimeZoneAsync(string timeZoneId)
        {
            //form the final command line string
            var script = await ReadResourceAsync("GetTimeZone.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -Set '{cmdlineencode(timeZoneId ?? string.Empty)}';";
            return wrap;
        }
        public static async Task<string> DisplayLocatorAsync(TimeSpan duration, string name)
        {
            var script = await ReadResourceAsync("ShowLocator.ps1");
            // The int cast truncates the duration to whole seconds, so 2.9 seconds is sent as
            // -Duration 2.
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -Duration {(int)duration.TotalSeconds} -Name '{cmdlineencode(name ?? string.Empty)}' ;";
            return wrap;
        }
        public static async Task<string> PingAsync()
        {
            var script = await ReadResourceAsync("Ping.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb ;";
            return wrap;
        }
        public static async Task<string> UpdateTimeAsync(string dateTime)
        {
            var script = await ReadResourceAsync("UpdateTime.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -dateTime '{cmdlineencode(dateTime ?? string.Empty)}';";
            return wrap;
        }
        public static async Task<string> DeleteFolderContentsAsync(string path)
        {
            var script = await ReadResourceAsync("DeleteFolderContents.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb -path '{cmdlineencode(path ?? string.Empty)}';";
            return wrap;
        }
        public static async Task<string> GetNetworkInfoAsync()
        {
            var script = await ReadResourceAsync("GetNetworkInfo.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb ;";
            return wrap;
        }
        public static async Task<string> GetMachineHealthAsync()
        {
            var script = await ReadResourceAsync("GetMachineHealth.ps1");
            var wrap = @$"$sb={{{script}}}
$DebugPreference = ""Continue"";
&$sb ;";
            return wrap;
        }
    }
}
