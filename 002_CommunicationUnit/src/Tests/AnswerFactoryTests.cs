/*
 * Checks how AnswerFactory sorts raw device replies into answer types: each case builds a reply
 * string from ASCII control characters plus payload text, constructs a fresh factory and asserts
 * what type its Answer property holds. Single-character replies stand alone. Single-frame replies
 * follow the pattern STX, payload, ETX, then exactly one trailing character. Multi-block class
 * replies chain STX-framed blocks, each non-final block closed by EOT plus one character and the
 * last by ETX plus one character. The class replies, and the raw reply, are parsed with a command
 * passed to the factory, and the same text paired with a different command or with none is not
 * given that type. Each test is independent, sharing only the constant framing characters.
 */
using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Commands;
using NUnit.Framework;

namespace CommunicationUnit.Tests
{
    /// <summary>
    /// Static fixture: NUnit runs the static test methods without creating an instance, so no state
    /// carries from one test to the next apart from the constants below.
    /// </summary>
    [TestFixture]
    public static class AnswerFactoryTests
    {
        /// <summary>
        /// ASCII STX (0x02). Every accepted framed reply in this file begins with it, and each
        /// block of a multi-block reply starts with it again; the cases that leave it off any block
        /// expect rejection.
        /// </summary>
        private const string StartOfText = "\u0002";
        /// <summary>
        /// ASCII ETX (0x03) closes the last frame of a reply. The accepted cases follow it with
        /// exactly one character; none or two after it are rejected.
        /// </summary>
        private const string EndOfText = "\u0003";
        /// <summary>
        /// ASCII EOT (0x04) closes each non-final block of a multi-block class reply. One character
        /// must come between it and the next STX, and a block closed by neither EOT nor ETX is
        /// rejected.
        /// </summary>
        private const string EndOfTransmission = "\u0004";
        /// <summary>
        /// ASCII ACK (0x06). On its own it forms a complete reply that the factory reports as
        /// OkAnswer.
        /// </summary>
        private const string Acknowledge = "\u0006";
        /// <summary>
        /// ASCII NAK (0x15). On its own it forms a complete reply that the factory reports as
        /// InvalidP1AnswerErrorAnswer; the constant's name is used as it stands.
        /// </summary>
        private const string NegativeAcknowledgeParameter1 = "\u0015";

