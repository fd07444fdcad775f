/*
 * Shows the shell's Properties sheet for a path. Most paths use ShellExecuteEx with the properties
 * verb. The desktop and personal-folders paths instead go through the Shell.Application object,
 * which opens the parent folder, finds the item by name and invokes the same verb on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.IO;
using Shell32;

namespace WPFExplorer.Dialogs
{
    class NativePropertiesDialog
    {
        private const int SW_SHOW = 5;
        private const uint SEE_MASK_INVOKEIDLIST = 12;
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        public static void Open(string path)
        {
            if(path != FSNavigator.pathDesktop && path != FSNavigator.pathPersonalFolders) { 
                SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                // cbSize lets shell32 check which structure layout it received.
                // SEE_MASK_INVOKEIDLIST makes the verb resolve through the item's shell context
                // menu, and SW_SHOW displays the resulting window.
                info.cbSize = Marshal.SizeOf(info);
                info.lpVerb = "properties";
                info.lpFile = path;
                info.nShow = SW_SHOW;
                info.fMask = SEE_MASK_INVOKEIDLIST;
                ShellExecuteEx(ref info);
            } else {
                Type shellType = Type.GetTypeFromProgID("Shell.Application");
                IShellDispatch5 shell = (IShellDispatch5)Activator.CreateInstance(shellType);

                // The path is split so that NameSpace opens the parent folder and ParseName finds
                // the item inside it.
                DirectoryInfo directoryinfo = new DirectoryInfo(path);
                string folderName = directoryinfo.Parent.FullName;
                string itemName = directoryinfo.Name;

                Folder directory = shell.NameSpace(folderName);
                FolderItem folderItem = directory.ParseName(itemName);

                folderItem.InvokeVerb("properties");
            }
        }
    }

    /// <summary>
    /// The parameter block of ShellExecuteEx, laid out as shell32 reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHELLEXECUTEINFO
    {
        /// <summary>
        /// The fields must keep this order and these types, because the struct is marshalled
        /// sequentially into the native layout. Its CharSet matches the import's, so both sides use
        /// the same string width.
        /// </summary>
        public int cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public string lpVerb;
        public string lpFile;
        public string lpParameters;
        public string lpDirectory;
        public int nShow;
        public IntPtr hInstApp;
        public IntPtr lpIDList;
        public string lpClass;
        public IntPtr hkeyClass;
        public uint dwHotKey;
        public IntPtr hIcon;
        public IntPtr hProcess;
    }
}
