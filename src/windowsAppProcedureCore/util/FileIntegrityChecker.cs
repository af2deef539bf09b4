using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace windowsAppProcedureCore.util
{
    public static class FileIntegrityChecker
    {
        /// <summary>
        /// 文件的 MD5，32 位小写十六进制
        /// </summary>
        public static string CalculateMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// True only when every file named in the table is found under the directory, subfolders
        /// included, with that MD5.
        /// </summary>
        public static bool VerifyFileIntegrity(string directory, Dictionary<string, string> fileHashes)
        {
            if (!Directory.Exists(directory))
            {
                return false;
            }
            foreach (KeyValuePair<string, string> pair in fileHashes)
            {
                string[] files = Directory.GetFiles(directory, pair.Key, SearchOption.AllDirectories);
                if (files.Length == 0 || CalculateMD5(files[0]) != pair.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
