/*
 * Deletes directory trees and empty directories through an injectable IFileSystem, and reads a
 * file's product version. DeleteDirectory clears and removes files itself and recurses into
 * subdirectories. DeleteDirectoryRecursive removes a whole tree in one call and then removes its
 * parent only if that parent is left empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    public class FileHelper
    {
        private IFileSystem _fileSystem;

        /// <summary>
        /// With no argument the real disk is used; a test can pass a mock IFileSystem instead.
        /// </summary>
        public FileHelper(IFileSystem fileSystem = null)
        {
            _fileSystem = fileSystem ?? new FileSystem();
        }

        /// <summary>
        /// Static, so it reads the real file directly and not through _fileSystem; any failure is
        /// reported to ErrorHandler and yields an empty string.
        /// </summary>
        public static string GetVersionFromFile(string path)
        {
            string version = string.Empty;
            try
            {
                FileVersionInfo file = FileVersionInfo.GetVersionInfo(path);
                version = file.ProductVersion;
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }
            return version;
        }

        public void DeleteDirectory(string targetDir)
        {
            if (targetDir == null || !_fileSystem.Directory.Exists(targetDir))
            {
                return;
            }

            string[] fileList = _fileSystem.Directory.GetFiles(targetDir);
            string[] directoryList = _fileSystem.Directory.GetDirectories(targetDir);

            foreach (string item in fileList)
            {
                // Resetting attributes to Normal clears read-only flags that would otherwise make
                // the delete fail.
                _fileSystem.File.SetAttributes(item, FileAttributes.Normal);
                _fileSystem.File.Delete(item);
            }

            foreach (string item in directoryList)
            {
                this.DeleteDirectory(item);
            }

            // A non-recursive delete is enough because the loops above already removed every file
            // and subdirectory.
            _fileSystem.Directory.Delete(targetDir, false);
        }

        public void DeleteDirectoryRecursive(string dir)
        {
            if (dir != null && _fileSystem.Directory.Exists(dir))
            {
                var dirInfo = _fileSystem.DirectoryInfo.New(dir);
                // The parent is captured before the tree is removed; only this one level is
                // checked for emptiness, not further ancestors.
                var parent = dirInfo.Parent;
                dirInfo.Delete(true);
                DeleteEmptyDirectory(parent);
            }
        }

        public void DeleteEmptyDirectory(string dirPath)
        {
            if (dirPath != null && _fileSystem.Directory.Exists(dirPath))
            {
                DeleteEmptyDirectory(_fileSystem.DirectoryInfo.New(dirPath));
            }
        }

        /// <summary>
        /// Counts both files and subdirectories; a directory with anything left in it is not
        /// touched.
        /// </summary>
        private static void DeleteEmptyDirectory(IDirectoryInfo dirInfo)
        {
            var amountOfSubItems = dirInfo.GetDirectories().Length + dirInfo.GetFiles().Length;

            if (amountOfSubItems == 0)
            {
                dirInfo.Delete(true);
            }
        }
    }
}
