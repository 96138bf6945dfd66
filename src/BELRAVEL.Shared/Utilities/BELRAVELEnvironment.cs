using System;
using Microsoft.Win32;
using System.IO;
using System.Collections.Generic;

namespace BELRAVEL.Shared.Utilities
{
    /// <summary>
    /// BELRAVEL environment
    /// </summary>
    public static class BELRAVELEnvironment
    {
        /// <summary>
        /// Last BELRAVEL Product Preflix
        /// </summary>
        public static string LastATProductPreFix = "AZ191";

        /// <summary>
        /// Current Version's ATProduct PreFix
        /// </summary>
        public static string CurrentATProductPreFix
        {
            get
            {
                return "AZ380";
            }
        }

        /// <summary>
        /// return the last version info.
        /// </summary> 
        public static Version LastVersion
        {
            get
            {
                return GetBELRAVELProductVersion(LastATProductPreFix);
            }
        }

        /// <summary>
        /// based on BELRAVELVersion to get its source workspace folder
        /// </summary>
        /// <param name="version">eg, AZ120</param>
        /// <returns></returns>
        public static string GetSourceWorkspaceFolder(string version)
        {
            // The prefix check ignores case, but the three characters after it must parse as an
            // integer or the parse throws. "AZ171" gives 171, while "AZ17" throws
            // ArgumentOutOfRangeException.
            if (!version.ToUpper().StartsWith("AZ"))
            {
                throw new IndexOutOfRangeException("Not Recognized BELRAVEL version AZ" + version);
            }

            int modelERev = int.Parse(version.Substring(2, 3));
            int currentERev = int.Parse(BELRAVELEnvironment.CurrentATProductPreFix.Substring(2, 3));

            string rootDir = GetWorkSpaceRootDir(version);

            if (rootDir == string.Empty)
                return string.Empty;
            // The root is expected to end with a backslash, since the folder name is appended
            // directly: a root of D:\Root\ yields D:\Root\Workspaces\.
            string rsp = rootDir + workspaces_dir_name + "\\";

            if (Directory.Exists(rsp))
                return rsp;

            return string.Empty;
        }

        public static string GetEntityPrefix(string entityPath)
        {
            // Only successful lookups are cached; a path that matches no version repeats the full
            // scan on every call.
            if (FullPathPrefixCache.ContainsKey(entityPath)) return FullPathPrefixCache[entityPath];

            string prefix = null;
            string productPreFix = CurrentATProductPreFix;
            // With the current prefix AZ380 this yields 380, so the loop below tries AZ380 down to
            // AZ171: 210 versions, each with registry and disk lookups.
            int num = int.Parse(productPreFix.Substring(2, productPreFix.Length - 2));
            // 171 for EltaLorServer server migration.
            for (int subver = num; subver >= 171; subver--)
            {
                //BELRAVEL Prefix
                string productPreFixString = productPreFix.Substring(0, 2) + subver;

                // The comparison is exact and case-sensitive, so entityPath must match the
                // returned folder including its trailing backslash. The highest matching version
                // wins.
                if (entityPath.Equals(GetSourceWorkspaceFolder(productPreFixString)) ||
                    entityPath.Equals(GetSourceLibrariesFolder(productPreFixString)))
                {
                    prefix = productPreFixString;
                    if (FullPathPrefixCache.ContainsKey(entityPath)) break;
                    FullPathPrefixCache.Add(entityPath, prefix);
                    break;
                }
            }
            return prefix;
        }

        /// <summary>
        /// based on BELRAVELVersion to get its source libraries folder
        /// </summary>
        /// <param name="version">eg, AZ120</param>
        /// <returns></returns>
        public static string GetSourceLibrariesFolder(string version)
        {
            // Same resolution as GetSourceWorkspaceFolder, but for the WorkspaceLibraries
            // subfolder.
            if (!version.ToUpper().StartsWith("AZ"))
            {
                throw new IndexOutOfRangeException("Not Recognized BELRAVEL version AZ" + version);
            }

            string rootDir = GetWorkSpaceRootDir(version);

            if (rootDir == string.Empty)
                return string.Empty;
            string rsp = rootDir + libraries_dir_name + "\\";

            if (Directory.Exists(rsp))
                return rsp;

            return string.Empty;
        }

        /// <summary>
        /// return the Current VersionInfo
        /// </summary>
        public static Version CurrentVersion
        {
            get
            {
                return GetBELRAVELProductVersion(CurrentATProductPreFix);
            }
        }

        /// <summary>
        /// return the Current Root Folder
        /// </summary>
        /// <returns></returns>
        public static string CurrentProductRootFolder
        {
            get
            {
                // Looks up the current product's Destinations key and returns the first non-empty
                // value of BasicEngineering, then BELRAVELRoot. It returns an empty string if both
                // are missing.
                string productPrefix = GetABEATProductPrefix(CurrentATProductPreFix);
                if (productPrefix == string.Empty)
                    return string.Empty;
                string retVal = string.Empty;
                string keyPath = AspenProductRegistryPath + productPrefix + "\\Destinations";
                string[] regNames = new string[] { BasicEngineering, BELRAVELRoot };

                int cnt = 0;
                // The do-while reads at least the first name, and cnt stops it after the last
                // entry in regNames.
                do
                {
                    retVal = GetRegData(keyPath, regNames[cnt]);
                    cnt++;
                } while (retVal == string.Empty && cnt < regNames.Length);

                return retVal;
            }
        }

