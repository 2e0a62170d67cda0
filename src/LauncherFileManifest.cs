namespace VelriRel
{
    /// <summary>
    /// Represents information about a single file in the launcher manifest.
    /// </summary>
    public class LauncherFileManifest
    {
        public string RelativePath { get; set; } = string.Empty;
        public long FileSize { get; set; }
        /// <summary>
        /// Compared case-insensitively with the lowercase hex SHA-256 of the download; an empty
        /// value rejects the update.
        /// </summary>
        public string Hash { get; set; } = string.Empty;
        public string LastModified { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
    }
}
