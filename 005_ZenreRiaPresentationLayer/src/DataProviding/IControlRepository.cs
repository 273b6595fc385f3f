/*
 * Resolves a control of type T for a recipient, optionally forcing instantiation with constructor
 * arguments.
 */
namespace ZenreRia.PresentationLayer.DataProviding
{
    public interface IControlRepository
    {
        T GetControl<T>(object recipient, bool forceInstantiation = false, params object[] constructorArgs);
    }
}
