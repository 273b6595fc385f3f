/*
 * Tests how Configuration saves and reads back typed settings and a broadcast device grid, using
 * files in a temporary folder. The untyped-namespace setup fixture runs first and points the
 * configuration path at that folder. The other test classes in this assembly keep their files in
 * the same folder. Each round trip writes values, then changes or clears them in memory, then
 * reads them back, so a passing check shows the value came from the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using CommonData;

/// <summary>
/// Points CONFIGURATION_PATH at a temporary folder before any test touches Configuration, whose
/// file paths are fixed when the class is first used; the folder also holds the other test files.
/// </summary>
[SetUpFixture]
public class CommonDataTestSetup
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no hyphens) makes the folder name unique for each run.
    /// The field is static, so HelperTests and ParserTests build their file paths from the same
    /// folder.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "CommonDataTests" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// In NUnit, a SetUpFixture outside any namespace covers the whole assembly, so this runs once
    /// before every test in it.
    /// </summary>
    [OneTimeSetUp]
    public void SetUp()
    {
        CommonResources.CONFIGURATION_PATH = Path.Combine(Dir, "Configuration");
        Directory.CreateDirectory(Dir);
    }

    [OneTimeTearDown]
    public void TearDown()
    {
        // The recursive delete runs once after all tests and removes every file the tests left in
        // the folder.
        Directory.Delete(Dir, true);
    }
}

namespace Tests.CommonData
{
    /// <summary>
    /// Both broadcast tests write to and read from the same broadcast file, and each one saves its
    /// own grid before reading.
    /// </summary>
    public class ConfigurationTests
    {
        [Test]
        public void ConfigRoundTripRestoresTypedSettings()
        {
            // The current settings are saved, overwritten and read back, so they end as they began.
            bool clearDJs = CommonResources.clearDJsAfterConnected, toneDialing = CommonResources.modemToneDialing;
            eDeviceTypeSelectionMode mode = CommonResources.deviceTypeSelectionMode;
            int timeout = CommonResources.Timeout_All, baudrate = CommonResources.modemBaudrate;
            string lanIP = CommonResources.tcpServerIP, language = CommonResources.CurrentLanguageID;
            // This save writes the current values, so the later readConfig restores exactly what
            // was captured above and the test leaves the settings as it found them.
            Configuration.saveConfig();

            // Every setting gets a value different from the saved one: booleans are negated, the
            // enum and ints are increased by one, and strings are lengthened. If readConfig
            // skipped a setting, its assertion would fail. The enum may land on an unnamed value,
            // which C# allows.
            CommonResources.clearDJsAfterConnected = !clearDJs;
            CommonResources.modemToneDialing = !toneDialing;
            CommonResources.deviceTypeSelectionMode = mode + 1;
            CommonResources.Timeout_All = timeout + 1;
            CommonResources.modemBaudrate = baudrate + 1;
            CommonResources.tcpServerIP = lanIP + "0";
            CommonResources.CurrentLanguageID = language + "X";
            Configuration.readConfig();

            // The schema file sits next to the configuration in CONFIGURATION_PATH, which shows
            // that saveConfig wrote into the folder set by the setup fixture.
            Assert.IsTrue(File.Exists(Path.Combine(CommonResources.CONFIGURATION_PATH, "config_schema.xml")));
            Assert.AreEqual(clearDJs, CommonResources.clearDJsAfterConnected);
            Assert.AreEqual(toneDialing, CommonResources.modemToneDialing);
            Assert.AreEqual(mode, CommonResources.deviceTypeSelectionMode);
            Assert.AreEqual(timeout, CommonResources.Timeout_All);
            Assert.AreEqual(baudrate, CommonResources.modemBaudrate);
            Assert.AreEqual(lanIP, CommonResources.tcpServerIP);
            Assert.AreEqual(language, CommonResources.CurrentLanguageID);
        }

        [Test]
        public void BroadcastGridRoundTrip()
        {
            DataGridView saved = Grid();
            // The four cells follow the column order built by Grid, and the assertions below index
            // them in that same order.
            saved.Rows.Add(new object[] { "0A0123", "127.0.0.1", "DNT", "MUC" });
            CommonResources.broadcastTimestamp = "2024-05-06 07:08:09";
            Configuration.saveBroadcast(saved);

            // Clearing the timestamp after the save means the assertion on it can only pass if
            // readBroadcast restored it from the file.
            CommonResources.broadcastTimestamp = "";
            DataGridView read = Grid();
            Configuration.readBroadcast(read);

            Assert.AreEqual("2024-05-06 07:08:09", CommonResources.broadcastTimestamp);
            CollectionAssert.AreEqual(new[] { "0A0123", "127.0.0.1", "DNT", "MUC" },
                new[] { read.Rows[0].Cells[0].Value, read.Rows[0].Cells[1].Value, read.Rows[0].Cells[2].Value, read.Rows[0].Cells[3].Value });
        }

        [Test]
        public void BroadcastDeviceWithEmptyCellIsRead()
        {
            DataGridView saved = Grid();
            // A null IP cell in the first row is read back as an empty string, and the row after
            // it is still read, so an empty cell does not end the list.
            saved.Rows.Add(new object[] { "0A0123", null, "DNT", "MUC" });
            saved.Rows.Add(new object[] { "0B0456", "127.0.0.2", "DNT", "MUC" });
            Configuration.saveBroadcast(saved);

            DataGridView read = Grid();
            Configuration.readBroadcast(read);

            Assert.AreEqual("", read.Rows[0].Cells[1].Value);
            Assert.AreEqual("0B0456", read.Rows[1].Cells[0].Value);
            // Both grids are built by Grid and count their rows the same way, so equal counts mean
            // no row was lost or added.
            Assert.AreEqual(saved.Rows.Count, read.Rows.Count);
        }

        /// <summary>
        /// Each column name is used as both the column name and its header text.
        /// </summary>
        private static DataGridView Grid()
        {
            DataGridView dgv = new DataGridView();
            foreach (string name in new[] { "ServerID", "IP", "Manufacturer", "Type" })
                dgv.Columns.Add(name, name);
            return dgv;
        }
    }
}
