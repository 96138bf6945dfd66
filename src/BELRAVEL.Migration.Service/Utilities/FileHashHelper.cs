using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BELRAVEL.Migration.Service.Utilities
{
    /// <summary>
    /// Class to compute hash from a file bytes.
    /// </summary>
    public class FileHashHelper
    {      
        /// <summary>
        /// Computes the hash from file bytes.
        /// </summary>
        /// <param name="fileName">The absolute file name.</param>
        /// <returns>System.String.</returns>
        public static string ComputeHash(string fileName)
        {
            // The whole file is read into memory before it is hashed.
            byte[] bytes = File.ReadAllBytes(fileName);
            return ComputeHash(bytes);
        }

        /// <summary>
        /// Reads and hashes both files in full. Equal MD5 text counts as equal content.
        /// </summary>
        public static bool CompareFileHash(string srcFileName, string desFileName)
        {
            var srcHash = FileHashHelper.ComputeHash(srcFileName);
            var desHash = FileHashHelper.ComputeHash(desFileName);

            return srcHash == desHash;
        }       

        /// <summary>
        /// Computes the hash from file bytes.
        /// </summary>
        /// <param name="fileBytes">BELRAVEL file byte data.</param>
        /// <returns>System.String.</returns>
        public static string ComputeHash(byte[] fileBytes)
        {
            if (fileBytes == null)
            {
                throw new System.NullReferenceException("Parameter fileBytes is null.");
            }

            byte[] hashBytes;
            using (MD5 hash = new MD5CryptoServiceProvider()) 
            {
                hashBytes = hash.ComputeHash(fileBytes);
            }
 
            // MD5 yields 16 bytes, each written as two lowercase hex digits, so the result is 32
            // characters. The case matters, because IsFileModified looks these strings up exactly
            // in the LibrariesHash list.
            var sbHash = new StringBuilder(32);
            foreach (byte b in hashBytes)
            {
                sbHash.Append(b.ToString("x2"));
            }

            return sbHash.ToString();
        }
    }
}
