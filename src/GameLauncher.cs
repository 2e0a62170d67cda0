/*
 * Launches the game by checking that two required files exist under the configured install path,
 * then building a Windows shortcut to Ashita-cli.exe whose arguments carry the config name, a
 * fixed flag and any username and password. The shortcut is made by writing a small VBScript to
 * the temp folder and running it with wscript.exe. The shortcut is then opened through the shell,
 * and a finally block deletes both the script and the shortcut. Each step appends a timestamped
 * line to the launch log, and any failure after verification is shown in a message box and
 * rethrown.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Text;

namespace VelriRel
{
    public class GameLauncher
    {
        /// <summary>
        /// Read at the start of every launch, so a changed InstallPath on this settings object
        /// applies to the next call.
        /// </summary>
        private readonly GameSettings _gameSettings;
        /// <summary>
        /// A relative path, so the log is written to whatever the process working directory is at
        /// each write.
        /// </summary>
        private const string LAUNCH_LOG_PATH = "launch_log.txt";

        public GameLauncher(GameSettings gameSettings)
        {
            _gameSettings = gameSettings;
        }

        /// <summary>
        /// When verification fails, this shows a message and returns without throwing; later
        /// failures are logged, shown and rethrown. The task completes once the shell start
        /// returns, not when the game exits.
        /// </summary>
        public async Task LaunchGame(string username, string password)
        {
            try
            {
                string installPath = _gameSettings.InstallPath;
                LogOperation("LaunchGame", $"Initiating game launch from path: {installPath}");

                // Verify game files first
                if (!VerifyGameFiles(installPath))
                {
                    LogOperation("LaunchGame", "Game file verification failed");
                    MessageBox.Show("Game files appear to be corrupted or missing. Please verify your installation.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Create a shortcut with command line arguments
                string shortcutPath = Path.Combine(installPath, "ZalsaLor.lnk");
                // The script and the shortcut have fixed names, so each launch overwrites the
                // files left by the one before.
                string vbsPath = Path.Combine(Path.GetTempPath(), "CreateShortcut.vbs");

                try
                {
                    // Construct the command line arguments
                    string arguments = $"continuum.ini --hairpin";
                    if (!string.IsNullOrEmpty(username))
                    {
                        // QuoteArgument wraps the value in quotes, so username ab"c becomes
                        // "ab\"c"; the script line for Arguments then doubles every quote again.
                        arguments += $" --username {QuoteArgument(username)}";
                    }
                    if (!string.IsNullOrEmpty(password))
                    {
                        arguments += $" --password {QuoteArgument(password)}";
                    }

                    // Construct the VBScript
                    StringBuilder vbsContent = new StringBuilder();
                    vbsContent.AppendLine($"Set WshShell = CreateObject(\"WScript.Shell\")");
                    // Every value goes into a VBScript string literal, where a quote must be
                    // written as two quotes; a single quote would end the literal early.
                    vbsContent.AppendLine($"Set lnk = WshShell.CreateShortcut(\"{shortcutPath.Replace("\"", "\"\"")}\")");
                    vbsContent.AppendLine($"lnk.TargetPath = \"{Path.Combine(installPath, "Ashita-cli.exe").Replace("\"", "\"\"")}\"");
                    vbsContent.AppendLine($"lnk.Arguments = \"{arguments.Replace("\"", "\"\"")}\"");
                    vbsContent.AppendLine($"lnk.WorkingDirectory = \"{installPath.Replace("\"", "\"\"")}\"");
                    // The ,0 suffix picks the first icon stored in the executable.
                    vbsContent.AppendLine($"lnk.IconLocation = \"{Path.Combine(installPath, "Ashita-cli.exe").Replace("\"", "\"\"")},0\"");
                    vbsContent.AppendLine($"lnk.Description = \"ZalsaLor\"");
                    vbsContent.AppendLine($"lnk.Save");

                    // Write VBS script to temp file
                    LogOperation("LaunchGame", $"Creating shortcut script");
                    File.WriteAllText(vbsPath, vbsContent.ToString());

                    // Execute the VBS script using wscript
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "wscript.exe",
                        Arguments = $"\"{vbsPath}\"",
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    };

                    // If Process.Start returns null, the exit code is not checked, and only the
                    // existence test on the shortcut below decides whether to go on.
                    using (Process process = Process.Start(startInfo))
                    {
                        if (process != null)
                        {
                            await process.WaitForExitAsync();
                            if (process.ExitCode != 0)
                            {
                                // Standard error is read only after the script exits, so its text
                                // can go into the exception message.
                                string error = process.StandardError.ReadToEnd();
                                throw new Exception($"VBScript error: {error}");
                            }
                        }
                    }

                    // Launch the game using the shortcut
                    if (File.Exists(shortcutPath))
                    {
                        LogOperation("LaunchGame", "Launching game through shortcut");
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = shortcutPath,
                            UseShellExecute = true,
                            WorkingDirectory = installPath
                        });
                    }
                    else
                    {
                        // Reached when the script exited with code 0 but no shortcut appeared; the
                        // finally block still removes the temp script.
                        throw new Exception("Failed to create game shortcut.");
                    }
                }
                finally
                {
                    // Clean up the temporary VBS file and the shortcut, which hold the password in
                    // plain text. The shell has read the shortcut once Process.Start returns.
                    if (File.Exists(vbsPath))
                    {
                        File.Delete(vbsPath);
                    }
                    if (File.Exists(shortcutPath))
                    {
                        File.Delete(shortcutPath);
                    }
                }

                // Runs only if the inner block did not throw; it means the shell start returned,
                // not that the game is running.
                LogOperation("LaunchGame", "Game launched successfully");
            }
            catch (Exception ex)
            {
                LogOperation("LaunchGame", $"Launch failed: {ex.Message}");
                MessageBox.Show($"Failed to launch game: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Strips CR and LF so the value stays on one line of the script, then backslash-escapes
        /// quotes. For example, a, newline, b"c becomes "ab\"c". LaunchGame calls this only after
        /// an IsNullOrEmpty check.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string cleaned = value.Replace("\r", string.Empty).Replace("\n", string.Empty);
            return "\"" + cleaned.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Checks only that each file exists, not its content, and stops at the first missing file
        /// after logging its relative name.
        /// </summary>
        private bool VerifyGameFiles(string installPath)
        {
            string[] criticalFiles = new[]
            {
                "Ashita-cli.exe",                     // Ashita launcher
                @"config\boot\continuum.ini",         // Game config
            };

            foreach (string file in criticalFiles)
            {
                string fullPath = Path.Combine(installPath, file);
                if (!File.Exists(fullPath))
                {
                    LogOperation("VerifyGameFiles", $"Missing critical file: {file}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any error while writing the log is swallowed so logging never stops a launch; a
        /// read-only working directory just loses the lines.
        /// </summary>
        private void LogOperation(string operation, string message)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {operation}: {message}";
                File.AppendAllText(LAUNCH_LOG_PATH, logMessage + Environment.NewLine);
            }
            catch
            {
                // Ignore logging errors
            }
        }
    }
}
