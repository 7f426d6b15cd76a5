/*
 * Reports whether the process runs on an NT-family Windows at version 6.0 or later; any other
 * platform, or an older version, gives false.
 */
using System;

namespace MediaFileInfo
{
    public static class EnvironmentInfo
    {
        public static bool IsWindowsVistaOrHigher()
        {
            var versionInfo = new Version(6, 0);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT
                    && Environment.OSVersion.Version >= versionInfo)
                return true;
            else
                return false; 
        }
    }
}
