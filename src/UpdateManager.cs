/*
 * Keeps a local game installation in step with an update server. CheckForUpdatesAsync drives the
 * flow: it compares the server version with version.json in the install folder, and only when they
 * differ fetches the file manifest, hashes local files to find missing or changed ones, downloads
 * those, and rewrites version.json. UpdatesNeededAsync does only the version comparison, and
 * SaveInitialVersionAsync records the server version without touching files. Progress goes through
 * ReportProgress on one shared scale: 0–10 for the version check, 30–60 for the file check and
 * 60–100 for downloads. Every request goes through one HttpClient, and every local path is built
 * from the install path fixed at construction.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows;

namespace VelriRel
{
    public class UpdateManager
    {
        /// <summary>
        /// Server root with all trailing slashes removed, so endpoint paths that begin with '/' can
        /// be appended directly without doubling the separator.
        /// </summary>
        private readonly string _baseUrl;
        private readonly string _installPath;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Optional sink. Every report null-checks it, so leaving it out only silences progress
        /// messages.
        /// </summary>
        private readonly IProgress<(int progress, string status)> _progress;
        /// <summary>
        /// Its Version string is the only thing compared with the server to decide whether a file
        /// check is needed at all.
        /// </summary>
        private readonly string _versionFilePath;

        public UpdateManager(string updateServerUrl, string installPath, IProgress<(int progress, string status)>? progress = null)
        {
            LauncherUtil.Log("[UpdateManager] Initializing...");

            // Rejected early because every local path, including version.json and the containment
            // check in TryGetInstallFilePath, is built from it.
            if (string.IsNullOrEmpty(installPath))
            {
                throw new ArgumentNullException(nameof(installPath), "Installation path cannot be null or empty");
            }

            _baseUrl = updateServerUrl.TrimEnd('/');
            _installPath = installPath;
            _progress = progress;
            _versionFilePath = Path.Combine(_installPath, "version.json");

            LauncherUtil.Log($"[UpdateManager] Using game installation path: {_installPath}");
            LauncherUtil.Log($"[UpdateManager] Base URL: {_baseUrl}");

            // Responses compressed with gzip or deflate are decoded by the handler, so both the
            // JSON strings and the download streams arrive already decoded.
            var handler = new HttpClientHandler
            {
                UseProxy = false,
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };

            // This one client and handler serve every request this instance makes; the timeout
            // bounds each request.
            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ZalsaLor-Launcher/1.0");
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));

            LauncherUtil.Log("[UpdateManager] HTTP client initialized");

            // Create directory if it doesn't exist
            var directoryName = Path.GetDirectoryName(_versionFilePath);
            // Makes sure the install folder exists, so version.json can be written even before any
            // game file has been downloaded.
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                LauncherUtil.Log($"[UpdateManager] Creating directory: {directoryName}");
                Directory.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        /// Sends a HEAD request and returns true only for a 2xx status. Any exception, such as a
        /// network failure, a timeout or a malformed URL, is logged and turned into false instead
        /// of being passed on. UpdateFilesAsync uses this as a check before each GET.
        /// </summary>
        private async Task<bool> VerifyUrlAccessibleAsync(string url)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                using var response = await _httpClient.SendAsync(request);
                
                LauncherUtil.Log($"[UpdateManager] HEAD request to {url} returned {response.StatusCode}");
                
                // Response headers are logged only when the status is not a success, to help show
                // why the server refused the request.
                if (!response.IsSuccessStatusCode)
                {
                    LauncherUtil.Log("[UpdateManager] Response headers:");
                    foreach (var header in response.Headers)
                    {
                        LauncherUtil.Log($"  {header.Key}: {string.Join(", ", header.Value)}");
                    }
                }
                
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error accessing URL {url}: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when the body is empty or deserializes to null. HTTP error statuses and
        /// malformed JSON are logged and rethrown, so callers must handle both the null case and
        /// the exception case.
        /// </summary>
        private async Task<VersionInfo?> GetServerVersionAsync()
        {
            try
            {
                var versionUrl = _baseUrl + "/api/updates/version";
                LauncherUtil.Log($"[UpdateManager] Checking version at: {versionUrl}");

                using var response = await _httpClient.GetAsync(versionUrl);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                LauncherUtil.Log($"[UpdateManager] Server response: {content}");

                if (string.IsNullOrEmpty(content))
                {
                    LauncherUtil.Log("[UpdateManager] Server returned empty response");
                    return null;
                }

                // Case-insensitive matching lets the server send property names in any casing, for
                // example "version" or "Version".
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var result = JsonSerializer.Deserialize<VersionInfo>(content, options);
                
                if (result != null)
                {
                    return result;
                }
                
                LauncherUtil.Log("[UpdateManager] Failed to parse server response as VersionInfo");
                return null;
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error checking server version: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Never returns null and never throws. A missing, unreadable or unparsable version.json
        /// gives version "0.0.0", which differs from any server version except "0.0.0" itself, so
        /// it forces a full file check.
        /// </summary>
        private async Task<VersionInfo?> GetLocalVersionAsync()
        {
            try
            {
                if (File.Exists(_versionFilePath))
                {
                    var json = await File.ReadAllTextAsync(_versionFilePath);
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var result = JsonSerializer.Deserialize<VersionInfo>(json, options);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error reading local version: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
            }

            // Return a default version if we couldn't read the local version
            return new VersionInfo { Version = "0.0.0" };
        }

        /// <summary>
        /// Overwrites version.json with indented camelCase JSON. GetLocalVersionAsync reads these
        /// names back because it matches names without regard to case. Errors are logged and
        /// rethrown, so callers know the version was not recorded.
        /// </summary>
        private async Task SaveVersionFileAsync(VersionInfo versionInfo)
        {
            try
            {
                var directoryName = Path.GetDirectoryName(_versionFilePath);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                var json = JsonSerializer.Serialize(versionInfo, options);
                await File.WriteAllTextAsync(_versionFilePath, json);

                LauncherUtil.Log($"[UpdateManager] Version file saved to {_versionFilePath}");
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error saving version file: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Writes the server's current version locally without comparing or downloading any files.
        /// A later CheckForUpdatesAsync will then find the versions equal and skip the file check.
        /// A null server version is turned into an exception, which is logged and rethrown.
        /// </summary>
        public async Task SaveInitialVersionAsync()
        {
            try
            {
                LauncherUtil.Log("[UpdateManager] Saving initial version information...");
                
                var serverVersion = await GetServerVersionAsync();
                if (serverVersion == null)
                {
                    throw new Exception("Failed to get server version information");
                }
                
                await SaveVersionFileAsync(serverVersion);
                LauncherUtil.Log($"[UpdateManager] Initial version saved: {serverVersion.Version}");
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error saving initial version: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Returns the manifest entries whose local file is missing, lies outside the install
        /// folder, or has a lowercase hex SHA-256 different from the entry's Hash. Entries are
        /// gathered from parallel workers into a ConcurrentBag, so the returned order need not
        /// match the manifest order.
        /// </summary>
        private async Task<List<FileUpdateInfo>> CompareWithLocalFilesAsync(List<FileUpdateInfo> serverManifest)
        {
            // ConcurrentBag and Interlocked are required because the lambda below runs on several
            // threads at once.
            var filesToUpdate = new ConcurrentBag<FileUpdateInfo>();
            var filesChecked = 0;
            var totalFiles = serverManifest.Count;

            try
            {
                LauncherUtil.Log($"[UpdateManager] Comparing {totalFiles} server files with local files...");
                ReportProgress(30, $"Checking files (0/{totalFiles})...");

                // Process files in batches to reduce contention and improve UI responsiveness
                var batchSize = 10;
                // Splits the manifest into groups of ten by index. For example, 23 entries give
                // groups for indexes 0–9, 10–19 and 20–22. Each group is fully hashed before the
                // next one starts.
                var batches = serverManifest.Select((item, index) => new { item, index })
                                          .GroupBy(x => x.index / batchSize)
                                          .Select(g => g.Select(x => x.item).ToList())
                                          .ToList();

                foreach (var batch in batches)
                {
                    await Task.Run(async () =>
                    {
                        // Inside a group, files are hashed in parallel, up to one per processor.
                        // Task.Run moves this work off the calling thread.
                        await Parallel.ForEachAsync(batch,
                            new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                            async (fileInfo, token) =>
                            {
                                var isInInstallPath = TryGetInstallFilePath(fileInfo.RelativePath, out var fullPath);
                                // An entry that escapes the install folder is marked for update
                                // here. UpdateFilesAsync later rejects it with an exception, so it
                                // is reported as a failed file rather than silently skipped.
                                var needsUpdate = !isInInstallPath || !File.Exists(fullPath);

                                if (!needsUpdate)
                                {
                                    var localHash = await CalculateFileHashAsync(fullPath);
                                    // The comparison is ordinal and case-sensitive. A manifest
                                    // hash written in uppercase therefore never equals the
                                    // lowercase string from CalculateFileHashAsync, and that file
                                    // is downloaded again.
                                    needsUpdate = localHash != fileInfo.Hash;
                                }

                                if (needsUpdate)
                                {
                                    filesToUpdate.Add(fileInfo);
                                }

                                var count = Interlocked.Increment(ref filesChecked);

                                // Extra progress update every 10 files or for the first/last file
                                if (count % 10 == 0 || count == 1 || count == totalFiles)
                                {
                                    // Maps the count into the range 30–60. With 200 files, the
                                    // 100th file reports 30 + 100*30/200 = 45. This code runs only
                                    // for a non-empty manifest, so totalFiles is at least 1 here.
                                    ReportProgress(
                                        30 + (count * 30 / totalFiles),
                                        $"Checking files - {count}/{totalFiles}"
                                    );
                                }

                                ReportProgress(
                                    30 + (count * 30 / totalFiles),
                                    $"Checking files ({count}/{totalFiles})..."
                                );
                            });
                    });

                    // Small delay between batches to keep UI responsive
                    await Task.Delay(10);
                }

                // The file-check phase ends exactly at 60, where UpdateFilesAsync starts its own
                // range.
                ReportProgress(60, $"File check complete. Found {filesToUpdate.Count} files to update.");
                LauncherUtil.Log($"[UpdateManager] Found {filesToUpdate.Count} files to update");
                
                // Return the files to update as a list
                return filesToUpdate.ToList();
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error comparing files: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Downloads each entry over its local file, five at a time. Failures are collected per
        /// file instead of stopping at the first one. After all groups finish, any failures are
        /// raised as one AggregateException, so CheckForUpdatesAsync does not go on to write
        /// version.json.
        /// </summary>
        private async Task UpdateFilesAsync(List<FileUpdateInfo> filesToUpdate)
        {
            var filesUpdated = 0;
            var totalFiles = filesToUpdate.Count;
            // Gathers failures from tasks running at the same time. A failed file still increments
            // filesUpdated, so the progress counts later on still include it.
            var failedFiles = new ConcurrentBag<(string File, Exception Error)>();

            try
            {
                if (filesToUpdate == null || !filesToUpdate.Any())
                {
                    LauncherUtil.Log("[UpdateManager] No files to update");
                    ReportProgress(100, "No files need updating.");
                    return;
                }

                LauncherUtil.Log($"[UpdateManager] Starting to update {totalFiles} files");
                ReportProgress(60, $"Starting to update {totalFiles} files...");

                // Process files in smaller batches to avoid overwhelming the CPU
                var batchSize = 5; // Smaller batch size for better stability
                // Same grouping by index as the file check, with groups of five. For example, 12
                // files give groups of 5, 5 and 2.
                var batches = filesToUpdate.Select((item, index) => new { item, index })
                                        .GroupBy(x => x.index / batchSize)
                                        .Select(g => g.Select(x => x.item).ToList())
                                        .ToList();

                foreach (var batch in batches)
                {
                    // Each lambda catches its own exceptions, so Task.WhenAll waits for the whole
                    // group and does not fail because of a single file.
                    await Task.WhenAll(batch.Select(async fileInfo =>
                    {
                        try
                        {
                            if (fileInfo == null)
                            {
                                throw new ArgumentNullException(nameof(fileInfo));
                            }
                        
                            if (string.IsNullOrEmpty(fileInfo.RelativePath))
                            {
                                throw new ArgumentException("RelativePath is null or empty");
                            }
                        
                            if (string.IsNullOrEmpty(fileInfo.DownloadUrl))
                            {
                                throw new ArgumentException($"DownloadUrl is null or empty for file: {fileInfo.RelativePath}");
                            }
                        
                            // Shows the file about to be downloaded. The number shown is the files
                            // finished so far plus one.
                            ReportProgress(60 + (filesUpdated * 40 / totalFiles), 
                                $"Updating file ({filesUpdated + 1}/{totalFiles}): {Path.GetFileName(fileInfo.RelativePath)}");

                            // Rejects entries such as "..\x" that resolve outside the install
                            // folder. The exception is caught below and recorded as a failure for
                            // this file only.
                            if (!TryGetInstallFilePath(fileInfo.RelativePath, out var localPath))
                            {
                                throw new ArgumentException($"RelativePath resolves outside the installation folder: {fileInfo.RelativePath}");
                            }
                            
                            // Create directory if it doesn't exist
                            var directoryName = Path.GetDirectoryName(localPath);
                            if (!string.IsNullOrEmpty(directoryName))
                            {
                                // CreateDirectory does nothing when the folder already exists, so
                                // no separate existence check is needed here.
                                Directory.CreateDirectory(directoryName);
                            }

                            LauncherUtil.Log($"[UpdateManager] Downloading {fileInfo.RelativePath} from {fileInfo.DownloadUrl}");
                            
                            // Verify the URL is accessible before attempting to download
                            if (!await VerifyUrlAccessibleAsync(fileInfo.DownloadUrl))
                            {
                                throw new Exception($"File not accessible at URL: {fileInfo.DownloadUrl}");
                            }
                            
                            await DownloadFileAsync(fileInfo.DownloadUrl, localPath);

                            var currentCount = Interlocked.Increment(ref filesUpdated);
                            // Maps finished files into the range 60–100. For example, with 40
                            // files the 10th completion reports 60 + 10*40/40 = 70.
                            var progress = 60 + (currentCount * 40 / totalFiles);
                            ReportProgress(progress, $"Updating files - {currentCount}/{totalFiles}");

                            // Only update progress every 5 files or for the first/last file
                            if (currentCount % 5 == 0 || currentCount == 1 || currentCount == totalFiles)
                            {
                                // Truncate long file names
                                var displayName = Path.GetFileName(fileInfo.RelativePath);
                                // Example: a 35-character name becomes its first 27 characters
                                // plus "...", which is exactly 30 characters.
                                if (displayName.Length > 30)
                                {
                                    displayName = displayName.Substring(0, 27) + "...";
                                }
                                ReportProgress(progress, $"Updating files - {currentCount}/{totalFiles} - {displayName}");
                            }
                        }
                        catch (Exception ex)
                        {
                            LauncherUtil.Log($"[UpdateManager] Error updating file {fileInfo?.RelativePath ?? "unknown"}: {ex.Message}");
                            failedFiles.Add((fileInfo?.RelativePath ?? "unknown", ex));
                            
                            // Continue with next file
                            Interlocked.Increment(ref filesUpdated);
                        }
                    }));
                    
                    // Small delay between batches to keep UI responsive
                    await Task.Delay(10);
                }

                // Any single failure makes the whole update fail, even if every other file
                // downloaded.
                if (failedFiles.Any())
                {
                    var errorMessage = $"Failed to update {failedFiles.Count} files. Check log for details.";
                    ReportProgress(100, errorMessage);
                    LauncherUtil.Log($"[UpdateManager] {errorMessage}");
                    
                    // Include the first few errors in the exception message
                    var errorDetails = "Failed to update the following files:\n" + 
                        string.Join("\n", failedFiles.Take(5).Select(f => $"{f.File}: {f.Error.Message}"));
                    
                    if (failedFiles.Count > 5)
                    {
                        errorDetails += $"\nAnd {failedFiles.Count - 5} more files...";
                    }
                    
                    // The inner exceptions are the individual file errors. The outer catch below
                    // logs this exception and rethrows it unchanged.
                    throw new AggregateException(errorDetails, failedFiles.Select(f => f.Error));
                }
                else
                {
                    ReportProgress(100, $"Successfully updated {filesUpdated} files.");
                    LauncherUtil.Log($"[UpdateManager] Successfully updated {filesUpdated} files");
                }
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error updating files: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Streams the response body straight into localPath and replaces any existing file. Memory
        /// use stays at one 80 KB buffer whatever the file size. The downloaded bytes are not
        /// hashed here; only the HTTP status decides success. Errors are logged and rethrown so
        /// that UpdateFilesAsync records the file as failed.
        /// </summary>
        private async Task DownloadFileAsync(string downloadUrl, string localPath)
        {
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentNullException(nameof(downloadUrl));
            }
            
            if (string.IsNullOrEmpty(localPath))
            {
                throw new ArgumentNullException(nameof(localPath));
            }
            
            try
            {
                var fileName = Path.GetFileName(localPath);
                LauncherUtil.Log($"[UpdateManager] Downloading {fileName} from {downloadUrl}");
                
                // Use a streaming approach to avoid loading the entire file into memory
                using var response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                
                // Create the directory if it doesn't exist
                var directoryName = Path.GetDirectoryName(localPath);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                
                // Get file size for progress reporting
                var totalBytes = response.Content.Headers.ContentLength ?? -1;
                // When Content-Length is missing the value is -1, which turns the progress logging
                // off.
                var reportProgress = totalBytes > 100 * 1024; // Only report progress for files > 100KB
                
                // FileMode.Create truncates any existing file. If another process already has the
                // file open, opening fails and the exception is rethrown.
                using var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
                using var downloadStream = await response.Content.ReadAsStreamAsync();
                
                var buffer = new byte[81920];
                var bytesRead = 0L;
                var read = 0;
                var lastReportedPercentage = 0;
                
                while ((read = await downloadStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, read);
                    bytesRead += read;
                    
                    // Report progress for large files (optional)
                    if (reportProgress && totalBytes > 0)
                    {
                        // bytesRead is a long, so multiplying by 100 cannot overflow for large
                        // files. Example: a 1,000,000-byte file after 250,000 bytes gives 25%.
                        // That is logged because it is at least 0 + 10, and the next log needs at
                        // least 35%.
                        var percentage = (int)((bytesRead * 100) / totalBytes);
                        if (percentage >= lastReportedPercentage + 10) // Report every 10%
                        {
                            lastReportedPercentage = percentage;
                            LauncherUtil.Log($"[UpdateManager] Download progress for {fileName}: {percentage}%");
                        }
                    }
                }
                
                LauncherUtil.Log($"[UpdateManager] Successfully downloaded {fileName} ({bytesRead} bytes)");
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error downloading file from {downloadUrl}: {ex.Message}");
                LauncherUtil.Log($"[UpdateManager] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Resolves relativePath against the full install path and returns true only when the
        /// result lies below that folder; fullPath is set in both cases. Example: with install
        /// folder C:\Game, "data\a.pak" gives C:\Game\data\a.pak and true, while "..\x" gives C:\x
        /// and false. A rooted relativePath replaces the base in Path.Combine and passes only if it
        /// points inside the folder.
        /// </summary>
        private bool TryGetInstallFilePath(string relativePath, out string fullPath)
        {
            var basePath = Path.GetFullPath(_installPath);
            fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // The added separator stops a sibling folder such as C:\Game2 from matching the prefix
            // C:\Game. The comparison ignores case.
            var prefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the SHA-256 as 64 lowercase hex characters with no dashes, the form the manifest
        /// Hash must use to match. FileShare.Read lets other readers keep the file open during
        /// hashing.
        /// </summary>
        private async Task<string> CalculateFileHashAsync(string filePath)
        {
            using var sha256 = SHA256.Create();
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var hash = await sha256.ComputeHashAsync(stream);
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// When a WPF application exists, the report runs synchronously on its dispatcher at Send
        /// priority, so the IProgress handler can touch UI controls. Otherwise it runs on the
        /// current thread. Invoke blocks, so worker threads wait until the UI thread has handled
        /// each report.
        /// </summary>
        private void ReportProgress(int progress, string status)
        {
            // Make sure we're on the UI thread when reporting progress
            if (Application.Current?.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _progress?.Report((progress, status));
                    LauncherUtil.Log($"[UpdateManager] Progress: {progress}% - {status}");
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                _progress?.Report((progress, status));
                LauncherUtil.Log($"[UpdateManager] Progress: {progress}% - {status}");
            }
        }

        /// <summary>
        /// Compares version strings only and never checks files. Any difference counts as needing
        /// an update, even if the server version is lower. A null server version gives false, while
        /// network and parse errors are rethrown.
        /// </summary>
        public async Task<bool> UpdatesNeededAsync()
        {
            try
            {
                LauncherUtil.Log("[UpdateManager] Checking for updates...");
                ReportProgress(0, "Checking version...");

                var serverVersion = await GetServerVersionAsync();
                if (serverVersion == null)
                {
                    LauncherUtil.Log("[UpdateManager] Could not retrieve server version");
                    return false;
                }

                var localVersion = await GetLocalVersionAsync();
                // Plain string comparison, so for example "1.10" and "1.9" are simply different
                // values.
                return localVersion.Version != serverVersion.Version;
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error checking for updates: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Must run inside a WPF application because it calls Application.Current.Dispatcher
        /// without a null check. Once the versions differ, version.json is rewritten only after
        /// every needed file has downloaded. Any failure resets progress to 0 with the error
        /// message and rethrows.
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            try
            {
                LauncherUtil.Log("[UpdateManager] Checking for updates...");
                Application.Current.Dispatcher.Invoke(() => _progress?.Report((0, "Checking for updates...")));

                var serverVersion = await GetServerVersionAsync();
                if (serverVersion == null)
                {
                    LauncherUtil.Log("[UpdateManager] Could not retrieve server version");
                    await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(100, "Could not retrieve server version."));
                    return;
                }

                var localVersion = await GetLocalVersionAsync();
                // When the versions are equal, no files are hashed or downloaded.
                if (localVersion.Version == serverVersion.Version)
                {
                    LauncherUtil.Log("[UpdateManager] Game is up to date");
                    await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(100, "Game is up to date."));
                    return;
                }

                // Updates are needed - check files
                LauncherUtil.Log($"[UpdateManager] Updates available. Local version: {localVersion.Version}, Server version: {serverVersion.Version}");
                await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(10, "Updates available, checking files..."));

                var serverManifest = await GetServerManifestAsync();
                // With no manifest it returns without writing version.json, so the next run
                // compares versions and checks again.
                if (serverManifest == null || !serverManifest.Any())
                {
                    LauncherUtil.Log("[UpdateManager] No file manifest available from server");
                    await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(100, "No file updates available."));
                    return;
                }

                // Log the first few files in the manifest
                LauncherUtil.Log($"[UpdateManager] Found {serverManifest.Count} files in manifest");
                foreach (var file in serverManifest.Take(5))
                {
                    LauncherUtil.Log($"[UpdateManager] Sample manifest file: {file.RelativePath}, Hash: {file.Hash}, URL: {file.DownloadUrl}");
                }

                // Compare files and get list of files that need updating
                var filesToUpdate = await CompareWithLocalFilesAsync(serverManifest);
                
                // All local files already match, so only the version is recorded, and the next run
                // skips the file check.
                if (!filesToUpdate.Any())
                {
                    LauncherUtil.Log("[UpdateManager] No files need updating");
                    await SaveVersionFileAsync(serverVersion);
                    await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(100, "Version updated."));
                    return;
                }

                // Update files
                await UpdateFilesAsync(filesToUpdate);
                
                // Update version file
                await SaveVersionFileAsync(serverVersion);
                // Reached only when UpdateFilesAsync and the version write above both finished.
                // Any file failure throws before this point and leaves the old version.json, so
                // the next run checks files again.
                await Application.Current.Dispatcher.InvokeAsync(() => ReportProgress(100, "Update completed successfully."));
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error checking for updates: {ex.Message}");
                Application.Current.Dispatcher.Invoke(() => _progress?.Report((0, $"Update failed: {ex.Message}")));
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list when the body is empty or is the JSON literal null. HTTP errors
        /// and malformed JSON are logged and rethrown. Entries without a DownloadUrl get one built
        /// under "/GameFiles/" from their relative path.
        /// </summary>
        private async Task<List<FileUpdateInfo>?> GetServerManifestAsync()
        {
            try
            {
                var manifestUrl = _baseUrl + "/api/updates/manifest";
                LauncherUtil.Log($"[UpdateManager] Getting file manifest from: {manifestUrl}");

                using var response = await _httpClient.GetAsync(manifestUrl);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                
                if (string.IsNullOrEmpty(content))
                {
                    LauncherUtil.Log("[UpdateManager] File manifest is empty");
                    return new List<FileUpdateInfo>();
                }

                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var manifest = JsonSerializer.Deserialize<List<FileUpdateInfo>>(content, options);

                // Ensure all files have a download URL
                if (manifest != null)
                {
                    foreach (var file in manifest)
                    {
                        // Example: RelativePath "data\my file.pak" becomes the base URL plus
                        // "/GameFiles/data/my%20file.pak".
                        if (string.IsNullOrEmpty(file.DownloadUrl))
                        {
                            // Each path segment is escaped on its own and joined with '/', whichever
                            // separator the manifest uses.
                            file.DownloadUrl = _baseUrl + "/GameFiles/" +
                                string.Join("/", file.RelativePath.Split('/', '\\').Select(Uri.EscapeDataString));
                        }
                    }
                }

                return manifest ?? new List<FileUpdateInfo>();
            }
            catch (Exception ex)
            {
                LauncherUtil.Log($"[UpdateManager] Error getting server manifest: {ex.Message}");
                throw;
            }
        }
    }
}
