/*
 * Tests a key=value settings file class against real files. xUnit builds a new instance for each
 * test, so the constructor gives every test its own empty temporary folder and Dispose removes it
 * afterwards. Each test either sets values and saves, or writes raw lines itself, then opens a
 * PropertyFile on the same path and checks what get returns or what text was written.
 */
using System;
using System.IO;
using CWSTransApp;
using Xunit;

namespace CWSTransApp.Tests
{
    // CWSTransApp.properties: what General Settings and Device Config save is what the next start reads
    public class PropertyFileTests : IDisposable
    {
        private readonly string m_Folder;
        private readonly string m_Path;

        public PropertyFileTests()
        {
            // Format "N" gives 32 hex digits with no hyphens, so tests never share a folder or
            // file.
            m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Folder);
            // Only the path is made here; the missing-file test needs the file to be absent.
            m_Path = Path.Combine(m_Folder, "CWSTransApp.properties");
        }

        public void Dispose()
        {
            // True deletes the folder together with the properties file; without it Delete throws
            // on a folder that is not empty.
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void SavedValuesAreReadBackByANewPropertyFile()
        {
            PropertyFile saved = new PropertyFile(m_Path);
            saved.set("terminalDeviceType", "OUTDOOR");
            saved.set("connectionPort", 12000);
            saved.Save();

            // A second instance on the same path shows the values came from disk, and the int
            // 12000 comes back as the text "12000".
            PropertyFile read = new PropertyFile(m_Path);

            Assert.Equal("OUTDOOR", read.get("terminalDeviceType"));
            Assert.Equal("12000", read.get("connectionPort"));
        }

        [Fact]
        public void CommentsAndLinesWithoutEqualsAreSkipped()
        {
            // Lines starting with #, ; or ' are comments, and "email" has no '='; the last line is
            // still read, so skipped lines don't stop parsing.
            File.WriteAllLines(m_Path, new string[] { "#merchant=1", ";user=2", "'pin=3", "email", "serverType=DEMO" });

            PropertyFile file = new PropertyFile(m_Path);

            Assert.Null(file.get("#merchant"));
            Assert.Null(file.get(";user"));
            Assert.Null(file.get("'pin"));
            Assert.Null(file.get("email"));
            Assert.Equal("DEMO", file.get("serverType"));
        }

        [Fact]
        public void QuotesAroundAValueAndWhatFollowsATabAreDropped()
        {
            // Spaces around '=' and a pair of quotes are trimmed, but a lone quote is kept
            // ("\"open"); a tab ends the value, so "ABCD".
            File.WriteAllLines(m_Path, new string[] { "merchant = \"123 456\"", "user='somedude'", "pin=ABCD\tthe pin", "note=\"open" });

            PropertyFile file = new PropertyFile(m_Path);

            Assert.Equal("123 456", file.get("merchant"));
            Assert.Equal("somedude", file.get("user"));
            Assert.Equal("ABCD", file.get("pin"));
            Assert.Equal("\"open", file.get("note"));
        }

        [Fact]
        public void RemovedAndBlankValuesAreNotWritten()
        {
            PropertyFile file = new PropertyFile(m_Path);
            file.set("providerTypes", "RUA,MAGTEK");
            // A value of only whitespace counts as blank, so the saved file holds just
            // laneNumber=7.
            file.set("connectionHost", " ");
            file.set("laneNumber", "7");
            file.remove("providerTypes");
            file.Save();

            Assert.Equal(new string[] { "laneNumber=7" }, File.ReadAllLines(m_Path));
        }

        [Fact]
        public void AMissingFileIsCreatedAndGetGivesTheDefault()
        {
            PropertyFile file = new PropertyFile(m_Path);

            Assert.True(File.Exists(m_Path));
            Assert.Equal("DEMO", file.get("serverType", "DEMO"));
            // The default applies only to that call and is not stored.
            Assert.Null(file.get("serverType"));
        }
    }
}
