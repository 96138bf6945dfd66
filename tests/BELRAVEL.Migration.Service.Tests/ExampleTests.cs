/*
 * Runs the example executable as a separate Mono process against a freshly registered installation
 * with one library set and an empty workspace list. It then checks that the process exits with 0,
 * that the library's package reached the AZ380 tree, and that the single Create success line it
 * printed also appears in a log file whose text starts with an hh:mm:ss timestamp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
  public class ExampleTests
  {
    [Fact]
    public void Example_MigratesTheLibrarySetsOfAnInstallation_AndLogsItsReport()
    {
      // A folder and registry store of its own, set only in the child's environment, so the
      // example process reads this registry rather than the one the shared fixture set for the
      // test process.
      var root = Installation.NewFolder();
      var registry = Installation.Register(root);
      Installation.Write($"{root}/AZ191/WorkspaceLibraries/Lib1.cfg", "Packages=Packages\n");
      Installation.Write($"{root}/AZ191/WorkspaceLibraries/LibrarySets.lst", "LIBRARY \"Lib1\" \"Lib1.cfg\" \"First\"\n");
      Installation.Write($"{root}/AZ191/WorkspaceLibraries/Packages/a.pkg", "package");
      Installation.Write($"{root}/AZ191/Workspaces/Workspaces.lst", "");

      // The executable sits next to the test assembly; AZ191 is the source prefix it migrates
      // from.
      var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BELRAVEL.Migration.Service.Example.exe")}\" AZ191")
        { UseShellExecute = false, RedirectStandardOutput = true };
      // MONO_IOMAP=all makes Mono match paths without regard to case and treat backslashes as
      // separators, which the backslash-ended folders from the registry rely on.
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
      // Moves the log under root/data, which is the folder searched for exactly one *.log file
      // below.
      start.EnvironmentVariables["XDG_DATA_HOME"] = $"{root}/data";
      string output;
      using (var p = Process.Start(start))
      {
        // Output is read to its end before WaitForExit, so a full pipe cannot stall the child; the
        // output becomes the failure message if the exit code is not 0.
        output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, output);
      }

      Assert.True(File.Exists($"{root}/AZ380/WorkspaceLibraries/Packages/a.pkg"));
      var create = output.Split('\n').Single(l => l.Contains("\tCreate\tSuccess"));
      var log = Directory.GetFiles($"{root}/data/BelneLia", "*.log", SearchOption.AllDirectories).Single();
      // Drops the text before the first tab and looks for the rest in the log, whose lines begin
      // with a timestamp instead.
      Assert.Contains(create.Substring(create.IndexOf('\t')), File.ReadAllText(log));
      Assert.Matches(@"^\d\d:\d\d:\d\d: ", File.ReadAllText(log));
    }
  }
}
