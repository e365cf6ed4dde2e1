/*
 * Writes INI text to a temp file and checks that IniReader's writes, value reads and key listings
 * agree with each other and with the file's contents.
 */
using System.IO;
using WmsConn;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// WmsConn.IniReader on a real INI file, through kernel32's profile functions (stubs/kernel32 under Mono).
    /// </summary>
    public class IniReaderTests
    {
        static IniReader NewIni(string text)
        {
            // Every call rewrites the same temp path, so each test starts from the text it passes
            // in.
            string path = Path.Combine(Path.GetTempPath(), "wms-inireader-tests.ini");
            File.WriteAllText(path, text);
            return new IniReader(path);
        }

        [Fact]
        public void SetValueWritesWhatGetValueAndReadKeysRead()
        {
            var ini = NewIni("[db]\nServer = 127.0.0.1\n\n[log]\nLevel=1\n");
            ini.SetValue("db", "Database", "wms");
            ini.SetValue("db", "Server", "db01");
            Assert.Equal("db01", ini.GetValue("db", "Server"));
            Assert.Equal("wms", ini.GetValue("db", "Database"));
            // ReadKeys keeps file order: Server, which already existed and was updated in place,
            // comes before the appended Database.
            Assert.Equal(new object[] { "Server", "Database" }, ini.ReadKeys("db").ToArray());
            Assert.Equal(new object[] { "Level" }, ini.ReadKeys("log").ToArray());
        }

        [Fact]
        public void MissingKeysAndSectionsReadEmpty()
        {
            var ini = NewIni("[db]\nServer=127.0.0.1\n");
            // A missing key or a missing section reads as an empty string, and ReadKeys on a
            // missing section yields nothing.
            Assert.Equal("", ini.GetValue("db", "Port"));
            Assert.Equal("", ini.GetValue("nosuch", "Server"));
            Assert.Empty(ini.ReadKeys("nosuch"));
        }
    }
}
