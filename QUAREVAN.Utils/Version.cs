/*
 * Compares Environment.OSVersion with one Windows NT major.minor pair: 6.0 for Vista, 6.1 for
 * Windows 7.
 */
using System;

namespace QUAREVAN.Utils
{
    /// <summary>
    /// Tells the Windows release the process runs on.
    /// </summary>
    public static class Version
    {
        public static bool IsVista()
        {
            return Is(6, 0);
        }

        public static bool IsWin7()
        {
            return Is(6, 1);
        }

        private static bool Is(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            // Both parts must match exactly, so version 6.2 makes both methods false.
            return (os.Platform == PlatformID.Win32NT) && (os.Version.Major == major) && (os.Version.Minor == minor);
        }
    }
}
