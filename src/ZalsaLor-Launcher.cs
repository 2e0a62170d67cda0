/*
 * Supplies shared helpers, fixed names and a version record for a WPF game launcher. Utilities
 * resolves folders under the application base and Program Files, creates or removes directories,
 * shows message boxes and starts external processes. A start failure or a nonzero exit code
 * becomes one exception that names the program. Constants holds registry keys, folder and
 * executable names, user messages and default resolutions. VersionInfo maps to JSON with lowercase
 * property names and never holds an empty version.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VelriRel
{
    public static class Utilities
    {
        public static string GetApplicationFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetDefaultInstallPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ZalsaLor");
        }

        public static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Deletes recursively and swallows every exception, so a locked or missing folder gives
        /// the caller no error to see.
        /// </summary>
        public static void SafeDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
            }
        }

        public static void ShowError(string message, string title = "Error")
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(string message, string title = "Warning")
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInfo(string message, string title = "Information")
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds installPath\config\boot\continuum.ini from literal pieces. The same names exist
        /// as CONFIG_FOLDER, BOOT_FOLDER and DEFAULT_CONFIG_FILENAME in Constants, so a change to
        /// one should be matched in the other.
        /// </summary>
        public static string GetConfigPath(string installPath)
        {
            return Path.Combine(installPath, "config", "boot", "continuum.ini");
        }
        public static async Task RunProcessAsync(string fileName, string arguments, bool requireAdmin = false)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = true,
                    CreateNoWindow = true
                };

                // UseShellExecute is set above because the runas verb only raises an elevation
                // prompt through shell execution.
                if (requireAdmin)
                {
                    startInfo.Verb = "runas";
                }

                // Process.Start can return null, for example when the shell hands the file to an
                // already running process. In that case no exit code is checked and the method
                // completes normally.
                using var process = Process.Start(startInfo);
                if (process != null)
                {
                    await process.WaitForExitAsync();
                    if (process.ExitCode != 0)
                    {
                        // Example: exit code 1 throws here, is caught below and surfaces as
                        // "Failed to run process setup.exe: Process exited with code: 1".
                        throw new Exception($"Process exited with code: {process.ExitCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including a refused elevation prompt, and keeps the
                // original exception as the inner exception.
                throw new Exception($"Failed to run process {Path.GetFileName(fileName)}: {ex.Message}", ex);
            }
        }
    }

    public static class Constants
    {
        public const string REGISTRY_ROOT_KEY = @"SOFTWARE\ZalsaLor";
        public const string REGISTRY_INSTALL_PATH_VALUE = "InstallPath";
        public const string DEFAULT_CONFIG_FILENAME = "continuum.ini";
        public const string CONFIG_FOLDER = "config";
        public const string BOOT_FOLDER = "boot";
        public const string SCRIPTS_FOLDER = "scripts";
        public const string LAUNCHER_EXECUTABLE = "ZalsaLor-Launcher.exe";
        public const string GAME_EXECUTABLE = "Ashita-cli.exe";
        public const string INSTALL_FIRST_MESSAGE = "Please install the game first.";
        public const string INSTALLATION_CANCELLED_MESSAGE = "Installation was cancelled.";
        public const string INSTALLATION_SUCCESS_MESSAGE = "Installation completed successfully!";

        // Resolution defaults
        public const int DEFAULT_GAME_WIDTH = 1920;
        public const int DEFAULT_GAME_HEIGHT = 1080;
        public const int DEFAULT_BACKGROUND_WIDTH = 4096;
        public const int DEFAULT_BACKGROUND_HEIGHT = 4096;
        public const int DEFAULT_MENU_WIDTH = 1920;
        public const int DEFAULT_MENU_HEIGHT = 1080;
    }

    public class VersionInfo
    {
        private string _version = "0.0.0";

        [System.Text.Json.Serialization.JsonPropertyName("version")]
        public string Version
        {
            get => _version;
            // A null or empty value, from JSON or from code, falls back to "0.0.0", so Version is
            // never null or empty.
            set => _version = !string.IsNullOrEmpty(value) ? value : "0.0.0";
        }

        /// <summary>
        /// Defaults to the current UTC time when the object is constructed; a value read from JSON
        /// overwrites it.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("lastUpdated")]
        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

        public override string ToString()
        {
            return $"Version: {Version}, LastUpdated: {LastUpdated}";
        }
    }
}
