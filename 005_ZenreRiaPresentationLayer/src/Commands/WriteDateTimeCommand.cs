/*
 * Sets the device clock to the host's current time. GetDataFromUi takes one DateTime.Now snapshot,
 * and WriteDataToDevice sends it as a write-date and a write-time command combined into one XML
 * document and run in a single call.
 */
using System;
using System.Collections.Generic;
using CommunicationUnit;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class WriteDateTimeCommand : WriteModelCommandBase
    {
        private DateTime dateTime;

        protected override void GetDataFromUi()
        {
            dateTime = DateTime.Now;
        }

        protected override void WriteDataToDevice()
        {
            CommunicationUnitCommandData dateCommandData = new CommunicationUnitCommandData("", "write-date");

            // Two-digit year format; for example 31 January 2024 14:05:09 gives "24.01.31" and
            // "14:05:09".
            dateCommandData.AddProperty("Date", String.Format("{0:yy.MM.dd}", dateTime));

            CommunicationUnitCommandData timeCommandData = new CommunicationUnitCommandData("", "write-time");

            // The escaped colons are literal characters rather than the culture's time separator,
            // and HH is the 24-hour clock.
            timeCommandData.AddProperty("Time", String.Format("{0:HH\\:mm\\:ss}", dateTime));

            Runner.Instance.Execute(CommunicationUnitCommandData.CreateXml(new List<CommunicationUnitCommandData>() { dateCommandData, timeCommandData }));
        }
    }
}
