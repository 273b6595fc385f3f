/*
 * Tests the CommonData helpers one at a time: byte, hex, time and IP conversion, line-based file
 * editing, binary serialization and deep copies, DataMirror copies, period values, language texts
 * and the licence check. Files go into CommonDataTestSetup.Dir, which the assembly-wide setup
 * creates and deletes. SwitchGlobalLanguage changes global state, so each language test selects
 * its language before checking texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using CommonData;

namespace Tests.CommonData
{
    public class HelperTests
    {
        [Test]
        public void ConverterHexTimeAndIp()
        {
            // The "0x" prefix and the dots are skipped, so each pair of hex digits becomes one
            // byte.
            byte[] bytes = Converter.StringToByteArray("0x0A.1B.FF");
            CollectionAssert.AreEqual(new byte[] { 0x0A, 0x1B, 0xFF }, bytes);
            Assert.AreEqual("0A1BFF", Converter.UnsignedByteArrayToHexString(bytes));
            // The first byte is the most significant: 0x0A1BFF is 10*65536 + 27*256 + 255 =
            // 662527.
            Assert.AreEqual(0x0A1BFFUL, Converter.UnsignedByteArrayToToULong(bytes));
            // Each pair of hex digits becomes one character: 0x41 gives 'A' and 0x42 gives 'B'.
            Assert.AreEqual("AB", Converter.HexStr2OctetStr("4142"));

            // The value counts seconds since 1970-01-01 UTC. DateTime equality compares ticks
            // only, so Kind plays no part in this check.
            DateTime time = Converter.UintUTCToDateTime(1700000000);
            Assert.AreEqual(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), time);
            Assert.AreEqual(1700000000u, Converter.DateTimeUintUTC(time));

            // The first octet goes into the lowest byte: 192 = 0xC0 is lowest and 2 is highest,
            // which gives 0x0201A8C0 = 33663168.
            Assert.AreEqual(0x0201A8C0u, Converter.IpStringToUint("192.168.1.2"));
            // Dotted hex C0.A8.01.02 names the same four octets, so it must give the same number
            // as a decimal string, "33663168".
            Assert.AreEqual(Converter.IpStringToUint("192.168.1.2").ToString(), Converter.HexStrDotNotationToUlongStrIPAdress("C0.A8.01.02"));
        }

        [Test]
        public void FileEditorLines()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "lines.txt");
            FileEditor.WriteFile(file, "one\r\ntwo\r\nthree");
            FileEditor.WriteLine(file, 2, "TWO", true);
            FileEditor.WriteLine(file, 1, "zero", false);
            Assert.AreEqual("zero\r\none\r\nTWO\r\nthree", FileEditor.ReadFile(file));

            FileEditor.RemoveLine(file, 2);
            Assert.AreEqual("TWO", FileEditor.ReadLine(file, 2));
            Assert.AreEqual("", FileEditor.ReadLine(file, 9));

            Assert.IsTrue(FileEditor.FileHandleIsFree(file));
            // An open handle with FileShare.None makes the check answer false. The using block
            // releases the handle again.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.IsFalse(FileEditor.FileHandleIsFree(file));
        }

        [Test]
        public void SerializeAndCloneCopyDeep()
        {
            Dictionary<string, List<int>> original = new Dictionary<string, List<int>> { { "a", new List<int> { 1, 2 } } };
            string file = Path.Combine(CommonDataTestSetup.Dir, "object.bin");

            // Both calls report success as a bool. Deserialize hands the object back through its
            // out parameter as an untyped object.
            Assert.IsTrue(SerializeManager.Serialize(original, file));
            object read;
            Assert.IsTrue(SerializeManager.Deserialize(file, out read));
            CollectionAssert.AreEqual(original["a"], ((Dictionary<string, List<int>>)read)["a"]);

            Dictionary<string, List<int>> clone = CloneManager.Clone(original);
            // Adding to the clone's list leaves the original at two items, so Clone copied the
            // nested list, not only the dictionary.
            clone["a"].Add(3);
            Assert.AreEqual(2, original["a"].Count);
        }

        [Test]
        public void DeserializeRefusesTypeOutsideData()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "fileinfo.bin");
            // Serialize accepts a FileInfo, but Deserialize then returns false for it instead of
            // throwing.
            Assert.IsTrue(SerializeManager.Serialize(new FileInfo(file), file));

            object read;
            Assert.IsFalse(SerializeManager.Deserialize(file, out read));
        }

        [Test]
        public void FileEditorAppendAtOffsetWritesThere()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "offset.txt");
            File.WriteAllText(file, "abcdef");
            // Writing at offset 2 from the start overwrites "cd" in place, not inserting, so the
            // length stays six characters.
            FileEditor.Append(file, "XY", 2, SeekOrigin.Begin);
            Assert.AreEqual("abXYef", File.ReadAllText(file));
        }

        [Test]
        public void DataMirrorCopyHasOwnValues()
        {
            DataMirror original = new DataMirror();
            original.UserName.value = "user";
            DataMirror copy = original.Copy();
            // Changing both the value and the edit status on the copy leaves the original
            // untouched, so Copy duplicates the nested fields as well.
            copy.UserName.value = "other";
            copy.Password.Status.Edited = true;

            Assert.AreEqual("user", original.UserName.value);
            Assert.IsFalse(original.Password.Status.Edited);
        }

        [Test]
        public void PeriodEntryTakesValueBeyondIntRange()
        {
            // "3000000.123" keeps its digits without the dot in Value. That is 3000000123, which
            // is above int.MaxValue (2147483647), while getDecimalValue keeps the exact decimal.
            PeriodEntry entry = new PeriodEntry("3000000.123", "1.8.0", "kWh", "");
            Assert.AreEqual("3000000123", entry.Value);
            Assert.AreEqual(3000000.123m, entry.getDecimalValue());
        }

        [Test]
        public void LanguageIdSelectsTexts()
        {
            // Switching the language sets CurrentLanguageID, and the text getters follow it.
            Languages.SwitchGlobalLanguage(Languages.EN);
            Assert.AreEqual("EN", CommonResources.CurrentLanguageID);
            Assert.AreEqual("Please select a file", Languages.FileDialogTitle_Open());

            Languages.SwitchGlobalLanguage(Languages.Deutsch);
            Assert.AreEqual("DE", CommonResources.CurrentLanguageID);
            Assert.AreEqual("Bitte Datei auswaehlen", Languages.FileDialogTitle_Open());
        }

        [Test]
        public void ProcessAlreadyStartedHasGermanText()
        {
            Languages.SwitchGlobalLanguage(Languages.Deutsch);
            // Under German the two notices give the same text.
            Assert.AreEqual(Languages.noticeWrongState(), Languages.noticeProcessAlreadStarted());
        }

        [Test]
        public void LicenseIsRefusedAndRequestWritten()
        {
            ToolLicense license = new ToolLicense();
            // The dntlic Licence in this build answers Level.None with zero rest days for every
            // check. CheckLicense also leaves those results in the static CurrentLicenseLevel and
            // RestDays.
            Assert.AreEqual(dntlic.Licence.Level.None, license.CheckLicense());
            Assert.AreEqual(dntlic.Licence.Level.None, ToolLicense.CurrentLicenseLevel);
            Assert.AreEqual(0, ToolLicense.RestDays);

            string file = Path.Combine(CommonDataTestSetup.Dir, "request.lic");
            // The request file is written to the given path and carries the comment text.
            license.LicenseRequest(file, "test request");
            StringAssert.Contains("test request", File.ReadAllText(file));
        }
    }
}
