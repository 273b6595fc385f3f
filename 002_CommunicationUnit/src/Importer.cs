/*
 * Reads answer definitions from a line-based text file and writes answers out as XML. Import walks
 * the lines lazily: a W property names an entry's command and class, a D property starts its data,
 * and the plain lines after it add to the data until a comment or property line ends the block.
 * formatData joins the data and cuts it into framed 64-character parts. parseAnswer turns the
 * framed data into an Answer subtype, or into null for pairs it does not handle; Export skips
 * those nulls when it writes the configuration element.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using CommunicationUnit.Answers;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CommunicationUnit
{
    /// <summary>
    /// Importer
    /// </summary>
    public class Importer
    {
        /// <summary>
        /// Property keys, matched exactly and case-sensitively by the switch in Import.
        /// </summary>
        private const string COMMAND_KEY = "W";
        private const string DATA_KEY = "D";
        /// <summary>
        /// Largest number of data characters in one framed part.
        /// </summary>
        private const int PART_SIZE = 64;

        /// <summary>
        /// A comment is a line whose very first character is a semicolon; leading spaces make it a
        /// plain line instead.
        /// </summary>
        private static readonly Regex commentRegexp = new Regex(@"^;.*$");
        /// <summary>
        /// Any line with a colon counts as a property. The greedy key runs up to the last colon, so
        /// "a:b:c" gives the key "a:b" and the value "c".
        /// </summary>
        private static readonly Regex propertyRegexp = new Regex(@"^(.+):(.*)$");

        /// <summary>
        /// Import answers from cnf file
        /// </summary>
        /// <param name="fileName">Path to file</param>
        /// <returns>Array of <see cref="Answer"/></returns>
        public static IEnumerable<Answer> Import(string fileName)
        {
            // Runs only when the result is first enumerated, so file errors also appear at that
            // point.
            string[] lines = File.ReadAllLines(fileName);

            string commandName = string.Empty;
            string className = string.Empty;
            List<string> currentData = new List<string>();
            bool isData = false;

            foreach (string line in lines)
            {
                // A comment line ends any data block but keeps the current command and class.
                if (commentRegexp.IsMatch(line))
                {
                    isData = false;
                    continue;
                }

                Match propertyMatch = propertyRegexp.Match(line);

                if (propertyMatch.Success)
                {
                    // Every property line, known or not, ends the current data block.
                    isData = false;

                    switch (propertyMatch.Groups[1].Value)
                    {
                        case COMMAND_KEY:
                            string[] command = propertyMatch.Groups[2].Value.Split(',');
                            // A W value without a comma is ignored, and any comma parts after the
                            // class are dropped.
                            if (command.Length > 1)
                            {
                                // A new command ends the entry before it, which is emitted with its
                                // own command and class first.
                                if (!string.IsNullOrEmpty(commandName) && !string.IsNullOrEmpty(className) && currentData.Count > 0)
                                {
                                    yield return parseAnswer(commandName, className, formatData(currentData));
                                    currentData.Clear();
                                }
                                commandName = command[0].Trim();
                                className = command[1].Trim();
                            }
                            break;
                        case DATA_KEY:
                            isData = true;
                            string data = propertyMatch.Groups[2].Value;
                            // An empty D value opens the block without adding data; an entry whose
                            // data stays empty is never emitted.
                            if (!string.IsNullOrEmpty(data))
                            {
                                currentData.Add(data);
                            }
                            break;
                    }
                }
                else
                {
                    // Plain lines outside a data block are ignored.
                    if (isData)
                    {
                        currentData.Add(line);
                    }
                }

                // The answer is emitted once the data block is ended by a property or comment
                // line; a block at the end of the file is emitted after the loop.
                if (!string.IsNullOrEmpty(commandName) && !string.IsNullOrEmpty(className) && currentData.Count > 0 && !isData)
                {
                    Answer answerResult = parseAnswer(commandName, className, formatData(currentData));

                    commandName = string.Empty;
                    className = string.Empty;
                    currentData.Clear();

                    yield return answerResult;
                }
            }

            // A data block still open at the end of the file is emitted here.
            if (!string.IsNullOrEmpty(commandName) && !string.IsNullOrEmpty(className) && currentData.Count > 0)
            {
                yield return parseAnswer(commandName, className, formatData(currentData));
            }
        }

        /// <summary>
        /// Joins the lines with no separator. It frames each part as STX, "0000(", the part and
        /// ")", then EOT if another part follows or ETX for the last part, then "a". It is called
        /// only with a non-empty list, as Aggregate throws on an empty one. Example: 130 characters
        /// give 130/64+1 = 3 parts of 64, 64 and 2 characters.
        /// </summary>
        private static string formatData(List<string> data)
        {
            string joinedData = data.Aggregate((x, y) => x + y);

            // Part i takes 64 characters when more text follows it; otherwise it takes the rest of
            // the string.
            IEnumerable<string> parts = Enumerable.Range(0, joinedData.Length / PART_SIZE + 1).Select(i => (i + 1) * PART_SIZE < joinedData.Length ? joinedData.Substring(i * PART_SIZE, PART_SIZE) : joinedData.Substring(i * PART_SIZE));

            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < parts.Count(); i++)
            {
                stringBuilder.Append("\x02");
                stringBuilder.Append("0000(");
                stringBuilder.Append(parts.ElementAt(i));
                stringBuilder.Append(")");
                if (i != parts.Count() - 1)
                {
                    stringBuilder.Append("\x04");
                }
                else
                {
                    stringBuilder.Append("\x03");
                }
                stringBuilder.Append("a");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Maps the command and class, compared ordinally and ignoring case, to an Answer type.
        /// Only command W1 with class C60, C61, C70, C76, C78, C79 or C82 gives an answer; C54 and
        /// any other pair return null. C60 and C61 share ReadClass6xAnswer and differ only in
        /// ClassNumber.
        /// </summary>
        private static Answer parseAnswer(string commandName, string className, string data)
        {
            Answer result = null;

            if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C54", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // C54 answers are not imported
            }
            else
            {
                if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C60", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = new ReadClass6xAnswer(data);
                    (result as ReadClass6xAnswer).ClassNumber = "60";
                }
                else
                {
                    if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C61", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result = new ReadClass6xAnswer(data);
                        (result as ReadClass6xAnswer).ClassNumber = "61";
                    }
                    else
                    {
                        if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C70", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            result = new ReadClass70Answer(data);
                        }
                        else
                        {
                            if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C76", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                result = new ReadClass76Answer(data);
                            }
                            else
                            {
                                if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C78", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    result = new ReadClass78Answer(data);
                                }
                                else
                                {
                                    if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C79", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        result = new ReadClass79Answer(data);
                                    }
                                    else
                                    {
                                        if (string.Compare(commandName, "W1", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(className, "C82", StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            result = new ReadClass82Answer(data);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Export answers to file
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        /// <param name="answers">List of <see cref="Answer"/> that should be exported</param>
        public static void Export(XmlTextWriter writer, IEnumerable<Answer> answers)
        {
            // The caller owns the writer; it is neither flushed nor closed here.
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();
            writer.WriteStartElement("configuration");

            foreach (Answer answer in answers)
            {
                // Skips the null entries that Import yields for command and class pairs it does
                // not handle.
                if (answer != null)
                {
                    answer.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
