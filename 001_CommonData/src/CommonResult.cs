/*
 * Collects the outcome of a syntax check: an error count, the current line number and text length,
 * a success flag and a growing text report. Each notice method appends one newline-terminated
 * entry to that report, with its text built by a Languages helper.
 */
using System.Text;

namespace CommonData
{
    public class CommonResult
    {
        public int errorCount;
        public long currentLinenumber;
        public long currentTextLength;
        /// <summary>
        /// Indent that sets empty-line and empty-column notices under the file title as
        /// sub-entries.
        /// </summary>
        private const string SUBITEM_SPACE = "  ";
        public StringBuilder errorReport = new StringBuilder();
        public bool isSimulated;
        public bool success = true;

        public void noticeSyntaxCheckTitle(string fileName)
        {
            // The leading newline separates each file's block from the entries before it.
            errorReport.Append("\n" + Languages.noticeSyntaxCheckFileTitle(fileName) + "\n");
        }

        public void noticeSyntaxCheckResult(bool success)
        {
            errorReport.Append(Languages.noticeSyntaxCheckResult(success) + "\n");
        }

        public void noticeEmptyLine(long lineNumber)
        {
            errorReport.Append(SUBITEM_SPACE + Languages.noticeEmptyLine(lineNumber) + "\n");
        }

        public void noticeEmptyColumn(long lineNumber, string columnName)
        {
            errorReport.Append(SUBITEM_SPACE + Languages.noticeEmptyColumn(lineNumber, columnName) + "\n");
        }

    }
}
