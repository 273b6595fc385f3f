/*
 * Narrows the inherited settings read to its own read_82_parameters_settings command file;
 * filtering and event raising stay in the base.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class Read82ParametersSettingsCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_82_parameters_settings.xml";

        protected override string XmlFileName
        {
            get { return XML_FILE_NAME; }
        }
    }
}
