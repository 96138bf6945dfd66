/*
 * Checks that ExplorerServiceMessageCreator builds XML messages for listing a folder's subfolders
 * and for renaming a folder, and that parseFolders reads a Folders document into RootFolders. The
 * messages are parsed back with LINQ to XML, and their attributes and nested elements are compared
 * with the inputs.
 */
using System.Linq;
using System.Xml.Linq;
using BELRAVEL.Migration.Service.ExplorerService;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
  public class ExplorerServiceMessageTests
  {
    /// <summary>
    /// Child elements of the messages are in this namespace, while the attributes read below are
    /// unqualified.
    /// </summary>
    private static readonly XNamespace Message = "http://tempuri.org/BELRAVELExplorerServiceMessage.xsd";

    [Fact]
    public void Messages_CarryTheFolderAndItsNewName()
    {
      var subFolders = XElement.Parse(ExplorerServiceMessageCreator.createGetSubFoldersMessage("z$1$/Equipment by Type"));
      Assert.Equal("z$1$/Equipment by Type", (string)subFolders.Attribute("FolderOID"));
      // The depth is not an argument, yet the message always carries 2 here.
      Assert.Equal("2", (string)subFolders.Attribute("Depth"));

      var rename = XElement.Parse(ExplorerServiceMessageCreator.createRenameFolderMessage("z$2$", "Equipment by Type (Inactive)"));
      Assert.Equal("z$2$", (string)rename.Attribute("OID"));
      // The new name sits three levels down: Case "Design", then Attribute "DisplayName", then
      // String's Data attribute.
      var designCase = rename.Element(Message + "Case");
      Assert.Equal("Design", (string)designCase.Attribute("Name"));
      var attribute = designCase.Element(Message + "Attribute");
      Assert.Equal("DisplayName", (string)attribute.Attribute("Name"));
      Assert.Equal("Equipment by Type (Inactive)", (string)attribute.Element(Message + "String").Attribute("Data"));
    }

    [Fact]
    public void ParseFolders_ReadsEachFolder()
    {
      // Leading and trailing whitespace around the document are included to show the parser
      // tolerates them; each Folder keeps OID, Name and Level.
      var folders = ExplorerServiceMessageCreator.parseFolders(
        " <Folders><Folder OID=\"z$1$\" Name=\"Equipment by Type\" Level=\"0\"/><Folder OID=\"z$2$\" Name=\"Pumps\" Level=\"1\"/></Folders>\n");

      Assert.Equal(new[] { "z$1$ Equipment by Type 0", "z$2$ Pumps 1" }, folders.RootFolders.Select(f => $"{f.OID} {f.Name} {f.Level}"));
      // Empty input yields null, not an empty folder list.
      Assert.Null(ExplorerServiceMessageCreator.parseFolders(""));
    }
  }
}
