/*
 * Provider contracts: every provider receives the UI thread dispatcher. Repository providers also
 * receive an IControlRepository and resolve objects through Get, which takes the same arguments as
 * GetControl.
 */
using System.Windows.Threading;


namespace ZenreRia.PresentationLayer.DataProviding
{
    public interface IDataProvider
    {
        void SetUiThreadDispatcher(Dispatcher dispatcher);
    }

    public interface IRepositoryDataProvider : IDataProvider
    {
        void SetControlRepository(IControlRepository repository);
        T Get<T>(object recipient, bool forceInstantiation = false, params object[] constructorArgs);
    }
}
