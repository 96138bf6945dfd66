/*
 * Creates a new workspace through the broker admin COM services, migrates its contents with the
 * base steps, copies its privileges file, then reconnects to rename two root folders. Do drives
 * the order: CreateWorkspace must succeed first, because its failure is rethrown and stops
 * everything after it. RenameFolderToInactive sets the workspace field that postRequest needs, so
 * ListFolderInWorkspace and RenameFolder work only between that connection and the Close in its
 * finally block. The static ConnectAttempts counter is shared by every instance and caps the
 * reconnection retries.
 */
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Shared.Utilities;
using AZCAdminSvcs;
using AZClientTools;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ExplorerServiceMessageCreator = BELRAVEL.Migration.Service.ExplorerService.ExplorerServiceMessageCreator;
using Folders = BELRAVEL.Migration.Service.ExplorerService.Folders;

namespace BELRAVEL.Migration.Service.Migrate
{
  internal class WorkspaceMigrate : BaseMigrate
  {
    private AZWorkspace workspace;
    private string _workspaceName;
    /// <summary>
    /// Static, so the retry count is shared across all WorkspaceMigrate instances; Do resets it to
    /// zero before the folder renaming connects.
    /// </summary>
    private static int ConnectAttempts = 0;
    public WorkspaceMigrate(Entities.MigrationEntity entity, Action<Entities.ReportEntity> callback)
      : base(entity, callback)
    {
      // The entity must be an Entities.Workspace, because its Prefix selects the source workspace
      // folder.
      var prefix = (entity as Entities.Workspace).Prefix;
      if (prefix == null)      
        throw new IndexOutOfRangeException("Not recognized AT products prefix.");
      // report the start of the workspaces migration
      ReportEntity startWorkspaceMigration = new ReportEntity()
      {
        Type = "Migrating Workspace",
        ItemName = System.Environment.NewLine + String.Format(@"	From {0}", BELRAVELEnvironment.GetSourceWorkspaceFolder(prefix))
                     + System.Environment.NewLine + String.Format(@"	To {0}", BELRAVELEnvironment.CurrentProductWorkspacesFolder),
        Result = "Starting...",
      };
      base.Report.Append(startWorkspaceMigration);
    }

    public override string MigrateName
    {
      get { return "Workspace Migrate"; }
    }

    public override string Configuration
    {
      get { return ConfigurationManager.AppSettings.Get("WorkspaceSteps"); }
    }

    /// <summary>
    /// Any exception is reported as a Failed entry and then rethrown, so Do never runs the
    /// migration steps for a workspace that was not created.
    /// </summary>
    public void CreateWorkspace(String workspaceName, String workspaceDescription,
      String brokerHost, String libraries, String connectionSettings, String databaseType)
    {
      try
      {
        // report start workspace creation
        base.Report.Append(new ReportEntity()
          { Type = "Creating Workspace", Result = "Start", ItemName = "Creating Workspace " + workspaceName  + " on " + brokerHost});

        AZCBrokerAdminServices adminServices = (AZCBrokerAdminServices)
          Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("38000202-5BFE-45C6-9260-37F2D6C207F8")));

        adminServices.ConnecttoBusinessServer(Environment.MachineName);

        Array workspaces;

        adminServices.ListWorkspaces(out workspaces);

        // A name clash fails early with an explicit message rather than calling CreateWorkspace on
        // an existing name; a null list is treated as having no workspaces.
        if (workspaces != null && workspaces.Cast<String>().Contains(workspaceName))
        {
          throw new Exception("A workspace already exists with the name: " + workspaceName + ".");
        }

        adminServices.CreateWorkspace(workspaceName, workspaceDescription,
          brokerHost, libraries, connectionSettings, true, databaseType); 

        adminServices = null;

