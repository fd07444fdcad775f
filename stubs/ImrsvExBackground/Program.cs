// Stand-in for ImrsvExBackground.exe, the helper program that BgProcess starts (see README,
// "Stand-ins"). It speaks BgProcess's pipe protocol: the handshake line is answered with one line,
// then each path line is answered with a length line and that many bytes of a PNG of the file's
// associated icon (Windows' default application icon when it can't be read). Each write drains
// before the next one starts.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ImrsvExBackground
{
    class Program
    {
        static void Main(string[] args)
        {
            // args: the handle the program reads from, then the one it writes to.
            using (AnonymousPipeClientStream pipeIn = new AnonymousPipeClientStream(PipeDirection.In, args[0]))
            using (AnonymousPipeClientStream pipeOut = new AnonymousPipeClientStream(PipeDirection.Out, args[1]))
            {
                StreamReader reader = new StreamReader(pipeIn);
                if (reader.ReadLine() == null) return;
                write(pipeOut, Encoding.UTF8.GetBytes("OK\r\n"));
                while (true)
                {
                    string path = reader.ReadLine();
                    if (path == null) break;
                    byte[] png = getIconPng(path);
                    write(pipeOut, Encoding.UTF8.GetBytes(png.Length + "\r\n"));
                    write(pipeOut, png);
                }
            }
        }

        static void write(PipeStream pipe, byte[] data)
        {
            pipe.Write(data, 0, data.Length);
            pipe.Flush();
            pipe.WaitForPipeDrain();
        }

        static byte[] getIconPng(string path)
        {
            try
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(path))
                {
                    return toPng(icon);
                }
            }
            catch (Exception)
            {
                // BgProcess decodes every reply as an image, so an unreadable icon gets the default one.
                return toPng(SystemIcons.Application);
            }
        }

        static byte[] toPng(Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
