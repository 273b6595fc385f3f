/*
 * Reads a meter's registers for the address in MetterAddress and shows them. The answers go to
 * AnswersRecieved subscribers, the MeterOutput text goes to the output provider, and the combined
 * answer text goes to the file reader. The event is raised through InvokeView, so its handlers run
 * on the view thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Reads meter registers
  /// </summary>
  public sealed class ReadMeterRegisterCommand : ModelCommandBase
  {
		private string _deviceAddress = string.Empty;
		private string _meterOutput = string.Empty;
    private string _path = string.Empty;
		private DateTime _to;
		private DateTime _from;

		public event EventHandler<AnswerReceivedEventArgs> AnswersRecieved;

    protected override void Execute()
    {
			var output = DataProvider.Instance.Get<IOutputProvider>(this);
      var fileReader = DataProvider.Instance.Get<IFileReader>(this);

			// ToList materializes the answers so they can be scanned and then iterated.
			var result = Runner.Instance.Execute(new[] { "--read-meter-register", "Address=" + this.MetterAddress }).ToList();

			var outputContent = new StringBuilder();
			outputContent.Append(Variable.Nodata);

      // Any NoRequestAnswerErrorAnswer keeps the no-data text and skips the event. An empty result
      // passes this check, so subscribers get an empty list and the text ends up empty.
      if (result.Where(answer => answer is NoRequestAnswerErrorAnswer).Count() == 0)
      {
        ThreadManager.Instance.InvokeView((System.Action<List<Answer>>)OnAnswersRecieved, result);

        outputContent.Clear();
        foreach (var answer in result)
        {
          if (answer != null)
          {
            // Messages from the non-null answers are joined with no separator.
            outputContent.Append(answer.ToOutMessage());
          }
        }
      }

	    var outputText = outputContent.ToString();
	    ThreadManager.Instance.InvokeView((Action<string>) output.Write, this.MeterOutput);
      ThreadManager.Instance.InvokeView(() => fileReader.Title = Key.Read_Register_meter);
      ThreadManager.Instance.InvokeView(() => fileReader.MenuHeader = Key.Save_register_meter);
      ThreadManager.Instance.InvokeView((System.Action<string, string>)fileReader.ReadFile, outputText, this.Path);
    }

		public string MetterAddress
		{
			get { return this._deviceAddress; }
			set { this._deviceAddress = value; }
		}

		public DateTime To
		{
			get { return this._to; }
			set { this._to = value; }
		}

		public DateTime From
		{
			get { return this._from; }
			set { this._from = value; }
		}

		public string MeterOutput
		{
			get { return this._meterOutput; }
			set { this._meterOutput = value; }
		}

    public string Path
    {
      get { return this._path; }
      set { this._path = value; }
    }

		private void OnAnswersRecieved(List<Answer> answers)
		{
			if (AnswersRecieved != null)
			{
        AnswersRecieved(this, new AnswerReceivedEventArgs(answers));
			}
		}
  }
}
