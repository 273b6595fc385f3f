using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Write of a class whose record is a row of fixed-width fields, done as WriteClass79Command
    /// does it: the values read by the pre-command are the defaults, the arguments override them,
    /// each value is checked and padded to its width, and the frame is
    /// SOH "W1" STX "Cnn00000000(" data ")(" password ")" ETX BCC.
    /// </summary>
    internal abstract class FixedFieldsWriteCommand : Command
    {
        private readonly List<string> data;
        private string commandData;

        protected FixedFieldsWriteCommand(List<string> data)
        {
            this.data = data;
        }

        /// <summary>
        /// Class number of the frame header.
        /// </summary>
        protected abstract string ClassNum { get; }

        /// <summary>
        /// Type of the pre-command's answer.
        /// </summary>
        protected abstract Type AnswerType { get; }

        /// <summary>
        /// Fields in wire order: argument name, width, and how a shorter value is filled: 'S' with
        /// zeros in front, 'E' with zeros behind, 'I' each IP part to three digits, 'X' not at all
        /// (the value must have the width).
        /// </summary>
        protected abstract (string Name, int Width, char Fill)[] Fields { get; }

        /// <summary>
        /// Characters after the fields that the read answer does not report, sent as zeros.
        /// </summary>
        protected abstract int ReservedLength { get; }

        public override string[] ToSUTMessages()
        {
            string message = "W1" + StartText + "C" + ClassNum + "00000000" + OpenBracket + commandData + CloseBracket
                + OpenBracket + Settings.Default.Password + CloseBracket + EndText;
            string[] result = new string[] { StartHeading + message + message.getBCC() };

            bool isAuto;
            if (!bool.TryParse(Settings.Default.AutoTransferParameters, out isAuto))
            {
                throw new InvalidConfigException("AutoTransferParameters", Settings.Default.AutoTransferParameters);
            }
            return isAuto ? result.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray() : result;
        }

        public override void Init(List<Answer> answers)
        {
            if (answers.Count != 1 || !AnswerType.IsInstanceOfType(answers[0]))
            {
                throw new InvalidInputAnswerException(AnswerType);
            }

            try
            {
                // The answer's properties carry the argument names. An argument that names no
                // field fails the order lookup and is reported as "Not all parameters are
                // specified."
                Dictionary<string, string> parameters = CommandCommon.Merge(answers[0].GetProperties(), CommandCommon.ParseArguments(data));
                Dictionary<string, int> order = CommandCommon.CreateOrderNums(Fields.Select(field => field.Name).ToArray());
                foreach (string key in parameters.Keys.OrderBy(k => order[k]))
                {
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", key, parameters[key], parameters[key].Length);
                }

                bool checkInput;
                if (!bool.TryParse(Settings.Default.CheckInputData, out checkInput))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                var builder = new StringBuilder();
                foreach (var field in Fields)
                {
                    string value = parameters[field.Name];
                    if ((field.Fill == 'X' ? value.Length != field.Width : value.Length > field.Width) && checkInput)
                    {
                        throw new ArgumentException("Invalid value of the parameter " + field.Name);
                    }
                    builder.Append(field.Fill == 'S' ? value.fillStartWithZeros(field.Width)
                        : field.Fill == 'E' ? value.fillEndWithZeros(field.Width)
                        : field.Fill == 'I' ? value.fillIPWithZeros()
                        : value);
                }
                commandData = builder.ToString() + string.Empty.fillEndWithZeros(ReservedLength);
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException("Not all parameters are specified.");
            }
        }
    }

    /// <summary>
    /// Writes class 54: twenty switching times and the time to answer calls, 8 characters each as
    /// ReadClass54Answer reads them, then 20 reserved characters (188 in all).
    /// </summary>
    class WriteClass54Command : FixedFieldsWriteCommand
    {
        public WriteClass54Command(List<string> data)
            : base(data)
        {
        }

        protected override string ClassNum
        {
            get { return "54"; }
        }

        protected override Type AnswerType
        {
            get { return typeof(ReadClass54Answer); }
        }

        protected override (string Name, int Width, char Fill)[] Fields
        {
            get
            {
                return Enumerable.Range(0, 20).Select(i => ("SwitchingTime" + i.ToString("00"), 8, 'X'))
                    .Concat(new[] { ("TimeToAnswerCalls", 8, 'X') }).ToArray();
            }
        }

        protected override int ReservedLength
        {
            get { return 20; }
        }
    }

    /// <summary>
    /// Writes class 60 or 61 (GPRS provider, APN and DNS) in the layout ReadClass6xAnswer reads:
    /// 307 characters of fields and 20 reserved (327 in all).
    /// </summary>
    class WriteClass6xCommand : FixedFieldsWriteCommand
    {
        private readonly string className;

        public WriteClass6xCommand(string className, List<string> data)
            : base(data)
        {
            if (className != "60" && className != "61")
            {
                throw new ArgumentException("Invalid class");
            }

            this.className = className;
        }

        protected override string ClassNum
        {
            get { return className; }
        }

        protected override Type AnswerType
        {
            get { return typeof(ReadClass6xAnswer); }
        }

        protected override (string Name, int Width, char Fill)[] Fields
        {
            get
            {
                return new[] {
                    ("LengthOfProviderName", 2, 'S'), ("ProviderName", 32, 'E'),
                    ("LengthOfGSMNetID", 1, 'S'), ("GSMNetID", 9, 'E'),
                    ("LengthOfPDP_CONTEXT", 3, 'S'), ("PDP_CONTEXT", 128, 'E'),
                    ("LengthOfAPNUserName", 2, 'S'), ("APNUserName", 32, 'E'),
                    ("LengthOfAPNPassword", 2, 'S'), ("APNPassword", 32, 'E'),
                    ("LengthOfDial-inString", 2, 'S'), ("Dial-inString", 32, 'E'),
                    ("DNS1", 15, 'I'), ("DNS2", 15, 'I')
                };
            }
        }

        protected override int ReservedLength
        {
            get { return 20; }
        }
    }
}
