/*
 * Keeps a small set of login preferences as indented JSON in a fixed subfolder of the per-user
 * roaming application-data folder. The constructor resolves the file path, sets defaults and then
 * tries to load the file, so Settings can be used as soon as the object exists. Callers change the
 * returned object in place and call SaveSettings to write it back. Load and save both log any I/O
 * or JSON error and swallow it. A missing or corrupt file therefore leaves the defaults in place,
 * and a failed save leaves the file on disk as it was.
 */
using System;
using System.IO;
using System.Text.Json;

namespace VelriRel
{
    public class UserSettings
    {
        public bool RememberCredentials { get; set; }
        public string SavedUsername { get; set; } = string.Empty;
        public string SavedPassword { get; set; } = string.Empty;

        /// <summary>
        /// JsonSerializer uses this public parameterless constructor when loading, so any property
        /// missing from the file keeps the value set here.
        /// </summary>
        public UserSettings()
        {
            RememberCredentials = false;
            SavedUsername = string.Empty;
            SavedPassword = string.Empty;
        }
    }

    public class SettingsManager
    {
        private readonly string _settingsPath;
        private UserSettings _settings;

        public SettingsManager()
        {
            _settingsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ZalsaLor",
                "settings.json"
            );
            // Defaults are set before loading so that _settings is never null, even when the file
            // is absent or cannot be read.
            _settings = new UserSettings();
            LoadSettings();
        }

        /// <summary>
        /// Returns the live instance held in the field, so changes made through it are exactly what
        /// SaveSettings writes.
        /// </summary>
        public UserSettings Settings => _settings;

        private void LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    var json = File.ReadAllText(_settingsPath);
                    // A file whose content is the JSON literal null deserializes to null; the
                    // check below then keeps the defaults.
                    var settings = JsonSerializer.Deserialize<UserSettings>(json);
                    if (settings != null)
                    {
                        _settings = settings;
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherUtil.LogError("Error loading settings", ex);
                LauncherUtil.Log($"[SettingsManager] Error loading settings: {ex.Message}");
            }
        }

        public void SaveSettings()
        {
            try
            {
                var directoryPath = Path.GetDirectoryName(_settingsPath);
                // The directory is usually missing only before the first save; CreateDirectory
                // also builds any missing parent folders.
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                var json = JsonSerializer.Serialize(_settings, new JsonSerializerOptions
                {
                    WriteIndented = true
                });
                File.WriteAllText(_settingsPath, json);
            }
            catch (Exception ex)
            {
                LauncherUtil.LogError("Error saving settings", ex);
                LauncherUtil.Log($"[SettingsManager] Error saving settings: {ex.Message}");
            }
        }
    }
}
