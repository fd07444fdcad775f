/*
 * Holds a folder's created and modified dates, plus sub-file and sub-folder counts that start at
 * -2, on top of the inherited entry data.
 */
using System;

namespace WPFExplorer
{
    public class FSFolder : FileSystemEntry
    {
        public System.DateTime DateModified { get; set; }
        public System.DateTime DateCreated { get; set; }
        public int subFiles = -2;
        public int subFolders = -2;

        public FSFolder() 
        {
        }     

    }
}
