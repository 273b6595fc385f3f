/*
 * Tests the CSV field encoding and splitting, reading delivery sheets, loading the
 * generation-method map shipped with the program, and the StreamReaderDerived line reading,
 * position and seek. Files are written into CommonDataTestSetup.Dir with an explicit encoding, so
 * byte positions and text match what the reader sees.
 */
using System.IO;
using System.Text;
using NUnit.Framework;
using CommonData;
using Parser;

namespace Tests.CommonData
{
    public class ParserTests
    {
        [Test]
        public void CsvFormatAndPartsRoundTrip()
        {
            // "007" becomes ="007" so its leading zeros survive. A field holding ';' or '"' is
            // quoted with the inner quote doubled. "plain" and "" stay as they are.
            string[] fields = { "007", "a;\"b", "plain", "" };
            string[] formatted = (string[])fields.Clone();
            for (int i = 0; i < formatted.Length; i++)
                CSV.getCSVFormat(ref formatted[i]);
            string line = string.Join(";", formatted);

            Assert.AreEqual("=\"007\";\"a;\"\"b\";plain;", line);
            // Splitting the joined line must give back the four original fields, including the
            // trailing empty one.
            CollectionAssert.AreEqual(fields, CSV.getCSVParts(line));
        }

        [Test]
        public void DeliverySheetReadsRowsByHeaderColumns()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "delivery.csv");
            // The columns are found by their header titles, and "0A-01-23" loses its hyphens to
            // become "0A0123". The quoted comment keeps its semicolon. The trailing CRLF adds no
            // row.
            File.WriteAllText(file, "Comment;Server-ID;User_Name;User_Passwort;Calling-ID\r\n"
                + "first;0A-01-23;user1;pw1;call1\r\n\"second; quoted\";0B;user2;pw2;call2\r\n", Encoding.Default);
            DeliverySheet sheet = new DeliverySheet();

            Assert.IsTrue(sheet.ReadFile(file));
            Assert.AreEqual(2, sheet.Rows.Count);
            DeliverysheetData row = sheet.Rows[0];
            // The properties are checked in a different order from the file's columns, which shows
            // they are matched by header title, not by position.
            CollectionAssert.AreEqual(new[] { "0A0123", "user1", "pw1", "call1", "first" },
                new[] { row.ServerId, row.User, row.Password, row.CallingId, row.Comment });
            Assert.AreEqual("second; quoted", sheet.Rows[1].Comment);
        }

        [Test]
        public void GenerationMethodsComeFromShippedMap()
        {
            MethodDictionary map = new MethodDictionary();
            map.readGenerationMethods();

            Assert.AreEqual("KundenAustauschMapMUC", map.MapName);
            Assert.AreEqual("1.0", map.MapVersion);
            GenerationMethod method = map.Methods["Fixed"];
            Assert.AreEqual("Fixed user and password", method.friendly);
            Assert.IsTrue(method.DC_GPRS && method.GPRS && method.PLC && method.LANDSL);
        }

        [Test]
        public void ReadNoChangeLineSplitsCrLfAndCountsPosition()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "crlf.txt");
            // The ASCII text holds "ab", an empty line and "cd" without a final line break.
            File.WriteAllText(file, "ab\r\n\r\ncd", Encoding.ASCII);
            using (StreamReaderDerived reader = new StreamReaderDerived(file, Encoding.ASCII))
            {
                Assert.AreEqual("ab", reader.ReadNoChangeLine());
                // "ab" plus CR and LF is 4 bytes. The CRLF pair counts as one break, so the next
                // call returns the empty line between the breaks.
                Assert.AreEqual(4, reader.Pos);
                Assert.AreEqual("", reader.ReadNoChangeLine());
                Assert.AreEqual("cd", reader.ReadNoChangeLine());
                // Past the end of the file the reader returns null.
                Assert.IsNull(reader.ReadNoChangeLine());
            }
        }

        [Test]
        public void CsvPartsUnwrapTwoLeadingZeroFields()
        {
            // Both leading fields in the ="..." form are unwrapped back to their digits.
            CollectionAssert.AreEqual(new[] { "007", "008", "x" }, CSV.getCSVParts("=\"007\";=\"008\";x"));
        }

        [Test]
        public void CsvPartsKeepSemicolonAfterEscapedQuote()
        {
            string field = "a\";b";
            // The field becomes "a"";b", so the semicolon sits inside quotes and must not split
            // the field.
            CSV.getCSVFormat(ref field);
            CollectionAssert.AreEqual(new[] { "x", "a\";b", "c" }, CSV.getCSVParts("x;" + field + ";c"));
        }

        /// <summary>
        /// The header lacks the User_Name and User_Passwort titles, and ReadFile must refuse it.
        /// The timeout fails the test if the call does not return within 10 seconds.
        /// </summary>
        [Test, Timeout(10000)]
        public void DeliverySheetShortHeaderWithoutUserTitlesIsRefused()
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, "short.csv");
            File.WriteAllText(file, "Comment;Server-ID\r\nfirst;0A\r\n", Encoding.Default);

            Assert.IsFalse(new DeliverySheet().ReadFile(file));
        }

        [Test]
        public void StreamReaderDerivedSeekReadsFromNewPosition()
        {
            using (StreamReaderDerived reader = Reader("seek.txt", "ab\ncd\n"))
            {
                Assert.AreEqual("ab", reader.ReadLine());
                // After seeking back to 0, reading starts again at the file start, so the line
                // already returned is read again.
                reader.Seek(0, SeekOrigin.Begin);
                Assert.AreEqual("ab", reader.ReadLine());
            }
        }

        [Test]
        public void StreamReaderDerivedReadLineSkipsLeadingBreak()
        {
            // The leading CRLF is skipped, whereas StreamReader.ReadLine would first return an
            // empty string.
            using (StreamReaderDerived reader = Reader("leading.txt", "\r\nab\r\ncd"))
            {
                Assert.AreEqual("ab", reader.ReadLine());
                Assert.AreEqual("cd", reader.ReadLine());
                Assert.IsNull(reader.ReadLine());
            }
        }

        /// <summary>
        /// The caller owns the returned reader and disposes it.
        /// </summary>
        private static StreamReaderDerived Reader(string name, string text)
        {
            string file = Path.Combine(CommonDataTestSetup.Dir, name);
            File.WriteAllText(file, text, Encoding.ASCII);
            return new StreamReaderDerived(file, Encoding.ASCII);
        }
    }
}
