/*
 * Gives short texts about the running system for display: platform name, 32 or 64 bits, service
 * pack and version numbers, each read from Environment at every call.
 */
using System;

namespace Quatevia.Pmsi.ISatisfaction.UI
{
    /// <summary>
    /// The operating system's name and version for the system information window, read from
    /// Environment.OSVersion.
    /// </summary>
    public static class OSInfo
    {
        public static int OSMajorVersion { get { return Environment.OSVersion.Version.Major; } }
        public static int OSMinorVersion { get { return Environment.OSVersion.Version.Minor; } }
        /// <summary>
        /// Exposes the Build part of the OS version under this name.
        /// </summary>
        public static int OSRevisionVersion { get { return Environment.OSVersion.Version.Build; } }

        public static string GetOSName()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT: return "Windows NT";
                case PlatformID.Unix: return "Unix";
                case PlatformID.MacOSX: return "Mac OS X";
                // Other platforms fall back to the enum's own name, such as "Win32Windows".
                default: return Environment.OSVersion.Platform.ToString();
            }
        }

        public static string GetOSProductType()
        {
            return Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits";
        }

        public static string GetOSServicePack()
        {
            return Environment.OSVersion.ServicePack;
        }
    }
}
