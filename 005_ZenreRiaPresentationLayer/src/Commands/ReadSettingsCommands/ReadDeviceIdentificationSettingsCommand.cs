/*
 * Reads the device identification group by replacing the base's default command file with its own
 * XML file.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class ReadDeviceIdentificationSettingsCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_device_identification_settings.xml";

        protected override string XmlFileName
        {
            get { return XML_FILE_NAME; }
        }
    }
}
