// Stand-in for the Windows API Code Pack core library: only the PropertyKey that the
// program passes to ShellProperties lives here. See README, "Stand-ins".
using System;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    /// <summary>
    /// Names one shell property by its canonical name, such as "System.ItemTypeText".
    /// </summary>
    public struct PropertyKey
    {
        public readonly string CanonicalName;

        public PropertyKey(string canonicalName)
        {
            CanonicalName = canonicalName;
        }
    }
}
