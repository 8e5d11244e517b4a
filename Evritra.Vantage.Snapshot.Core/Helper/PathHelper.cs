using System;
using System.IO;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// PathHelper. This class provides helper functionality for paths
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Evritra Folder Name
        /// </summary>
        private const string _evritraFolderName = "Evritra";

        /// <summary>
        /// EvritraVantage Folder Name
        /// </summary>
        private const string _evritraVantageFolderName = "Vantage";

        /// <summary>
        /// PATH environment variable
        /// </summary>
        private const string _environmentPath = "PATH";

        /// <summary>
        /// PATHEXT environment variable
        /// </summary>
        private const string _environmentPathExt = "PATHEXT";

        /// <summary>
        /// Gets the Evritra folder path in CommonApplicationData
        /// </summary>
        /// <returns>Returns the Evritra folder path</returns>
        public static string GetProgramDataEvritraPath()
        {
            // The path is only combined, never created.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _evritraFolderName);
        }

        /// <summary>
        /// Gets the Evritra Vantage folder path in CommonApplicationData
        /// </summary>
        /// <returns>Returns the Evritra Vantage folder path</returns>
        public static string GetProgramDataEvritraVantagePath()
        {
            return Path.Combine(GetProgramDataEvritraPath(), _evritraVantageFolderName);
        }

        /// <summary>
        /// Gets the Self Update temporal path
        /// </summary>
        /// <returns>Returns the temporal Evritra Vantage folder</returns>
        public static string GetSelfUpdateTempPath()
        {
            // This sits directly under the per-user temp path, without the Evritra parent folder
            // that the ProgramData paths use.
            return Path.Combine(Path.GetTempPath(), _evritraVantageFolderName);
        }

        /// <summary>
        /// Expands file path from file name using PATH variable
        /// </summary>
        /// <param name="file">The name of the file</param>
        /// <returns>Returns the file path from the PATH variable, otherwise an empty string</returns>
        public static string ExpandFilePath(string file)
        {
            // This stays empty when PATH is unset or no directory holds the file.
            string filePath = string.Empty;
            string path = Environment.GetEnvironmentVariable(_environmentPath);
            if (!string.IsNullOrEmpty(path))
            {
                // An empty entry, as in "a;;b", makes Path.Combine return the bare file name,
                // which File.Exists then checks against the current working directory.
                string[] arrayPath = path.Split(new char[] { ';' });
                if (arrayPath != null && arrayPath.Length > 0)
                {
                    foreach (var item in arrayPath)
                    {
                        string tempPath = Path.Combine(item, file);
                        if (File.Exists(tempPath))
                        {
                            filePath = tempPath;
                            break;
                        }
                        else
                        {
                            // Each PATH directory is checked for the exact name and then its
                            // PATHEXT variants before moving on, so an earlier directory wins. For
                            // "git", "C:\Tools\git.EXE" beats a later "C:\Bin\git".
                            string tempPathExt = ExpandFilePathExt(tempPath);
                            if (!string.IsNullOrEmpty(tempPathExt) && File.Exists(tempPathExt))
                            {
                                filePath = tempPathExt;
                                break;
                            }
                        }
                    }
                }
            }

            return filePath;
        }

        /// <summary>
        /// Expands file path from path without file extension using PATHEXT variable
        /// </summary>
        /// <param name="filePath">The file path without extension</param>
        /// <returns>Returns the existing file path with its extension, otherwise an empty string</returns>
        public static string ExpandFilePathExt(string filePath)
        {
            string path = string.Empty;
            string pathExt = Environment.GetEnvironmentVariable(_environmentPathExt);
            string[] defaultExtPath = new string[4] { ".COM", ".EXE", ".BAT", ".CMD" };
            if (!string.IsNullOrEmpty(pathExt))
            {
                // A non-empty PATHEXT replaces the four defaults entirely rather than adding to
                // them.
                defaultExtPath = pathExt.Split(new char[] { ';' });
            }

            if (defaultExtPath != null && defaultExtPath.Length > 0)
            {
                foreach (var item in defaultExtPath)
                {
                    // The extension is appended to the whole path, so "C:\Tools\git" plus ".EXE"
                    // becomes "C:\Tools\git.EXE". The first existing match in list order wins.
                    string tempPath = filePath + item;
                    if (File.Exists(tempPath))
                    {
                        path = tempPath;
                        break;
                    }
                }
            }

            return path;
        }
    }
}
