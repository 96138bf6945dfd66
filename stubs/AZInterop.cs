// Stand-in for the BELRAVEL product's COM interop assemblies AZCAdminSvcs (broker admin services) and
// AZClientTools (workspace client), which only an installed product provides. It holds just the members
// that WorkspaceMigrate calls, so that the library builds; the real objects are COM classes that
// WorkspaceMigrate activates by CLSID, which this machine (Mono) cannot do.
using System;

namespace AZCAdminSvcs
{
  public interface AZCBrokerAdminServices
  {
    void ConnecttoBusinessServer(string serverName);
    void ListWorkspaces(out Array workspaces);
    void CreateWorkspace(string name, string description, string brokerHost, string libraries,
      string connectionSettings, bool createDatabase, string databaseType);
  }
}

namespace AZClientTools
{
  public interface AZWorkspace
  {
    string Application { get; set; }
    string UserName { get; set; }
    string Password { get; set; }
    void Close();
    AZDataServiceCall NewDataServiceCall();
  }

  public interface Globals
  {
    void ConnectWorkspaceUsingMoniker(AZWorkspace workspace, string moniker);
  }

  public interface AZDataServiceCall
  {
    string ServiceName { get; set; }
    string ServiceMethod { get; set; }
    string CommandText { get; set; }
    bool SendEventsToWorkspace { get; set; }
    void Execute(bool async);
    string ResponseText { get; }
  }
}
