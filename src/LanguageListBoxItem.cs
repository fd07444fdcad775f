/*
 * Describes one language for a list box: display name, code and installed flag, shown and ordered
 * by the display name.
 */
using System;

namespace WPFExplorer
{
    public class LanguageListBoxItem : IComparable
    {
        private string fullName = null;
        private string code = null;
        private bool installed = false;

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public bool Installed
        {
            get { return installed; }
            set { installed = value; }
        }

        public override string ToString()
        {
            return fullName;
        }

        /// <summary>
        /// Culture-sensitive comparison of the ToString results; throws if this item's FullName is
        /// null or if obj is null.
        /// </summary>
        public int CompareTo(object obj)
        {
            return ToString().CompareTo(obj.ToString());
        }
    }
}
