/*
 * Holds one file's name, dates and size, and sorts it into image, video, music or document kinds
 * by the text after the last dot of its name alone. Each Is property takes the extension from ext
 * and passes it to the matching static check. The checks lower-case the text and strip leading
 * dots, so they also work on bare extensions.
 */
using System;

namespace WPFExplorer
{
    public class FSFile : FileSystemEntry
    {
        public FSFile() { }

        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateModified { get; set; }

        public long size { get; set; }
        /// <summary>
        /// Keeps the dot and the original case, so "Photo.Tar.JPG" gives ".JPG". A name without a
        /// dot gives an empty string.
        /// </summary>
        public string ext
        {
            get
            {
                int Pos = FName.LastIndexOf('.');
                if (Pos == -1) return "";
                return FName.Substring(Pos);
            }
        }

        /// <summary>
        /// Cuts at the same last dot as ext, so "a.tar.gz" gives "a.tar" and ".profile" gives an
        /// empty string.
        /// </summary>
        public string NameWithoutExt
        {
            get
            {
                int Pos = FName.LastIndexOf('.');
                if (Pos == -1) return FName;
                return FName.Substring(0, Pos);
            }
        }

        public bool IsImageOrVideo
        {
            get { return (IsImage || IsVideo); }
        }

        public bool IsImage
        {
            get { return extIsImage(ext); }           
        }

        public static bool extIsImage(string ext)
        {
            // Accepts ".JPG" and "jpg" alike. An empty extension matches nothing, and a null one
            // throws on ToLower.
            ext = ext.ToLower().TrimStart(new char[] { '.' });

            if (ext == "jpg" || ext == "jpeg" || ext == "png" || ext == "bmp" || ext == "gif") return true;
            else return  false;
        }



        public static bool extIsVideo(string ext)
        {
            ext = ext.ToLower().TrimStart(new char[] { '.' });

            if (ext == "avi" || ext == "mp4" || ext == "mpg" || ext == "mpeg" || ext == "wmv" || ext == "mov" || ext == "mkv") return true;
            else return  false;
        }


        public bool IsVideo             
        {
            get { return extIsVideo(ext); }           
        }




        public static bool extIsMusic(string ext)
        {
            ext = ext.ToLower().TrimStart(new char[] { '.' });
            if (ext == "mp3" || ext == "m4a" || ext == "wma" || ext == "aac" || ext == "ogg" || ext == "wav") return true;
            else return  false;
        }

        public bool IsMusic
        {
            get { return extIsMusic(ext); }            
        }

        public static bool extIsDocument(string ext)
        {
            ext = ext.ToLower().TrimStart(new char[] { '.' });
            if (ext == "doc" || ext == "xls" || ext == "txt" || ext == "docx" || ext == "xlsx" || ext == "rtf" || ext == "html" || ext == "htm") return true;
            else return false;
        }      
    }
}
