using System;

namespace WPFExplorer
{
    /// <summary>
    /// What files and folders share: the name shown and the full path.
    /// </summary>
    public class FileSystemEntry
    {
        public string FName { get; set; }
        public string fullname { get; set; }
    }
}
