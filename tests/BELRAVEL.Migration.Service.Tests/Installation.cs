using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// BaseMigrate's step lookup reads the types of every loaded assembly, which fails while a parallel test's
// XmlSerializer is still building its own: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELRAVEL.Migration.Service.Tests
{
  /// <summary>
  /// A stand-in installation laid out by stubs/register-product.sh in a temp folder and a temp Mono registry
  /// store: AZ191X64 is the earlier product, AZ380X64 the current one. Mono reads MONO_REGISTRY_PATH once per
  /// process and BELRAVELEnvironment caches prefixes, so every test that touches it shares this one.
  /// </summary>
  public class Installation
  {
    /// <summary>
    /// Each fixture gets its own GUID-named temp folder, which never holds a quote, so the shell
    /// lines in Register can wrap it in single quotes.
    /// </summary>
    public string Root { get; } = NewFolder();

    public Installation()
    {
      // the product's versions, in Mono's layout, written outside MONO_IOMAP (it would pick the installer's spelling)
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Register(Root, "printf '<values>\\n" +
        "<value name=\"ProductVersion\" type=\"string\">38.0.1.2</value>\\n<value name=\"ATProductVersion\" type=\"string\">V38.0</value>" +
        "\\n</values>\\n' > \"$MONO_REGISTRY_PATH/LocalMachine/software/belnelia/setup/products/az380x64/values.xml\"\n"));
    }

    public string Old(string path) => Path.Combine(Root, "AZ191", path);

    public string Current(string path) => Path.Combine(Root, "AZ380", path);

    /// <summary>Records AZ191X64 and AZ380X64 under root, then runs the shell lines given; gives the registry store.</summary>
    public static string Register(string root, string then = "")
    {
      var registry = Path.Combine(root, "registry");
      // Bash runs the script fed to it on standard input.
      var start = new ProcessStartInfo("bash") { UseShellExecute = false, RedirectStandardInput = true };
      start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
      using (var p = Process.Start(start))
      {
        var script = RepositoryFile("stubs/register-product.sh");
        // With set -e, a failing registration ends bash with a non-zero code, and the assert below
        // catches it.
        p.StandardInput.Write($"set -e\n'{script}' AZ191X64 '{root}/AZ191'\n'{script}' AZ380X64 '{root}/AZ380'\n{then}");
        p.StandardInput.Close();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
      }
      return registry;
    }

    public static string NewFolder()
    {
      var folder = Path.Combine(Path.GetTempPath(), "belravel-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    public static string RepositoryFile(string name)
    {
      var dir = AppDomain.CurrentDomain.BaseDirectory;
      // This walks up from the test output folder. If the file is nowhere above, the walk ends in
      // an exception once it passes the file system root.
      while (!File.Exists(Path.Combine(dir, name)))
      {
        // BaseDirectory ends with a separator. Without the trim, the first step would return the
        // same folder.
        dir = Path.GetDirectoryName(dir.TrimEnd('/'));
      }
      return Path.Combine(dir, name);
    }

    public static string Write(string path, string text)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, text);
      return path;
    }
  }

  /// <summary>
  /// Every test class in the "Installation" collection shares the one Installation instance.
  /// </summary>
  [CollectionDefinition("Installation")]
  public class InstallationCollection : ICollectionFixture<Installation>
  {
  }
}
