/*
 * Writes a configuration file to the device, accepting a file whose lowercased extension matches
 * either Variable.Par or Variable.Xml. The constructor subscribes to the configuration reader's
 * open and close events, so command availability follows whether a document is open. It also takes
 * the output provider's stream for messages. GetDataFromUi captures the reader's current source
 * file, and WriteDataToDevice depends on it, so GetDataFromUi must run first. The write shows a
 * progress dialog and then branches on extension: parameter files are converted into XML through
 * the importer, while XML files are saved from the reader and then loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
    public class WriteConfigurationCommand : WriteModelCommandBase
    {
        private string _path;
        private TextWriter _output;
        private IConfigurationReader configurationReader;

        private IProgressDialog ProgressDialog { get; set; }

        public WriteConfigurationCommand()
        {
            ThreadManager.Instance.PropertyChanged += OnThreadManagerPropertyChanged;

            var outputProvider           = DataProvider.Instance.Get<IOutputProvider>(this, false);
            this.configurationReader     = DataProvider.Instance.Get<IConfigurationReader>(this, false);
            
            configurationReader.DocumentOpened += OnConfigReaderDocumentOpened;
            configurationReader.DocumentClosed += OnConfigReaderDocumentClosed;
            _output                      = outputProvider.OutputStream;

            SetOutputStream(_output);
        }

        protected override void GetDataFromUi()
        {
           // A null or empty path makes the later write stop right after requesting the progress
           // dialog.
           _path = configurationReader.SourceFile;
        }

        /// <summary>
        /// Public overload that executes any given document directly, with no extension check, save
        /// or progress dialog.
        /// </summary>
        public void WriteDataToDevice(XmlDocument xml)
        {
            Runner.Instance.Execute(xml);
        }

        protected override void WriteDataToDevice()
        {
            ProgressDialog = DataProvider.Instance.Get<IProgressDialog>(this, false);

            ThreadManager.Instance.BeginInvokeView(new Action<bool, string>(ProgressDialog.ProgressDialogShow), true, Variable.WriteData);

            XmlDocument xml = new XmlDocument();

            if (String.IsNullOrEmpty(_path))
            {
                return;
            }

            // Path.GetExtension keeps the leading dot, and the result is lowercased before
            // comparing, so Config.PAR and config.par take the same branch.
            if (Path.GetExtension(_path).ToLower() == Variable.Par)
            {
                // This branch executes the converted document without saving the reader's document
                // first, unlike the XML branch.
                xml = GetXmlFromPar(_path);
                Runner.Instance.Execute(xml);
                return;
            }

            // A path matching neither extension falls through, and nothing is written.
            if (Path.GetExtension(_path).ToLower() == Variable.Xml)
            {
                // Saves the reader's in-memory document to its source file so that the load below
                // reads the current contents.
                configurationReader.Save(configurationReader.SourceFile);

                try
                {
                    // On malformed XML the error is reported and nothing is written.
                    xml.Load(_path);
                }
                catch (XmlException)
                {
                    ThreadManager.Instance.InvokeView(new Action<string>(_output.Write), Resources.ErrorMessages.IncorrectConfig);
                    return;
                }

                Runner.Instance.Execute(xml);
            }
        }

        /// <summary>
        /// Builds one root element named by Validation.Section and lets each imported answer
        /// serialize itself into it. It then reparses the text into an XmlDocument. Null answers
        /// are skipped, and an import with no answers yields an empty root.
        /// </summary>
        protected XmlDocument GetXmlFromPar(String path)
        {
            IEnumerable<Answer> answers = Importer.Import(path);
            var stringWriter = new StringWriter();

            using (var xmlWriter = new XmlTextWriter(stringWriter))
            {
                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(Validation.Section);
                
                foreach (Answer answer in answers)
                {
                    if (answer != null)
                    {
                        answer.WriteXml(xmlWriter);
                    }
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                var xml = new XmlDocument();
                xml.LoadXml(stringWriter.ToString());

                return xml;
            }
        }
        /// <summary>
        /// Returns false until a reader has been resolved and a document is open. The open and
        /// close handlers call RaiseCanExecuteChanged so that this result is evaluated again.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if(configurationReader == null)
            {
                return false;
            }
            return configurationReader.IsDocumentOpened && base.CanExecute(parameter);
        }

        private void OnConfigReaderDocumentOpened(object sender, EventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        private void OnConfigReaderDocumentClosed(object sender, EventArgs e)
        {
            RaiseCanExecuteChanged();
        }
        public void OnThreadManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }        
    }
}
