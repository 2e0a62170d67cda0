/*
 * Tests SettingsManager persistence inside an isolated config folder. The constructor points
 * XDG_CONFIG_HOME at a fresh temp folder for each test; Dispose restores the old value and deletes
 * the folder. This keeps the tests away from the real user settings.
 */
using System;
using System.IO;
using Xunit;

namespace VelriRel.Tests
{
    public class SettingsManagerTests : IDisposable
    {
        private readonly string _configHome = Path.Combine(Path.GetTempPath(), $"zalsalor_{Guid.NewGuid():N}");
        /// <summary>
        /// Captured before the override; it may be null, and setting a variable to null removes it,
        /// so Dispose restores the missing state too.
        /// </summary>
        private readonly string? _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public SettingsManagerTests()
        {
            // On Linux ApplicationData follows XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            Utilities.SafeDeleteDirectory(_configHome);
        }

        [Fact]
        public void SaveSettings_RemembersCredentialsForTheNextStart()
        {
            var manager = new SettingsManager();
            manager.Settings.RememberCredentials = true;
            manager.Settings.SavedUsername = "player";
            manager.Settings.SavedPassword = "secret";

            manager.SaveSettings();
            // A second manager reads the file written by the first, which proves a round trip
            // through disk.
            var next = new SettingsManager();

            Assert.True(next.Settings.RememberCredentials);
            Assert.Equal("player", next.Settings.SavedUsername);
            Assert.Equal("secret", next.Settings.SavedPassword);
        }

        [Fact]
        public void SettingsFileThatIsNotJson_LoadsDefaults()
        {
            Directory.CreateDirectory(Path.Combine(_configHome, "ZalsaLor"));
            File.WriteAllText(Path.Combine(_configHome, "ZalsaLor", "settings.json"), "not json");

            var manager = new SettingsManager();

            // Content that is not JSON falls back to defaults (false and an empty string) rather
            // than throwing from the constructor.
            Assert.False(manager.Settings.RememberCredentials);
            Assert.Equal(string.Empty, manager.Settings.SavedUsername);
        }
    }
}