        /// <summary>
        /// A lone NAK must be the entire reply; any extra character before or after it keeps the
        /// factory from producing InvalidP1AnswerErrorAnswer.
        /// </summary>
        [Test]
        public static void ParseTest_InvalidP1AnswerErrorAnswer()
        {
            // Exactly one character, with no framing: the shortest accepted reply in the file.
            string answer = NegativeAcknowledgeParameter1;
            // NUnit's IsAssignableFrom passes when the runtime type of Answer can be assigned a
            // value of the named type, that is when it is that type or one of its base types.
            // IsNotAssignableFrom passes in every other case. Each assertion builds a new factory,
            // so no parse result is reused.
            Assert.IsAssignableFrom(typeof(InvalidP1AnswerErrorAnswer), new AnswerFactory(answer).Answer);

            // A plain letter matches none of the known reply shapes and serves throughout the file
            // as a general negative input.
            answer = "a";
            Assert.IsNotAssignableFrom(typeof(InvalidP1AnswerErrorAnswer), new AnswerFactory(answer).Answer);

            // A trailing character after NAK is rejected, so the factory compares against the
            // whole string and does not look at its first character alone.
            answer = NegativeAcknowledgeParameter1 + "a";
            Assert.IsNotAssignableFrom(typeof(InvalidP1AnswerErrorAnswer), new AnswerFactory(answer).Answer);

            // A leading character is rejected as well, so NAK must also sit at position zero
            // rather than merely appear somewhere in the reply.
            answer = "a" + NegativeAcknowledgeParameter1;
            Assert.IsNotAssignableFrom(typeof(InvalidP1AnswerErrorAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// Mirrors the NAK test for ACK: the lone control character maps to OkAnswer only when
        /// nothing precedes or follows it.
        /// </summary>
        [Test]
        public static void ParseTest_OkAnswer()
        {
            // The single ACK character is the whole reply here.
            string answer = Acknowledge;
            Assert.IsAssignableFrom(typeof(OkAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(OkAnswer), new AnswerFactory(answer).Answer);

            // ACK followed by a letter is two characters long and is not an OkAnswer.
            answer = Acknowledge + "a";
            Assert.IsNotAssignableFrom(typeof(OkAnswer), new AnswerFactory(answer).Answer);

            // A letter before ACK also prevents OkAnswer, so ACK must be the first and only
            // character.
            answer = "a" + Acknowledge;
            Assert.IsNotAssignableFrom(typeof(OkAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// The error reply is a single frame: STX, the text (ERROR followed by two digits in
        /// parentheses), ETX, then one character. The negatives vary one framing element at a time.
        /// </summary>
        [Test]
        public static void ParseTest_ErrorAnswer()
        {
            // Positive case: the frame is followed by exactly one trailing character, here a
            // letter.
            string answer = StartOfText + "(ERROR00)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);
            // A newline as the trailing character is also accepted, so these cases require one
            // character after ETX but do not distinguish between the two values tried.
            answer = StartOfText + "(ERROR00)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // check that second part doesn't matter
            answer = StartOfText + "(ERROR11)" + EndOfText + "a";
            // ERROR11 is accepted like ERROR00, so the two digits inside the parentheses do not
            // decide whether the reply is an ErrorAnswer.
            Assert.IsAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // Two characters after ETX are rejected: the trailer must be exactly one character,
            // not one or more.
            answer = StartOfText + "(ERROR00)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // No character after ETX is rejected as well, so a frame that ends right at ETX is
            // treated as incomplete.
            answer = StartOfText + "(ERROR00)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // Unframed text is not an error reply, even though it fits no other shape either.
            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // Without the leading STX the same text and trailer are rejected.
            answer = "(ERROR00)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the trailing letter takes its place and the reply is rejected.
            answer = StartOfText + "(ERROR00)" + "a";
            Assert.IsNotAssignableFrom(typeof(ErrorAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadTimeAnswer is a single frame whose payload is the text 0.9.1 followed by a
        /// parenthesised number; the length of that number and the identifier before it both decide
        /// the type.
        /// </summary>
        [Test]
        public static void ParseTest_ReadTimeAnswer()
        {
            // Accepted form: identifier 0.9.1 with seven digits in parentheses, then ETX and one
            // trailing character.
            string answer = StartOfText + "0.9.1(1234567)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);
            // The same frame with a newline as the trailing character is also accepted.
            answer = StartOfText + "0.9.1(1234567)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            // Three digits instead of seven are rejected, so the digit count is checked and not
            // just the identifier.
            answer = StartOfText + "0.9.1(123)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected even though the payload itself is valid.
            answer = StartOfText + "0.9.1(1234567)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            // Changing the identifier to 0.9.2 with the same seven digits moves the reply away
            // from ReadTimeAnswer; ParseTest_ReadDateAnswer shows that this form is accepted
            // there.
            answer = StartOfText + "0.9.2(1234567)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            // Leaving off STX is rejected while the rest of the frame is unchanged.
            answer = "0.9.1(1234567)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);

            // Leaving off ETX is rejected; the letter then directly follows the closing
            // parenthesis.
            answer = StartOfText + "0.9.1(1234567)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadTimeAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadDateAnswer follows the same frame rules as ReadTimeAnswer with the identifier 0.9.2,
        /// so the two types differ only in that identifier.
        /// </summary>
        [Test]
        public static void ParseTest_ReadDateAnswer()
        {
            // Accepted form: 0.9.2 with seven digits, ETX and one trailing letter.
            string answer = StartOfText + "0.9.2(1234567)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is accepted here too.
            answer = StartOfText + "0.9.2(1234567)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            // Three digits are rejected, matching the digit-count rule in the time test.
            answer = StartOfText + "0.9.2(123)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            // Two characters after ETX are rejected.
            answer = StartOfText + "0.9.2(1234567)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            // The 0.9.1 identifier is not a date reply even with a valid seven-digit payload,
            // confirming that the identifier picks the type.
            answer = StartOfText + "0.9.1(1234567)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            // This case both leaves off STX and carries eight digits; either difference alone is
            // enough to reject, given the other cases in this test.
            answer = "0.9.2(12345678)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);

            // STX is present, but ETX is not and the field has eight digits; the reply is
            // rejected.
            answer = StartOfText + "0.9.2(12345678)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDateAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadStatusWordAnswer is the frame S70 with sixteen digits in parentheses; fifteen digits
        /// are rejected, so the length is fixed.
        /// </summary>
        [Test]
        public static void ParseTest_ReadStatusWordAnswer()
        {
            // Accepted form: sixteen digits, written as the ten digits 0 to 9 followed by 0 to 5,
            // then ETX and one letter.
            string answer = StartOfText + "S70(0123456789012345)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);
            // The sixteen-digit frame with a newline trailer is accepted as well.
            answer = StartOfText + "S70(0123456789012345)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // Fifteen digits, the sixteen-digit value shortened by its last character, are
            // rejected.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // The valid sixteen-digit frame with two trailing characters is rejected.
            answer = StartOfText + "S70(0123456789012345)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // Identical to the first 15-character case. It keeps the 15-character rejection in the
            // single-trailing-character layout.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // Unframed text is not a status word.
            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // Besides leaving off STX, this payload also has only fifteen digits, so rejection
            // does not depend on the framing alone.
            answer = "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);

            // ETX is left off, and the payload again has fifteen digits; the reply is rejected.
            answer = StartOfText + "S70(012345678901234)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadStatusWordAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadParameterChecksumAnswer is the frame S61 with a four-character field. The field may
        /// contain a lowercase letter, so it is not limited to digits, but its length is fixed.
        /// </summary>
        [Test]
        public static void ParseTest_ReadParameterChecksumAnswer()
        {
            // Accepted form: four characters, one of them a letter, then ETX and one trailing
            // letter.
            string answer = StartOfText + "S61(0a00)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is accepted for the checksum frame as well.
            answer = StartOfText + "S61(0a00)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            // Five characters are rejected, so the checksum field is exactly four characters long.
            answer = StartOfText + "S61(0a000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            // Two characters after ETX are rejected.
            answer = StartOfText + "S61(0a00)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            // A different identifier (S70 with fifteen digits) is not a checksum answer.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            // Without STX the otherwise valid checksum frame is rejected.
            answer = "S61(0a00)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the checksum frame is rejected.
            answer = StartOfText + "S61(0a00)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadParameterChecksumAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadFirmwareVersionAnswer is the frame S63 with free text in parentheses. The accepted
        /// text mixes uppercase letters, digits, underscores and a dot, and no case in this test
        /// rejects the reply for its content alone.
        /// </summary>
        [Test]
        public static void ParseTest_ReadFirmwareVersionAnswer()
        {
            // Accepted form: S63, the version text, ETX and one trailing letter.
            string answer = StartOfText + "S63(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);
            // The version frame with a newline trailer is also accepted.
            answer = StartOfText + "S63(ZDUE_PLUS_VI_V5.027)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S63(ZDUE_PLUS_VI_V5.027)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame is not a firmware version.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Without STX the version frame is rejected.
            answer = "S63(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the version frame is rejected.
            answer = StartOfText + "S63(ZDUE_PLUS_VI_V5.027)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadFirmwareVersionAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadGSMFirmwareVersionAnswer uses the very same payload text as the firmware version
        /// test with S64 in place of S63, so only the identifier separates the two types.
        /// </summary>
        [Test]
        public static void ParseTest_ReadGSMFirmwareVersionAnswer()
        {
            // Accepted form: S64, the same version text, ETX and one letter.
            string answer = StartOfText + "S64(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);
            // A newline after ETX is also accepted.
            answer = StartOfText + "S64(ZDUE_PLUS_VI_V5.027)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S64(ZDUE_PLUS_VI_V5.027)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame does not produce this type.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Without STX the S64 frame is rejected.
            answer = "S64(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the S64 frame is rejected.
            answer = StartOfText + "S64(ZDUE_PLUS_VI_V5.027)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMFirmwareVersionAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadBooterVersionAnswer is an S96 frame with the sub-number 14 in the first parentheses
        /// and a version text in the second. Several types share S96 and are told apart by that
        /// sub-number: 12, 14, 15 and 20 each appear in this file with a different answer type.
        /// </summary>
        [Test]
        public static void ParseTest_ReadBooterVersionAnswer()
        {
            // Accepted form: S96(14), the text, ETX and one trailing letter.
            string answer = StartOfText + "S96(14)(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is also accepted.
            answer = StartOfText + "S96(14)(ZDUE_PLUS_VI_V5.027)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S96(14)(ZDUE_PLUS_VI_V5.027)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame is not a booter version.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);

            // Without STX the booter frame is rejected.
            answer = "S96(14)(ZDUE_PLUS_VI_V5.027)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the booter frame is rejected.
            answer = StartOfText + "S96(14)(ZDUE_PLUS_VI_V5.027)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadBooterVersionAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadDipStatusAnswer is the frame S96(15) with a five-character field. The field's length
        /// and its characters are both checked, as the last three negatives show.
        /// </summary>
        [Test]
        public static void ParseTest_ReadDipStatusAnswer()
        {
            // Accepted form: five zeros, ETX and one letter. All-zero is the only field value this
            // test accepts.
            string answer = StartOfText + "S96(15)(00000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);
            // The same field with a newline trailer is accepted.
            answer = StartOfText + "S96(15)(00000)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S96(15)(00000)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame is not a DIP status.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // Without STX the frame is rejected.
            answer = "S96(15)(00000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the frame is rejected.
            answer = StartOfText + "S96(15)(00000)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // A digit 2 in the field is rejected, so not every digit is allowed in the five
            // positions.
            answer = StartOfText + "S96(15)(00002)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // A letter in the first position is rejected.
            answer = StartOfText + "S96(15)(a0000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);

            // Four characters instead of five are rejected, so the field length is fixed.
            answer = StartOfText + "S96(15)(0000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadDipStatusAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadGSMParametersAnswer is the frame S65 followed by six parenthesised groups. The
        /// accepted groups have 3 digits, 5 digits, 4 characters including an uppercase letter, 4
        /// digits, 15 digits and 15 digits. The later negatives change one group at a time.
        /// </summary>
        [Test]
        public static void ParseTest_ReadGSMParametersAnswer()
        {
            // Accepted form: all six groups, ETX and one trailing letter.
            string answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is also accepted.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame does not produce GSM parameters.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            // Without STX the six-group frame is rejected.
            answer = "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the six-group frame is rejected.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175922)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);

            // only second part changed
            answer = StartOfText + "S65(07)(26202)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            // First group shortened from three digits to two: rejected, so its length is checked.
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // Second group lengthened from five digits to seven: rejected.
            answer = StartOfText + "S65(075)(2620244)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // A letter in the second group is rejected, so that group must be digits only, unlike
            // the third group.
            answer = StartOfText + "S65(075)(2620b)(019B)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // Third group lengthened to five characters: rejected, even though letters are allowed
            // there.
            answer = StartOfText + "S65(075)(26202)(019B3)(6434)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // Fourth group lengthened from four digits to five: rejected.
            answer = StartOfText + "S65(075)(26202)(019B)(64345)(357042000459777)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // A lowercase letter inside the fifth group is rejected, so it must be digits.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(3570420004597d7)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // The fifth group extended with extra zeros is rejected, so it has an upper length
            // bound.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(3570420004597770000000000000)(262023800175922)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // A letter inside the sixth group is rejected.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(262023800175s22)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
            // The sixth group extended with extra zeros is rejected.
            answer = StartOfText + "S65(075)(26202)(019B)(6434)(357042000459777)(26202380017592200000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGSMParametersAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadUniqueSerialNumberAnswer is the frame S96(20) with one parenthesised group holding
        /// three semicolon-separated digit fields of 8, 8 and 5 digits in the accepted form.
        /// </summary>
        [Test]
        public static void ParseTest_ReadUniqueSerialNumberAnswer()
        {
            // Accepted form: the three fields, ETX and one trailing letter.
            string answer = StartOfText + "S96(20)(20110627;11112558;74390)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is also accepted.
            answer = StartOfText + "S96(20)(20110627;11112558;74390)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S96(20)(20110627;11112558;74390)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame is not a serial number.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            // Without STX the serial frame is rejected.
            answer = "S96(20)(20110627;11112558;74390)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the serial frame is rejected.
            answer = StartOfText + "S96(20)(20110627;11112558;74390)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);

            // only second part changed
            answer = StartOfText + "S96(20)(2011627;11112558;74390)" + EndOfText + "a";
            // The first field shortened to seven digits is rejected, so it has a lower length
            // bound.
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);
            // The second field stretched with many extra zeros is rejected, so it has an upper
            // length bound.
            answer = StartOfText + "S96(20)(20110627;11112558000000000000000000000000000000000000000000000000000;74390)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);
            // The third field stretched with many extra zeros is rejected as well.
            answer = StartOfText + "S96(20)(20110627;11112558;74390000000000000000000000000000000000000000000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadUniqueSerialNumberAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadGPRSParametersAnswer is the frame S96(12) with a first group of dot-separated digits
        /// followed by four more groups. The accepted cases show that those four may be empty or
        /// hold dotted digit runs of differing widths.
        /// </summary>
        [Test]
        public static void ParseTest_ReadGPRSParametersAnswer()
        {
            // The four later groups are empty, so empty parentheses are valid there.
            string answer = StartOfText + "S96(12)(000.000.000.000)()()()()" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);
            // The groups are filled in, with the last two using shorter digit runs such as
            // two-digit or one-digit parts; this is still accepted, so those groups are not
            // fixed-width.
            answer = StartOfText + "S96(12)(000.000.000.000)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);
            // A newline trailer is accepted with the filled groups.
            answer = StartOfText + "S96(12)(000.000.000.000)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            // Two trailing characters are rejected.
            answer = StartOfText + "S96(12)(000.000.000.000)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + EndOfText + "ab";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            // An S70 frame is not a GPRS answer.
            answer = StartOfText + "S70(012345678901234)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            answer = "a";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            // Without STX the GPRS frame is rejected.
            answer = "S96(12)(000.000.000.000)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            // Without ETX the GPRS frame is rejected.
            answer = StartOfText + "S96(12)(000.000.000.000)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);

            // A letter appended to the first group is rejected, so that group may hold only digits
            // and dots.
            answer = StartOfText + "S96(12)(000.000.000.000d)(000.000.000.000)(000.000.000.000)(000.000.000.00)(00.00.000.0)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadGPRSParametersAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// ReadClass79Answer is a two-block reply that the factory parses with a
        /// ReadClass79Command. Block one is STX, prefix 0000, payload, EOT and one character; block
        /// two is STX, prefix 0040, payload, ETX and one character. The negatives break one rule
        /// each.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass79Answer()
        {
            // Accepted form, with a letter after EOT and after ETX. The factory is given the
            // command, unlike the single-frame tests above, which pass only the reply.
            string answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // A newline as the character between EOT and the next STX is accepted, so that
            // separator's value is not limited to a letter.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "\n" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // A newline after the final ETX is accepted too.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);

            // The first block's payload is one character shorter than in the accepted form, and
            // the reply is rejected, so each block's payload length is checked.
            answer = StartOfText + "0000(08000000000000000008999999990000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The second block's payload is one character shorter and is rejected, so the last
            // block's length is checked as well.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R0003000990100000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The first block without its STX is rejected.
            answer = "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The first block closed by a letter instead of EOT is rejected.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The second block without its STX is rejected even though EOT and the separator are
            // present.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The final block without ETX is rejected.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // Nothing between EOT and the next STX is rejected, so the separator character is
            // required.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // Nothing after the final ETX is rejected, matching the single-frame rule.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
            // The accepted class-79 reply paired with a ReadClass6xCommand is not a
            // ReadClass79Answer, so the command given to the factory steers which parse is tried.
            answer = StartOfText + "0000(080000000000000000089999999900000000080000000000000000003PW00000)" + EndOfTransmission + "a" + StartOfText + "0040(000000000151KGL923390R00030009901000000021000040000000001150)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass79Answer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
        }

        /// <summary>
        /// ReadClass6xAnswer is a six-block reply, prefixes 0000 to 0140 in steps of hex 40, parsed
        /// with ReadClass6xCommand("60"). The final block holds a seven-character payload; the
        /// others are full-length. "60" is the only argument tried.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass6xAnswer()
        {
            // Accepted form: five EOT-separated blocks and a final ETX block, each followed by one
            // letter. Payloads contain quotes, commas, asterisks and letters, so the content is
            // not limited to digits.
            string answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" +
                EndOfTransmission + "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" +
                EndOfTransmission + "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0140(0000000)" + EndOfText + "a";
            // The command instance carries the string "60"; no other value is exercised here.
            Assert.IsAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The same reply with a newline as the separator after the third block is accepted.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" +
                EndOfTransmission + "\n" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" +
                EndOfTransmission + "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0140(0000000)" + EndOfText + "a";
            // Parsing with the matching command gives ReadClass6xAnswer.
            Assert.IsAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // A newline after the final ETX is accepted.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" +
                EndOfTransmission + "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" +
                EndOfTransmission + "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0140(0000000)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);

            // The first block's payload is shortened by its leading character and rejected, so its
            // length is checked.
            answer = StartOfText + "0000(0T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" +
                EndOfTransmission + "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" +
                EndOfTransmission + "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0140(0000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The final block's payload drops from seven characters to six and is rejected, so the
            // last block's length is checked too.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission +
                "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission +
                "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0140(000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The first block without STX is rejected.
            answer = "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" +
                EndOfTransmission + "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" +
                EndOfTransmission + "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" +
                EndOfTransmission + "a" + StartOfText + "0140(0000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The second block closed by a letter instead of EOT is rejected.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + "a" + StartOfText +
                "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission + "a" + StartOfText +
                "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission + "a" + StartOfText +
                "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0140(0000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The last block without its STX is rejected.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission +
                "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission +
                "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission +
                "a0140(0000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // The last block ending in a letter instead of ETX is rejected.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission +
                "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission +
                "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0140(0000000)a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // No separator character between the third block's EOT and the fourth block's STX is
            // rejected.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission + "a" +
                StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission + StartOfText +
                "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission + "a" + StartOfText +
                "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0140(0000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // Nothing after the final ETX is rejected.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission +
                "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission +
                "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0140(0000000)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass6xCommand("60")).Answer);
            // This is the accepted layout with a newline after ETX, but the factory receives a
            // ReadClass79Command.
            answer = StartOfText + "0000(20T-Mobile Deutschland00000000000052620100000391,\"IP\",\"internet.)" + EndOfTransmission +
                "a" + StartOfText + "0040(t-d1.de\",\"0.0.0.0\",0,0000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(0000000000000000000000000000000000000000000000004gast00000000000)" + EndOfTransmission +
                "a" + StartOfText + "00C0(0000000000000000004gast000000000000000000000000000008*99***1#000)" + EndOfTransmission +
                "a" + StartOfText + "0100(000000000000000000000193.254.160.001194.025.002.1310000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0140(0000000)" + EndOfText + "\n";
            // With the class-79 command the six-block reply is not a ReadClass6xAnswer, so the
            // command decides the result.
            Assert.IsNotAssignableFrom(typeof(ReadClass6xAnswer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
        }

        /// <summary>
        /// ReadClass82Answer is a four-block reply, prefixes 0000 to 00C0, parsed with
        /// ReadClass82Command. The payloads mix digits and dots, and the last block is shorter than
        /// the others.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass82Answer()
        {
            // Accepted form: three EOT blocks and a final ETX block, each followed by one letter.
            string answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission +
                "a" + StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // A newline as the separator after the second block is accepted.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "\n" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // A newline after the final ETX is accepted.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);

            // The first payload without its leading zero is rejected, so its length is checked.
            answer = StartOfText + "0000(268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // The last payload without its leading zero is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // The first block without STX is rejected.
            answer = "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" + StartOfText +
                "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" + StartOfText +
                "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" + StartOfText +
                "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // The second block closed by a letter instead of EOT is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + "a" + StartOfText +
                "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" + StartOfText +
                "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // The last block without STX is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission +
                "a00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // The last block without ETX is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" + StartOfText +
                "00C0(0300300006000080)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // No separator between the second EOT and the third STX is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + StartOfText +
                "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" + StartOfText +
                "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // Nothing after the final ETX is rejected.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass82Command()).Answer);
            // A valid class-82 reply with a ReadClass79Command is not a ReadClass82Answer.
            answer = StartOfText + "0000(0268640000000000.000.000.00000000000.000.000.00000000000.000.000)" + EndOfTransmission + "a" +
                StartOfText + "0040(.00000000000.000.000.00000000000.000.000.0000000000030000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "0080(0.000000.000.000.000000.000.000.000000.000.000.000000.000.000.00)" + EndOfTransmission + "a" +
                StartOfText + "00C0(0300300006000080)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass82Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
        }

        /// <summary>
        /// ReadClass70Answer is a three-block reply, prefixes 0000, 0040 and 0080, parsed with
        /// ReadClass70Command. The first two payloads are full-length and the last is shorter.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass70Answer()
        {
            // Accepted form, with a letter after each EOT and after the final ETX.
            string answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // A newline separator after the second block is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "\n" + StartOfText +
                "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // A newline after the final ETX is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);

            // The first payload with one zero fewer is rejected.
            answer = StartOfText + "0000(000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // The last payload with one zero fewer is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // The first block without STX is rejected.
            answer = "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // The second block closed by a letter instead of EOT is rejected.
            answer = answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + "a" + StartOfText +
                "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // The last block without STX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // The last block without ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // No separator between the second EOT and the third STX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + StartOfText +
                "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // Nothing after the final ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass70Command()).Answer);
            // A valid class-70 reply with a ReadClass79Command is not a ReadClass70Answer.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000303000000000000000000000000000000000003PW0000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000000080002003100200000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass70Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
        }

        /// <summary>
        /// ReadClass76Answer has the same three-block layout as the class-70 reply but different
        /// payload lengths, and it is parsed with ReadClass76Command.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass76Answer()
        {
            // Accepted form, with a letter after each EOT and after ETX.
            string answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // A newline separator after the second block is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "\n" +
                StartOfText + "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // A newline after the final ETX is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);

            // The first payload with one zero fewer is rejected.
            answer = StartOfText + "0000(000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // The last payload with one character fewer is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // The first block without STX is rejected.
            answer = "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // The second block closed by a letter instead of EOT is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + "a" + StartOfText + "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // The last block without STX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // The last block without ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission +
                "a" + StartOfText + "0080(00000000000000000030000000000000000000000000000000)a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // No separator between the second EOT and the third STX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + StartOfText +
                "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // Nothing after the final ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000030000000000000000000000000000000)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass76Command()).Answer);
            // A valid class-76 reply with a ReadClass79Command is not a ReadClass76Answer.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0026862000000000000000000000000000000000000000003PW0000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(00000000000000000030000000000000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass76Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
        }

        /// <summary>
        /// ReadClass78Answer is a three-block reply parsed with ReadClass78Command; its last block
        /// has a short fixed-length payload.
        /// </summary>
        [Test]
        public static void ParseTest_ReadClass78Answer()
        {
            // Accepted form, with a letter after each EOT and after ETX.
            string answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission +
                "a" + StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // A newline separator after the second block is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "\n" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // A newline after the final ETX is accepted.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "\n";
            Assert.IsAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);

            // The first payload with one zero fewer is rejected.
            answer = StartOfText + "0000(000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // The last payload with one character fewer is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // The first block without STX is rejected.
            answer = "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" + StartOfText +
                "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" + StartOfText +
                "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // The second block closed by a letter instead of EOT is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // The last block without STX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // The last block without ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // Here the separator is left out after the first block rather than the second, and the
            // reply is still rejected, so every EOT needs its following character.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // Nothing after the final ETX is rejected.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText;
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass78Command()).Answer);
            // A valid class-78 reply with a ReadClass79Command is not a ReadClass78Answer.
            answer = StartOfText + "0000(0000000000000000000000000000000000000000000300050015003000600000)" + EndOfTransmission + "a" +
                StartOfText + "0040(0000000000000000000300050015003000600000000000000000000000000000)" + EndOfTransmission + "a" +
                StartOfText + "0080(0000000000000000000000)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(ReadClass78Answer), new AnswerFactory(answer, new ReadClass79Command()).Answer);
        }

        /// <summary>
        /// InvalidCommandAnswerErrorAnswer comes out of the factory for this malformed framed reply
        /// but not for a well-formed time reply.
        /// </summary>
        [Test]
        public static void ParseTest_InvalidCommandAnswerErrorAnswer()
        {
            // A valid ReadTime frame is not classed as an invalid-command answer.
            string answer = StartOfText + "0.9.1(1234567)" + EndOfText + "a";
            Assert.IsNotAssignableFrom(typeof(InvalidCommandAnswerErrorAnswer), new AnswerFactory(answer).Answer);

            // STX and an eight-digit 0.9.1 field followed by two letters and no ETX yields
            // InvalidCommandAnswerErrorAnswer. This test shows only this one input reaching that
            // type.
            answer = StartOfText + "0.9.1(12345678)" + "ab";
            Assert.IsAssignableFrom(typeof(InvalidCommandAnswerErrorAnswer), new AnswerFactory(answer).Answer);
        }

        /// <summary>
        /// RawAnswer depends on the command rather than the reply text: the same framed reply
        /// becomes RawAnswer only when a RawCommand is passed to the factory.
        /// </summary>
        [Test]
        public static void ParseTest_RawAnswer()
        {
            // The eight-digit 0.9.1 field differs from the seven-digit form ReadTimeAnswer
            // accepts, yet with a raw command the frame is still taken.
            string answer = StartOfText + "0.9.1(12345678)" + EndOfText + "a";
            // RawCommand is built from an argument list holding the option name and a Command=
            // setting; with it the factory returns RawAnswer.
            Assert.IsAssignableFrom(typeof(RawAnswer), new AnswerFactory(answer, new RawCommand(new List<string> { "--raw-command","Command=<ACK>"})).Answer);

            // The newline trailer is accepted in the other tests, so the deciding difference in
            // this case is the absent command.
            answer = StartOfText + "0.9.1(12345678)" + EndOfText + "\n";
            // Without a command the factory does not produce RawAnswer for this reply.
            Assert.IsNotAssignableFrom(typeof(RawAnswer), new AnswerFactory(answer).Answer);

        }
    }
}
