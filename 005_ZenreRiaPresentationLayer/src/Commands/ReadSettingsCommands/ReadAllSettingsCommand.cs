/*
 * Runs the base settings read unchanged, so the default command file is used.
 */
namespace ZenreRia.PresentationLayer.Commands.ReadSettingsCommands
{
    public sealed class ReadAllSettingsCommand : ReadSettingsCommandBase
    {
    }
}
