/*
 * Builds an XmlDocument describing commands. It has a configuration root with one class element
 * per entry: the entry's name and command become attributes, and its properties become child
 * property elements. Entries gather properties through AddProperty and become XML only through
 * CreateXml.
 */
using System.Collections.Generic;
using System.Xml;

namespace ZenreRia.PresentationLayer.Commands
{
  internal class CommunicationUnitCommandData
  {
    private string name;
    private string command;
    private Dictionary<string, string> properties = new Dictionary<string, string>();

    public CommunicationUnitCommandData(string name, string command)
    {
      this.name = name;
      this.command = command;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the same property name is added twice.
    /// </summary>
    public void AddProperty(string name, string value)
    {
      properties.Add(name, value);
    }

    /// <summary>
    /// Elements are created by the target document because a node can only be appended inside the
    /// document that created it.
    /// </summary>
    private XmlElement ToXml(XmlDocument doc)
    {
      XmlElement classTag = doc.CreateElement("class");

      classTag.SetAttribute("name", name);
      classTag.SetAttribute("command", command);

      foreach (KeyValuePair<string, string> property in properties)
      {
        var xmlProperty = doc.CreateElement("property");

        xmlProperty.SetAttribute("name", property.Key);
        xmlProperty.InnerText = property.Value;

        classTag.AppendChild(xmlProperty);
      }

      return classTag;
    }

    /// <summary>
    /// An empty list yields a document holding only an empty configuration element.
    /// </summary>
    public static XmlDocument CreateXml(List<CommunicationUnitCommandData> data)
    {
      var doc = new XmlDocument();
      var configuration = doc.CreateElement("configuration");
      doc.AppendChild(configuration);

      foreach (var item in data)
      {
        configuration.AppendChild(item.ToXml(doc));
      }

      return doc;
    }
  }
}
