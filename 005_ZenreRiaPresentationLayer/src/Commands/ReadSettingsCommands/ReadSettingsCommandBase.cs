/*
 * Runs an XML command file through the communication runner and reports the resulting answers to
 * subscribers on the view thread. Execute calls ReadSettings, which executes the file named by
 * XmlFileName. XmlFileName is a virtual property that subclasses override to select a different
 * file. If no answer is a connection error or a missing-reply error, OnSettingsRecieved runs on
 * the view thread and raises SettingsRecieved with the whole dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.DeviceStateDataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;

namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public class ReadSettingsCommandBase : ModelCommandBase
    {
        private const string DEFAULT_XML_FILE_NAME = @"Commands\xml\read_settings.xml";

        public event EventHandler<SettingsRecievedEventArgs> SettingsRecieved;

        protected override void Execute()
        {
            ReadSettings();
        }

        protected virtual string XmlFileName
        {
            get { return DEFAULT_XML_FILE_NAME; }
        }

        protected virtual void ReadSettings()
        {
            Dictionary<string, Answer> answers = Runner.Instance.Execute(XmlFileName);
            
            // One connection error or missing-reply error among all the answers suppresses the
            // event completely. An empty dictionary passes this check.
            if (answers.Where(kvp => (kvp.Value is EstablishConnectionErrorAnswer) || (kvp.Value is NoRequestAnswerErrorAnswer)).Count() == 0)
            {
                ThreadManager.Instance.InvokeView(new Action<Dictionary<string, Answer>>(OnSettingsRecieved), answers);
            }
        }

        /// <summary>
        /// The missing-reply check here also covers callers other than ReadSettings that pass
        /// answers in without filtering them first.
        /// </summary>
        protected void OnSettingsRecieved(Dictionary<string, Answer> answers)
        {
            // The event is raised once with the full dictionary, unless an answer is a missing
            // reply.
            foreach (Answer answer in answers.Values)
            {
                if (answer is NoRequestAnswerErrorAnswer)
                {
                    // A missing reply stops device-enabled listening and ends the loop without
                    // raising the event.
                    DeviceStateUtils.Instance.StopDeviceEnabledListening();
                    return;
                }
            }

            // With no subscriber the answers are dropped and nothing else happens.
            if (SettingsRecieved != null)
            {
                SettingsRecieved(this, new SettingsRecievedEventArgs(answers));
            }
        }

    }
}
