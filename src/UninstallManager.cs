/*
 * Uninstalls the game in order. It deletes a fixed list of machine-wide registry keys and removes
 * a shared PlayOnline folder under Common Program Files. It then writes and starts a batch script
 * and shuts the application down. After a short delay the script deletes the launcher executable
 * and the install directory, then itself. A running executable cannot delete its own file on
 * Windows, so the final deletions are left to the script, which outlives the process. Each step
 * appends a timestamped line to a log file.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows;

namespace VelriRel
{
    public class UninstallManager
    {
        private readonly GameSettings _gameSettings;
        /// <summary>
        /// A relative path, so the log is written to the current working directory.
        /// </summary>
        private const string LOG_PATH = "uninstall_log.txt";

        public UninstallManager(GameSettings gameSettings)
        {
            _gameSettings = gameSettings;
        }

        public void UninstallGame()
        {
            try
            {
                LogOperation("Starting full game uninstallation");

                // Remove registry entries first
                RemoveRegistryEntries();

                // Delete all game files
                DeleteGameFiles();

                // Log completion
                LogOperation("Game uninstallation completed");
                // Registry and common-file removal come first; if either throws, the catch below
                // reports it and the script is never written, so the install directory stays.
                MessageBox.Show("Game has been uninstalled successfully. The launcher will now close.",
                    "Uninstall Complete", MessageBoxButton.OK, MessageBoxImage.Information);

                // Create a cleanup script that will run after we exit
                var cleanup = Path.Combine(Path.GetTempPath(), "cleanup.bat");
                // Percent signs are doubled because cmd expands %name% in batch files; an empty
                // MainModule file name leaves an empty del target.
                var launcherPath = (Process.GetCurrentProcess().MainModule?.FileName ?? "").Replace("%", "%%");
                // A null InstallPath stays null and interpolates as an empty string, so the rd
                // target becomes empty quotes.
                var installPath = _gameSettings.InstallPath?.Replace("%", "%%");
                
                // The two-second timeout gives the launcher time to exit before its file is
                // deleted; %~f0 is the script's own full path, so it deletes itself last.
                File.WriteAllText(cleanup, 
                    $"@echo off\r\n" +
                    // Written as UTF-8, so cmd reads the paths below in that code page.
                    $"chcp 65001 > nul\r\n" +
                    $"timeout /t 2 /nobreak > nul\r\n" +
                    $"del \"{launcherPath}\"\r\n" +
                    $"rd /s /q \"{installPath}\"\r\n" +
                    $"del \"%~f0\"\r\n");

                // Start cleanup script and exit
                Process.Start(new ProcessStartInfo
                {
                    FileName = cleanup,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = true
                });

                // Exit the application
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown but not rethrown, so the launcher keeps running
                // after a failed uninstall.
                LogOperation($"Uninstallation failed: {ex.Message}");
                MessageBox.Show($"Error during uninstallation: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void RemoveRegistryEntries()
        {
            try
            {
                LogOperation("Removing registry entries");

                var keysToDelete = new[]
                {
                    "SOFTWARE\\ZalsaLor",
                    "SOFTWARE\\PlayOnlineUS",
                    "SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}",
                    "SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}",
                    "SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}",
                    "SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}",
                    "SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}",
                    "SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}",
                    "SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}",
                    "SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}",
                    "SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}",
                    "SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}",
                    "SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}",
                    "SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}",
                    "SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}"
                };

                // On a 64-bit OS the 32-bit view is opened, so these paths resolve under the
                // WOW6432Node branch used by 32-bit programs.
                using (var localMachine = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    Environment.Is64BitOperatingSystem ? RegistryView.Registry32 : RegistryView.Default))
                {
                    foreach (var keyPath in keysToDelete)
                    {
                        try
                        {
                            // The false argument makes a missing key a no-op; any other failure is
                            // logged for that key and the loop moves on.
                            localMachine.DeleteSubKeyTree(keyPath, false);
                            LogOperation($"Removed registry key: {keyPath}");
                        }
                        catch (Exception ex)
                        {
                            LogOperation($"Failed to remove registry key {keyPath}: {ex.Message}");
                        }
                    }
                }

                LogOperation("Registry cleanup completed");
            }
            catch (Exception ex)
            {
                LogOperation($"Registry cleanup failed: {ex.Message}");
                // Rethrown so that UninstallGame stops before deleting any files; only failures
                // outside the per-key catch reach here.
                throw;
            }
        }

        private void DeleteGameFiles()
        {
            try
            {
                // With no install directory, the shared common files are left in place as well,
                // because the method returns before reaching them.
                if (string.IsNullOrEmpty(_gameSettings.InstallPath) || 
                    !Directory.Exists(_gameSettings.InstallPath))
                {
                    LogOperation("Installation directory not found");
                    return;
                }

                LogOperation($"Deleting game files from: {_gameSettings.InstallPath}");

                // Only delete common files
                var commonFilesPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    "PlayOnline");
                
                if (Directory.Exists(commonFilesPath))
                {
                    // Recursive delete of the shared folder; the install directory itself is not
                    // touched here and is left to the cleanup script.
                    Directory.Delete(commonFilesPath, true);
                    LogOperation($"Removed common files: {commonFilesPath}");
                }

                LogOperation("Installation directory marked for deletion");
            }
            catch (Exception ex)
            {
                LogOperation($"File deletion failed: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Logging failures are swallowed, so a locked or unwritable log never interrupts the
        /// uninstall.
        /// </summary>
        private void LogOperation(string message)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
                File.AppendAllText(LOG_PATH, logMessage + Environment.NewLine);
            }
            catch
            {
                // Silently handle logging errors
            }
        }
    }
}
