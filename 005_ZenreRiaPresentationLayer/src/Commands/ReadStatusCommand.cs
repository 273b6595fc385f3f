/*
 * Reads device status, choosing between two command files at construction. When isReset is true it
 * runs the status-with-reset file; otherwise it runs the plain status file. The choice is fixed
 * for the life of the instance, and reading and event raising are inherited unchanged.
 */
using System;
using ZenreRia.PresentationLayer.Commands.ReadSettingsCommands;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ReadStatusCommand : ReadSettingsCommandBase
    {
        private const string XML_FILE_NAME = @"Commands\xml\read_status.xml";
        private const string XML_FILE_NAME_RESET = @"Commands\xml\read_status_with_reset.xml";
        private string _path;

        public ReadStatusCommand(Boolean isReset)
        {
            if (isReset)
            {
                _path = XML_FILE_NAME_RESET;
            }
            else
            {
                _path = XML_FILE_NAME;
            }
        }

        protected override string XmlFileName
        {
            get { return _path; }
        }
    }
}
