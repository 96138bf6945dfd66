/*
 * Mirrors a source folder tree onto a target tree and decides, file by file, whether to copy, back
 * up and replace, or leave the target alone. StartMigration walks the files and then the
 * subfolders recursively, and passes each source and target pair to ExecuteMigrating.
 * ExecuteMigrating classifies the pair with IsFileSame and IsFileModified and, when a copy is
 * needed, calls BackUpAndCopyFile. Every file yields one ReportEntity whose Type is a
 * MigrationType description. IsFileModified looks up the source file's hash in a list of hashes
 * read from an embedded resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using Microsoft.Win32;

namespace BELRAVEL.Migration.Service.Utilities
{
	/// <summary>
	/// Copies files from a source folder to a target folder
	/// </summary>
	public class LibraryMigration
	{
		/// <summary>
		/// This is an iterator, so nothing runs until the caller enumerates it, and a missing
		/// source folder throws at the first MoveNext, not at the call.
		/// </summary>
		public static IEnumerable<ReportEntity> StartMigration(string sourcefolder, string targetfolder)
		{
			if (!Directory.Exists(sourcefolder))
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcefolder);
			}

			if (!Directory.Exists(targetfolder))
			{
				Directory.CreateDirectory(targetfolder);
			}

			var files = Directory.GetFiles(sourcefolder);
			foreach (var file in files)
			{
				// The target path substitutes targetfolder for the text of sourcefolder, e.g.
				// C:\src\lib\a.dll with target D:\prod\lib gives D:\prod\lib\a.dll.
				yield return ExecuteMigrating(file, file.Replace(sourcefolder, targetfolder));
			}

			//now it is time to to try the directories
			var directories = Directory.GetDirectories(sourcefolder);
			foreach (var sourceDir in directories)
			{
				var folder = sourceDir.Replace(sourcefolder, targetfolder);
				// Files in subfolders are reported after the files of the current folder, in
				// depth-first order.
				foreach (var item in StartMigration(sourceDir, folder))
				{
					yield return item;
				}
			}
		}
		/// <summary>
		/// Builds the report for one file. A missing target is a Create and is copied with no
		/// backup. A target that differs and whose source hash is not in the known set is an
		/// Overwrite, copied with backup. Other differing targets are a NewVersion and are left
		/// alone. Identical targets keep SameVersion. Result stays empty when nothing is copied.
		/// </summary>
		static ReportEntity ExecuteMigrating(string originalFile, string targetFile)
		{
			bool overwrite = false;
            bool isnew = false;
			string result = "";
			MigrationType migrationType = MigrationType.SameVersion;
            string currentFileName = targetFile;
			if (!File.Exists(targetFile))
			{
				overwrite = true;
				migrationType = MigrationType.Create;
                currentFileName = Environment.NewLine + string.Format("\tFrom {0}", originalFile) + Environment.NewLine + string.Format("\tTo {0}", targetFile);
            }
			else
			{
				if (!IsFileSame(originalFile, targetFile))
				{
					// IsFileModified hashes the source file, not the target.
					if (IsFileModified(originalFile))
					{
						migrationType = MigrationType.Overwrite;
						overwrite = true;
						isnew = true;
						currentFileName = Environment.NewLine + string.Format("\tFrom {0}", originalFile) + Environment.NewLine + string.Format("\tTo {0}", targetFile);
                    }
					else
					{
						migrationType = MigrationType.NewVersion;
						currentFileName = string.Format("{0} is a newer version, no action was taken.", targetFile);
					}
				}
				else
				{
					currentFileName = string.Format("{0} is the same as the previous version, no action was taken.", targetFile);
				}
			}

			if (overwrite)
			{
				result = BackUpAndCopyFile(originalFile, targetFile, isnew);
			}

			return new ReportEntity() { Type = GetDescription(migrationType), ItemName = currentFileName, Result = result };
		}

		/// <summary>
		/// Reads the DescriptionAttribute text of the enum field, e.g. NewVersion gives "New
		/// Version". Without the attribute it falls back to the member name.
		/// </summary>
		public static string GetDescription(MigrationType value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);
			// A value that matches no member, such as (MigrationType)7, has no name and yields
			// null.
			if (name == null) return null;
			var field = type.GetField(name);
			var attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
			if (attr != null)
			{
				return attr.Description;
			}

			return name;
		}
		/// <summary>
		/// Checks run from cheapest to costliest: the same path, then the size, then the UTC write
		/// time, and only then a hash comparison. Both files must exist, because FileInfo.Length
		/// throws otherwise.
		/// </summary>
		public static bool IsFileSame(string originalFile, string targetFile)
		{
			if (originalFile.Equals(targetFile))
			{
				return true;
			}

			var originalFileInfo = new FileInfo(originalFile);
			var targetFileInfo = new FileInfo(targetFile);

			var originalFileSize = originalFileInfo.Length;
			var targetFileSize = targetFileInfo.Length;
			var originalFileLastModified = originalFileInfo.LastWriteTimeUtc;
			var targetFileLastModified = targetFileInfo.LastWriteTimeUtc;

			if (!originalFileSize.Equals(targetFileSize))
			{
				return false;
			}

			// Equal size plus equal write time is taken as identical without hashing.
			if (originalFileLastModified.Equals(targetFileLastModified))
			{
				return true;
			}

			if (!FileHashHelper.CompareFileHash(originalFile, targetFile))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Returns true only when the source was written strictly later than the target. Equal
		/// times give false.
		/// </summary>
		public static bool IsSourceFileMoreRecent(string originalFile, string targetFile)
        {            
            var originalFileInfo = new FileInfo(originalFile);
            var targetFileInfo = new FileInfo(targetFile);
            var originalFileLastModified = originalFileInfo.LastWriteTimeUtc;
            var targetFileLastModified = targetFileInfo.LastWriteTimeUtc;
            if (originalFileLastModified.CompareTo(targetFileLastModified) > 0)
            {
                return true;
            }
            return false;
        }
		/// <summary>
		/// Compares byte by byte until the first mismatch or the end of the first file. Both reads
		/// return -1 together only when the lengths and all bytes match.
		/// </summary>
		static bool IsSameInBinary(string originalFile, string targetFile)
		{
			try
			{
				int file1byte = 0;
				int file2byte = 0;
				using (FileStream fs1 = new FileStream(originalFile, FileMode.Open))
				{
					using (FileStream fs2 = new FileStream(targetFile, FileMode.Open))
					{
						do
						{
							// Read file
							file1byte = fs1.ReadByte();
							file2byte = fs2.ReadByte();
						}
						while ((file1byte == file2byte) && (file1byte != -1));
						fs1.Close();
						fs2.Close();
					}
				}

				// Return the success of the comparison. "file1byte" is 
				// equal to "file2byte" at this point only if the files are 
				// the same.
				return ((file1byte - file2byte) == 0);
			}
			catch (Exception)
			{
				// Any open or read failure counts as "not the same".
				return false;
			}
		}

		/// <summary>
		/// Returns true if hash is not part of hashset, in other words it has been modified
		/// Returns false if hash is part of hashset
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public static bool IsFileModified(string filepath)
		{
            var filehash = FileHashHelper.ComputeHash(filepath);

			// The hash list is read again from the resource on every call, once per differing
			// file.
			var hashset = LibrariesHashset();
			if (hashset.Contains(filehash))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Each line of the embedded resource becomes one set entry.
		/// </summary>
		public static HashSet<string> LibrariesHashset()
		{
			var hashset = new HashSet<string>();
			try
			{
				var stream = new MemoryStream(Properties.Resources.LibrariesHash);
				var reader = new StreamReader(stream);
				while (!reader.EndOfStream)
				{
					hashset.Add(reader.ReadLine());
				}
                // We can close it as it is a memory stream.
				reader.Close();
			}
			catch (Exception)
			{
			}
			// If reading fails, the exception is swallowed and the set may be empty or partial.
			// Every hash missing from it makes IsFileModified return true.
			return hashset;
		}

		/// <summary>
		/// When backupNew is set, the existing target is first renamed with a _New suffix, and then
		/// the source is copied over the target path. Failures become result strings instead of
		/// exceptions.
		/// </summary>
		public static string BackUpAndCopyFile(string sourceFile, string destFile, bool backupNew)
		{
			try
			{
				if (backupNew)
				{
					// parent/dir/Library.dll
					// parent/dir/Library_New.dll
					var fullPath = Path.GetFullPath(destFile);
					// For example, dir\Library.dll gets the backup name dir\Library_New.dll.
					var filename = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(destFile) + "_New" + Path.GetExtension(destFile));

					// Any earlier backup is removed first, because File.Move fails when its
					// destination already exists.
					if (File.Exists(filename))
					{
						File.Delete(filename);
					}
					if (File.Exists(destFile))
					{
						File.Move(destFile, filename);
					}
				}
				// Overwrite is true, so this also replaces a target that is still present when no
				// backup was made.
				File.Copy(sourceFile, destFile, true);
                return "Success";
			}
			catch (PathTooLongException e)
			{
                // Path-length and load problems are reported as warnings. Every other exception is
                // reported as an error.
                return string.Format("Warning: {0}", e.Message);
            }
			catch (FileLoadException e)
			{
                return string.Format("Warning: {0}", e.Message);
            }
            catch (Exception e)
			{
                return string.Format("Error: {0}", e.Message);
            }
		}

		#region Other tested methods...not in used

		/// <summary>
		/// Copies the tree recursively without any comparison or backup, and reports each file as
		/// Create. Target paths use Path.Combine with the file or folder name rather than string
		/// substitution.
		/// </summary>
		public static IEnumerable<ReportEntity> CopyDirectory(string sourcePath, string destPath)
		{
			if (!Directory.Exists(sourcePath))
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);
			}

			if (!Directory.Exists(destPath))
			{
				Directory.CreateDirectory(destPath);
			}

			//Now copy all of the files
			var files = Directory.GetFiles(sourcePath);
			foreach (string currentFile in files)
			{
				var fileDestinationPathFileName = Path.Combine(destPath, Path.GetFileName(currentFile));
				var result = BackUpAndCopyFile(currentFile, fileDestinationPathFileName, false);
				yield return new ReportEntity()
				{
					Type = MigrationType.Create.ToString(),
					ItemName = fileDestinationPathFileName,
					Result = result
				};

			}
			var directories = Directory.GetDirectories(sourcePath);
			foreach (var dir in directories)
			{
				var destDir = Path.Combine(destPath, Path.GetFileName(dir));
				foreach (var item in CopyDirectory(dir, destDir))
				{
					yield return item;
				}
			}
		}
		#endregion
	}
}
