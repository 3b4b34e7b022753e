using System;
using Microsoft.Win32;

namespace BrideMex.Messaging
{
    /// <summary>The launch parameters of the ScreenConnect client installed on this PC.</summary>
    public class ScreenConnectParams
    {
        /// <summary>The client's session id on its ScreenConnect server (its "s" parameter).</summary>
        public string Uuid { get; set; }
    }

    /// <summary>
    /// The ScreenConnect remote-support client installs a Windows service named
    /// "ScreenConnect Client (…)" whose command line ends in its launch parameters as a query string
    /// ("?e=Access&amp;y=Guest&amp;h=…&amp;p=…&amp;s=&lt;session id&gt;&amp;k=…"). Those parameters are read from the
    /// service's registry entry.
    /// </summary>
    public static class ScreenConnect
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private const string ServicePrefix = "ScreenConnect Client";
        private const string SessionParam = "s";

        /// <summary>
        /// The parameters of the first installed ScreenConnect client that has a session id; null when
        /// there is none, and on systems other than Windows.
        /// </summary>
        public static ScreenConnectParams GetParams()
        {
            if (!OperatingSystem.IsWindows()) return null;
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (services == null) return null;
                foreach (string name in services.GetSubKeyNames())
                {
                    if (!name.StartsWith(ServicePrefix, StringComparison.OrdinalIgnoreCase)) continue;
                    using (RegistryKey service = services.OpenSubKey(name))
                    {
                        string imagePath = service == null ? null : service.GetValue("ImagePath") as string;
                        string uuid = GetQueryValue(imagePath, SessionParam);
                        if (!string.IsNullOrEmpty(uuid)) return new ScreenConnectParams { Uuid = uuid };
                    }
                }
            }
            return null;
        }

        /// <summary>The value of the named parameter in the query string of a command line, or null.</summary>
        private static string GetQueryValue(string commandLine, string name)
        {
            if (commandLine == null) return null;
            int start = commandLine.IndexOf('?');
            if (start < 0) return null;
            string query = commandLine.Substring(start + 1).Trim().TrimEnd('"');
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == name)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return null;
        }
    }
}