        /// <summary>
        /// return the current Workspaces folder
        /// </summary>
        public static string CurrentProductWorkspacesFolder
        {
            get
            {
                // Unlike the versioned lookups, a missing product falls back to
                // defaultWorkSpaceFolder. The result is still empty unless the Workspaces folder
                // exists.
                string rootDir = GetWorkSpaceRootDir(CurrentATProductPreFix);
                if (rootDir == string.Empty)
                    rootDir = defaultWorkSpaceFolder;
                string rsp = rootDir + workspaces_dir_name + "\\";

                if (Directory.Exists(rsp))
                    return rsp;

                return string.Empty;
            }
        }

        /// <summary>
        /// return the current library folder
        /// </summary>
        public static string CurrentProductLibrariesFolder
        {
            get
            {
                // Same fallback as CurrentProductWorkspacesFolder, for the WorkspaceLibraries
                // folder.
                string rootDir = GetWorkSpaceRootDir(CurrentATProductPreFix);
                if (rootDir == string.Empty)
                    rootDir = defaultWorkSpaceFolder;
                string rsp = rootDir + libraries_dir_name + "\\";

                if (Directory.Exists(rsp))
                    return rsp;

                return string.Empty;
            }
        }

        /// <summary>
        /// get the current workspace root directory
        /// </summary>
        /// <returns></returns>
        private static string GetWorkSpaceRootDir(string strATProductPrefix)
        {
            // An unregistered prefix gives an empty root; a registered one whose Destinations
            // value is missing gives defaultWorkSpaceFolder instead.
            string productPrefix = GetABEATProductPrefix(strATProductPrefix);
            if (productPrefix == string.Empty)
                return string.Empty;

            return GetBasicEngineeringFolder(productPrefix);
        }

        private static Version GetBELRAVELProductVersion(string strATProductPrefix)
        {
            string productPrefix = GetABEATProductPrefix(strATProductPrefix);
            if (productPrefix == string.Empty)
                return new Version("0.0.0.0");

            // A registry value that is not in Version's format makes the constructor throw rather
            // than return 0.0.0.0.
            string keyName = ProductVersionStr;
            string keyPath = AspenProductRegistryPath + productPrefix;

            string retVal = GetRegData(keyPath, keyName);
            if (retVal == "")
                retVal = "0.0.0.0";
            return new Version(retVal);
        }

        public static string GetABEATProductVersion(string strATProductPrefix)
        {
            string productPrefix = GetABEATProductPrefix(strATProductPrefix);
            if (productPrefix == string.Empty)
                return string.Empty;
            string keyName = ATProductVersionStr;
            string keyPath = AspenProductRegistryPath + productPrefix;

            // Returns the ATProductVersion text as stored, or an empty string when the product or
            // value is missing.
            return GetRegData(keyPath, keyName);
        }

        public static string GetBasicEngineeringFolder(string ATProductPrefix = "")
        {
            // An omitted or empty prefix uses ProductName directly as the product subkey name,
            // without the GetABEATProductPrefix search.
            if (string.IsNullOrEmpty(ATProductPrefix))
            {
                ATProductPrefix = ProductName;
            }

            string path = AspenProductRegistryPath + ATProductPrefix + "\\Destinations";
            string name = DefaultWorkSpaceRegistryKey;
            string res = defaultWorkSpaceFolder;
            // res keeps defaultWorkSpaceFolder when the key or value is missing.
            getRegisterData(path, name, ref res);
            return res;
        }

        public static string GetUserServicesBinFolder()
        {
            string keyPath = AspenProductRegistryPath + ProductName + "\\Destinations";
            string keyName = UserBinRegistryKey;
            string retVal = defaultUserServiceBinFolder;
            getRegisterData(keyPath, keyName, ref retVal);
            return retVal;
        }

        public static string GetRegistryKeyofUserOptions()
        {
            // The version segment of this relative registry path comes from ProductVersion, so it
            // follows any change to that field.
            return @"SOFTWARE\BelneLia\Aspen Basic Engineering\" + ProductVersion + "\\WorKBench\\UserOptions\\";
        }

        public static string GetStdHtmlImagesFolder()
        {
            string keyPath = AspenProductRegistryPath + ProductName + "\\Destinations";
            string keyName = StandaloneHTMLDatasheetImagesKey;
            string retVal = defaultStdHtmlImagesFolder;
            getRegisterData(keyPath, keyName, ref retVal);
            return retVal;
        }

