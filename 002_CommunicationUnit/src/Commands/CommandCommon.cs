using System.Collections.Generic;
using System.Linq;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Argument parsing and field formatting shared by the commands.
    /// </summary>
    internal static class CommandCommon
    {
        /// <summary>
        /// Reads the arguments that follow the command name, given as Name=Value on the command
        /// line or as  Name="Value" by Runner for XML files. An argument without "=" throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Dictionary<string, string> ParseArguments(List<string> data)
        {
            var arguments = new Dictionary<string, string>();
            foreach (string argument in data.Skip(1))
            {
                string[] parts = argument.Split(new[] { '=' }, 2);
                string value = parts[1];
                if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                {
                    value = value.Substring(1, value.Length - 2);
                }
                arguments[parts[0].Trim()] = value;
            }
            return arguments;
        }

        /// <summary>
        /// Returns the defaults with every entry of overrides put over them.
        /// </summary>
        public static Dictionary<string, string> Merge(Dictionary<string, string> defaults, Dictionary<string, string> overrides)
        {
            var result = new Dictionary<string, string>(defaults);
            foreach (var pair in overrides)
            {
                result[pair.Key] = pair.Value;
            }
            return result;
        }

        /// <summary>
        /// Maps each name to its position in names.
        /// </summary>
        public static Dictionary<string, int> CreateOrderNums(string[] names)
        {
            var order = new Dictionary<string, int>();
            for (int i = 0; i < names.Length; i++)
            {
                order[names[i]] = i;
            }
            return order;
        }

        /// <summary>
        /// Block check character: the XOR of all characters.
        /// </summary>
        public static char getBCC(this string text)
        {
            return (char)text.Aggregate(0, (bcc, c) => bcc ^ c);
        }

        /// <summary>
        /// Left-pads with '0' to length; a longer value is returned unchanged.
        /// </summary>
        public static string fillStartWithZeros(this string text, int length)
        {
            return text.PadLeft(length, '0');
        }

        /// <summary>
        /// Right-pads with '0' to length; a longer value is returned unchanged.
        /// </summary>
        public static string fillEndWithZeros(this string text, int length)
        {
            return text.PadRight(length, '0');
        }

        /// <summary>
        /// Pads each part of a dotted IP address to three digits, e.g. "10.0.0.1" gives
        /// "010.000.000.001".
        /// </summary>
        public static string fillIPWithZeros(this string ip)
        {
            return string.Join(".", ip.Split('.').Select(part => part.fillStartWithZeros(3)));
        }
    }
}
