// Stand-in for NativeOp.dll, the shell file-operation library (see README, "Stand-ins"): renames
// are queued and then run through System.IO.
using System;
using System.Collections.Generic;
using System.IO;

namespace NativeOp
{
    public enum FSOperationType
    {
        None
    }

    public class EnumShellItems
    {
        // The stand-in holds no native shell items, so there is nothing to release.
        public void cleanup()
        {
        }
    }

    public class FileOperation : IDisposable
    {
        readonly List<KeyValuePair<string, string>> renames = new List<KeyValuePair<string, string>>();

        public void RenameItem(string path, string newName)
        {
            renames.Add(new KeyValuePair<string, string>(path, newName));
        }

        /// <summary>
        /// Renames each queued file or folder inside its own folder.
        /// </summary>
        public void PerformOperations()
        {
            foreach (KeyValuePair<string, string> r in renames)
            {
                string dest = Path.Combine(Path.GetDirectoryName(r.Key), r.Value);
                if (Directory.Exists(r.Key)) Directory.Move(r.Key, dest);
                else File.Move(r.Key, dest);
            }
            renames.Clear();
        }

        public void Dispose()
        {
            renames.Clear();
        }
    }
}
