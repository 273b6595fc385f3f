/*
 * Reads a meter's load profile between two times. The address and times set on the properties go
 * into an XML request, and the Runner executes it. The answer text is then handed to the file
 * reader on the view thread, along with a title and a save-menu header. GetDataFromUi does
 * nothing, so the properties must be set before the command runs.
 */
using CommunicationUnit;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Reads load profile
  /// </summary>
  public sealed class ReadMeterLoadProfileCommand : WriteModelCommandBase
  {
		private string _deviceAddress = string.Empty;
		private string _path = string.Empty;
		private DateTime _to;
		private DateTime _from;
    private const string XML_FILE_NAME = "Commands\\xml\\read_meter_load_profile.xml";

    protected override void GetDataFromUi()
    {
    
    }

		public string MetterAddress
		{
			get { return this._deviceAddress; }
			set { this._deviceAddress = value; }
		}

		public DateTime From
		{
			get { return this._from; }
			set { this._from = value; }
		}

		public DateTime To
		{
			get { return this._to; }
			set { this._to = value; }
		}

    public string Path
    {
      get { return _path; }
      set { this._path = value; }
    }

		protected override void WriteDataToDevice() 
		{
			var requests = GenerateProfileXml(this._from, this._to, this._deviceAddress);
			var answers = Runner.Instance.Execute(requests);

      // Each load-profile answer whose data does not contain "ERROR" adds its data and then a
      // newline; data "A" and "B" give "A\nB\n".
      char[] chars = answers
        .Where(ans => ans.Value is ReadMeterLoadProfileAnswer)
        .Select(ans => ans.Value as ReadMeterLoadProfileAnswer)
        .Where(ans => !ans.Data.Contains("ERROR"))
        .SelectMany(ans => ans.Data + "\n")
        .ToArray();

			var output = new string(chars);
			// When no usable answers remain, the no-data text is shown instead of an empty file.
			output = string.IsNullOrEmpty(output) ? Variable.Nodata : output;

			var fileReader = DataProvider.Instance.Get<IFileReader>(this);
			ThreadManager.Instance.InvokeView(() => fileReader.Title = Key.Read_Load_Profile_meter);
			ThreadManager.Instance.InvokeView(() => fileReader.MenuHeader = Key.Save_profile_meter);
      ThreadManager.Instance.InvokeView((System.Action<string, string>)fileReader.ReadFile, output, this.Path);
		}
		
		private XmlDocument GenerateProfileXml(DateTime from, DateTime to, string address)
		{
			var builder = new StringBuilder();
			builder.Append(string.Format(MeterProfile.XmlTemplate, address, ConvertFromDateTime(from), ConvertFromDateTime(to)));

			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(MeterProfile.XmlInitial);
			
			var config = xmlDocument.CreateNavigator();
			config.MoveToChild("configuration", "");
			// The formatted request is parsed as XML and appended under the configuration element
			// of the initial document.
			config.AppendChild(builder.ToString());

			return xmlDocument;
		}

		private string ConvertFromDateTime(DateTime value)
		{
			// The leading 0 is copied literally, so each value becomes 0 followed by a two-digit
			// year, month, day, hour and minute, 11 characters in all.
			return string.Format("{0:0yyMMddHHmm}", value);
		}      
  }
}
