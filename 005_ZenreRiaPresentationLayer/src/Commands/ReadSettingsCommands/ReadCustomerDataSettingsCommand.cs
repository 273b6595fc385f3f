/*
 * Reads the customer data group by pointing the inherited settings read at its own XML command
 * file.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class ReadCustomerDataSettingsCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_customer_data_settings.xml";

        protected override string XmlFileName
        {
            get { return XML_FILE_NAME; }
        }
    }
}
