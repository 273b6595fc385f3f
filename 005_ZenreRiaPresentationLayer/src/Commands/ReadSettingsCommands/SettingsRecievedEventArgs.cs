/*
 * Carries the answer dictionary from a settings read to event subscribers. The dictionary
 * reference is stored as given and cannot be replaced after construction.
 */
using System;
using System.Collections.Generic;
using CommunicationUnit;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class SettingsRecievedEventArgs : EventArgs
    {
        public SettingsRecievedEventArgs(Dictionary<string, Answer> deviceAnswers)
        {
            DeviceAnswers = deviceAnswers;
        }

        public Dictionary<string, Answer> DeviceAnswers { get; private set; }
    }
}
