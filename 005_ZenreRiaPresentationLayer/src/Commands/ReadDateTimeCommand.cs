/*
 * Reads the device date and time through the inherited settings read. Only the XML command file
 * that the runner executes is overridden here.
 */
using CommunicationUnit;
using ZenreRia.PresentationLayer.Commands.ReadSettingsCommands;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ReadDateTimeCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_datetime.xml";
        protected override string XmlFileName
        {
            get
            {
                return XML_FILE_NAME;
            }
        }
    }
}
