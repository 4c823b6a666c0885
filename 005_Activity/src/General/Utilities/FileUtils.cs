/*
 * Copies a directory tree recursively, creating and filling each subdirectory under dest before
 * copying the files at that level.
 */
using System.IO;

namespace General.Utilities
{
    public static class FileUtils
    {
        public static void CloneDirectory(string root, string dest)
        {
            foreach (var directory in Directory.GetDirectories(root))
            {
                var dirName = Path.GetFileName(directory);
                var destinationDirectoryPath = Path.Combine(dest, dirName);
                
                // Only subdirectories are created here, so the top-level dest must already exist.
                Directory.CreateDirectory(destinationDirectoryPath);
                CloneDirectory(directory, destinationDirectoryPath);
            }

            foreach (var file in Directory.GetFiles(root))
            {
                var fileName = Path.GetFileName(file);
                // File.Copy does not overwrite, so an existing file of the same name throws.
                File.Copy(file, Path.Combine(dest, fileName));
            }
        }
    }
}
