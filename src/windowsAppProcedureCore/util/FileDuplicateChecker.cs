using System;
using System.Collections.Generic;
using System.IO;

namespace windowsAppProcedureCore.util
{
    public static class FileDuplicateChecker
    {
        /// <summary>
        /// The path of a file whose name (case aside, as on Windows) stands twice under the
        /// directory, subfolders included; null when none does.
        /// </summary>
        public static string FindDuplicateFile(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return null;
            }
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                if (!names.Add(Path.GetFileName(file)))
                {
                    return file;
                }
            }
            return null;
        }
    }
}
