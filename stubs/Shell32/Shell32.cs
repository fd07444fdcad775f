// Stand-in for the Shell32 COM type library that the program would embed as interop types (see
// README, "Stand-ins"): the three dispatch interfaces NativePropertiesDialog calls, declared so that
// the object Type.GetTypeFromProgID("Shell.Application") makes on Windows casts to them.
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, Guid("866738B9-6CF2-4DE8-8767-F794EBE74F4E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellDispatch5
    {
        [DispId(0x60020002)]
        Folder NameSpace(object vDir);
    }

    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        [DispId(0x60020005)]
        FolderItem ParseName(string bName);
    }

    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        [DispId(0x60020010)]
        void InvokeVerb(object vVerb);
    }
}
