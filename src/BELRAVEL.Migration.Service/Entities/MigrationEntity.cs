/*
 * Describes a named migration item whose settings live in a text file. FullPath works out where
 * that file is from ConfigFilePath and BasePath. Configurations reads the file again through
 * IOHelper on every access, skips blank lines and lines starting with #, and returns the remaining
 * KEY=VALUE lines as a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BELRAVEL.Migration.Service.Entities
{
  public class MigrationEntity
  {
    public String Name { get; set; }
    public String Description { get; set; }
    public String ConfigFilePath { get; set; }
    public String BasePath { get; set; }

    /// <summary>
    /// Format: {KEY}={VALUE}
    ///    or: {KEY}=&quot;{VALUE}&quot;
    /// </summary>
    public Dictionary<string, string> Configurations
    {
      get
      {
        var configItems = BELRAVEL.Migration.Service.Utilities.IOHelper.ReadLine(
          this.FullPath, o =>
            {
              if (new Regex(@"(^[\s]*$)|(^\s*#)").IsMatch(o)) { return null; }
              var splittedItem = new Regex(@"^(.+?)=(?:(?:\s*""(.+?)""\s*)|(.+?))$")
                .Match(o).Groups.Cast<Group>()
                .Select(g => g.Value.Trim()).ToArray();
              // Group 0 is the whole match, 1 the key, 2 a quoted value and 3 an unquoted value,
              // so an empty group 0 marks a line that did not match.
              if (splittedItem.Count() != 4 || String.IsNullOrWhiteSpace(splittedItem[0]))
              {
                return null;
              }
              return splittedItem;
            })
          .Where(o => o != null).ToList();

        // Only one of groups 2 and 3 holds text, so joining them gives the value, for example Name
        // = "a b" gives key Name and value a b. A duplicate key makes ToDictionary throw.
        return configItems.ToDictionary(o => o.ElementAt(1), o => o.ElementAt(2) + o.ElementAt(3));
      }
    }

    public String FullPath
    {
      get
      {
        // Root drive is given, otherwise relative path.
        if (ConfigFilePath.IndexOf(Path.VolumeSeparatorChar) < 0)
        {
          // A path without the volume separator is combined with BasePath and normalized, for
          // example BasePath C:\ws and cfg\a.ini give C:\ws\cfg\a.ini.
          return Path.GetFullPath(Path.Combine(this.BasePath, ConfigFilePath));
        }
        else
        {
          return ConfigFilePath;
        }
      }
    }
  }
}
