using WPFExplorer;
using Xunit;

namespace WPFExplorer.Tests
{
    public class SortingTests
    {
        [Fact]
        public void digitRunsCompareByValue()
        {
            Assert.True(Sorting.compareText("file2", "file10") < 0);
        }
    }
}