        public static string GetSOLOHtmlImagesFolder()
        {
            string keyPath = AspenProductRegistryPath + ProductName + "\\Destinations";
            string keyName = SOLOHTMLDatasheetImagesKey;
            string retVal = defaultSOLOHtmlImagesFolder;
            getRegisterData(keyPath, keyName, ref retVal);
            return retVal;
        }

        private static void getRegisterData(string path, string name, ref string data)
        {
            // Registry32 selects the 32-bit registry view even in a 64-bit process.
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    // A missing key makes OpenSubKey return null and the next line throw. The
                    // empty catch then leaves data at the default the caller passed in, just as
                    // GetValue does for a missing value.
                    RegistryKey key = localKey.OpenSubKey(path, false);
                    data = key.GetValue(name, data).ToString();
                    key.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps a full folder path to the version prefix found by GetEntityPrefix; it is shared by
        /// all callers and never cleared in this class.
        /// </summary>
        public static Dictionary<string, string> FullPathPrefixCache = new Dictionary<string, string>();

        /// <summary>
        /// Find the BELRAVEL Product prefix
        /// </summary>
        /// <param name="strATVersion">The version to be searched</param>
        private static string GetABEATProductPrefix(string strATVersion)
        {
            string retVal = string.Empty;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (localKey != null)
                {
                    RegistryKey key1 = localKey.OpenSubKey(AspenProductRegistryPath, false);

                    if (key1 != null)
                    {
                        // The first subkey name containing strATVersion anywhere wins, compared
                        // case-sensitively; AZ380 matches a subkey named AZ380X64.
                        foreach (string key in key1.GetSubKeyNames())
                        {
                            if (key.IndexOf(strATVersion) >= 0)
                            {
                                retVal = key;
                                break;
                            }
                        }
                        key1.Close();
                        localKey.Close();
                        key1.Dispose();
                    }
                }
                localKey.Dispose();
                return retVal;
            }
            catch (Exception)
            {
                // Any registry error returns whatever was found so far, which is an empty string
                // unless the match was already made.
                return retVal;
            }
        }

        /// <summary>
        /// get register information
        /// </summary>
        /// <param name="keyPath">keyPath</param>
        /// <param name="keyName">keyName</param>
        /// <returns></returns>
        private static string GetRegData(string keyPath, string keyName)
        {
            string retVal = "";
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (localKey != null)
                {
                    RegistryKey key1 = localKey.OpenSubKey(keyPath, false);
                    if (key1 != null)
                    {
                        // The value is read only if present, and any type is converted with
                        // ToString; a missing key or value leaves the empty string.
                        if (key1.GetValue(keyName, null) != null)
                        {
                            retVal = key1.GetValue(keyName).ToString();
                        }
                        key1.Close();
                        localKey.Close();
                        key1.Dispose();
                    }
                }
                localKey.Dispose();
                return retVal;
            }
            catch (Exception)
            {
                return retVal;
            }
        }

        #region old common path from OldCommon.cs
        /// <summary>
        /// Public static, writable settings; several lookups above fall back to the folder defaults
        /// here when the registry has no value.
        /// </summary>
        public static string ConnectionPort = "2231";
        public static string workspaces_dir_name = "Workspaces";
        public static string libraries_dir_name = "WorkspaceLibraries";
        public static string defaultWorkSpaceFolder = @"C:\EltaLorServer\Basic Engineering38.0\";
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE where each installed product has a key; the version
        /// lookups above enumerate it.
        /// </summary>
        public static string AspenProductRegistryPath = @"SOFTWARE\BelneLia\Setup\Products\";
        /// <summary>
        /// Used directly as a product subkey name when no prefix is given, so it must match the
        /// installed key exactly.
        /// </summary>
        public static string ProductName = "AZ380X64";
        public static string ProductVersion = "38.0";
        public static string ExcelAddinAssembly = "AZ380ExcelAddin.DatasheetEditor";
        public static string defaultUserServiceBinFolder = @"C:\Program Files\BelneLia\Basic Engineering V12.0\UserServices\bin\";
        public static string defaultStdHtmlImagesFolder = @"C:\inetpub\wwwroot\BelneLia\aspenONEABE\Datasheets\images\";
        public static string defaultSOLOHtmlImagesFolder = @"C:\Program Files\BelneLia\Basic Engineering V12.0\SoloClient\wwwroot\Datasheets\images\";
        public static string DefaultWorkSpaceRegistryKey = "ELTALOR";
        public static string UserBinRegistryKey = "USERBIN";
        public static string StandaloneHTMLDatasheetImagesKey = "BELRAVEL_DATASHEETS_IMAGES";
        public static string SOLOHTMLDatasheetImagesKey = "SOLO_DATASHEETS_IMAGES";
        public static string BasicEngineering = "BASIC_ENGINEERING";
        public static string BELRAVELRoot = "ABEROOT64";
        public static string ProductVersionStr = "ProductVersion";
        public static string ATProductVersionStr = "ATProductVersion";
        #endregion
    }
}
