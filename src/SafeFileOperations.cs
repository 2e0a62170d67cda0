/*
 * Static, stateless helpers that put small guards around common operations. They copy a file after
 * creating its parent folder, and write a LocalMachine registry value with a clearer permission
 * error. They also create a directory readable by everyone, delete a file with a rename fallback,
 * and start a process, optionally elevated, and await its exit.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace VelriRel
{
    public static class SafeFileOperations
    {
        public static async Task SafeCopyFileAsync(string sourcePath, string destinationPath)
        {
            // Checked first so that a missing source fails with its path in the message instead of
            // inside File.Open.
            if (!File.Exists(sourcePath))
                throw new FileNotFoundException($"Source file not found: {sourcePath}");

            var directory = Path.GetDirectoryName(destinationPath);
            // An empty directory name means the destination is a bare file name in the current
            // directory, so nothing needs creating.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using var sourceStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // File.Create truncates an existing destination, so the copy overwrites it.
            using var destStream = File.Create(destinationPath);
            await sourceStream.CopyToAsync(destStream);
        }

        public static void SafeWriteRegistryValue(string keyPath, string valueName, object value)
        {
            try
            {
                // CreateSubKey opens the key if it exists or creates it, writable; the
                // null-conditional call covers a null return.
                using var key = Registry.LocalMachine.CreateSubKey(keyPath, true);
                key?.SetValue(valueName, value);
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception("Insufficient permissions to modify registry. Please run as administrator.");
            }
        }

        public static void SafeCreateDirectory(string path)
        {
            // The everyone-read rule is added only when this call creates the directory; an
            // existing directory keeps its permissions.
            if (!Directory.Exists(path))
            {
                var dirInfo = Directory.CreateDirectory(path);
                var security = dirInfo.GetAccessControl();
                var rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                
                security.AddAccessRule(rule);
                dirInfo.SetAccessControl(security);
            }
        }

        public static void SafeDeleteFile(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                    // If file is locked, try to rename it instead
                    if (File.Exists(path))
                    {
                        // The locked file is renamed to path.old; if that name already exists,
                        // File.Move throws and the exception escapes.
                        File.Move(path, path + ".old");
                    }
                }
            }
        }

        public static async Task SafeStartProcessAsync(string fileName, string arguments, bool requireAdmin = false)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                CreateNoWindow = true
            };

            if (requireAdmin)
            {
                // The runas verb asks the shell for elevation, which needs UseShellExecute set to
                // true as above.
                startInfo.Verb = "runas";
            }

            using var process = Process.Start(startInfo);
            // Process.Start can return null when no new process is started, and then there is
            // nothing to wait for.
            if (process != null)
            {
                await process.WaitForExitAsync();
            }
        }
    }
}
