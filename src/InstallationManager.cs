/*
 * Tracks whether the game is installed, using one value in the 32-bit view of HKLM, and runs the
 * install sequence. The constructor calls CheckInstallation, so IsInstalled matches the registry
 * from the start. PerformInstallation runs in this order: prerequisites, folders, registry, file
 * download, final cancel check. Progress is mapped onto one scale: 0–20 for prerequisites, 30
 * after registry setup, and 30–100 for downloads. Failures are logged to install_log.txt and
 * rethrown; CleanupIncompleteInstallation undoes the registry entries and the folder. The methods
 * share _isInstalled, _isInstalling, _gameSettings.InstallPath and the cancellation source.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace VelriRel
{
    /// <summary>
    /// Handles detection, installation and cleanup of the game installation.
    /// </summary>
    public class InstallationManager
    {
        private readonly GameSettings _gameSettings;
        private readonly string _defaultInstallPath;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isInstalling;
        private bool _isInstalled;
        private readonly IProgress<double> _progressReporter;
        private readonly Action<string> _statusUpdater;
        /// <summary>
        /// A relative path, so File.AppendAllText resolves it against the process's current
        /// directory, not the install folder.
        /// </summary>
        private const string INSTALL_LOG_PATH = "install_log.txt";
        public const string UPDATE_SERVER_URL = "https://updates.example";

        public InstallationManager(GameSettings gameSettings, IProgress<double> progress, Action<string> statusUpdater)
        {
            _gameSettings = gameSettings;
            _progressReporter = progress;
            _statusUpdater = statusUpdater;
            _defaultInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "ContinuumXI");
            CheckInstallation();
        }

        public bool IsInstalled => _isInstalled;

        public bool IsInstalling => _isInstalling;

        /// <summary>
        /// Checks the registry for an existing installation.
        /// </summary>
        public void CheckInstallation()
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(Constants.REGISTRY_ROOT_KEY))
                {
                    // A missing subkey makes key null, and a missing or non-string value makes the
                    // `as` cast null; either way the game counts as not installed.
                    string installPath = key?.GetValue(Constants.REGISTRY_INSTALL_PATH_VALUE) as string;
                    LogOperation("CheckInstallation", "Checking installation path in registry: " + installPath);
                    // Unlike GetInstallPath, only the presence of the value counts here; the
                    // folder itself is not checked.
                    _isInstalled = !string.IsNullOrEmpty(installPath);
                    if (_isInstalled)
                    {
                        // When nothing is found, the existing InstallPath in settings is left as
                        // it was.
                        _gameSettings.InstallPath = installPath;
                        LogOperation("CheckInstallation", "Installation registry entry found");
                    }
                }
            }
            catch (Exception ex)
            {
                LogOperation("CheckInstallation", "Error checking registry: " + ex.Message);
                // Any registry error, such as denied access, is treated as not installed.
                _isInstalled = false;
            }
        }

        /// <summary>
        /// Returns the installed path from the registry, or the default path.
        /// </summary>
        public string GetInstallPath()
        {
            try
            {
                // The same 32-bit view that CheckInstallation and RegistryManager use.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(Constants.REGISTRY_ROOT_KEY))
                {
                    string installPath = key?.GetValue(Constants.REGISTRY_INSTALL_PATH_VALUE) as string;
                    // A missing or empty value, or a folder that no longer exists, falls through
                    // to the default Program Files path.
                    if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                    {
                        return installPath;
                    }
                }
            }
            catch (Exception ex)
            {
                LogOperation("GetInstallPath", "Error: " + ex.Message);
            }
            return _defaultInstallPath;
        }

        /// <summary>
        /// Installs prerequisites, sets up directories and registry, and downloads the game files.
        /// </summary>
        public async Task PerformInstallation(string installPath, CancellationToken cancellationToken)
        {
            // Set before the try and cleared in finally, so IsInstalling is false again after
            // success, failure or cancellation.
            _isInstalling = true;
            // CancelInstallation cancels this source, as does the caller's token.
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                LogOperation("PerformInstallation", "Starting installation to: " + installPath);

                // Prerequisite progress is scaled by 0.2, so a reported 50 becomes 10 on the
                // overall bar, and 100 becomes 20.
                var prerequisites = new Prerequisites(new Progress<double>(value =>
                {
                    _statusUpdater($"Installing prerequisites ({value:F0}%)");
                    _progressReporter.Report(value * 0.2);
                }));
                await prerequisites.InstallPrerequisitesIfNeeded();

                // Only the root folder is created on a worker thread; the subfolders below are
                // created on the calling thread.
                await Task.Run(() => SafeFileOperations.SafeCreateDirectory(installPath));
                SetupInitialDirectoryStructure(installPath);
                // This writes the registry and sets _isInstalled before any game file is
                // downloaded, which is why cleanup must clear it.
                await SetupRegistry(installPath);
                _progressReporter.Report(30);

                var updateProgress = new Progress<(int, string)>(update =>
                {
                    // Download progress fills the remaining 70 points. For example, an update of
                    // 50 reports 30 + 50 × 0.7 = 65.
                    double progress = 30 + update.Item1 * 0.7;
                    _progressReporter.Report(progress);
                    _statusUpdater(update.Item2);
                });

                var updateManager = new UpdateManager(UPDATE_SERVER_URL, installPath, updateProgress);
                await updateManager.CheckForUpdatesAsync();
                // Runs only after CheckForUpdatesAsync completes without throwing.
                await updateManager.SaveInitialVersionAsync();

                // The token is not passed to any step above and is checked only here, so a cancel
                // request skips this final block and reaches the caller as a cancellation.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                // Repeats what SetupRegistry already set, and is reached only when no cancel was
                // requested.
                _gameSettings.InstallPath = installPath;
                _isInstalled = true;
                _progressReporter.Report(ProgressStages.INSTALLATION_COMPLETE);
                LogOperation("PerformInstallation", "Installation completed successfully");
            }
            catch (OperationCanceledException)
            {
                LogOperation("PerformInstallation", "Installation cancelled by user");
                // Rethrown so the caller sees the cancellation and can run
                // CleanupIncompleteInstallation.
                throw;
            }
            catch (Exception ex)
            {
                LogOperation("PerformInstallation", "Installation failed: " + ex.Message);
                throw;
            }
            finally
            {
                _isInstalling = false;
            }
        }

        private void SetupInitialDirectoryStructure(string installPath)
        {
            // SetupRegistry creates three of these folders again. SafeCreateDirectory is called
            // for each folder, whether or not it already exists.
            string[] directories =
            {
                Path.Combine(installPath, "config", "boot"),
                Path.Combine(installPath, "scripts"),
                Path.Combine(installPath, "SquareEnix", "FINAL FANTASY XI"),
                Path.Combine(installPath, "SquareEnix", "TetraMaster"),
                Path.Combine(installPath, "SquareEnix", "PlayOnlineViewer")
            };

            foreach (string directory in directories)
            {
                SafeFileOperations.SafeCreateDirectory(directory);
            }
        }

        private async Task SetupRegistry(string installPath)
        {
            try
            {
                // The PlayOnline folder is under Common Program Files, outside installPath, so
                // deleting the install folder does not remove it.
                string playOnlinePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "PlayOnline");
                string ffxiPath = Path.Combine(installPath, "SquareEnix", "FINAL FANTASY XI");
                string tetraMasterPath = Path.Combine(installPath, "SquareEnix", "TetraMaster");
                string polViewerPath = Path.Combine(installPath, "SquareEnix", "PlayOnlineViewer");

                SafeFileOperations.SafeCreateDirectory(playOnlinePath);
                SafeFileOperations.SafeCreateDirectory(ffxiPath);
                SafeFileOperations.SafeCreateDirectory(tetraMasterPath);
                SafeFileOperations.SafeCreateDirectory(polViewerPath);

                // RegistryManager receives the root folder plus all four component folders built
                // above.
                new RegistryManager().SetupGameRegistry(installPath, playOnlinePath, ffxiPath, tetraMasterPath, polViewerPath);

                _gameSettings.InstallPath = installPath;
                _isInstalled = true;
                LogOperation("SetupRegistry", "Registry setup completed successfully");
            }
            catch (Exception ex)
            {
                LogOperation("SetupRegistry", "Registry setup failed: " + ex.Message);
                // Rethrowing means PerformInstallation's general catch logs the same failure a
                // second time.
                throw;
            }
        }

        public void CancelInstallation()
        {
            // Does nothing if PerformInstallation has never run, because the source is still null.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Removes a partially installed directory and the registry entries that mark it
        /// installed.
        /// </summary>
        public void CleanupIncompleteInstallation(string installPath)
        {
            try
            {
                // SetupRegistry marked the game installed before its files were downloaded.
                _isInstalled = false;
                // Registry entries are removed before the folder. If this call throws, the folder
                // is not deleted.
                new UninstallManager(_gameSettings).RemoveRegistryEntries();
                if (Directory.Exists(installPath))
                {
                    // Recursive delete of the whole folder. A failure, such as a locked file, is
                    // logged and swallowed.
                    Directory.Delete(installPath, true);
                }
                LogOperation("CleanupIncompleteInstallation", "Cleaned up installation directory: " + installPath);
            }
            catch (Exception ex)
            {
                LogOperation("CleanupIncompleteInstallation", "Cleanup failed: " + ex.Message);
            }
        }

        private void LogOperation(string operation, string message)
        {
            try
            {
                // Uses local time, with seconds precision.
                string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {operation}: {message}";
                // Errors while writing the log are swallowed, so logging can never stop an install
                // step.
                File.AppendAllText(INSTALL_LOG_PATH, logEntry + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
