using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace VelriRel
{
    /// <summary>
    /// Checks for launcher updates by comparing the local version with a remote manifest.
    /// If a new version is found, it downloads the updated launcher and replaces the current file.
    /// </summary>
    public class LauncherUpdateChecker
    {
        private readonly string _versionFilePath;
        private readonly string _updateVersionUrl;
        private readonly string _manifestUrl;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// One HttpClient serves the version, manifest and download requests for this checker.
        /// </summary>
        public LauncherUpdateChecker()
        {
            // Path to local version file
            _versionFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher-version.json");

            // Endpoints
            _updateVersionUrl = "https://updates.example/api/updates/launcher-version";
            _manifestUrl = "https://updates.example/api/updates/launcher-manifest";

            // Create HttpClient with default certificate validation
            var handler = new HttpClientHandler();

            _httpClient = new HttpClient(handler);
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ContinuumXI-Launcher/1.0");
        }

        /// <summary>
        /// Checks for launcher updates and updates if a newer version is found.
        /// </summary>
        public async Task CheckForLauncherUpdatesAsync()
        {
            // Any exception ends the check without a message, and the launcher keeps running its
            // current version.
            try
            {
                // Load local version
                var localVersion = await LoadLocalVersionAsync();

                // Try to download remote version
                LauncherVersionInfo remoteVersion = await FetchRemoteVersionAsync();
                if (remoteVersion == null)
                {
                    // Offline or server error - continue with current version
                    return;
                }

                // Only inequality is tested, so a remote version lower than the local one also
                // prompts an update.
                if (localVersion.Version != remoteVersion.Version)
                {
                    var msgResult = MessageBox.Show(
                        $"A new version ({remoteVersion.Version}) of the launcher is available.\n" +
                        "Would you like to update now?",
                        "Update Available",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    if (msgResult == MessageBoxResult.Yes)
                    {
                        // On success this starts the swap script and shuts the application down;
                        // on failure it shows its own error box.
                        await DownloadAndReplaceLauncherAsync();
                    }
                }
            }
            catch (Exception)
            {
                // Fail silently and continue with current version
            }
        }

        /// <summary>
        /// Loads the local version information from file.
        /// </summary>
        private async Task<LauncherVersionInfo> LoadLocalVersionAsync()
        {
            // Never returns null: a missing, unreadable or JSON-null file falls back to a freshly
            // written default.
            try
            {
                if (File.Exists(_versionFilePath))
                {
                    var json = await File.ReadAllTextAsync(_versionFilePath);
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Deserialize returns null for the literal JSON null; that case also rebuilds
                    // the default file.
                    return JsonSerializer.Deserialize<LauncherVersionInfo>(json, options)
                           ?? CreateDefaultVersionFile();
                }
                else
                {
                    return CreateDefaultVersionFile();
                }
            }
            catch (Exception)
            {
                // If reading fails, create default version
                return CreateDefaultVersionFile();
            }
        }

        /// <summary>
        /// Creates a default version file if it doesn't exist
        /// </summary>
        private LauncherVersionInfo CreateDefaultVersionFile()
        {
            // Overwrites any existing version file, including one that failed to parse. If any
            // step throws, nothing is written and a default with the built-in hash is returned.
            try
            {
                var defaultVersion = new LauncherVersionInfo();
                
                // Calculate current launcher hash
                string currentLauncherPath = Process.GetCurrentProcess().MainModule?.FileName ?? "";
                // MainModule can be null, which gives an empty path; the built-in default hash is
                // then kept.
                if (File.Exists(currentLauncherPath))
                {
                    defaultVersion.LauncherHash = CalculateFileHash(currentLauncherPath);
                }

                var json = JsonSerializer.Serialize(defaultVersion, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_versionFilePath, json);
                
                return defaultVersion;
            }
            catch (Exception)
            {
                return new LauncherVersionInfo();
            }
        }

        /// <summary>
        /// Calculates SHA256 hash of a file.
        /// </summary>
        private string CalculateFileHash(string filePath)
        {
            // Returns empty on any I/O error. During an update, an empty result never equals a
            // non-empty manifest hash, so it counts as a mismatch.
            try
            {
                using var sha256 = SHA256.Create();
                using var stream = File.OpenRead(filePath);
                byte[] hashBytes = sha256.ComputeHash(stream);
                // Lowercase hex with the separators removed: bytes 0xAB 0x01 become "ab01", so a
                // SHA-256 gives 64 characters.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fetches the remote launcher version info from the server.
        /// </summary>
        private async Task<LauncherVersionInfo> FetchRemoteVersionAsync()
        {
            // Network errors, non-success status codes and parse failures all return null, and
            // callers treat that as the server being unavailable.
            try
            {
                var response = await _httpClient.GetAsync(_updateVersionUrl);
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                return JsonSerializer.Deserialize<LauncherVersionInfo>(json, options);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the new launcher executable and replaces the current one.
        /// </summary>
        private async Task DownloadAndReplaceLauncherAsync()
        {
            try
            {
                // The version is fetched a second time, and the version written to the new file
                // comes from this response.
                LauncherVersionInfo remoteVersion = await FetchRemoteVersionAsync();
                if (remoteVersion == null)
                {
                    throw new Exception("Could not retrieve version information from server.");
                }

                // Fetch manifest
                var manifestResponse = await _httpClient.GetAsync(_manifestUrl);
                manifestResponse.EnsureSuccessStatusCode();

                string manifestJson = await manifestResponse.Content.ReadAsStringAsync();
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var launcherFiles = JsonSerializer.Deserialize<LauncherFileManifest[]>(manifestJson, options);

                // A null or empty manifest ends the update quietly; the user sees no message.
                if (launcherFiles == null || launcherFiles.Length == 0)
                {
                    return; // No updates available
                }

                // Find the launcher entry
                var launcherEntry = Array.Find(launcherFiles, entry =>
                    entry.RelativePath.EndsWith(Constants.LAUNCHER_EXECUTABLE, StringComparison.OrdinalIgnoreCase));

                // Matched by file-name suffix, ignoring case, and the first match wins. If there
                // is no entry, the method returns without a message.
                if (launcherEntry == null)
                {
                    return; // Launcher not found in manifest
                }

                // Create temp directory for download
                string tempDir = Path.Combine(Path.GetTempPath(), "ContinuumXIUpdate_" + Guid.NewGuid().ToString("N"));
                // A GUID-named folder keeps separate update attempts from sharing files.
                Directory.CreateDirectory(tempDir);

                string tempFilePath = Path.Combine(tempDir, "ContinuumXI-Launcher.new.exe");
                string currentLauncherPath = Process.GetCurrentProcess().MainModule?.FileName ?? "";

                // Without the running executable's path the script has no copy target, so nothing
                // is downloaded.
                if (string.IsNullOrEmpty(currentLauncherPath))
                {
                    return;
                }

                // Download the new launcher
                using (var downloadResponse = await _httpClient.GetAsync(launcherEntry.DownloadUrl, 
                    HttpCompletionOption.ResponseHeadersRead))
                {
                    // ResponseHeadersRead lets the body stream straight to disk instead of being
                    // buffered in memory first.
                    downloadResponse.EnsureSuccessStatusCode();

                    using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var downloadStream = await downloadResponse.Content.ReadAsStreamAsync())
                    {
                        await downloadStream.CopyToAsync(fileStream);
                    }
                }

                // Verify downloaded file hash
                string downloadedHash = CalculateFileHash(tempFilePath);
                // Hashing runs after the write stream is disposed, so every byte is on disk. A
                // manifest entry with no hash is rejected just like a mismatch, and the error box
                // is shown.
                if (string.IsNullOrEmpty(launcherEntry.Hash) || 
                    !string.Equals(downloadedHash, launcherEntry.Hash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Downloaded file hash does not match expected hash.");
                }

                // Update version file content for later replacement
                var updatedVersionInfo = new LauncherVersionInfo
                {
                    Version = remoteVersion.Version,
                    LastUpdated = DateTime.UtcNow.ToString("o"),
                    LauncherHash = downloadedHash
                };

                // Staged beside the new executable; the script copies it over the live version
                // file only after the executable copy succeeds.
                string tempVersionFilePath = Path.Combine(tempDir, "launcher-version.json");
                var versionJson = JsonSerializer.Serialize(updatedVersionInfo, 
                    new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(tempVersionFilePath, versionJson);

                // Create batch script to replace files
                string batchScript = Path.Combine(tempDir, "update_launcher.bat");
                // The 3-second wait gives this process time to exit and release the executable
                // before copy overwrites it. A failed executable copy pauses and exits, leaving
                // the temp folder. A failed version-file copy still starts the new launcher. Every
                // path is quoted, so spaces are allowed. The script is written as UTF-8, and
                // chcp 65001 makes cmd read the paths in that code page.
                string batchContent = $@"@echo off
chcp 65001 > nul
echo Waiting for launcher to close...
timeout /t 3 /nobreak > nul
echo Updating launcher...
copy /y ""{tempFilePath}"" ""{currentLauncherPath}""
if errorlevel 1 (
    echo Failed to copy new launcher.
    pause
    exit /b 1
)
echo Updating version file...
copy /y ""{tempVersionFilePath}"" ""{_versionFilePath}""
if errorlevel 1 (
    echo Failed to update version file, but launcher was updated.
)
echo Update complete. Starting new launcher...
start """" ""{currentLauncherPath}""
echo Cleaning up...
rmdir /s /q ""{tempDir}""
del ""%~f0""
";

                await File.WriteAllTextAsync(batchScript, batchContent);

                // Run the batch script and shut down the current app
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = batchScript,
                    UseShellExecute = true,
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Normal
                };

                // Shutdown has to follow right away, because the script's 3-second wait is the
                // only window this process has to exit before the copy.
                Process.Start(psi);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Only failures inside the download-and-replace flow reach the user here.
                MessageBox.Show($"Failed to update launcher: {ex.Message}",
                                "Update Failed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }
    }
}
