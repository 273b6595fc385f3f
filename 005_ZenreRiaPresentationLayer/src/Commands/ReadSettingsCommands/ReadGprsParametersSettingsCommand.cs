/*
 * Reads the GPRS parameter group; only the XML command file differs from the inherited settings
 * read.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class ReadGprsParametersSettingsCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_gprs_parameters_settings.xml";

        protected override string XmlFileName
        {
            get { return XML_FILE_NAME; }
        }
    }
}
