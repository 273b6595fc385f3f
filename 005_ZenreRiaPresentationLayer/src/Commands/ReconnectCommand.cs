/*
 * Runs the reconnect command file through the runner and ignores the answers. CanExecute returns
 * true unconditionally, so the base availability check is bypassed.
 */
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ReconnectCommand : ModelCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\reconnect.xml";

        protected override void Execute()
        {
            Runner.Instance.Execute(XML_FILE_NAME);
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
