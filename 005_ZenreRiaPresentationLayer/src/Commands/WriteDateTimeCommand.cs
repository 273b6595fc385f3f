using System;
using System.Collections.Generic;
using CommunicationUnit;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands
{
    /// <summary>
    /// Writes date and time as two commands in a single script, so both go to the device in one
    /// run.
    /// </summary>
    public sealed class WriteDateTimeCommand : WriteModelCommandBase
    {
        private DateTime dateTime;

        protected override void GetDataFromUi()
        {
            dateTime = DateTime.Now;
        }

        protected override void WriteDataToDevice()
        {
            CommunicationUnitCommandData commandData_date = new CommunicationUnitCommandData("", "write-date");

            // Two-digit year format; for example 31 January 2024 14:05:09 gives "24.01.31" and
            // "14:05:09".
            commandData_date.AddProperty("Date", String.Format("{0:yy.MM.dd}", dateTime));

            CommunicationUnitCommandData commandData_time = new CommunicationUnitCommandData("", "write-time");

            commandData_time.AddProperty("Time", String.Format("{0:HH\\:mm\\:ss}", dateTime));

            Runner.Instance.Execute(CommunicationUnitCommandData.CreateXml(new List<CommunicationUnitCommandData>() { commandData_date, commandData_time }));
        }
    }
}
