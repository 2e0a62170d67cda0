/*
 * Holds one file's update record (relative path, hash, size, modification time and download URL),
 * and its ToString prints only the path, size and URL.
 */
using System;

namespace VelriRel
{
    public class FileUpdateInfo
    {
        public string RelativePath { get; set; } = string.Empty;
        public string Hash { get; set; } = string.Empty;
        public long FileSize { get; set; }
        public DateTime LastModified { get; set; }
        public string DownloadUrl { get; set; } = string.Empty;

        public override string ToString()
        {
            return $"File: {RelativePath}, Size: {FileSize}, URL: {DownloadUrl}";
        }
    }
}
