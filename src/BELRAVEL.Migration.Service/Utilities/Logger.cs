/*
 * Static logger that appends time-stamped lines to a daily file under
 * LocalApplicationData\BelneLia\<module> <version>. Errors are written to the Windows Application
 * event log, or to the file when that fails. The module name comes from the entry assembly and the
 * version from this assembly. Both are cached in static fields. WriteLine swallows every
 * exception, so logging never stops the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace BELRAVEL.Migration.Service.Utilities
{
    public class Logger
    {
        /// <summary>
        /// This initializer calls ModuleName and Version while their backing fields are still null.
        /// They compute and store the values, and because those fields have no initializers the
        /// stored values are kept.
        /// </summary>
        private static readonly string loggingDirectory = string.Format(@"{0}\{1}\{2} {3}",
           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
           @"BelneLia", ModuleName, Version);

        private static string moduleName;
        private static string version;

        public static void WriteLine(string line)
        {
            try
            {
                var destination = SupplyLoggingDestination();
                var time = DateTime.Now;
                // Only the 24-hour time is written; the date is part of the file name.
                var str = $"{time.Hour:D2}:{time.Minute:D2}:{time.Second:D2}";
                // The file is opened in append mode and closed again for every line.
                using (var sw = new StreamWriter(destination, true))
                {
                    sw.WriteLine(str + ": " + line);
                }
            }
            catch (Exception)
            { }
        }

        public static string LogFolder
        {
            get
            {
                // Reading LogFolder creates the folder if it is missing.
                EnsureLoggingDirectoryExists();
                return loggingDirectory;
            }
        }

        private static string SupplyLoggingDestination()
        {
            EnsureLoggingDirectoryExists();
            return CreateLoggingFileName();
        }

        private static void EnsureLoggingDirectoryExists()
        {
            if (!Directory.Exists(loggingDirectory))
            {
                Directory.CreateDirectory(loggingDirectory);
            }
        }

        private static string CreateLoggingFileName()
        {
            var time = DateTime.Now;
            // The name is two-digit month, two-digit day, then the module name, as
            // MMDD<module>.log. There is no year, so the same day in different years appends to
            // one file.
            return $@"{loggingDirectory}\{time.Month:D2}{time.Day:D2}{ModuleName}.log";
        }

        public static void LogException(string error)
        {
            try
            {
                // Checking or creating an event source can throw when the process lacks the
                // rights; the catch then sends the error to the log file.
                if (!System.Diagnostics.EventLog.SourceExists(ModuleName))
                {
                    System.Diagnostics.EventLog.CreateEventSource(ModuleName, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(ModuleName, error, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception)
            {
                WriteLine($"Exception: {error}");
            }
        }

        private static string ModuleName
        {
            get
            {
                if (string.IsNullOrEmpty(moduleName))
                {
                    // The entry assembly is the program that was started, not this library.
                    moduleName = Assembly.GetEntryAssembly().GetName().Name;
                }

                return moduleName;
            }
        }

        private static string Version
        {
            get
            {
                if (string.IsNullOrEmpty(version))
                {
                    // The executing assembly is this library, so the folder name combines the
                    // program's name with this library's version.
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return version;
            }
        }
    }
}
