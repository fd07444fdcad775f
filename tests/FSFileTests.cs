/*
 * Checks how FSFile splits a file name into extension and base name, and how it classifies files
 * as image, video, music or document from the extension. A helper builds an FSFile with only its
 * name set, and each test asserts on its properties or on the static extension checks.
 */
using Xunit;

namespace WPFExplorer.Tests
{
    public class FSFileTests
    {
        /// <summary>
        /// Sets only FName, so every property checked below is derived from the name alone.
        /// </summary>
        static FSFile file(string name)
        {
            FSFile f = new FSFile();
            f.FName = name;
            return f;
        }

        [Fact]
        public void extensionIsFromTheLastDot()
        {
            // For "a.tar.gz" the split is at the last dot: the extension keeps its dot (".gz") and
            // everything before it ("a.tar") is the base name.
            Assert.Equal(".gz", file("a.tar.gz").ext);
            Assert.Equal("a.tar", file("a.tar.gz").NameWithoutExt);
            // With no dot the extension is empty and the whole name is the base name; a trailing
            // dot yields "." as the extension.
            Assert.Equal("", file("README").ext);
            Assert.Equal("README", file("README").NameWithoutExt);
            Assert.Equal(".", file("x.").ext);
            // A name that starts with its only dot counts entirely as extension, leaving an empty
            // base name.
            Assert.Equal("", file(".hidden").NameWithoutExt);
        }

        [Fact]
        public void typeChecksTakeTheExtensionWithOrWithoutDotInAnyCase()
        {
            // The static checks accept ".JPG" as well as "png", so callers need not normalize dot
            // or case first.
            Assert.True(FSFile.extIsImage(".JPG"));
            Assert.True(FSFile.extIsImage("png"));
            Assert.False(FSFile.extIsImage(".txt"));
            Assert.True(FSFile.extIsVideo("MKV"));
            Assert.True(FSFile.extIsVideo(".mp4"));
            Assert.False(FSFile.extIsVideo(".mp3"));
            Assert.True(FSFile.extIsMusic(".Mp3"));
            Assert.False(FSFile.extIsMusic("avi"));
            Assert.True(FSFile.extIsDocument("HTM"));
            Assert.False(FSFile.extIsDocument(".pdf"));
        }

        [Fact]
        public void fileKindFollowsItsName()
        {
            // The upper-case ".JPEG" extension still counts, and "ogg" is music but not image or
            // video.
            Assert.True(file("Holiday.JPEG").IsImageOrVideo);
            Assert.True(file("clip.wmv").IsImageOrVideo);
            Assert.False(file("song.ogg").IsImageOrVideo);
            Assert.True(file("song.ogg").IsMusic);
        }
    }
}
