/*
 * Extends the WPF ICommand with Abort; queued model tasks use such commands as owners.
 */
using System.Windows.Input;

namespace ZenreRia.PresentationLayer.Commands
{
    public interface IModelCommand : ICommand
    {
        void Abort();
    }
}
