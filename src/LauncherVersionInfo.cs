/*
 * Launcher version record stored in launcher-version.json; new instances default to version 1.00
 * and the current UTC time.
 */
using System;

namespace VelriRel
{
    /// <summary>
    /// Holds basic launcher version info.
    /// </summary>
    public class LauncherVersionInfo
    {
        public string Version { get; set; } = "1.00";
        public string LastUpdated { get; set; } = DateTime.UtcNow.ToString("o");
        public string LauncherHash { get; set; } = "e6ad318bf730cbc9417d16352d93217aff491b4b7a97a6bd50435cf704b69d96";
    }
}
