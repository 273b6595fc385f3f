/*
 * Reads the IPT parameter group by handing the base read routine its own XML command file to
 * execute.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class ReadIPTParametersSettingsCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_IPT_parameters_settings.xml";

        protected override string XmlFileName
        {
            get { return XML_FILE_NAME; }
        }
    }
}
