/*
 * Copies files while carrying over their creation and last-write times. CopyFilesRecursively
 * mirrors a whole tree, overwriting same-named files and leaving extra target files in place.
 * CopyAndRenameFile makes a renamed copy beside the source.
 */
using System;
using System.IO;

namespace MelreLia
{
    class Manager
    {
        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            Directory.CreateDirectory(targetPath);
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // Target paths come from replacing the source prefix with the target text: source
                // "...\GTE\", target "C:\home\GTE\" and "...\GTE\Samples" give
                // "C:\home\GTE\Samples".
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string filePath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                DateTime creationTime = System.IO.File.GetCreationTime(filePath);
                DateTime lastWriteTime = System.IO.File.GetLastWriteTime(filePath);

                File.Copy(filePath, filePath.Replace(sourcePath, targetPath), true);

                // File.Copy gives the new file fresh timestamps, so the source times are set on it
                // again afterwards.
                File.SetCreationTime(filePath.Replace(sourcePath, targetPath), creationTime);
                File.SetLastWriteTime(filePath.Replace(sourcePath, targetPath), lastWriteTime);
            }
        }

        public static void CopyAndRenameFile(string sourceFile, string newName)
        {
            // The copy goes into the source's own folder, under the new name.
            string newFullFilename = Path.Combine(Path.GetDirectoryName(sourceFile), newName);
            DateTime creationTime = System.IO.File.GetCreationTime(sourceFile);
            DateTime lastWriteTime = System.IO.File.GetLastWriteTime(sourceFile);

            File.Copy(sourceFile, newFullFilename, true);

            File.SetCreationTime(newFullFilename, creationTime);
            File.SetLastWriteTime(newFullFilename, lastWriteTime);
            
        }
    }

}
