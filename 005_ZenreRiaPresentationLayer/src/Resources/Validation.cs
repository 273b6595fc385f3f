namespace ZenreRia.PresentationLayer.Resources
{
    /// <summary>
    /// The form of a configuration document as the CommunicationUnit Runner reads and exports it.
    /// </summary>
    internal static class Validation
    {
        /// <summary>
        /// The root element of a configuration document.
        /// </summary>
        internal const string Section = "configuration";

        /// <summary>
        /// Schema of a configuration document: class elements naming a command, each with its property elements.
        /// </summary>
        internal const string Xsd1 =
@"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""configuration"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""class"" minOccurs=""0"" maxOccurs=""unbounded"">
          <xs:complexType>
            <xs:sequence>
              <xs:element name=""property"" minOccurs=""0"" maxOccurs=""unbounded"">
                <xs:complexType>
                  <xs:simpleContent>
                    <xs:extension base=""xs:string"">
                      <xs:attribute name=""name"" type=""xs:string"" use=""required"" />
                    </xs:extension>
                  </xs:simpleContent>
                </xs:complexType>
              </xs:element>
            </xs:sequence>
            <xs:attribute name=""command"" type=""xs:string"" use=""required"" />
            <xs:attribute name=""name"" type=""xs:string"" />
          </xs:complexType>
        </xs:element>
      </xs:sequence>
    </xs:complexType>
  </xs:element>
</xs:schema>";
    }
}
