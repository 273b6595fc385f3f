/*
 * Reads the meter register from the device and hands it to a file viewer for display and saving.
 * Execute gets the file reader, output, progress dialog and configuration reader from the data
 * provider. It then builds a timestamped log path in the configured register directory, shows a
 * progress dialog and runs the read command synchronously. The first answer is always written to
 * output. If that answer is a register answer, its data goes to the viewer; otherwise a no-data
 * placeholder does, under the same title and menu header.
 */
using System;
using System.IO;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ReadRegisterCommand : ModelCommandBase
    {
        private string _path = String.Empty;
        private IProgressDialog progressDialog;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        protected override void Execute()
        {
            var fileReader = DataProvider.Instance.Get<IFileReader>(this, false);
            var outputProvider = DataProvider.Instance.Get<IOutputProvider>(this, false);

            // The progress dialog is resolved on the first execution and reused by later
            // executions of the same instance.
            if (progressDialog == null)
                progressDialog = DataProvider.Instance.Get<IProgressDialog>(this, false);

            var settings = DataProvider.Instance.Get<IUnitConfigurationReader>(this, false);

            string saveDirectory = settings.UnitReadSettingByName(Key.GetRegisterPath);
            if (!String.IsNullOrEmpty(saveDirectory) && !Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }
            // The directory is joined by plain concatenation, so it needs a trailing separator.
            // For example, a directory ending in a backslash and a time of 14:05:09.123 on 31
            // January 2024 gives REG_2024_01_31_140509123.log inside it.
            Path = saveDirectory + "REG_" + System.DateTime.Now.ToString("yyyy_MM_dd_HHmmssfff") + ".log";

            // The dialog is queued without waiting, so the read below starts straight away.
            ThreadManager.Instance.BeginInvokeView(new Action<bool, string>(progressDialog.ProgressDialogDefault), true, CommunicationLibArgs.LoadData);
            var answers = Runner.Instance.Execute(new[] { "--read-meter-register", "Address=99999999", "AckData=060" });

            ThreadManager.Instance.InvokeView(new Action<string>(outputProvider.Write), answers[0].ToOutMessage());

            if (answers[0] is ReadMeterRegisterAnswer)
            {
                ThreadManager.Instance.InvokeView(new Action(() => fileReader.Title = Resources.Key.Read_Register_ZDUE));
                ThreadManager.Instance.InvokeView(new Action(() => fileReader.MenuHeader = Resources.Key.Save_register_ZDUE));
                ThreadManager.Instance.InvokeView(new Action<string, string>(fileReader.ReadFile), ((ReadMeterRegisterAnswer)answers[0]).Data, Path);
            }
            else
            {
                ThreadManager.Instance.InvokeView(new Action(() => fileReader.Title = Resources.Key.Read_Register_ZDUE));
                ThreadManager.Instance.InvokeView(new Action(() => fileReader.MenuHeader = Resources.Key.Save_register_ZDUE));
                ThreadManager.Instance.InvokeView(new Action<string, string>(fileReader.ReadFile), Variable.Nodata, Path);
            }
        }
    }
}
