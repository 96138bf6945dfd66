/*
 * Reads the workspace and library-set list files from a version-specific source folder into entity
 * objects, and hands each entity to a migrator class found by reflection. GetInstance resolves
 * both source folders for a version; the constructor is private, so instances come from there.
 * GetWorkspaces and GetLibraries return IOHelper's deferred sequences, so a list file is opened
 * only when the result is enumerated, and lines the parser maps to null are skipped. Migrate
 * derives the migrator's type name from the entity's runtime type, creates it with the entity and
 * callback, runs Do and returns its Report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Migrate;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service
{
    public class MigrationService
    {
        #region Fields

        /// <summary>
        /// Supported files for migration
        /// </summary>
        public const string WORKSPACE_LST = "Workspaces.lst";

        /// <summary>
        /// Supported files for migration 
        /// </summary>
        public const string LIBRARY_SET_LST = "LibrarySets.lst";

        #endregion

        #region Properties

        public string WorkspacesFolder { get; set; }
        public string LibrariesFolder { get; set; }

        #endregion

        /// <summary>
        /// Both folders are resolved once, from the same version, when the instance is built.
        /// </summary>
        public static MigrationService GetInstance(string version)
        {
            return new MigrationService()
            {
                WorkspacesFolder = BELRAVELEnvironment.GetSourceWorkspaceFolder(version),
                LibrariesFolder = BELRAVELEnvironment.GetSourceLibrariesFolder(version)
            };
        }

        private MigrationService()
        {
        }

        public IEnumerable<Workspace> GetWorkspaces()
        {
            return
                IOHelper.ReadLine<Workspace>(Path.Combine(WorkspacesFolder, WORKSPACE_LST),
                    o =>
                    {
                        //ignore the comment lines
                        if (new Regex(@"(^[\s]*$)|(^\s*#)").IsMatch(o))
                        {
                            // Blank lines and lines whose first non-space character is '#' map to
                            // null, which IOHelper.ReadLine drops.
                            return null;
                        }

                        // Each token is either a run of word characters or a double-quoted text
                        // with its quotes removed, e.g. WORKSPACE Plant1 "Main plant" Active gives
                        // [WORKSPACE, Plant1, Main plant, Active]. An unquoted value with a
                        // character outside \w, such as a hyphen, splits into several tokens.
                        var arr = new Regex(@"(\w+)|(?:""(.*?)"")").Matches(o).Cast<Match>()
                            .Select(m => string.IsNullOrWhiteSpace(m.Groups[1].Value) ? m.Groups[2].Value : m.Groups[1].Value)
                            .ToArray();

                        // Only lines with exactly four tokens whose first is WORKSPACE, matched
                        // case-sensitively, become workspaces.
                        if (arr.Count() != 4 || arr[0] != "WORKSPACE")
                        {
                            return null;
                        }

                        // Defaults to the folder named exactly after the workspace; the loop below
                        // replaces it with the newest matching folder.
                        var path = Path.Combine(WorkspacesFolder, arr[1]);
                        // Starting at DateTime.MinValue lets the first matching folder always win
                        // the first comparison.
                        var dt = DateTime.MinValue;
                        #region if found multipule folders with same name, take the updated one

                        // the folders of another listed workspace whose name starts with this name are not this one's
                        var longerNames = IOHelper.ReadLine(Path.Combine(WorkspacesFolder, WORKSPACE_LST),
                                l => string.Concat(new Regex(@"^\s*WORKSPACE\s+(?:(\w+)|""(.*?)"")").Match(l).Groups.Cast<Group>().Skip(1)))
                            .Where(n => n.Length > arr[1].Length).ToList();
                        // The pattern name+"*" matches every folder starting with the name, e.g.
                        // for Plant1 both Plant1_old and Plant10. The filter drops folders that
                        // start with a longer listed workspace name such as Plant10. The list file
                        // is read again for each workspace line to build longerNames.
                        foreach (var f in Directory.GetDirectories(WorkspacesFolder, arr[1] + "*")
                            .Where(d => !longerNames.Any(n => Path.GetFileName(d).StartsWith(n, StringComparison.OrdinalIgnoreCase))))
                        {
                            var dirInfo = new FileInfo(f);
                            // The strict comparison keeps the earlier folder when two creation
                            // times are equal.
                            if (dirInfo.CreationTimeUtc > dt)
                            {
                                dt = dirInfo.CreationTimeUtc;
                                path = f;
                            }
                        }

                        #endregion

                        var w = new Workspace()
                        {
                            Name = arr[1],
                            Description = arr[2],
                            Status = arr[3],
                            ConfigFilePath = Path.Combine(path, "Workspace.cfg"),
                            BasePath = WorkspacesFolder
                        };

                        string ds;
                        // Without a DataSourceUDL entry the data source file is Workspace.udl.
                        if (!w.Configurations.TryGetValue("DataSourceUDL", out ds))
                        {
                            ds = "Workspace.udl";
                        }

                        // A value without the volume separator (':' on Windows) is taken as
                        // relative to the chosen workspace folder: Conn.udl becomes
                        // <path>\Conn.udl, while D:\x.udl is kept as is.
                        if (ds.IndexOf(Path.VolumeSeparatorChar) < 0)
                        {
                            ds = Path.Combine(path, ds);
                        }

                        // Lines starting with ';' are skipped. c is lazy, so FirstOrDefault and
                        // LastOrDefault each read the file. A one-line file gives both properties
                        // the same value, and a file with no usable lines gives both null.
                        var c = IOHelper.ReadLine(ds, s => { return s.StartsWith(";") ? null : s; });
                        w.DatabaseConnectionType = c.FirstOrDefault();
                        w.OldConnectionString = c.LastOrDefault();

                        return w;
                    });
        }

        public IEnumerable<LibrarySet> GetLibraries()
        {
            return
                IOHelper.ReadLine<LibrarySet>(Path.Combine(LibrariesFolder, LIBRARY_SET_LST),
                    o =>
                    {
                        //ignore the comment lines
                        if (new Regex(@"(^[\s]*$)|(^\s*#)").IsMatch(o))
                        {
                            return null;
                        }

                        var arr = new Regex(@"(\w+)|(?:""(.*?)"")").Matches(o).Cast<Match>()
                            .Select(m => string.IsNullOrWhiteSpace(m.Groups[1].Value) ? m.Groups[2].Value : m.Groups[1].Value)
                            .ToArray();

                        // LIBRARY lines use a different field order: the third token is the config
                        // path and the fourth is the description.
                        if (arr.Count() != 4 || arr[0] != "LIBRARY")
                        {
                            return null;
                        }

                        // Unlike workspaces, no folder is searched; the config path is stored
                        // exactly as listed.
                        return new LibrarySet()
                        {
                            Name = arr[1],
                            ConfigFilePath = arr[2],
                            Description = arr[3],
                            BasePath = LibrariesFolder
                        };
                    });
        }

        public IEnumerable<Report> Migrate(IEnumerable<MigrationEntity> list, Action<ReportEntity> callback)
        {
            // ToList runs every migration now, in list order, rather than when the result is
            // enumerated. An exception from one item stops the rest.
            return list.Select(o => Migrate(o, callback)).ToList();
        }

        public Report Migrate(MigrationEntity item, Action<ReportEntity> callback)
        {
            // For an entity of type Workspace this gives
            // BELRAVEL.Migration.Service.Migrate.WorkspaceMigrate. The runtime type is used, so a
            // derived entity type needs its own migrator.
            var typeName = $"{typeof(MigrationService).Namespace}.Migrate.{item.GetType().Name}Migrate";
            // Only the executing assembly is searched.
            var migrateType = Assembly.GetExecutingAssembly().GetType(typeName);
            var baseType = typeof(BaseMigrate);


            if (migrateType == null)
            {
                throw new NotImplementedException($"The class [{typeName}] has not been implemented.");
            }
            if (!baseType.IsAssignableFrom(migrateType))
            {
                throw new NotImplementedException($"The type [{typeName}] must integrated on [{baseType.FullName}]");
            }

            // The migrator must have a public constructor taking the entity and the callback.
            // Report is read after Do has finished.
            var m = (BaseMigrate)Activator.CreateInstance(migrateType, item, callback);
            m.Do();
            return m.Report;
        }
    }

}
