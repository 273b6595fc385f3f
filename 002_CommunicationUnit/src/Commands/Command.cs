using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Base of every command that Runner hands to Communicator: the frames sent to the device and
    /// the data of the IEC 62056-21 sign-on that precedes them.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Frame control characters and delimiters, under both of the names the commands use.
        /// </summary>
        public const string SOH = "\u0001";
        public const string STX = "\u0002";
        public const string ETX = "\u0003";
        public const string StartHeading = SOH;
        public const string StartText = STX;
        public const string EndText = ETX;
        public const string Point = ".";
        public const string OpenBracket = "(";
        public const string CloseBracket = ")";

        protected Command()
        {
        }

        /// <summary>
        /// Frames sent one after the other once the sign-on is done; only the last answer is kept.
        /// </summary>
        public abstract string[] ToSUTMessages();

        /// <summary>
        /// Takes the answers of the pre-commands that CommandFactory put before this command.
        /// </summary>
        public abstract void Init(List<Answer> answers);

        /// <summary>
        /// The answer of a command that is answered without the device; null for the others.
        /// </summary>
        public virtual Answer ExpectedAnswer
        {
            get { return null; }
        }

        /// <summary>
        /// Address sent in the request message "/?address!".
        /// </summary>
        public virtual string DeviceAddress
        {
            get { return Settings.Default.DeviceAddress; }
        }

        /// <summary>
        /// Sent after ACK in the option select message: protocol "0", baud rate character "6" and
        /// mode "1" (programming mode, answered by the P0 password request). The same baud rate
        /// character as the register readout of the unit ("060").
        /// </summary>
        public virtual string AcknowledgementData
        {
            get { return "061"; }
        }

        /// <summary>
        /// Factor applied to the driver's read interval while this command's frames are answered.
        /// </summary>
        public virtual int ReadIntervalCoeff
        {
            get { return 1; }
        }

        /// <summary>
        /// When true, the P0 password request is not awaited and no P1 password is sent.
        /// </summary>
        public bool SkipAuthorization { get; protected set; }
    }
}
