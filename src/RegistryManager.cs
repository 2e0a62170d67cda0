/*
 * Configures the Windows registry and folders for a PlayOnline and FINAL FANTASY XI install from
 * five caller-supplied paths. SetupGameRegistry is the entry point. It refuses to run without
 * administrator rights, fills a placeholder table with the paths and creates the folders. It then
 * parses an embedded INI-like registry script into sections of name/value pairs and writes each
 * into the 32-bit HKEY_LOCAL_MACHINE view, substituting placeholders as it goes, and finally runs
 * regsvr32 on each game DLL found on disk. Failures of a single value, section or DLL are logged
 * and skipped; other failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace VelriRel
{
    /// <summary>
    /// Holds no registry handles between calls. The only state shared across methods is the
    /// elevation flag fixed at construction and the placeholder table that SetupGameRegistry
    /// refills before any value is written.
    /// </summary>
    public class RegistryManager
    {
        /// <summary>
        /// A relative file name, so the log is created in the process's current working directory,
        /// which need not be the executable's folder.
        /// </summary>
        private const string LOG_PATH = "registry_operations.log";
        /// <summary>
        /// Captured once in the constructor and checked by SetupGameRegistry before any work
        /// starts.
        /// </summary>
        private readonly bool _isElevated;
        /// <summary>
        /// Maps placeholder tokens such as {POL_PATH} to real folders. ReplacePathVariables reads
        /// it for every value written, so it must be filled before ProcessRegistryEntries runs.
        /// </summary>
        private readonly Dictionary<string, string> _pathVariables;

        public RegistryManager()
        {
            _isElevated = IsRunningAsAdmin();
            _pathVariables = new Dictionary<string, string>();
        }

        /// <summary>
        /// Checks whether the identity the process runs under is in the built-in Administrators
        /// role; the WindowsIdentity is disposed once the check is done.
        /// </summary>
        private bool IsRunningAsAdmin()
        {
            using var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The order of steps matters. Placeholders are loaded first because WriteRegistryValue
        /// substitutes them into every value. Folders are created next, then the registry script is
        /// written, and DLL registration runs last.
        /// </summary>
        public void SetupGameRegistry(string installPath, string commonPath, 
            string ffxiPath, string tetraPath, string polPath)
        {
            // This check sits outside the try, so a non-elevated call throws without writing any
            // log line.
            if (!_isElevated)
            {
                throw new UnauthorizedAccessException("Registry operations require administrative privileges.");
            }

            try
            {
                LogOperation("Starting registry setup");
                
                // Setup path variables for replacement
                _pathVariables.Clear();
                // The Clear above lets the method be called again on the same instance; Add throws
                // on a duplicate key, so without it a second call would fail here.
                _pathVariables.Add("{INSTALL_PATH}", installPath);
                _pathVariables.Add("{COMMON_PATH}", commonPath);
                _pathVariables.Add("{FFXI_PATH}", ffxiPath);
                _pathVariables.Add("{TETRA_PATH}", tetraPath);
                _pathVariables.Add("{POL_PATH}", polPath);

                // Ensure directories exist
                CreateDirectoryStructure(commonPath, ffxiPath, tetraPath, polPath);

                // Process registry entries
                ProcessRegistryEntries(installPath);

                // Register game components
                RegisterGameComponents(ffxiPath, polPath);

                LogOperation("Registry setup completed successfully");
            }
            catch (Exception ex)
            {
                // Failures of single sections, values or DLLs are swallowed lower down. What
                // arrives here can come from folder creation, from parsing the script or from
                // opening the registry base key, and it is rethrown with its original stack trace.
                LogOperation($"Registry setup failed: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Writes fixed region, language and viewer settings under whatever base key the caller
        /// passes, so the caller chooses both hive and registry view. CreateSubKey opens an
        /// existing key or creates it, so running this twice overwrites the same values instead of
        /// failing. Errors are logged and rethrown.
        /// </summary>
        private void SetupPlayOnlineRegistry(RegistryKey baseKey, string commonPath, string polPath)
        {
            try
            {
                // Create main PlayOnline key
                using (var playOnlineKey = baseKey.CreateSubKey(@"SOFTWARE\PlayOnlineUS"))
                {
                    // The null checks skip the writes when CreateSubKey returns no key instead of
                    // throwing.
                    if (playOnlineKey != null)
                    {
                        playOnlineKey.SetValue("CommonFilesFolder", commonPath);
                        playOnlineKey.SetValue("CurrentRegion", "US");
                        playOnlineKey.SetValue("Region", "US");
                        playOnlineKey.SetValue("Language", "en");
                    }
                }

                // Create PlayOnlineViewer key
                using (var viewerKey = baseKey.CreateSubKey(@"SOFTWARE\PlayOnlineUS\SquareEnix\PlayOnlineViewer"))
                {
                    if (viewerKey != null)
                    {
                        viewerKey.SetValue("FirstBootPlayMovie", 0, RegistryValueKind.DWord);
                        viewerKey.SetValue("Version", "1.0.0.0");

                        // Add Settings subkey
                        using (var settingsKey = viewerKey.CreateSubKey("Settings"))
                        {
                            if (settingsKey != null)
                            {
                                // Every setting is a plain int, and the loop below forces each one
                                // to REG_DWORD so the kind is fixed rather than inferred from the
                                // boxed value.
                                var settings = new Dictionary<string, object>
                                {
                                    { "BootMode", 2 },
                                    { "FullScreen", 0 },
                                    { "Language", 1 },
                                    { "PlayAudio", 1 },
                                    { "PlayOpeningMovie", 0 },
                                    { "ResetSettings", 0 },
                                    { "UseGameController", 1 },
                                    { "UseProxy", 0 },
                                    { "WindowH", 485 },
                                    { "WindowW", 646 },
                                    { "WindowX", 100 },
                                    { "WindowY", 100 }
                                };

                                foreach (var setting in settings)
                                {
                                    settingsKey.SetValue(setting.Key, setting.Value, RegistryValueKind.DWord);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogOperation($"Error setting up PlayOnline registry: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Walks every parsed section, turns its header into a subkey path below HKEY_LOCAL_MACHINE
        /// and writes its values. Failures are isolated at two levels: a bad value is logged and
        /// the rest of its section still runs, and a bad section is logged and the next section
        /// still runs. A section with no values, such as the Programmable entries in the script,
        /// still creates its empty key.
        /// </summary>
        private void ProcessRegistryEntries(string installPath)
        {
            // The script is parsed on every call, from the embedded text rather than a file.
            var registryData = ParseRegistryConfig();
            // The modules registered here are 32-bit, so the 32-bit view is used: on 64-bit Windows
            // SOFTWARE resolves under WOW6432Node, where InstallationManager and UninstallManager
            // look too.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                
            foreach (var entry in registryData)
            {
                try
                {
                    // ConvertToRegistryPath returns an empty string when it fails, and that skips
                    // the section here.
                    var registryPath = ConvertToRegistryPath(entry.Key);
                    if (string.IsNullOrEmpty(registryPath)) continue;

                    // Remove 'HKEY_LOCAL_MACHINE' from start as we're already targeting that root
                    var subKeyPath = registryPath.Replace(@"HKEY_LOCAL_MACHINE\", "").Replace(@"\\", @"\");

                    // Example: the header [SOFTWARE\(PlayOnlineUS)\\InstallFolder$] converts to
                    // HKEY_LOCAL_MACHINE\SOFTWARE\PlayOnlineUS\InstallFolder. The prefix strip
                    // leaves SOFTWARE\PlayOnlineUS\InstallFolder, which is opened writable and
                    // created along with any missing parents.
                    using var key = baseKey.CreateSubKey(subKeyPath, true);
                    // A null key skips the section silently, with no log line.
                    if (key == null) continue;

                    foreach (var value in entry.Value)
                    {
                        try
                        {
                            WriteRegistryValue(key, value.Key, value.Value);
                        }
                        catch (Exception ex)
                        {
                            // Logged and skipped, so one bad value does not stop the rest of its
                            // section.
                            LogOperation($"Error writing value {value.Key}: {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogOperation($"Error processing section {entry.Key}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Converts one script value into a registry value. A name of @ means the key's default
        /// (unnamed) value and is written with an empty name. Placeholders are replaced before the
        /// type test, so the dword: prefix is checked on the substituted text. Prefixed values are
        /// parsed as hex, so dword:00000010 is stored as DWORD 16. Text after the prefix that is
        /// not valid hex writes nothing and logs nothing.
        /// </summary>
        private void WriteRegistryValue(RegistryKey key, string name, string value)
        {
            var actualName = name == "@" ? "" : name;
            var processedValue = ReplacePathVariables(value);

            if (processedValue.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
            {
                // Substring(6) drops the six characters of the dword: prefix.
                if (int.TryParse(processedValue.Substring(6), 
                    System.Globalization.NumberStyles.HexNumber, 
                    null, out var dwordValue))
                {
                    key.SetValue(actualName, dwordValue, RegistryValueKind.DWord);
                }
            }
            else
            {
                // Stored exactly as substituted. Unlike section headers, doubled backslashes in
                // values are not collapsed, so {POL_PATH}\\viewer\\com\\app.dll keeps its
                // backslash pairs after the folder is inserted.
                key.SetValue(actualName, processedValue, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Registers one in-process COM class directly under baseKey\SOFTWARE\Classes. The CLSID
        /// key gets the description, an InprocServer32 entry with the DLL path and apartment
        /// threading, a versioned ProgID, the version-independent ProgID and the type library. A
        /// ProgID key pointing back to the CLSID is then written. Then regsvr32 runs if the DLL
        /// exists, and any failure, including a nonzero exit, is logged and rethrown.
        /// </summary>
        private void RegisterComComponent(string clsid, string description, 
            string dllPath, string typeLib, string progId, RegistryKey baseKey)
        {
            try
            {
                LogOperation($"Registering COM component: {description}");

                // Register main CLSID
                var clsidPath = $@"SOFTWARE\Classes\CLSID\{clsid}";
                using (var clsidKey = baseKey.CreateSubKey(clsidPath))
                {
                    if (clsidKey != null)
                    {
                        // An empty value name sets the key's default value.
                        clsidKey.SetValue("", description);
                        
                        using (var inprocKey = clsidKey.CreateSubKey("InprocServer32"))
                        {
                            if (inprocKey != null)
                            {
                                inprocKey.SetValue("", dllPath);
                                inprocKey.SetValue("ThreadingModel", "Apartment");
                            }
                        }

                        using (var progIdKey = clsidKey.CreateSubKey("ProgID"))
                        {
                            // The versioned ProgID is progId plus .1, so App.PolAppCom becomes
                            // App.PolAppCom.1; the ?. skips the write if CreateSubKey returned
                            // null.
                            progIdKey?.SetValue("", $"{progId}.1");
                        }

                        using (var versionIndependentKey = clsidKey.CreateSubKey("VersionIndependentProgID"))
                        {
                            versionIndependentKey?.SetValue("", progId);
                        }

                        using (var typeLibKey = clsidKey.CreateSubKey("TypeLib"))
                        {
                            typeLibKey?.SetValue("", typeLib);
                        }
                    }
                }

                // Register ProgID
                using (var progIdKey = baseKey.CreateSubKey($@"SOFTWARE\Classes\{progId}"))
                {
                    progIdKey?.SetValue("", description);
                    // progIdKey may be null, so the CLSID child is only created when the ProgID
                    // key opened.
                    using (var clsidKey = progIdKey?.CreateSubKey("CLSID"))
                    {
                        clsidKey?.SetValue("", clsid);
                    }
                }

                // Register DLL with regsvr32 if it exists
                if (File.Exists(dllPath))
                {
                    RegisterDll(dllPath);
                }
                else
                {
                    LogOperation($"Warning: DLL not found at {dllPath}");
                }
            }
            catch (Exception ex)
            {
                LogOperation($"Error registering COM component {description}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Runs regsvr32 on six fixed DLL locations under the game folder and the viewer's com and
        /// contents folders. Missing files are logged and skipped, and a failed registration is
        /// logged without stopping the remaining ones, so this step does not throw because of any
        /// single DLL.
        /// </summary>
        private void RegisterGameComponents(string ffxiPath, string polPath)
        {
            // Register core game components
            var components = new Dictionary<string, string>
            {
                { Path.Combine(ffxiPath, "ffxi.dll"), "FFXI Main Module" },
                { Path.Combine(ffxiPath, "ffximain.dll"), "FFXI Game Module" },
                { Path.Combine(ffxiPath, "ffxiversions.dll"), "FFXI Version Module" },
                { Path.Combine(polPath, "viewer", "com", "app.dll"), "POL App Module" },
                { Path.Combine(polPath, "viewer", "com", "polcore.dll"), "POL Core Module" },
                { Path.Combine(polPath, "viewer", "contents", "polcontents.dll"), "POL Contents Module" }
            };

            // Keyed by full path; the value is used only as the label in log lines.
            foreach (var component in components)
            {
                if (File.Exists(component.Key))
                {
                    try
                    {
                        LogOperation($"Registering component: {component.Value}");
                        RegisterDll(component.Key);
                    }
                    catch (Exception ex)
                    {
                        LogOperation($"Failed to register {component.Value}: {ex.Message}");
                    }
                }
                else
                {
                    LogOperation($"Component not found: {component.Key}");
                }
            }
        }

        /// <summary>
        /// Starts regsvr32 with /s so it shows no dialogs, and quotes the path so paths with spaces
        /// stay one argument. UseShellExecute with the runas verb asks Windows to launch it
        /// elevated. The call blocks until regsvr32 exits, and a nonzero exit code becomes an
        /// exception for the caller to handle. If Process.Start returns null, nothing is checked
        /// and the method returns normally.
        /// </summary>
        private void RegisterDll(string dllPath)
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "regsvr32.exe",
                Arguments = $"/s \"{dllPath}\"",
                UseShellExecute = true,
                Verb = "runas",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });

            if (process != null)
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception($"Registration failed with exit code: {process.ExitCode}");
                }
            }
        }

        /// <summary>
        /// Creates the common, game, tetraPath and viewer folders, listed so that each parent comes
        /// before its subfolders. The viewer\com and viewer\contents folders are where
        /// RegisterGameComponents later looks for DLLs.
        /// </summary>
        private void CreateDirectoryStructure(string commonPath, string ffxiPath, 
            string tetraPath, string polPath)
        {
            var requiredDirs = new[]
            {
                commonPath,
                Path.Combine(commonPath, "FINAL FANTASY XI"),
                Path.Combine(commonPath, "PlayOnlineViewer"),
                Path.Combine(commonPath, "TetraMaster"),
                ffxiPath,
                tetraPath,
                polPath,
                Path.Combine(polPath, "viewer", "com"),
                Path.Combine(polPath, "viewer", "contents")
            };

            foreach (var dir in requiredDirs)
            {
                SafeFileOperations.SafeCreateDirectory(dir);
            }
        }

        /// <summary>
        /// Turns a bracketed script header into a full registry path. Traced on
        /// [SOFTWARE\(PlayOnlineUS)\\(SquareEnix)\\FinalFantasyXI$]: the brackets are trimmed and
        /// doubled backslashes become single. Each parenthesized group is replaced by its first
        /// |-separated option, so (PlayOnlineUS) becomes PlayOnlineUS and (A|B) would become A. The
        /// trailing $ goes, and HKEY_LOCAL_MACHINE\ is prefixed, giving
        /// HKEY_LOCAL_MACHINE\SOFTWARE\PlayOnlineUS\SquareEnix\FinalFantasyXI.
        /// </summary>
        private string ConvertToRegistryPath(string section)
        {
            try
            {
                // Remove brackets and clean up the path
                section = section.Trim('[', ']')
                    .Replace(@"\\", @"\");  // Handle escaped backslashes

                // Handle conditional parts (remove anything in parentheses)
                if (section.Contains("(") && section.Contains(")"))
                {
                    // The lazy .*? makes each group end at its own closing parenthesis, so two
                    // groups in one header are replaced separately instead of merged into one
                    // match.
                    section = Regex.Replace(section, @"\((.*?)\)", m => 
                    {
                        // Take the first option from any conditional
                        var options = m.Groups[1].Value.Split('|');
                        // Split always yields at least one element, so options[0] exists even for
                        // an empty group (), which then becomes an empty string.
                        return options[0];
                    });
                }

                // Remove trailing $ if present
                section = section.TrimEnd('$');

                // Ensure proper root key
                if (!section.StartsWith("HKEY_", StringComparison.OrdinalIgnoreCase))
                {
                    // ProcessRegistryEntries strips only this HKEY_LOCAL_MACHINE\ prefix, so every
                    // header in the script is written below HKEY_LOCAL_MACHINE.
                    section = @"HKEY_LOCAL_MACHINE\" + section;
                }

                // Clean up any double backslashes
                return section.Replace(@"\\", @"\");
            }
            catch (Exception ex)
            {
                // section has already been reassigned by the steps above, so the log shows the
                // header as far as it was transformed when the failure occurred, not the original
                // text.
                LogOperation($"Error converting registry path {section}: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies each placeholder in turn with a case-insensitive replace, so {pol_path} matches
        /// as well as {POL_PATH}. Example with POL_PATH set to D:\POL: {POL_PATH}\\viewer gives
        /// D:\POL\\viewer. A token that does not appear leaves the string unchanged.
        /// </summary>
        private string ReplacePathVariables(string value)
        {
            return _pathVariables.Aggregate(value, (current, variable) =>
                current.Replace(variable.Key, variable.Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the embedded script into a map from each section header to that section's
        /// name/value pairs. Blank lines and lines starting with ; are skipped, and name=value
        /// lines before the first header are ignored. A repeated header replaces the earlier
        /// section's dictionary, and a repeated name within one section keeps its last value.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> ParseRegistryConfig()
        {
            var result = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string>? currentSection = null;

            // The script is split only on \n; the Trim below also removes a trailing \r when line
            // endings are CRLF.
            var configLines = GetRegistryConfig().Split('\n');
            
            foreach (var line in configLines)
            {
                var trimmedLine = line.Trim();
                
                // Skip empty lines and comments
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith(";"))
                    continue;

                // After trimming, a header must start with [ and end with ]; the whole trimmed
                // line, brackets included, becomes the dictionary key.
                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    currentSection = new Dictionary<string, string>();
                    result[trimmedLine] = currentSection;
                }
                else if (currentSection != null)
                {
                    // Splitting into at most two parts keeps any = inside the value, so a=b=c
                    // gives name a and value b=c; lines with no = are dropped.
                    var parts = trimmedLine.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        // Trim('"') strips every leading and trailing double quote, so
                        // "{INSTALL_PATH}" becomes {INSTALL_PATH} and a lone quote becomes an
                        // empty string.
                        var value = parts[1].Trim()
                            .Trim('"');
                        currentSection[key] = value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends one line stamped with local time in yyyy-MM-dd HH:mm:ss form, opening and
        /// closing the file on each call. Any write failure is swallowed, so a logging problem does
        /// not abort a registry step.
        /// </summary>
        private void LogOperation(string message)
        {
            try 
            {
                var logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
                File.AppendAllText(LOG_PATH, logMessage + Environment.NewLine);
            }
            catch 
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Returns the registry script as INI-like text. Each [header] names a key relative to
        /// HKEY_LOCAL_MACHINE, ends in $, and may hold parenthesized parts that
        /// ConvertToRegistryPath resolves. The lines under a header are name=value pairs, where @
        /// is the default value, dword: marks a hex DWORD and {..._PATH} tokens are filled from
        /// _pathVariables. In this verbatim string a doubled quote is one quote character, so @=""
        /// yields a lone quote that ParseRegistryConfig trims to empty.
        /// </summary>
        private string GetRegistryConfig()
        {
            return @";
;---------------------------------------------------------------------------------------------------
;
; PlayOnline Root Registry Keys
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\ZalsaLor$]
InstallPath=""{INSTALL_PATH}""

[SOFTWARE\(PlayOnlineUS)$]
CommonFilesFolder=""{COMMON_PATH}""

[SOFTWARE\(PlayOnlineUS)\\InstallFolder$]
0001=""{FFXI_PATH}""
0002=""{TETRA_PATH}""
1000=""{POL_PATH}""

[SOFTWARE\(PlayOnlineUS)\\Interface$]
0001=""0""
0002=""0""
1000=""0""

[SOFTWARE\(PlayOnlineUS)\\(SquareEnix)\\PlayOnlineViewer$]
FirstBootPlayMovie=dword:00000000

[SOFTWARE\(PlayOnlineUS)\\(SquareEnix)\\PlayOnlineViewer\\Settings$]
FullScreen=dword:00000000
PlayAudio=dword:00000001
PlayOpeningMovie=dword:00000000
ResetSettings=dword:00000000
UseGameController=dword:00000001
WindowX=dword:00000000
WindowY=dword:00000000
WindowW=dword:00000286
WindowH=dword:000001e5
Language=dword:00000001

[SOFTWARE\(PlayOnlineUS)\\(SquareEnix)\\PlayOnlineViewer\\Settings\\(Controller)$]
AnchorDown=dword:00000034
AnchorLeft=dword:00000036
AnchorRight=dword:00000032
AnchorUp=dword:00000030
Cancel=dword:00000002
ChrCsrNext=dword:00000007
ChrCsrPrev=dword:00000006
ID=dword:00000000
Menu=dword:00000000
Navi=dword:00000003
Ok=dword:00000001
PageNext=dword:00000005
PagePrev=dword:00000004

;---------------------------------------------------------------------------------------------------
;
; Final Fantasy Root Registry Keys
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\(PlayOnlineUS)\\(SquareEnix)\\FinalFantasyXI$]
@=""
padmode000=""1,1,0,0,0,1""
padsin000=""8,9,13,12,10,0,1,3,2,15,-1,-1,14,-33,-33,32,32,-36,-36,35,35,6,7,5,4,11,-1""
;---------------------------------------------------------------------------------------------------
;
; PlayOnline Module: app.dll
;
;   JP/NA: \\viewer\\com\\app.dll
;      EU: \\viewer\\com\\appeu.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}$]
@=""PolAppCom Class""

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\app.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}\\ProgID$]
@=""App.PolAppCom.1""

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}\\Programmable$]

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}\\TypeLib$]
@=""{6BED6393-1BD1-4D30-922E-B276433F9265}""

[SOFTWARE\\Classes\\CLSID\\{1BD94C71-26E5-42C3-8A8A-8D4F004A309E}\\VersionIndependentProgID$]
@=""App.PolAppCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}$]
@=""PolAppCom Class""

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\appeu.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}\\ProgID$]
@=""App.PolAppCom.1""

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}\\Programmable$]

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}\\TypeLib$]
@=""{8FC8922A-7442-49B0-96B2-3AA1A5E35713}""

[SOFTWARE\\Classes\\CLSID\\{2A670579-4385-4592-925B-50434026C86C}\\VersionIndependentProgID$]
@=""App.PolAppCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}$]
@=""PolAppCom Class""

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\app.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}\\ProgID$]
@=""App.PolAppCom.1""

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}\\Programmable$]

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}\\TypeLib$]
@=""{31F10EC9-53B2-40C6-84F1-CD703E05AA93}""

[SOFTWARE\\Classes\\CLSID\\{40555AAE-53AD-4ABC-AE65-8441755E7D69}\\VersionIndependentProgID$]
@=""App.PolAppCom""

;---------------------------------------------------------------------------------------------------
;
; PlayOnline Module: polcore.dll
;
;   JP/NA: \\viewer\\com\\polcore.dll
;      EU: \\viewer\\com\\polcoreeu.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}$]
@=""POLCoreCom Class""

[SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\polcore.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}\\ProgID$]
@=""POLCore.POLCoreCom.1""

[SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}\\TypeLib$]
@=""{9FD503A1-8F65-4665-9941-8219360E6981}""

[SOFTWARE\\Classes\\CLSID\\{07974581-0DF6-4EF0-BD05-604B3ADA9BE9}\\VersionIndependentProgID$]
@=""POLCore.POLCoreCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}$]
@=""POLCoreCom Class""

[SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\polcoreeu.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}\\ProgID$]
@=""POLCore.POLCoreCom.1""

[SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}\\TypeLib$]
@=""{A6DC68E8-DA52-4729-8020-F6358EB33AE2}""

[SOFTWARE\\Classes\\CLSID\\{E5966FB3-C97B-42EB-84BF-37F95EE54A9F}\\VersionIndependentProgID$]
@=""POLCore.POLCoreCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}$]
@=""POLCoreCom Class""

[SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\com\\polcore.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}\\ProgID$]
@=""POLCore.POLCoreCom.1""

[SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}\\TypeLib$]
@=""{3B0B8E16-C984-4792-ADD7-C23C75127DFD}""

[SOFTWARE\\Classes\\CLSID\\{3501F5DD-7894-42DF-866A-A2B6527D8049}\\VersionIndependentProgID$]
@=""POLCore.POLCoreCom""

;---------------------------------------------------------------------------------------------------
;
; PlayOnline Module: polcontents.dll
;
;   JP/NA: \\viewer\\com\\polcontents.dll
;      EU: \\viewer\\com\\polcontents.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}$]
@=""PolContentsCom Class""

[SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\contents\\polcontents.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}\\ProgID$]
@=""PolContents.PolContentsCom.1""

[SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}\\TypeLib$]
@=""{F5D7F701-88CD-46F9-AAEB-57F9858C5D35}""

[SOFTWARE\\Classes\\CLSID\\{B61D1955-FDFF-44B0-BB43-E096F752FDD6}\\VersionIndependentProgID$]
@=""PolContents.PolContentsCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}$]
@=""PolContentsCom Class""

[SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\contents\\polcontents.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}\\ProgID$]
@=""PolContents.PolContentsCom.1""

[SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}\\TypeLib$]
@=""{945A80FB-5FE3-4FAA-8C31-43685D70C9C1}""

[SOFTWARE\\Classes\\CLSID\\{3FC1EF9A-F346-413C-BB47-ED6F9A4BD52F}\\VersionIndependentProgID$]
@=""PolContents.PolContentsCom""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}$]
@=""PolContentsCom Class""

[SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}\\InprocServer32$]
@=""{POL_PATH}\\viewer\\contents\\polcontents.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}\\ProgID$]
@=""PolContents.PolContentsCom.1""

[SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}\\TypeLib$]
@=""{E08373D9-A0A9-480F-AC57-403BFE1044AD}""

[SOFTWARE\\Classes\\CLSID\\{62021866-976B-49A3-A18B-7A44869008A2}\\VersionIndependentProgID$]
@=""PolContents.PolContentsCom""

;---------------------------------------------------------------------------------------------------
;
; Final Fantasy XI Module: ffxi.dll
;
;   JP/NA: \\viewer\\com\\ffxi.dll
;      EU: \\viewer\\com\\ffxi.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}$]
@=""FFXiEntry Class""

[SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}\\InprocServer32$]
@=""{FFXI_PATH}\\ffxi.dll""

[SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}\\ProgID$]
@=""FFXi.FFXiEntry.1""

[SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}\\TypeLib$]
@=""{989D7900-6236-11D4-80E9-00105A81E890}""

[SOFTWARE\\Classes\\CLSID\\{989D790D-6236-11D4-80E9-00105A81E890}\\VersionIndependentProgID$]
@=""FFXi.FFXiEntry""

;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}$]
@=""FxFileManager Class""

[SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}\\InprocServer32$]
@=""{FFXI_PATH}\\ffxi.dll""

[SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}\\ProgID$]
@=""FFXi.FxFileManager.1""

[SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}\\TypeLib$]
@=""{989D7900-6236-11D4-80E9-00105A81E890}""

[SOFTWARE\\Classes\\CLSID\\{0DF0E951-D03C-4A94-90EF-40AE60668F5F}\\VersionIndependentProgID$]
@=""FFXi.FxFileManager""

;---------------------------------------------------------------------------------------------------
;
; Final Fantasy XI Module: ffximain.dll
;
;   JP/NA: \\viewer\\com\\ffximain.dll
;      EU: \\viewer\\com\\ffximain.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}$]
@=""GameMain Class""

[SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}\\InprocServer32$]
@=""{FFXI_PATH}\\ffximain.dll""

[SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}\\ProgID$]
@=""FFXiMain.GameMain.1""

[SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}\\TypeLib$]
@=""{4CFFC456-9368-4CA4-9435-B65E7A5674ED}""

[SOFTWARE\\Classes\\CLSID\\{1027DC46-750D-4B1F-8834-1D25B8BEBAB8}\\VersionIndependentProgID$]
@=""FFXiMain.GameMain""

;---------------------------------------------------------------------------------------------------
;
; Final Fantasy XI Module: ffxiversions.dll
;
;   JP/NA: \\viewer\\com\\ffxiversions.dll
;      EU: \\viewer\\com\\ffxiversions.dll
;
;---------------------------------------------------------------------------------------------------

[SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}$]
@=""FFXiVersion Class""

[SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}\\InprocServer32$]
@=""{FFXI_PATH}\\ffxiversions.dll""
ThreadingModel=""Apartment""

[SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}\\ProgID$]
@=""FFXiVersions.FFXiVersion.1""

[SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}\\TypeLib$]
@=""{75AA93EE-48B1-4A54-B570-6E717178C49F}""

[SOFTWARE\\Classes\\CLSID\\{E636B693-A5A7-4161-9F02-D769178DE989}\\VersionIndependentProgID$]
@=""FFXiVersions.FFXiVersion""

;---------------------------------------------------------------------------------------------------
; Fin! ~
;---------------------------------------------------------------------------------------------------
";
        }
    }
}
