namespace lanbenia.techbase.filesystem
{
    /// <summary>
    /// File checks and path helpers.
    /// </summary>
    public static class FileSystemFunctions
    {
        /// <summary>
        /// The name of the running program's executable, without its extension.
        /// </summary>
        public static string GetProcessApplicationName()
        {
            return Path.GetFileNameWithoutExtension(Environment.ProcessPath ?? AppDomain.CurrentDomain.FriendlyName);
        }

        /// <summary>
        /// A relative path is taken relative to basePath, or to the current directory when
        /// basePath is null or empty.
        /// </summary>
        public static string GetAbsolutePath(string? basePath, string path)
        {
            return string.IsNullOrEmpty(basePath) ? Path.GetFullPath(path) : Path.GetFullPath(path, Path.GetFullPath(basePath));
        }

        /// <summary>
        /// True when the file exists and can be opened for reading.
        /// </summary>
        public static bool IsFileReadable(string path)
        {
            return CanOpen(path, FileAccess.Read);
        }

        /// <summary>
        /// True when the file exists and can be opened for writing; its content is not changed.
        /// </summary>
        public static bool IsFileWritable(string path)
        {
            return CanOpen(path, FileAccess.Write);
        }

        private static bool CanOpen(string path, FileAccess access)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, access, FileShare.ReadWrite);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                return false;
            }
        }
    }
}
