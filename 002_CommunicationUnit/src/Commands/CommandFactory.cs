/*
 * Splits the command-line arguments into one group per command and turns each group into a
 * Command. Each write-class command is paired with the read command of the same class, since its
 * Init needs that read's answer. All the work happens in the constructor, and Commands then holds
 * the results in command-line order. A group that fails to build is kept as an
 * InvalidInputErrorCommand holding the group's text and the exception message, so every group has
 * one entry and later groups are still built.
 */
using System;
using System.Collections.Generic;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Turns a command line into commands. Each "--name" starts a command and the arguments up to
    /// the next one belong to it, e.g. "--write-pin PIN=1234 --read-date" gives two commands.
    /// </summary>
    internal class CommandFactory
    {
        /// <summary>
        /// A command and the commands whose answers its Init takes.
        /// </summary>
        internal class CommandData
        {
            public Command Command;
            public List<Command> PreCommands;

            /// <summary>
            /// When no pre-commands are passed, the params array is empty, so PreCommands becomes
            /// an empty list and is never null.
            /// </summary>
            public CommandData(Command command, params Command[] preCommands)
            {
                Command = command;
                PreCommands = new List<Command>(preCommands);
            }
        }

        private readonly List<CommandData> commands = new List<CommandData>();

        /// <summary>
        /// An unknown name, or arguments a command refuses, give an InvalidInputErrorCommand for
        /// that command; nothing is thrown.
        /// </summary>
        public CommandFactory(string[] args)
        {
            // Each inner list is one group: the "--name" word first, then its arguments. An empty
            // args array gives no groups and so no commands.
            var lines = new List<List<string>>();
            foreach (string arg in args)
            {
                // An argument that comes before any "--" word still starts a group. For example,
                // "x --read-date" gives the groups ["x"] and ["--read-date"]. The first group then
                // reaches the default case and becomes an InvalidInputErrorCommand.
                if (arg.StartsWith("--") || lines.Count == 0)
                {
                    lines.Add(new List<string>());
                }
                lines[lines.Count - 1].Add(arg);
            }

            foreach (List<string> data in lines)
            {
                try
                {
                    // The class 54, 60 and 61 write constructors only store their arguments. Those
                    // values are checked later in Init, so their errors are raised there and are
                    // not caught here.
                    commands.Add(create(data));
                }
                catch (Exception e)
                {
                    // Catching Exception covers the "Unknown command." thrown by create and the
                    // ArgumentExceptions from the command constructors. For example,
                    // "--read-meter-register" with no Address is recorded as
                    // "--read-meter-register" with "Not all parameters are specified."
                    commands.Add(new CommandData(new InvalidInputErrorCommand(string.Join(" ", data), e.Message)));
                }
            }
        }

        public List<CommandData> Commands
        {
            get { return commands; }
        }

        private static CommandData create(List<string> data)
        {
            // The name must match exactly, including case. Any other spelling falls through to the
            // default case.
            switch (data[0])
            {
                case "--configure": return new CommandData(new ConfigureCommand(data));
                case "--connect": return new CommandData(new ConnectCommand());
                case "--disconnect": return new CommandData(new DisconnectCommand());
                case "--is-connected": return new CommandData(new IsConnectedCommand());
                case "--raw-command": return new CommandData(new RawCommand(data));
                case "--transfer-parameters": return new CommandData(new ParameterTransferCommand());
                case "--reset-parameters": return new CommandData(new ResetParametersCommand());
                case "--reset-status-word": return new CommandData(new ResetStatusWordCommand());
                case "--remote-reset": return new CommandData(new RemoteResetCommand());
                case "--read-date": return new CommandData(new ReadDateCommand());
                case "--read-time": return new CommandData(new ReadTimeCommand());
                case "--write-date": return new CommandData(new WriteDateCommand(data));
                case "--write-time": return new CommandData(new WriteTimeCommand(data));
                case "--write-pin": return new CommandData(new WritePinCommand(data));
                case "--read-status-word": return new CommandData(new ReadStatusWordCommand());
                case "--read-parameter-checksum": return new CommandData(new ReadParameterChecksumCommand());
                case "--read-unique-serial-number": return new CommandData(new ReadUniqueSerialNumberCommand());
                case "--read-firmware-version": return new CommandData(new ReadFirmwareVersionCommand());
                case "--read-booter-version": return new CommandData(new ReadBooterVersionCommand());
                case "--read-dip-status": return new CommandData(new ReadDipStatusCommand());
                case "--read-gsm-firmware-version": return new CommandData(new ReadGSMFirmwareVersionCommand());
                case "--read-gsm-parameters": return new CommandData(new ReadGSMParametersCommand());
                case "--read-gprs-parameters": return new CommandData(new ReadGPRSParametersCommand());
                case "--read-meter-load-profile": return new CommandData(new ReadMeterLoadProfileCommand(data));
                case "--read-meter-register": return new CommandData(new ReadMeterRegisterCommand(data));
                case "--read-class-54": return new CommandData(new ReadClass54Command());
                // Classes 60 and 61 use the same read command, told apart only by the class number
                // string.
                case "--read-class-60": return new CommandData(new ReadClass6xCommand("60"));
                case "--read-class-61": return new CommandData(new ReadClass6xCommand("61"));
                case "--read-class-70": return new CommandData(new ReadClass70Command());
                case "--read-class-76": return new CommandData(new ReadClass76Command());
                case "--read-class-78": return new CommandData(new ReadClass78Command());
                case "--read-class-79": return new CommandData(new ReadClass79Command());
                case "--read-class-82": return new CommandData(new ReadClass82Command());
                // The read of the same class is the pre-command, and its answer gives the defaults
                // that the write's Init puts the arguments over. So a write that names only some
                // fields sends the values just read for all the others.
                case "--write-class-54": return new CommandData(new WriteClass54Command(data), new ReadClass54Command());
                case "--write-class-60": return new CommandData(new WriteClass6xCommand("60", data), new ReadClass6xCommand("60"));
                case "--write-class-61": return new CommandData(new WriteClass6xCommand("61", data), new ReadClass6xCommand("61"));
                case "--write-class-70": return new CommandData(new WriteClass70Command(data), new ReadClass70Command());
                case "--write-class-76": return new CommandData(new WriteClass76Command(data), new ReadClass76Command());
                case "--write-class-78": return new CommandData(new WriteClass78Command(data), new ReadClass78Command());
                case "--write-class-79": return new CommandData(new WriteClass79Command(data), new ReadClass79Command());
                case "--write-class-82": return new CommandData(new WriteClass82Command(data), new ReadClass82Command());
                // This exception is caught in the constructor and never reaches the caller.
                default: throw new ArgumentException("Unknown command.");
            }
        }
    }
}
