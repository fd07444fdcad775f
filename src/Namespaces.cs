// PictureViewer.xaml.cs names these namespaces in using lines; nothing else lives in them.
namespace ShellViewNative
{
}

namespace ImmersiveExplorer
{
}
