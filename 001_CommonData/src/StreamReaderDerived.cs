/*
 * StreamReader with its own character counter, Pos, which moves only for characters read through
 * ReadLine and ReadNoChangeLine. Seek sets the counter to the offset whatever the origin, so Pos
 * matches the stream position only for SeekOrigin.Begin with one byte per character.
 */
using System.Text;
using System.IO;

namespace CommonData
{
    public class StreamReaderDerived : StreamReader 
    {
        private long _pos = 0;

        public StreamReaderDerived(string path,Encoding enc)
            : base(path, enc)
        {
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            _pos = offset;
            // Without discarding, the next read would still return characters buffered from the
            // old position.
            DiscardBufferedData();
            return this.BaseStream.Seek(offset, origin);
        }

        /// <summary>
        /// A CR is never added to the result and only LF ends a line, so CRLF and LF both work
        /// while a lone CR does not. Returns "" for an empty line, null at end of input.
        /// </summary>
        public string ReadNoChangeLine()
        {
            char c;
            int i;
            string rStr = null;
            while ((i = base.Read()) != (-1))
            {
                c = (char)i;
                _pos++;
                if (c == '\r')
                {
                    if ((i = base.Peek()) != (-1) && c == '\n')
                    {
                        base.Read();
                        _pos++;
                        if (rStr == null)
                            rStr = "";
                        break;
                    }
                    continue;
                }
                else if (c == '\n')
                {
                    if (rStr == null)
                        rStr = "";
                    break;
                }

                rStr += c;
            }
            return rStr;
        }

        /// <summary>
        /// Any run of CR and LF characters ends a single line, so blank lines are skipped over
        /// instead of being returned, also at the start of the input. Null means end of input.
        /// </summary>
        public override string ReadLine()
        {
            char c;
            int i;
            string rStr = null;
            while ((i = base.Read()) != (-1))
            {
                c = (char)i;
                _pos++;
                if (IsFeed(c))
                {
                    // For ab\r\ncd the CR is skipped because an LF follows, and the LF ends the
                    // line, so ab comes back, Pos grows by 4 and the next call starts at c.
                    if (rStr == null || ((i = base.Peek()) != (-1) && IsFeed((char)i)))
                    {
                        continue;
                    }
                    break;
                }
                rStr += c;
            }
            return rStr;
        }

        private bool IsFeed(char c)
        {
            if (c == '\r' || c == '\n') 
                return true;
            return false;
        }

        public long Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }
    }
}
