using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
  /// <summary>
  /// A stand-in installation laid out by stubs/register-product.sh in a temp folder and a temp Mono registry
  /// store: AZ191X64 is the earlier product, AZ380X64 the current one. Mono reads MONO_REGISTRY_PATH once per
  /// process and BELRAVELEnvironment caches prefixes, so every test that touches it shares this one.
  /// </summary>
  public class Installation
  {
    public string Root { get; } = NewFolder();

    public Installation()
    {
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Register(Root));
    }

    public string Old(string path) => Path.Combine(Root, "AZ191", path);

    public string Current(string path) => Path.Combine(Root, "AZ380", path);

    /// <summary>Records AZ191X64 and AZ380X64 under root; gives the registry store.</summary>
    public static string Register(string root)
    {
      var registry = Path.Combine(root, "registry");
      foreach (var product in new[] { "AZ191", "AZ380" })
      {
        var start = new ProcessStartInfo("bash", $"\"{RepositoryFile("stubs/register-product.sh")}\" {product}X64 \"{root}/{product}\"")
          { UseShellExecute = false };
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
        using (var p = Process.Start(start))
        {
          p.WaitForExit();
          Assert.Equal(0, p.ExitCode);
        }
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
      while (!File.Exists(Path.Combine(dir, name)))
      {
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

  [CollectionDefinition("Installation")]
  public class InstallationCollection : ICollectionFixture<Installation>
  {
  }
}
