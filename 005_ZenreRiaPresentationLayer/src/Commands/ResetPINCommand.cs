/*
 * Writes the PIN given at construction to the device as the PIN= argument of write-pin. A null PIN
 * becomes just "PIN=".
 */
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ResetPINCommand : ModelCommandBase
    {
        private string _pin;

        public ResetPINCommand(string pin)
        {
            _pin = pin;
        }

        protected override void Execute()
        {
            Runner.Instance.Execute(new[] { "--write-pin", "PIN=" + _pin }); 
        }
    }
}
