/*
 * Checks Sorting.compareText, which orders text so that digit runs compare by number, case does
 * not matter, null comes first, and equal numbers written with different lengths still order
 * differently.
 */
using Xunit;

namespace WPFExplorer.Tests
{
    public class SortingTests
    {
        [Fact]
        public void digitRunsCompareByValue()
        {
            // Character by character "file10" would sort before "file2"; comparing the runs 2 and
            // 10 by value reverses that.
            Assert.True(Sorting.compareText("file2", "file10") < 0);
            Assert.True(Sorting.compareText("file10", "file9") > 0);
            // When the digit runs are equal, comparison goes on to the following letters.
            Assert.True(Sorting.compareText("a10b", "a10c") < 0);
            // These 14-digit runs are too long for an int and must still order by value.
            Assert.True(Sorting.compareText("IMG20231231235959.jpg", "IMG20240101000000.jpg") < 0);
        }

        [Fact]
        public void caseIsIgnored()
        {
            // Case is ignored completely, giving 0 rather than only a tie-break.
            Assert.Equal(0, Sorting.compareText("Photo1", "photo1"));
            Assert.True(Sorting.compareText("ABC", "abd") < 0);
        }

        [Fact]
        public void nullSortsFirst()
        {
            Assert.Equal(0, Sorting.compareText(null, null));
            Assert.True(Sorting.compareText(null, "a") < 0);
            Assert.True(Sorting.compareText("a", null) > 0);
        }

        [Fact]
        public void equalRunsOfDifferentLengthPutTheShorterFirst()
        {
            // Both runs equal 1, so the shorter "1" comes first; the result is never 0, which
            // keeps the order stable.
            Assert.True(Sorting.compareText("a1", "a01") < 0);
            Assert.True(Sorting.compareText("a01", "a1") > 0);
        }
    }
}
