/*
 * Serves thumbnail images for file paths by starting a helper executable beside the entry assembly
 * and talking to it over two anonymous pipes, whose client handles are passed to it as arguments.
 * requestThumbnail creates and starts one shared instance on first use, then answers from a
 * path-keyed cache or sends the path and decodes a length-prefixed image reply. Each cache entry
 * records when it was last read, and purgeCache evicts the least recently read entries. A failed
 * exchange stops the helper, and requests after that return null.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace WPFExplorer
{
    class IconObject
    {
        /// <summary>
        /// Set at construction and on every read of Icon; purgeCache compares these times to choose
        /// which entry to evict.
        /// </summary>
        public DateTime lastAccess;
        private ImageSource _icon;
        public IconObject(ImageSource icon)
        {
            lastAccess = DateTime.Now;
            _icon = icon;
        }
        public ImageSource Icon
        {
            get
            {
                lastAccess = DateTime.Now;
                return _icon;
            }
        }
    }
    class BgProcess
    {
        /// <summary>
        /// Created by the first requestThumbnail call and reused by every call after it.
        /// </summary>
        public static BgProcess instance;
        Process p = null;
        /// <summary>
        /// serverOut carries requests to the helper and serverIn carries its replies; both are
        /// inheritable so the child process can open the client ends.
        /// </summary>
        AnonymousPipeServerStream serverOut;
        AnonymousPipeServerStream serverIn; 
        StreamWriter sw=null;
        StreamReader sr=null;

        public Dictionary<string, IconObject> iconCache;
        public BgProcess()
        {
            
            serverOut = new AnonymousPipeServerStream(PipeDirection.Out,
                System.IO.HandleInheritability.Inheritable);
            serverIn = new AnonymousPipeServerStream(PipeDirection.In,
                System.IO.HandleInheritability.Inheritable);
            iconCache = new Dictionary<string, IconObject>(200);
        }
        public void purgeCache()
        {
            // Removes the entry with the earliest lastAccess until fewer than 200 remain, so with
            // 200 entries one pass runs and 199 are left.
            while (iconCache.Count >= 200)
            {
                string oldestKey = null;
                DateTime d = DateTime.Now;
                foreach (var kvp in iconCache)
                {
                    if (kvp.Value.lastAccess < d)
                    {
                        d = kvp.Value.lastAccess;
                        oldestKey = kvp.Key;
                    }
                }
                iconCache.Remove(oldestKey);
            }
        }
        public void Start()
        {
            p = new Process();
            string localpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            p.StartInfo.FileName = localpath + @"\ImrsvExBackground.exe";
            // The helper gets two space-separated handles: the read end of the request pipe first,
            // then the write end of the reply pipe.
            p.StartInfo.Arguments = serverOut.GetClientHandleAsString() + " " + serverIn.GetClientHandleAsString();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            // Once the child holds its own copies, the parent keeps only the server ends, so when
            // the helper exits, reads on serverIn reach end of stream.
            serverOut.DisposeLocalCopyOfClientHandle();
            serverIn.DisposeLocalCopyOfClientHandle();
            sw = new StreamWriter(serverOut);
            sw.AutoFlush = true;
            // Handshake: a fixed line is sent, the call waits until the helper has read it, then
            // blocks for one reply line, which is discarded, so Start returns only after the
            // helper answers.
            sw.WriteLine("ImmersiveExplorer");
            serverOut.WaitForPipeDrain();
            sr = new StreamReader(serverIn);
            sr.ReadLine();
        }
        public void Stop()
        {
            try
            {
                sw.Close();
                sw.Dispose();
                sr.Close();
                sr.Dispose();
                // Process.Close releases this side's handle and does not end the helper; setting p
                // to null makes later requests return null.
                p.Close();
                p.Dispose();
                p = null;
            }
            catch (Exception)
            {
                 //means the other process is over
            }
        }
        public static ImageSource requestThumbnail(string path)
        {
            
            if (instance == null)
            {
                instance = new BgProcess();
                lock (instance)
                {
                    instance.Start();
                }

                
            }

            // Once the helper has exited or been stopped, no thumbnails are served, even cached ones.
            if (instance.p == null || instance.p.HasExited)
                return null;
            ImageSource ims=null;
            // A hit refreshes lastAccess through the Icon getter. On a miss the result is cached
            // even when it is null.
            if (instance.iconCache.ContainsKey(path))
                ims= instance.iconCache[path].Icon;
            else
                lock (instance)
                {
                    ims=instance._requestThumbnail(path);
                    IconObject io=new IconObject(ims);
                    instance.iconCache.Add(path,io);

                }
            // The entry just added has the newest access time, so the purge drops older entries
            // first.
            instance.purgeCache();
            return ims;

        }
       
        ImageSource _requestThumbnail(string path)
        {

            
            BitmapImage bip = null;
            try
            {
                
                
               
                
                // A request is the path on one line, and the call waits for the helper to read it
                // before reading the reply.
                sw.WriteLine(path);
                serverOut.WaitForPipeDrain();
                
                // Each reply is a length line followed by that many raw image bytes. The line is
                // read a byte at a time from the pipe, so no image bytes end up in a reader's buffer.
                string lenLine = "";
                int c;
                while ((c = serverIn.ReadByte()) != -1 && c != '\n') lenLine += (char)c;
                // For a reply line "1024", a 1024-byte buffer is filled over as many reads as
                // needed; text that is not a number throws and ends in Stop.
                int len = int.Parse(lenLine);
                byte[] imageByteData = new byte[len];
                int nc = 0;
                while (nc < len)
                {
                    int read = serverIn.Read(imageByteData, nc, len - nc);
                    // A read of zero means the helper closed its end, so the loop stops with the
                    // buffer partly filled.
                    if (read <= 0)
                        break;
                    nc += read;
                }
                bip = new BitmapImage();
                bip.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the memory stream can be
                // disposed afterwards, and Freeze lets other threads use the image.
                bip.CacheOption = BitmapCacheOption.OnLoad;
                MemoryStream ms = new MemoryStream(imageByteData);
                bip.StreamSource = ms;
                bip.EndInit();
                
                bip.Freeze();
                ms.Dispose();

                

            }
            catch (Exception)
            {
                // Any pipe or decode failure shuts the helper down; later requests then return
                // null.
                Stop();
            }
            
            return bip;
            
           
        }

    }
}
