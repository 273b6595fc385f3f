/*
 * Helpers for semicolon-separated text: number checks, escaping one value for output, and
 * splitting one line back into fields. getCSVFormat quotes values that hold quotes or semicolons,
 * and writes dates and leading-zero numbers in the ="..." spreadsheet-formula form. getCSVParts
 * accepts both forms: it first rewrites ="..." fields into ordinary quoted fields and then scans
 * character by character. The trim helpers post-process the split result.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Parser
{
    public class CSV
    {
        /// <summary>
        /// True when Convert.ToInt64 accepts the text: an optional sign and digits, surrounding
        /// whitespace allowed, within the long range; 1.5 gives false. Null gives true, since
        /// Convert.ToInt64 returns 0 for null.
        /// </summary>
        public static bool isANumber(string str)
        {
            try
            {
                Convert.ToInt64(str);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Empty text counts as valid; null throws at str.Length.
        /// </summary>
        public static bool isANumberOrEmpty(string str)
        {
            if (str.Length > 0)
            {
                try
                {
                    Convert.ToInt64(str);
                    return true;
                }
                catch { }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites str in place, leaving null and empty unchanged. Quote handling returns early,
        /// so a value gets at most one wrapping: a"b becomes "a""b", and a;b becomes "a;b".
        /// </summary>
        public static void getCSVFormat(ref string str)
        {
            bool double_qt = false;
            if (str != null && str.Length > 0)
            {
                if (str.Contains("\""))
                {
                    str = str.Replace("\"", "\"\"");
                    double_qt = true;
                }
                if (str.Contains(";") || double_qt)
                {
                    str = "\"" + str + "\"";
                    return;
                }

                bool wrapAsText = false;
                // Only 19-character text that DateTime.Parse accepts under the current culture is
                // normalised to the fixed yyyy.MM.dd HH:mm:ss layout and then wrapped.
                if (str.Length == 19)
                {
                    DateTime dt;
                    try
                    {
                        dt = DateTime.Parse(str);
                        str = dt.ToString("yyyy.MM.dd HH:mm:ss");                        
                        wrapAsText = true;
                    }
                    catch { }
                }

                // Turns 007 into ="007", which a spreadsheet shows as text with the zero kept; a
                // lone 0 stays as it is.
                if (!wrapAsText && str[0] == '0' && str.Length > 1 && isANumber(str))
                {
                    wrapAsText = true;
                }

                if (wrapAsText)
                {
                    str = "=\"" + str + "\"";
                    return;
                }                
            }
        }

        /// <summary>
        /// Trimming runs after the quotes are removed, so spaces at the ends of quoted values are
        /// lost too.
        /// </summary>
        public static string[] getCSVPartsTrimed(string str)
        {
            string[] res = getCSVParts(str);
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = res[i].Trim();
            }
            return res;
        }

        public static void trimCSVParts(string[] parts)
        {
            if (parts != null)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = parts[i].Trim();
                }
            }

        }

        /// <summary>
        /// Splits one line on semicolons; empty text gives an empty array, not one empty field.
        /// Example: a;"b;c";"d""e" yields a, b;c and d"e.
        /// </summary>
        public static string[] getCSVParts(string str)
        {
            StringBuilder sb = new StringBuilder();
            int double_qt = 0, pos, len, markerPos, start = 0, pre_semi = 0;
            List<string> parts = new List<string>();
            char chr;
            len = str.Length;

            pos = 0;
            if (len > 0)
            {
                // Empty formula fields become plain empty fields, so a;="";b turns into a;;b, and
                // a ;="" at the very end is cut to a trailing ; that gives an empty last field.
                str = str.Replace(";=\"\";", ";;");
                len = str.Length;
                pos = str.IndexOf(";=\"\"", pos, len - pos);
                // The pos != -1 test stops a 3-character line from matching when nothing was
                // found, since -1 + 4 equals 3.
                if (pos + 4 == len && pos != -1)
                {
                    str = str.Substring(start, len - 3);
                    len = str.Length;
                }

                pos = 0;
                // A leading ="..." field is cut out directly, as the text between =" and the
                // character before the first semicolon: ="007";x gives 007 and leaves x to be
                // scanned. getCSVFormat uses this form only for values without semicolons.
                if (str[0] == '=' && str[1] == '"')
                {
                    pos = 2;
                    for (; pos < len; pos++)
                    {
                        if (str[pos] == ';')
                        {
                            parts.Add(str.Substring(2, pos - 3));
                            str = str.Substring(pos + 1, len - (pos + 1));
                            // A second ="..." field right after it becomes an ordinary quoted field.
                            if (str.StartsWith("=\""))
                                str = str.Substring(1);
                            len = str.Length;

                            pos = 0;
                            break;
                        }
                    }
                    // No semicolon was found, so the whole line was one formula field; pre_semi =
                    // len then skips the character scan.
                    if (pos == len)
                    {
                        parts.Add(str.Substring(2, pos - 3));
                    }
                    pre_semi = pos;
                }
                for (; pos < len; )
                {
                    // Each later ;=" marker loses its =, so ;="007" is copied as ;"007" and is
                    // parsed as an ordinary quoted field.
                    if ((markerPos = str.IndexOf(";=\"", pos, len - pos)) > -1)
                    {
                        pos = markerPos + 3;
                        if (pos < len)
                        {
                            if (str[pos] != '"')
                            {
                                sb.Append(str.Substring(start, pos - start - 3) + ";\"");
                            }
                            else
                            {
                                // A ;="" at the end of the line becomes a bare ; that gives an
                                // empty last field; followed by more text, it is copied unchanged.
                                if (pos + 1 >= len)
                                {
                                    sb.Append(str.Substring(start, pos - start - 3) + ";");
                                }
                                else
                                {
                                    sb.Append(str.Substring(start, pos - start));
                                }
                            }
                        }
                        start = pos;
                        continue;
                    }
                    break;
                }
                if (sb.ToString().Length > 0)
                {
                    if (start < len - 1)
                    {
                        sb.Append(str.Substring(start, len - start));
                    }
                    str = sb.ToString();
                    sb = new StringBuilder();
                }

                if (pre_semi < len)
                {
                    // Doubled quotes inside a quoted field are collapsed while scanning and not
                    // counted, so double_qt counts only the opening and closing quotes, and a
                    // semicolon ends the field only when it has no quotes, or when it follows a
                    // closing quote.
                    len = str.Length;
                    for (; pre_semi < len; pre_semi++)
                    {
                        chr = str[pre_semi];
                        if (chr == '\"')
                        {
                            if (double_qt == 1 && pre_semi + 1 < len && str[pre_semi + 1] == '\"')
                                pre_semi++;
                            else
                                double_qt++;
                        }
                        if (chr != ';')
                        {
                            sb.Append(chr);
                        }
                        else if (pre_semi == 0)
                        {
                            // A semicolon in the first position yields an empty first field.
                            parts.Add(sb.ToString());
                        }
                        else if (pre_semi + 1 < len)
                        {
                            // A semicolon right after a quote closes the field only once both of
                            // its quotes are counted; the field is stored without its outer quotes
                            // and the counter restarts.
                            if (str[pre_semi - 1] == '\"')
                            {
                                if (str[pre_semi + 1] == '\"' && double_qt <= 1)
                                {
                                    sb.Append(chr);
                                }
                                else if (double_qt >= 2)
                                {
                                    parts.Add(sb.ToString().Substring(1, sb.ToString().Length - 2));
                                    sb = new StringBuilder();
                                    double_qt = 0;
                                }
                                else
                                {
                                    sb.Append(chr);
                                }
                            }
                            else if (double_qt == 0)
                            {
                                parts.Add(sb.ToString());
                                sb = new StringBuilder();
                            }
                            else
                            {
                                sb.Append(chr);
                            }
                        }
                        else if (double_qt == 0)
                        {
                            // A final semicolon ends the field, and the code after the loop adds
                            // one more, empty field, so a; yields a and an empty string.
                            parts.Add(sb.ToString());
                            sb = new StringBuilder();
                        }
                        else
                        {
                            if (double_qt >= 2 && str[pre_semi - 1] == '\"')
                            {
                                parts.Add(sb.ToString().Substring(1, sb.ToString().Length - 2));
                                sb = new StringBuilder();
                            }
                            else
                            {
                                sb.Append(chr);
                            }
                        }

                    }

                    // If the leftover last field was quoted, it is trimmed and loses its outer
                    // quotes when at least one character lies between them.
                    if (double_qt > 0)
                    {
                        str = sb.ToString().Trim();
                        if (str.Length >= 3 && str[0] == '\"' && str[str.Length - 1] == '\"')
                        {
                            parts.Add(str.Substring(1, str.Length - 2));
                        }
                        else
                        {
                            parts.Add(str);
                        }
                    }
                    else
                    {
                        parts.Add(sb.ToString());
                    }
                }
            }
            return parts.ToArray();
        }

    }
}
