// Namespaces that using directives of the drivers and Runner name; no type of them is used.
namespace CommunicationUnit.Serial { }
namespace CommunicationUnit.Interfaces { }
namespace MsgHandler { }