        // report workspace creation result
        base.Report.Append(new ReportEntity() 
          { Type = "Creating Workspace", Result = "Success", ItemName = "Creating Workspace " + workspaceName  + " on " + brokerHost});
      }
      catch (Exception ex)
      {
        // report workspace creation failure result
        base.Report.Append(new ReportEntity()
          { Type = "Creating Workspace", Result = "Failed", ItemName = ex.ToString() });
        throw ex;
      }
    }

    public override void Do()
    {
      // create the workspace
      Entities.Workspace JobWorkspace = (Entity as Entities.Workspace);
      _workspaceName = JobWorkspace.Name;
      CreateWorkspace(JobWorkspace.Name, JobWorkspace.Description,
        Environment.MachineName, JobWorkspace.Libraries, JobWorkspace.ConnectionString, JobWorkspace.DatabaseType);

      // migrate the contents of the file workspace to folder based workspace
      base.Do();

      // Copy privileges intentionally be placed AFTER migration
      this.CopyPrivilege(JobWorkspace.Prefix);

      // clear the connection count after finish the job
      ConnectAttempts = 0;
      // Runs last; its own errors are reported but not rethrown, so a rename failure does not fail
      // the job.
      this.RenameFolderToInactive();
    }

    public void CopyPrivilege(string version)
    {
      // copying privilege.xml
      var workspace = (this.Entity as Entities.Workspace);
      // The folder and workspace name are concatenated with no separator added, so the folder
      // value has to end with one for the path to be correct.
      var srcPrivilege = BELRAVELEnvironment.GetSourceWorkspaceFolder(version) + workspace.Name;
      var srcPrivilegePath = Path.Combine(srcPrivilege, "privileges.xml");
      var tarPrivilege = BELRAVELEnvironment.CurrentProductWorkspacesFolder + workspace.Name;
      var tarPrivilegePath = Path.Combine(tarPrivilege, "privileges.xml");
      // Nothing is copied when the product workspaces folder is missing; when it exists, a missing
      // source privileges.xml makes File.Copy throw.
      if (Directory.Exists(BELRAVELEnvironment.CurrentProductWorkspacesFolder))
      {
        if (!Directory.Exists(tarPrivilege))
          Directory.CreateDirectory(tarPrivilege);
        File.Copy(srcPrivilegePath, tarPrivilegePath, true);
      }
    }

    private AZWorkspace connectToWorkspace(String workspaceName)
    {
      // count the number of connection attempt made
      if (ConnectAttempts++ >= 10)
      {
        // report connect failure result
        base.Report.Append(new ReportEntity()
          {Type = "Connect Workspace", Result = "Failed", ItemName = "Connect to Workspace " + workspaceName });
        return null;
      }
      // report connect wait
      base.Report.Append(new ReportEntity()
        { Type = "Connect Workspace", Result = "Wait", ItemName = "Connect to Workspace " + workspaceName });
      // Every attempt, including the first, waits 30 seconds, so the ten attempts can spend about
      // five minutes in sleeps alone.
      Thread.Sleep(30000);
      AZWorkspace azWorkspace = (AZWorkspace)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("38000206-66B0-497D-8F84-D7113FBDFDA6")));
      try
      {
        //Create the globals COM object
        Globals globals = (Globals)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("38000203-66B0-497D-8F84-D7113FBDFDA6")));

        azWorkspace.Application = "Administration";
        azWorkspace.UserName = "";
        azWorkspace.Password = "";

        //Connect to the Workspace on the default load balancer
        string machineName = Environment.MachineName;
        string fqdn = Dns.GetHostEntry(machineName).HostName;
        string moniker = String.Format("azmkr://{0}/{1}/1", fqdn, workspaceName);

        globals.ConnectWorkspaceUsingMoniker(azWorkspace, moniker);
      }
      catch
      {
        // Any connection error retries through recursion, and the shared counter bounds the depth.
        return connectToWorkspace(workspaceName);
      }

      return azWorkspace;
    }

    public void RenameFolderToInactive()
    {
      try
      {
        Entities.Workspace JobWorkspace = (Entity as Entities.Workspace);
        _workspaceName = JobWorkspace.Name;
        // connect the workspace with workspaceName
        workspace = connectToWorkspace(_workspaceName);

        // A null workspace means the retries ran out, which has already been reported, so the
        // method returns without logging a rename result.
        if (workspace == null)
        {
          return;
        }

        // report start rename folder
        base.Report.Append(new ReportEntity()
          { Type = "Rename Folder", Result = "Start", ItemName = "Rename folders in workspace " + _workspaceName});

        try
        {
          // list folders in workspace
          var folderOid = "0";
          var responseString = ListFolderInWorkspace(folderOid);

          // parse folders
          Folders folders = ExplorerServiceMessageCreator.parseFolders(responseString);

          // search target folders
          var resultFolders = folders.RootFolders.FindAll(f => f.Level == "0" &&
            (f.Name.Equals("Equipment by Type") || f.Name.Equals("Information by Status")));

          // rename target folders
          resultFolders.ForEach(i => RenameFolder(i.OID, i.Name + " (Inactive)"));
        }
        finally
        {
          // close the workspace
          workspace.Close();
        }

        // report rename folder success result
        base.Report.Append(new ReportEntity()
          { Type = "Rename Folder", Result = "Success", ItemName = "Rename folders in workspace " + _workspaceName});  
        
      }
      catch (Exception ex)
      {
        // report rename folder failure result
        base.Report.Append(new ReportEntity()
          { Type = "Rename Folder", Result = "Failed", ItemName = ex.ToString()});      
      }
    }

    // list the folders under the specific folder(oid)
    public string ListFolderInWorkspace(string oid)
    {
      string azServiceType = "AZDBExplorerSvcs.Main";
      string methodName = "GetSubFolders";
      // The request message is built for the given folder OID; RenameFolderToInactive passes "0"
      // to list the root level.
      string commandText = ExplorerServiceMessageCreator.createGetSubFoldersMessage(oid);

      StringBuilder msg = new StringBuilder();
      postRequest(azServiceType, methodName, commandText, msg);
      return msg.ToString();
    }

    // rename the folder to newName, replacing the current name of the folder
    public void RenameFolder(string oid, string newName)
    {
      string azServiceType = "AZDBExplorerSvcs.Main";
      string methodName = "SetObjectAttributes";
      string commandText = ExplorerServiceMessageCreator.createRenameFolderMessage(oid, newName);
      StringBuilder msg = new StringBuilder();
      // postRequest puts the error text into msg on failure, so the exception carries the
      // service's message.
      if (!postRequest(azServiceType, methodName, commandText, msg))
        throw new Exception(msg.ToString());
    }

    public bool postRequest(string strAZServiceType, string ServiceMethodName, string strCommand, StringBuilder response)
    {
      // Uses the workspace field, which is set only by connectToWorkspace in
      // RenameFolderToInactive; a call before that or after Close has no open workspace to use.
      AZDataServiceCall call = workspace.NewDataServiceCall();
      call.ServiceName = strAZServiceType;
      call.ServiceMethod = ServiceMethodName;
      call.CommandText = strCommand;
      //We don't want data service event to fire the data service event to the client, which will update the workspace 
      call.SendEventsToWorkspace = false;

      try
      {
        call.Execute(false);
        response.Append(call.ResponseText);
        return true;
      }
      catch (Exception ex)
      {
        string msg = ex.Message;
        response.Append(msg);
        return false;
      }
    }
  }
}
