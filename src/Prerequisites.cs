/*
 * Checks the local machine registry for a fixed list of Visual C++ runtime packages and for
 * DirectX 9.0c, then runs installers for whatever is missing. InstallPrerequisitesIfNeeded drives
 * everything: it creates a temp working folder, sets Required on each runtime entry from the
 * registry check, installs the required runtimes in list order, then DirectX, and finally deletes
 * the folder. Installers come from files next to the application; only DirectX falls back to a
 * download when its bundled file is absent. Every installer is launched elevated through
 * RunInstaller, and all progress goes to the one IProgress<double> given to the constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace VelriRel
{
    public class Prerequisites
    {
        private const string VC_REGISTRY_PATH = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\";
        /// <summary>
        /// Working folder shared by every copy, download and extraction;
        /// InstallPrerequisitesIfNeeded creates it first and deletes it with all its contents at
        /// the end.
        /// </summary>
        private readonly string _tempPath;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Every progress value in the class goes through this sink: runtime install steps, the
        /// download percentage and the fixed DirectX stage values.
        /// </summary>
        private readonly IProgress<double> _progress;
        private const string DIRECTX_REG_PATH = @"SOFTWARE\Microsoft\DirectX";

        /// <summary>
        /// One runtime package: installer file names relative to the application folder, and the
        /// registry key whose presence marks it as installed.
        /// </summary>
        private class VCRedist
        {
            public string Version { get; set; }
            public string X86Path { get; set; }
            public string X64Path { get; set; }
            public string RegistryKey { get; set; }
            /// <summary>
            /// Overwritten for every entry by InstallPrerequisitesIfNeeded before any use, so the
            /// initial values in the list below do not decide what gets installed.
            /// </summary>
            public bool Required { get; set; }
        }

        /// <summary>
        /// List order is install order. Only the 2015-2022 entry is checked by version; the others
        /// count as installed when their uninstall key exists.
        /// </summary>
        private readonly List<VCRedist> _vcRedists = new()
        {
            new VCRedist
            {
                Version = "2005 SP1",
                X86Path = "vcredist_2005_x86.exe",
                X64Path = "vcredist_2005_x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{710f4c1c-cc18-4c49-8cbf-51240c89a1a2}",
                Required = false
            },
            new VCRedist
            {
                Version = "2008 SP1",
                X86Path = "vcredist_2008_x86.exe",
                X64Path = "vcredist_2008_x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{9BE518E6-ECC6-35A9-88E4-87755C07200F}",
                Required = false
            },
            new VCRedist
            {
                Version = "2010 SP1",
                X86Path = "vcredist_2010_x86.exe",
                X64Path = "vcredist_2010_x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}",
                Required = false
            },
            new VCRedist
            {
                Version = "2012 Update 4",
                X86Path = "vcredist_2012_x86.exe",
                X64Path = "vcredist_2012_x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{37B8F9C7-03FB-3253-8781-2517C99D7C00}",
                Required = false
            },
            new VCRedist
            {
                Version = "2013",
                X86Path = "vcredist_2013_x86.exe",
                X64Path = "vcredist_2013_x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{C0C31BCC-56FB-42A7-8086-69396F3DEB8A}",
                Required = false
            },
            new VCRedist
            {
                Version = "2015-2022",
                X86Path = "vc_redist.x86.exe",
                X64Path = "vc_redist.x64.exe",
                RegistryKey = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64",
                Required = true
            }
        };

        /// <summary>
        /// Only sets fields; the temp folder is created later by InstallPrerequisitesIfNeeded, so
        /// the other methods rely on that call having run first.
        /// </summary>
        public Prerequisites(IProgress<double> progress)
        {
            _tempPath = Path.Combine(Path.GetTempPath(), "ContinuumXISetup");
            _httpClient = new HttpClient();
            _progress = progress;
        }

        public async Task InstallPrerequisitesIfNeeded()
        {
            try
            {
                // Create temp directory
                Directory.CreateDirectory(_tempPath);

                // Check existing installations
                foreach (var vcRedist in _vcRedists)
                {
                    // A true registry check sets Required to false, so packages already present
                    // are skipped below; a check that fails counts as not installed.
                    vcRedist.Required = !CheckVCRedistInstalled(vcRedist);
                }

                var directXInstalled = CheckDirectXInstalled();

                // Calculate total installations needed
                var totalInstallations = _vcRedists.Count(x => x.Required) + (directXInstalled ? 0 : 1);
                // Counts finished runtime packages and is passed to InstallVCRedist, so each
                // package fills its own share of the 0-100 range; DirectX is not counted and
                // reports its own fixed values.
                int completedInstallations = 0;

                // Install missing VC++ versions
                foreach (var vcRedist in _vcRedists.Where(x => x.Required))
                {
                    // Awaited one at a time, so two installers never run together; an exception
                    // stops the loop and skips DirectX.
                    await InstallVCRedist(vcRedist, completedInstallations, totalInstallations);
                    completedInstallations++;
                }

                // Install DirectX if needed
                if (!directXInstalled)
                {
                    await InstallDirectX();
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, so callers see a chain such as "Failed to install
                // prerequisites: DirectX installation failed: Failed to run installer DXSETUP.exe:
                // Installer exited with code: 5".
                throw new Exception($"Failed to install prerequisites: {ex.Message}", ex);
            }
            finally
            {
                // Clean up, after a failed installer too
                try
                {
                    // Recursive delete of the working folder; errors such as a locked file are
                    // ignored so they cannot replace an exception already thrown above.
                    Directory.Delete(_tempPath, true);
                }
                catch (Exception)
                {
                }
            }
        }

        private bool CheckVCRedistInstalled(VCRedist vcRedist)
        {
            try
            {
                // Only this entry is compared by version, against the minimum parsed below; every
                // other entry is decided by key presence alone.
                if (vcRedist.Version == "2015-2022")
                {
                    using var key = Registry.LocalMachine.OpenSubKey(vcRedist.RegistryKey);
                    if (key == null) return false;

                    var version = key.GetValue("Version") as string;
                    if (string.IsNullOrEmpty(version)) return false;

                    // Version.Parse throws on a malformed value; the catch below turns that into
                    // false, which makes the package install again.
                    var installedVersion = Version.Parse(version);
                    var requiredVersion = Version.Parse("14.30.30704.0");
                    // Example: a stored 14.29.30133.0 compares lower than the minimum in its
                    // second part, so the method returns false.
                    return installedVersion >= requiredVersion;
                }
                else
                {
                    using var key = Registry.LocalMachine.OpenSubKey(vcRedist.RegistryKey);
                    return key != null;
                }
            }
            catch (Exception)
            {
                // Registry access errors count as not installed, so the result is an extra install
                // attempt rather than a failure.
                return false;
            }
        }

        /// <summary>
        /// Copies the bundled installers into the working folder and runs x86, then x64. A package
        /// with no bundled files runs nothing and raises no error, yet the caller still counts it
        /// as completed.
        /// </summary>
        private async Task InstallVCRedist(VCRedist vcRedist, int completed, int total)
        {
            try
            {
                // Use bundled installers from application directory
                var appPath = AppDomain.CurrentDomain.BaseDirectory;
                var x86SourcePath = Path.Combine(appPath, vcRedist.X86Path);
                var x64SourcePath = Path.Combine(appPath, vcRedist.X64Path);
                var x86DestPath = Path.Combine(_tempPath, vcRedist.X86Path);
                var x64DestPath = Path.Combine(_tempPath, vcRedist.X64Path);

                // Copy the installers to temp directory
                if (File.Exists(x86SourcePath))
                {
                    File.Copy(x86SourcePath, x86DestPath, true);
                }

                // The x64 file is copied and run only on a 64-bit OS; the x86 one is used on both.
                if (Environment.Is64BitOperatingSystem && File.Exists(x64SourcePath))
                {
                    File.Copy(x64SourcePath, x64DestPath, true);
                }

                // Install x86 version
                if (File.Exists(x86DestPath))
                {
                    // Places the x86 step a third of the way into this package's slice. Example:
                    // total 3, completed 1 gives 33.33 + 11 = 44.33, and the x64 step below gives
                    // 55.33.
                    _progress.Report((completed * 100.0 / total) + (33.0 / total));
                    await RunInstaller(x86DestPath, "/quiet /norestart");
                }

                // Install x64 version if on 64-bit OS
                if (Environment.Is64BitOperatingSystem && File.Exists(x64DestPath))
                {
                    _progress.Report((completed * 100.0 / total) + (66.0 / total));
                    await RunInstaller(x64DestPath, "/quiet /norestart");
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the RunInstaller message and stack trace for the
                // caller's wrapper.
                throw;
            }
        }

        /// <summary>
        /// Streams url into fileName under the working folder, returns the full path, and reports
        /// the percentage of bytes received.
        /// </summary>
        private async Task<string> DownloadFile(string url, string fileName)
        {
            var filePath = Path.Combine(_tempPath, fileName);
        
            try
            {
                // ResponseHeadersRead returns once headers arrive, so the body is read in chunks
                // below rather than buffered whole in memory.
                using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();

                // -1 marks an unknown length; the loop then still writes the file but reports no
                // progress.
                var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                // FileMode.Create overwrites any file left under the same name.
                using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                using var downloadStream = await response.Content.ReadAsStreamAsync();

                var buffer = new byte[8192];
                var totalBytesRead = 0L;
                int bytesRead;

                while ((bytesRead = await downloadStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                    totalBytesRead += bytesRead;

                    if (totalBytes != -1)
                    {
                        // Example: 2,048,000 of 4,096,000 bytes read reports 50.
                        var progress = (double)totalBytesRead / totalBytes * 100;
                        _progress.Report(progress);
                    }
                }

                return filePath;
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to download {fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Needs both a non-empty Version value under the DirectX key and the 9.0c subkey; any
        /// missing piece or error returns false, which leads to InstallDirectX.
        /// </summary>
        private bool CheckDirectXInstalled()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(DIRECTX_REG_PATH);
                if (key == null) return false;

                var directXVersion = key.GetValue("Version") as string;
                if (string.IsNullOrEmpty(directXVersion)) return false;

                var directX9Path = @"SOFTWARE\Microsoft\DirectX\Microsoft DirectX 9.0c (4.09.0000.0904)";
                using var dx9Key = Registry.LocalMachine.OpenSubKey(directX9Path);
                return dx9Key != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the DirectX package (bundled copy, otherwise a download), unpacks it into a DirectX
        /// subfolder, runs DXSETUP.exe from there, then removes the subfolder.
        /// </summary>
        private async Task InstallDirectX()
        {
            try
            {
                // First try to use the bundled installer
                var bundledPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directx_Jun2010_redist.exe");
                var installerPath = Path.Combine(_tempPath, "directx_Jun2010_redist.exe");
            
                if (File.Exists(bundledPath))
                {
                    // Copy bundled installer to temp directory
                    File.Copy(bundledPath, installerPath, true);
                }
                else
                {
                    // Fallback to downloading if bundled installer is not found
                    var downloadUrl = "https://download.microsoft.com/download/8/4/A/84A35BF1-DAFE-4AE8-82AF-AD2AE20B6B14/directx_Jun2010_redist.exe";
                    // Returns the same path installerPath already held; the download also reports
                    // its own 0-100 progress before the fixed values below.
                    installerPath = await DownloadFile(downloadUrl, "directx_Jun2010_redist.exe");
                }
            
                // Create extraction directory
                var dxExtractPath = Path.Combine(_tempPath, "DirectX");
                Directory.CreateDirectory(dxExtractPath);
            
                // Extract
                _progress.Report(75);
                // This run only unpacks the package; the setup itself is the DXSETUP.exe it leaves
                // in dxExtractPath.
                await RunInstaller(installerPath, $"/Q /T:\"{dxExtractPath}\"");
            
                // Run the actual DXSETUP from the extracted path
                var dxsetupPath = Path.Combine(dxExtractPath, "DXSETUP.exe");
                if (File.Exists(dxsetupPath))
                {
                    _progress.Report(85);
                    await RunInstaller(dxsetupPath, "/silent");
                    _progress.Report(100);
                }
                else
                {
                    // Raised when unpacking left no DXSETUP.exe; the outer catch wraps it with the
                    // DirectX prefix.
                    throw new FileNotFoundException("DXSETUP.exe not found in extracted files.");
                }
            
                // Cleanup extraction directory
                try { 
                    if (Directory.Exists(dxExtractPath)) 
                    {
                        // A failure here is ignored, since the whole working folder is deleted
                        // later anyway.
                        Directory.Delete(dxExtractPath, true);
                    }
                } catch (Exception) { }
            }
            catch (Exception ex)
            {
                throw new Exception($"DirectX installation failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Starts filePath with arguments, waits for it to exit, and treats a nonzero exit code as
        /// failure.
        /// </summary>
        private async Task RunInstaller(string filePath, string arguments)
        {
            try
            {
                // Verb runas asks Windows to run the installer elevated, and Verb only takes
                // effect when UseShellExecute is true.
                var processInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = arguments,
                    UseShellExecute = true,
                    Verb = "runas",
                    CreateNoWindow = true
                };

                using var process = Process.Start(processInfo);
                // When Process.Start returns null, the method returns without waiting and without
                // an error.
                if (process != null)
                {
                    await process.WaitForExitAsync();
                    if (process.ExitCode != 0)
                    {
                        throw new Exception($"Installer exited with code: {process.ExitCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps both start failures and the exit-code exception above, naming only the
                // installer's file name.
                throw new Exception($"Failed to run installer {Path.GetFileName(filePath)}: {ex.Message}", ex);
            }
        }
    }
}
