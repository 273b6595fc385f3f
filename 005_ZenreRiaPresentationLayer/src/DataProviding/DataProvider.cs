/*
 * Gives callers one shared object for fetching controls from a control repository. Each lookup
 * runs through ThreadManager's view invocation instead of directly on the calling thread. The
 * repository and the UI dispatcher are supplied from outside through SetControlRepository and
 * SetUiThreadDispatcher. The repository must be set before Get is called, because InvokeGet calls
 * it without a null check. Get packs its arguments into a call to InvokeGet and hands back
 * whatever InvokeGet wrote into a small result holder.
 */
using System;
using System.Windows.Threading;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding.ComPortDataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;

namespace ZenreRia.PresentationLayer.DataProviding
{
    public class DataProvider : IRepositoryDataProvider, IDataProvider
    {
        #region Singleton

        private static readonly object _locker = new object();
        private IControlRepository _repository;
        /// <summary>
        /// Volatile, so a thread that sees a non-null reference on the unlocked check also sees a
        /// fully constructed instance.
        /// </summary>
        private volatile static DataProvider _instance;

        private DataProvider() {}

        public static DataProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        // The second check inside the lock stops two threads that both passed the
                        // first check from each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new DataProvider();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region IRepositoryDataProvider Members

        public void SetUiThreadDispatcher(Dispatcher dispatcher)
        {
            // The dispatcher is kept by ThreadManager, not by this class, which only forwards it.
            ThreadManager.Instance.SetUiThreadDispatcher(dispatcher);
        }

        public void SetControlRepository(IControlRepository repository)
        {
            this._repository = repository;
        }

        #endregion

        #region IDataProvider members

        /// <summary>
        /// Instantiates object of specified type or gets object of this type from repository.
        /// </summary>
        /// <typeparam name="T">Type, instance of which needs to be got.</typeparam>
        /// <param name="recipient">Object, which is dependent on the given type.</param>
        /// <param name="forceInstantiation">Indicates whether to force instantiation of object or not.</param>
        /// <param name="constructorArgs">Constructro parameters of given type.</param>
        /// <returns>Object of given type.</returns>
        public T Get<T>(object recipient, bool forceInstantiation = false, params object[] constructorArgs)
        {
            // A class instance is used as the result holder. The delegate, which runs wherever
            // InvokeView sends it, can write into it, and this method still sees the value
            // afterwards, because a void delegate cannot return anything.
            var resultWrapper = new RepositoryResultWrapper<T>();
            ZenreRia.PresentationLayer.DataProviding.Threading.ThreadManager.Instance.InvokeView(new RepositoryDelegate<T>(this.InvokeGet<T>), resultWrapper, recipient, forceInstantiation, constructorArgs);
            // This is read directly after InvokeView returns. It holds the control only if the
            // delegate has already run by then; otherwise it is still default(T).
            return resultWrapper.Result;
        }

        #endregion

        #region Private members

        private void InvokeGet<T>(RepositoryResultWrapper<T> wrapper,
                                  object recipient,
                                  bool forceInstantiation,
                                  params object[] constructorArgs)
        {
            wrapper.Result = this._repository.GetControl<T>(recipient, forceInstantiation, constructorArgs);
        }

        /// <summary>
        /// A named delegate matching InvokeGet&lt;T&gt;, giving InvokeView a typed delegate to call
        /// with the four arguments passed after it.
        /// </summary>
        private delegate void RepositoryDelegate<T>(RepositoryResultWrapper<T> wrapper,
                                                    object recipient,
                                                    bool forceInstantiation,
                                                    params object[] constructorArgs);

        private sealed class RepositoryResultWrapper<T>
        {
            public T Result { get; set; }
        }
        #endregion
    }
}
