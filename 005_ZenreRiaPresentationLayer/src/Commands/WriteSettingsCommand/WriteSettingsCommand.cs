/*
 * Writes wrapper-held settings to the device. Each class in the wrapper becomes one command named
 * by that class, carrying each of its non-null property values. All the commands are combined into
 * one XML document and run in a single call. GetDataFromUi is empty because the data arrives
 * through the wrapper given at construction. A class with no properties still yields a command,
 * with no properties.
 */
using System.Collections.Generic;
using CommunicationUnit;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands.WriteSettingsCommand
{
    public sealed class WriteSettingsCommand : WriteModelCommandBase
    {
        private readonly DeviceSettingsWrapper _wrapper;

        public WriteSettingsCommand(DeviceSettingsWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        protected override void GetDataFromUi()
        {
        }

        protected override void WriteDataToDevice()
        {
            List<CommunicationUnitCommandData> commandsData = new List<CommunicationUnitCommandData>();

            foreach (string classFullName in _wrapper.Classes)
            {
                CommunicationUnitCommandData commandData = new CommunicationUnitCommandData("", classFullName);

                foreach (string propName in _wrapper[classFullName])
                {
                    string val = _wrapper[classFullName, propName];
                    if (val != null)
                    {
                        commandData.AddProperty(propName, val);
                    }
                }

                commandsData.Add(commandData);   
            }

            Runner.Instance.Execute(CommunicationUnitCommandData.CreateXml(commandsData));
        }
    }
}
