/*
 * Static helpers read, overwrite, append to and edit text files, always with Encoding.Default.
 * Line edits work on the whole file. WriteLine splits the text on CRLF and writes all of it back,
 * ReadLine scans forward from the start, and RemoveLine rebuilds the file from ReadAllLines. Line
 * numbers start at 1.
 */
using System;
using System.IO;
using System.Text;

namespace CommonData
{
    public class FileEditor
    {

        /// <summary>
        /// Check if a file handle is free.
        /// </summary>
        /// <param name="file">File to check</param>
        /// <returns>true if the file handle is free</returns>
        public static bool FileHandleIsFree(string file)
        {
            Stream stream = null;
            try
            {
                // FileShare.None makes the open fail with IOException while any other handle is
                // open; a missing file fails the same way.
                stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                if (stream != null)
                    stream.Close();
            }
            catch (IOException)
            {
                // Locked or missing: the handle is not free.
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            // The stream stays null only when File.Open threw, so a non-null reference means the
            // exclusive open succeeded.
            return (stream == null ? false : true);
        }
        /// <summary>
        /// A missing file gives an empty string rather than an exception.
        /// </summary>
        public static string ReadFile(string sFilename)
        {
            string sResult = "";
                if (File.Exists(sFilename))
                {
                    using (StreamReader sr = new StreamReader(sFilename, Encoding.Default))
                    {
                        sResult = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            return sResult;
        }
        /// <summary>
        /// The false argument means an existing file is truncated and replaced; a missing file is
        /// created.
        /// </summary>
        public static void WriteFile(string sFilename, string sLines)
        {
            using (StreamWriter sw = new StreamWriter(sFilename, false, Encoding.Default))
            {
                sw.Write(sLines);
                sw.Close();
            }


        }

		public static void Append(string sFilename, string sLines, long offset, SeekOrigin orig)
		{
			// An append-mode stream cannot seek back into the file; the stream is placed before
			// the writer is made, so no preamble is written at the offset.
			FileStream fs = new FileStream(sFilename, FileMode.OpenOrCreate, FileAccess.Write);
			// The offset counts from orig, and OpenOrCreate does not truncate. Bytes beyond the
			// written text stay in place, so this can overwrite the middle of a file.
			fs.Seek(offset, orig);
			using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
			{
				sw.Write(sLines);
				sw.Close();
			}
		}

		public static void Append(string sFilename, string sLines)
        {
            using (StreamWriter sw = new StreamWriter(sFilename, true, Encoding.Default))
            {
                sw.Write(sLines);
                sw.Close();
            }
        }

		public static void AppendLine(string sFilename, string sLines)
		{
			using (StreamWriter sw = new StreamWriter(sFilename, true, Encoding.Default))
			{
				sw.WriteLine(sLines);
				sw.Close();
			}
		}

		/// <summary>
		/// When the file already has iLine lines, bReplace false inserts sLines before that line
		/// and true overwrites it. Otherwise CRLFs are appended until sLines lands on line iLine.
		/// Example: "a\r\nb" with iLine 4 becomes "a\r\nb\r\n\r\n" followed by sLines. A missing
		/// file counts as one empty line.
		/// </summary>
		public static void WriteLine(string sFilename, int iLine, string sLines, bool bReplace)
        {
            string[] lineBreak = new string[] { "\r\n" };
            string sResult = "";
            if (File.Exists(sFilename))
            {
                using (StreamReader sr = new StreamReader(sFilename, Encoding.Default))
                {
                    sResult = sr.ReadToEnd();
                    sr.Close();
                }
            }
            string[] result = sResult.Split(lineBreak, StringSplitOptions.None);
            if (result.Length >= iLine)
            {
                if (bReplace == false)
                    result[iLine - 1] = sLines + "\r\n" + result[iLine - 1];
                else
                    result[iLine - 1] = sLines;

                sResult = "";
                // CRLF goes after every element except the last, so a trailing line break in the
                // original survives as an empty last element.
                for (int i = 0; i < result.Length - 1; i++)
                    sResult = sResult + result[i] + "\r\n";
                sResult += result[result.Length - 1];
            }
            else
            {
                for (int i = 0; i < iLine - result.Length; i++)
                    sResult += "\r\n";
                sResult += sLines;
            }

            using (StreamWriter sw = new StreamWriter(sFilename, false, Encoding.Default))
            {
                sw.Write(sResult);
                sw.Close();
            }


        }

        /// <summary>
        /// Reads up to iLine lines and returns the last one read. If the file ends first, is
        /// missing, or iLine is 0 or less, the result is empty.
        /// </summary>
        public static string ReadLine(string sFilename, int iLine)
        {
            string sResult = "";
            float iReadLine = 0;

            if (File.Exists(sFilename))
            {
                using (StreamReader sr = new StreamReader(sFilename, Encoding.Default))
                {
                    while (!sr.EndOfStream && iReadLine < iLine)
                    {
                        iReadLine++;
                        sResult = sr.ReadLine();
                    }
                    sr.Close();

                    if (iReadLine < iLine)
                        sResult = "";
                }
            }

            return sResult;

        }

        /// <summary>
        /// A line number outside the file keeps the content but still rewrites it. AppendLine puts
        /// a line break after every line, including the last.
        /// </summary>
        public static void RemoveLine(string fileName, int line)
        {
            if (File.Exists(fileName))
            {
                int l = 1;
                StringBuilder sb = new StringBuilder();
                foreach (var readLine in File.ReadAllLines(fileName, Encoding.Default))
                {
                    if (l != line)
                        sb.AppendLine(readLine);
                    l++;
                }
                File.WriteAllText(fileName, sb.ToString(), Encoding.Default);
            }

        }

    }
}
