/*
 * Takes one prefix argument and migrates the libraries, then the workspaces, of that installed
 * product through one service instance. Each report is printed and logged, and each exception is
 * printed, logged and sets a failure flag, so the run always continues. Exit code is 2 for wrong
 * usage, 1 after any failure, else 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;

namespace BELRAVEL.Migration.Service.Example
{
  /// <summary>
  /// A caller of the migration service: migrates every library set and then every workspace
  /// of an earlier installed product (argument: its prefix, e.g. AZ191) into the current one.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.Error.WriteLine("usage: BELRAVEL.Migration.Service.Example.exe PREFIX (e.g. AZ191)");
        return 2;
      }

      var service = MigrationService.GetInstance(args[0]);
      Action<ReportEntity> callback = r =>
      {
        Console.WriteLine(r);
        Logger.WriteLine(r.ToString());
      };
      var failed = false;
      Action<Exception> fail = ex =>
      {
        Console.WriteLine(ex);
        Logger.LogException(ex.ToString());
        failed = true;
      };

      Console.WriteLine(Report.ReportHeader);
      // The array order puts libraries before workspaces, and holding the fetches as delegates
      // lets each one fail separately.
      foreach (var list in new Func<IEnumerable<MigrationEntity>>[] { service.GetLibraries, service.GetWorkspaces })
      {
        List<MigrationEntity> items;
        try
        {
          // ToList enumerates inside the try, so a failing fetch skips only that list before any
          // of its items migrate.
          items = list().ToList();
        }
        catch (Exception ex)
        {
          fail(ex);
          continue;
        }

        foreach (var item in items)
        {
          try
          {
            service.Migrate(item, callback);
          }
          catch (Exception ex)
          {
            // One failed item does not stop the others; it only turns the exit code to 1.
            fail(ex);
          }
        }
      }
      return failed ? 1 : 0;
    }
  }
}
