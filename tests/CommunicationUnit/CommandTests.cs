/*
 * Tests how CommandFactory turns command-line items into commands with their read pre-commands,
 * and how a write command merges given arguments into the fields of a read answer. It also checks
 * that secrets stay out of the log, that bad input becomes an error command, and how arguments are
 * parsed. Answers are built from framed reply strings with AnswerFactory and passed to Init, in
 * the same order a run would use: pre-command answers first, then the write frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationUnit.Answers;
using CommunicationUnit.Commands;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using NUnit.Framework;

namespace Tests.CommunicationUnit
{
    public class CommandTests
    {
        [Test]
        public void WriteClassLineGetsItsReadPreCommand()
        {
            // Each "--" item starts a command and the items after it are its arguments. The class
            // 79 write gets a class 79 read as its pre-command, while the date read gets none.
            var commands = new CommandFactory(new[] { "--write-class-79", "PIN=1234", "--read-date" }).Commands;

            Assert.AreEqual(2, commands.Count);
            Assert.IsInstanceOf<WriteClass79Command>(commands[0].Command);
            Assert.AreEqual(1, commands[0].PreCommands.Count);
            Assert.IsInstanceOf<ReadClass79Command>(commands[0].PreCommands[0]);
            Assert.IsInstanceOf<ReadDateCommand>(commands[1].Command);
            Assert.IsEmpty(commands[1].PreCommands);
        }

        [Test]
        public void WriteClass61KeepsReadFieldsAndPadsArguments()
        {
            // Builds class 61 data: a 2-digit name length and a 32-character name, then "1", "2"
            // padded to 9, "003", the apn padded to 128, 102 zeros, DNS1, DNS2 and 20 zeros, 327
            // characters in all.
            Func<string, string, string> data = (provider, dns2) => provider + "1" + "2".PadRight(9, '0') + "003"
                + "apn".PadRight(128, '0') + new string('0', 102) + "010.000.000.001" + dns2 + new string('0', 20);
            string read = data("05" + "Telco".PadRight(32, '0'), "000.000.000.000");
            // The reply has five 64-character blocks after STX, each ended by EOT, and a last
            // 7-character block at "0140" ended by ETX. One more character follows each end mark.
            string reply = string.Concat(Enumerable.Range(0, 5).Select(i => "\u00020000(" + read.Substring(i * 64, 64) + ")\u0004a"))
                + "\u00020140(" + read.Substring(320) + ")\u0003a";
            Answer answer = new AnswerFactory(reply, new ReadClass6xCommand("61")).Answer;

            var commandData = new CommandFactory(new[] { "--write-class-61", "LengthOfProviderName=3", "ProviderName=Net", "DNS2=8.8.8.8" }).Commands[0];
            Assert.IsInstanceOf<ReadClass6xCommand>(commandData.PreCommands.Single());
            commandData.Command.Init(new List<Answer> { answer });

            string frame = commandData.Command.ToSUTMessages()[0];
            // The frame is SOH "W1", STX, "C61" with address "00000000", then the merged data in
            // parentheses. Only this start is checked.
            StringAssert.StartsWith("\u0001W1\u0002C6100000000(" + data("03" + "Net".PadRight(32, '0'), "008.008.008.008") + ")(", frame);
        }

        [Test]
        public void WriteClass79LogsNoPasswordOrPin()
        {
            string read = "07StandIn0000000000812345678000000000800000000000000000000000000000000000000000000000000000003005571049003001041234000000000";
            string reply = "\u00020000(" + read.Substring(0, 64) + ")\u0004a" + "\u00020040(" + read.Substring(64) + ")\u0003a";
            Answer answer = new AnswerFactory(reply, new ReadClass79Command()).Answer;
            var command = new CommandFactory(new[] { "--write-class-79", "SetPassword=set4711", "ControlCentrePassword=cc4712", "PIN=4713" }).Commands[0].Command;

            // The logger is set up before the memory appender is attached to the root logger, so
            // the events from Init are caught. The appender is removed in finally so it does not
            // catch log events from other tests.
            global::CommunicationUnit.Logger.InitLogger();
            var memory = new MemoryAppender();
            var root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            root.AddAppender(memory);
            try
            {
                command.Init(new List<Answer> { answer });
            }
            finally
            {
                root.RemoveAppender(memory);
            }

            string log = string.Join("\n", memory.GetEvents().Select(loggingEvent => loggingEvent.RenderedMessage));
            // The PIN is masked with six stars while its length is given as 4.
            StringAssert.Contains("PIN value is: ******. Length: 4", log);
            foreach (string secret in new[] { "set4711", "cc4712", "4713" })
            {
                // None of the three given secrets may appear anywhere in the rendered messages.
                StringAssert.DoesNotContain(secret, log);
            }
        }

        [Test]
        public void UnknownNameOrBadArgumentGivesInputError()
        {
            // An unknown command name and an argument without "=" each give one error command,
            // which expects IncorrectInputErrorAnswer.
            foreach (var line in new[] { new[] { "--read-everything" }, new[] { "--write-pin", "PIN" } })
            {
                var commands = new CommandFactory(line).Commands;
                Assert.AreEqual(1, commands.Count);
                Assert.IsInstanceOf<InvalidInputErrorCommand>(commands[0].Command);
                Assert.IsInstanceOf<IncorrectInputErrorAnswer>(commands[0].Command.ExpectedAnswer);
            }
        }

        [Test]
        public void ArgumentsInBothFormsAndBcc()
        {
            // Each argument is split at its first '=' only, so "1=2" stays whole. The leading
            // space of an item and the quotes around a value are removed, and "" gives an empty
            // string.
            var arguments = CommandCommon.ParseArguments(new List<string> { "--configure", "A=1=2", " B=\"x y\"", " C=\"\"" });
            Assert.AreEqual("1=2", arguments["A"]);
            Assert.AreEqual("x y", arguments["B"]);
            Assert.AreEqual("", arguments["C"]);
            // Called directly, ParseArguments throws on an argument without '='. CommandFactory
            // turns the same input into an error command instead.
            Assert.Throws<IndexOutOfRangeException>(() => CommandCommon.ParseArguments(new List<string> { "--configure", "A" }));

            // XOR of everything after SOH up to ETX: the firmware version request ends in '7'.
            Assert.AreEqual("\u0001R3\u0002S63()\u00037", new ReadFirmwareVersionCommand().ToSUTMessages().Single());
        }
    }
}
