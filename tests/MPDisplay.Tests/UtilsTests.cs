/*
 * Checks MPD_Xml against the MPDisplay.xml in the test's base directory and against a file that
 * does not exist. Also checks that MPD2_Log writes one levelled line per call and empties the file
 * when restarted without append.
 */
namespace MPDisplay.Tests {
    using System;
    using System.IO;
    using global::MPDisplay.Utils;
    using Xunit;

    public class UtilsTests {
        [Fact]
        public void SettingsGiveTheShippedValuesAndDefaultsForWhatIsMissingOrUnparsable() {
            using(MPD_Xml xmlreader = new MPD_Xml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MPDisplay.xml"))) {
                Assert.Equal("16:9", xmlreader.GetValueAsString("ScreenSettings", "ScreenAspect", "4:3"));
                Assert.Equal(44444, xmlreader.GetValueAsInt("Connection", "Port", 0));
                Assert.True(xmlreader.GetValueAsBool("Advanced", "RestartOnException", false));
                Assert.Equal("fallback", xmlreader.GetValueAsString("Connection", "Missing", "fallback"));
                // ScreenAspect holds "16:9", which int.TryParse rejects, so the default 7 comes
                // back.
                Assert.Equal(7, xmlreader.GetValueAsInt("ScreenSettings", "ScreenAspect", 7));
                Assert.False(xmlreader.GetValueAsBool("Connection", "Name", false));
            }
            // A fresh GUID name does not exist, so the constructor leaves the root null and every
            // lookup gives its default.
            using(MPD_Xml xmlreader = new MPD_Xml(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"))) {
                Assert.Equal(1280, xmlreader.GetValueAsInt("ScreenSettings", "ScreenWidth", 1280));
            }
        }

        [Fact]
        public void LogWritesLevelledLinesAndStartsANewFileWithoutAppend() {
            // The trailing separator is needed because MPD2_Log joins folder and name by plain
            // concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            MPD2_Log log = new MPD2_Log();
            log.StartLogging(folder, "MPDisplayGUI", false);
            log.Info("started");
            log.Error("failed");
            string[] lines = File.ReadAllLines(folder + "MPDisplayGUI.log");
            Assert.Equal(2, lines.Length);
            Assert.Contains("[INFO] started", lines[0]);
            Assert.Contains("[ERROR] failed", lines[1]);

            // Restarting with append false empties the file, so only the line written after it
            // remains.
            log.StartLogging(folder, "MPDisplayGUI", false);
            log.Info("again");
            Assert.Single(File.ReadAllLines(folder + "MPDisplayGUI.log"));
            Directory.Delete(folder, true);
        }
    }
}
