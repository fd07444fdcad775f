/*
 * Checks that a List of LanguageListBoxItem can be sorted with List.Sort, which relies on the
 * items' own comparison, and that the order follows their display names.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WPFExplorer.Tests
{
    public class LanguageListBoxItemTests
    {
        static LanguageListBoxItem item(string fullName, string code)
        {
            LanguageListBoxItem l = new LanguageListBoxItem();
            l.FullName = fullName;
            l.Code = code;
            return l;
        }

        [Fact]
        public void listSortsByDisplayName()
        {
            List<LanguageListBoxItem> list = new List<LanguageListBoxItem> { item("Français", "fr"), item("Deutsch", "de"), item("English", "en") };
            // With Deutsch, English and Français as display names, the expected order of codes is
            // de, en, fr.
            list.Sort();
            Assert.Equal(new[] { "de", "en", "fr" }, list.Select(l => l.Code));
        }
    }
}
