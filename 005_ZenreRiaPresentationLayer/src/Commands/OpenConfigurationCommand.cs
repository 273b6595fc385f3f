/*
 * Lets the user pick a file and loads it as a configuration, choosing how to handle it by its
 * extension. The path is asked for on the view thread. XML files are schema-checked and passed on
 * as text. Imported files are converted to XML from their answers, and register files are passed
 * on as raw text with a read-register marker. Reading happens on the model thread, and each result
 * is handed to the configuration reader on the view thread.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Opens saved structed by CommunicationUnit.celib file or given from CommunicationUnit.celib Export command
  /// </summary>
  public sealed class OpenConfigurationCommand : ModelCommandBase
  {
    protected override void Execute()
    {
      var fileSelector = DataProvider.Instance.Get<IDocumentSelector>(this);
      var output = DataProvider.Instance.Get<IOutputProvider>(this);

      var path = ThreadManager.Instance.InvokeView(fileSelector.GetFilePathForOpen);

      // A null or empty path aborts the current task, and nothing is read.
      if (string.IsNullOrEmpty(path))
      {
        ThreadManager.Instance.AbortCurrentTask();
        return;  
      }

      var configReader = DataProvider.Instance.Get<IConfigurationReader>(this);
      // The extension is lower-cased first, so a file whose extension is in upper case takes the
      // same branch.
      if (Path.GetExtension(path).ToLower() == Variable.Xml)
      {
        if (!IsValidXml(path))
        {
          // After the error message is written, nothing is read.
          ThreadManager.Instance.InvokeView((System.Action<string>)output.Write, ErrorMessages.IncorrectConfig);
          return;
        }
        string xml = File.ReadAllText(path);
        ThreadManager.Instance.InvokeView((System.Action<string, string>)configReader.ReadConfiguration, xml, path);
      }
      if (Path.GetExtension(path).ToLower() == Variable.Par)
      {
        var answers = Importer.Import(path);

        // Each non-null imported answer writes itself as XML inside one root element, and the
        // indented text is passed on with the original path.
        var stringWriter = new StringWriter();
        using (var xmlWriter = new XmlTextWriter(stringWriter))
        {
          xmlWriter.Formatting = Formatting.Indented;
          xmlWriter.WriteStartDocument();
          xmlWriter.WriteStartElement(Validation.Section);
          foreach (var answer in answers)
          {
            if (answer != null)
            {
              answer.WriteXml(xmlWriter);
            }
          }
          xmlWriter.WriteEndElement();
          xmlWriter.WriteEndDocument();
        }
        string xml = stringWriter.ToString();
        ThreadManager.Instance.InvokeView((System.Action<string, string>)configReader.ReadConfiguration, xml, path);
      }

      if (Path.GetExtension(path).ToLower() == Variable.Rg)
      {
        var content = new StringBuilder();
        // The whole file is read into memory and handed on with the read-register marker as the
        // third argument.
        using (var reader = new StreamReader(path))
        {
          content.Append(reader.ReadToEnd());
        }
        ThreadManager.Instance.InvokeView((System.Action<string, string, string>)configReader.ReadFile, content.ToString(), path, Variable.ReadRegister);
      }
    }

    private bool IsValidXml(string path)
    {
      var isValid = true;
      XDocument xDocument;
      try
      {
        // Because DTDs are prohibited, a file with a DTD fails to load with an XmlException and is
        // reported as invalid.
        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (var fileReader = XmlReader.Create(path, readerSettings))
        {
          xDocument = XDocument.Load(fileReader);
        }
      }
      catch (XmlException)
      {
        return false;
      }

      XmlSchemaSet schemaSet = new XmlSchemaSet();
      using (var schemaText = new StringReader(Validation.Xsd1))
      using (var schemaReader = XmlReader.Create(schemaText))
      {
        // Problems found while reading the schema go to an empty handler and are ignored.
        schemaSet.Add(XmlSchema.Read(schemaReader, (sender, e) => { }));
      }
      var document = XDocument.Parse(xDocument.ToString());
      // Only errors clear the flag; warnings leave the file valid.
      document.Validate(schemaSet, (o, e) =>
      {
        if (e.Severity == XmlSeverityType.Error)
        {
          isValid =  false;
        }
      });

      return isValid;
    }
  }
}
