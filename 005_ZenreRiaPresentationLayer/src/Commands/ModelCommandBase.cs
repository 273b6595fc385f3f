using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.DeviceStateDataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;

namespace ZenreRia.PresentationLayer.Commands
{
	/// <summary>
	/// Base class for MVP commands
	/// </summary>
 
	public abstract class ModelCommandBase : IModelCommand, ICommand
	{
		TextWriter _outputStream;

		protected ModelCommandBase()
		{
		  // Every command instance subscribes to the shared device state, so CanExecuteChanged
		  // fires whenever IsDeviceEnabled changes.
		  DeviceStateUtils.Instance.PropertyChanged += OnDeviceStatePropertyChanged;
		}

		/// <summary>
		/// Sets output stream for logging
		/// </summary>
		/// <param name="outputStream"></param>
		public void SetOutputStream(TextWriter outputStream)
		{
			_outputStream = outputStream;
		}


		/// <summary>
		/// Conains method for concrete realization of command executing
		/// </summary>
    protected abstract void Execute();

    private void OnDeviceStatePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsDeviceEnabled")
      {
        RaiseCanExecuteChanged();
      }
    }
    /// <summary>
    /// Executes command
    /// </summary>
    /// <param name="viewDelegate">Delegate for action after Execution</param>
    /// <param name="args"></param>
    public void ExecuteWithViewAfter(Delegate viewDelegate, params object[] args)
    {
      // The guard is repeated here because callers can invoke this directly, bypassing WPF's own
      // CanExecute check.
      if (!CanExecute(null))
      {
        return;
      }
      IsCanceled = false;
      // Execute runs through ThreadManager, not on the caller's thread; viewDelegate and args are
      // passed along with the output stream.
      ThreadManager.Instance.InvokeModel(this, new ThreadStart(Execute), viewDelegate, this._outputStream, args);
    }
		/// <summary>
		/// Executes command
		/// </summary>
    public void Execute(object parameter)
    {
      if (!CanExecute(null))
      {
        return;
      }

      IsCanceled = false;
      ThreadManager.Instance.InvokeModel(this, new ThreadStart(Execute), this._outputStream);
    }
		
		/// <summary>
		/// Informs if device is enabled
		/// </summary>
    public virtual bool CanExecute(object parameter)
    {
      return DeviceStateUtils.Instance.IsDeviceEnabled;
    }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// True from Abort until the command is executed again; a task of a cancelled command does not
    /// call its finish delegate.
    /// </summary>
    public bool IsCanceled { get; private set; }

    public void Abort()
    {
      // Stops every task ThreadManager holds for this command instance.
      IsCanceled = true;
      ThreadManager.Instance.AbortTasksOf(this);
    }

    protected void RaiseCanExecuteChanged()
    {
      if (CanExecuteChanged != null)
      {
        CanExecuteChanged(this, new EventArgs());
      }
    }
	}
}
