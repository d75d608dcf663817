/*
 * Static path utilities for the converter. They cover directory checks, resolving names against
 * the configured input, output and work folders, deriving a priority from the top-level input
 * subfolder, recognizing starter plugins by name, running code in a throwaway temp folder, and
 * null-tolerant string extensions. They share no state besides the fixed officeStarterProcesses
 * table and Settings.Current.
 */
using System.IO;
using System.Linq;

namespace Briraria.Platform.Converter.Module.Helpers
{
    public static class PathHelper
    {
        public static bool CheckDirectory(string pathDir, bool checkExistsOnly = false)
        {
            try
            {
                if (Directory.Exists(pathDir))
                {
                    // Unless checkExistsOnly is set, writability is proven by creating a file that
                    // is deleted on close. Any exception, or a missing directory, gives false.
                    if (!checkExistsOnly)
                    {
                        var f = Path.Combine(pathDir, Guid.NewGuid().ToString());
                        using var stream = File.Create(f, 100, FileOptions.DeleteOnClose);
                    }

                    return true;
                }
            }
            catch { }
            return false;
        }

        public static string GetRootDirectoryName(string inputDir, string inputPath)
        {
            string curFolder = Path.GetDirectoryName(inputPath);
            string parentDir = Path.GetDirectoryName(inputDir);
            string[] dirs = Directory.GetDirectories(inputDir);
            // Climbs from the file's folder until it reaches a direct subfolder of inputDir or
            // inputDir's parent, using exact string comparison. Example: with inputDir /data/in,
            // the file /data/in/5/a/b.docx stops at /data/in/5 and gives "5", while
            // /data/in/x.docx climbs to /data and gives "data".
            while (curFolder != parentDir && !dirs.Contains(curFolder))
                curFolder = new DirectoryInfo(curFolder).Parent.FullName;
            return new DirectoryInfo(curFolder).Name;
        }

        public static int GetFilePriority(string inputDir, string inputPath)
        {
            int p;
            // A folder name that is not an integer gives priority 1. In the examples above, "5"
            // yields 5 and "data" yields 1.
            if (!int.TryParse(GetRootDirectoryName(inputDir, inputPath), out p))
                p = 1;
            return p;
        }

        public static string NormalizeInputFileName(string inputFileName)
        {
            // Path.Combine returns a rooted name unchanged, so InputDir applies only to relative
            // names.
            return Path.Combine(Settings.Current.InputDir, inputFileName);
        }

        public static string NormalizeOutputFileName(string outputFileName)
        {
            return Path.Combine(Settings.Current.OutputDir, outputFileName);
        }

        /// <summary>
        /// The full path of a file that a caller names, taken from the work folder when relative;
        /// a path that leads out of the work folder is refused.
        /// </summary>
        public static string GetWorkDirFileName(string fileName)
        {
            var fullName = Path.GetFullPath(Path.Combine(Settings.Current.WorkDir, fileName));
            var relative = Path.GetRelativePath(Settings.Current.WorkDir, fullName);
            // Example: with WorkDir /w, "a/../../etc" resolves to /etc, whose relative path
            // "../etc" throws. A path on another drive yields a rooted relative path and throws as
            // well.
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relative))
                throw new UnauthorizedAccessException($"Путь вне рабочей директории конвертера: {fileName}");
            return fullName;
        }

        /// <summary>
        /// Matching is by substring of the plugin file name, and the first entry that matches wins
        /// in both IsOfficeStarter and GetTypeName.
        /// </summary>
        static OfficeStarterAlias[] officeStarterProcesses = new[]
        {
            new OfficeStarterAlias
            {
                PluginName = "Converter.Office.DocPrepare2",
                TypeName = "typename:Converter.Office.DocPrepare2.Program,Converter.Office.DocPrepare2"
            },
            new OfficeStarterAlias
            {
                PluginName = "Converter.Office.Rtf",
                TypeName = "typename:Converter.Office.Rtf.Program,Converter.Office.Rtf"
            }
        };

        public struct OfficeStarterAlias
        {
            public string PluginName { get; set; }
            public string TypeName { get; set; }
        }

        public static bool IsOfficeStarter(string pluginFileName)

        {
            foreach (var type in officeStarterProcesses)
            {
                if (pluginFileName.Contains(type.PluginName))
                    return true;
            }

            return false;
        }

        public static string GetTypeName(string pluginFileName)

        {
            foreach (var type in officeStarterProcesses)
            {
                if (pluginFileName.Contains(type.PluginName))
                    return type.TypeName;
            }

            // Null means the file matches no entry.
            return null;
        }

        public static void useTempDir(Action<string> func)
        {
            // Each call gets its own GUID-named folder under the system temp path.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                Directory.CreateDirectory(tempDir);
                func(tempDir);
            }
            finally
            {
                // Cleanup runs even when func throws. Deletion errors are swallowed, and any
                // exception from func still propagates.
                try
                {
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, true);
                }
                catch (Exception) { }
            }
        }

        public static string GetLastDirectoryAndFile(this string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
                return string.Empty;
            
            // Both separators are unified first, so paths from either platform split the same way.
            fullPath = fullPath
                .Replace('/', Path.DirectorySeparatorChar)
                .Replace('\\', Path.DirectorySeparatorChar);

            var fileName = Path.GetFileName(fullPath);

            // A trailing separator leaves no file name, so "/data/in/" yields "/in".
            if (string.IsNullOrEmpty(fileName))
            {
                var directory = Path.GetDirectoryName(fullPath);
                var lastDirectory = Path.GetFileName(directory);
                if (string.IsNullOrEmpty(lastDirectory))
                    return string.Empty;

                return Path.Combine(Path.DirectorySeparatorChar.ToString(), lastDirectory);
            }

            var parentDirectory = Path.GetDirectoryName(fullPath);
            if (string.IsNullOrEmpty(parentDirectory))
                return fileName;

            var lastDir = Path.GetFileName(parentDirectory);
            if (string.IsNullOrEmpty(lastDir))
                return fileName;

            // Example on Linux: "/data/in/5/a.docx" gives "/5/a.docx", while a bare "a.docx" was
            // already returned as is above.
            return Path.Combine(Path.DirectorySeparatorChar.ToString(), lastDir, fileName);
        }

        /// <summary>
        /// Returns an empty string for null or whitespace instead of passing the value to Path.
        /// </summary>
        public static string GetExtension(this string pathToFile)
        {
            if (string.IsNullOrWhiteSpace(pathToFile))
                return string.Empty;

            return Path.GetExtension(pathToFile);
        }

        /// <summary>
        /// Follows the same blank-input rule as GetExtension.
        /// </summary>
        public static string GetFileName(this string pathToFile)
        {
            if (string.IsNullOrWhiteSpace(pathToFile))
                return string.Empty;

            return Path.GetFileName(pathToFile);
        }
    }
}
