using System;
using System.Linq;
using System.Text;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Builds the text of the answers and converts the fields of the device replies.
    /// </summary>
    public static class AnswerFormats
    {
        /// <summary>
        /// Names of the control characters 0x00 to 0x1F, written as e.g. "&lt;ACK&gt;".
        /// </summary>
        private static readonly string[] controlNames =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        /// <summary>
        /// Builds an answer: the result, both timestamps and then the parameter lines.
        /// </summary>
        /// <param name="isSuccessful">false for an error answer</param>
        /// <param name="parameters">parameter lines, as made by CreateParamsString</param>
        /// <param name="timestamp1">start of the command</param>
        /// <param name="timestamp2">end of the command</param>
        public static string CreateAnswer(bool isSuccessful, string parameters, string timestamp1, string timestamp2)
        {
            string answer = CreateParamsString(
                CreateParamString("Result", isSuccessful ? "OK" : "ERROR"),
                CreateParamString("Timestamp1", timestamp1),
                CreateParamString("Timestamp2", timestamp2));
            return string.IsNullOrEmpty(parameters) ? answer : answer + "\n" + parameters;
        }

        /// <summary>
        /// Builds one parameter line "name=value".
        /// </summary>
        public static string CreateParamString(string name, string value)
        {
            return name + "=" + value;
        }

        /// <summary>
        /// Joins parameter lines, one a line.
        /// </summary>
        public static string CreateParamsString(params string[] parameters)
        {
            return string.Join("\n", parameters);
        }

        /// <summary>
        /// Replaces each control character by its name in angle brackets, e.g. 0x06 by "&lt;ACK&gt;".
        /// </summary>
        public static string FormatAnswerString(string answer)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in answer ?? string.Empty)
            {
                if (c < controlNames.Length)
                {
                    result.Append("<" + controlNames[c] + ">");
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Reverses FormatAnswerString: each "&lt;ACK&gt;"-style name becomes its control character.
        /// </summary>
        public static string UnFormatAnswerString(string answer)
        {
            for (int i = 0; i < controlNames.Length; i++)
            {
                answer = answer.Replace("<" + controlNames[i] + ">", ((char)i).ToString());
            }
            return answer;
        }

        /// <summary>
        /// Removes the leading zeros of a number, keeping one "0" for zero: "075" gives "75", "00"
        /// gives "0".
        /// </summary>
        public static string TrimLeadingZeros(string value)
        {
            string trimmed = value.TrimStart('0');
            return trimmed.Length == 0 ? "0" : trimmed;
        }

        /// <summary>
        /// Returns the used part of a zero-filled string field, whose length is given by its
        /// length field; the whole field if that length is no number.
        /// </summary>
        /// <param name="field">field as read from the device</param>
        /// <param name="length">decimal length</param>
        public static string ToStringWithLength(string field, string length)
        {
            int count;
            if (!int.TryParse(length, out count))
            {
                return field;
            }
            return field.Substring(0, Math.Max(0, Math.Min(count, field.Length)));
        }

        /// <summary>
        /// Removes the leading zeros of each part of an IP address: "193.254.160.001" gives
        /// "193.254.160.1".
        /// </summary>
        public static string RemoveZerosInIP(string ip)
        {
            return string.Join(".", ip.Split('.').Select(TrimLeadingZeros));
        }
    }
}
