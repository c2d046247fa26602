/*
 * Updates the tools folder over three runs of itself, chained through a command-line argument.
 * With no argument, it downloads update.zip from the PackageUrl setting, extracts the package's
 * update.exe as update2.exe and starts that copy with /update. The /update run unpacks the whole
 * package over the current folder, including update.exe, deletes the zip and starts the new
 * update.exe with /cleanup. The /cleanup run deletes update2.exe. Any error in a run is shown in a
 * message box by Main.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.IO.Compression;

namespace TfsToolsUpdater
{
    class Program
    {
        /// <summary>
        /// WinForms message boxes need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Program.Run(args);
            } catch(Exception ex)
            {
                // Each phase is a separate process, so an error in any phase is reported here and
                // the chain stops there.
                MessageBox.Show("An error occured: " + ex.ToString(), "update.exe", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void Run(string[] args)
        {
            string currentFolder = Directory.GetCurrentDirectory();
            string updateFile = Path.Combine(currentFolder, "update.zip");

            if (args.Length == 0)
            {
                // Normal run. Get the new package

                if (File.Exists(updateFile))
                    File.Delete(updateFile);

                // Download the update package
                DownloadFile(updateFile, ConfigurationManager.AppSettings["PackageUrl"]);
                
                // Extract "update.exe" into "update2.exe"
                bool resultExtracted = ExtractSingleFile(updateFile, currentFolder, "update.exe", "update2.exe");
                if(!resultExtracted)
                {
                    MessageBox.Show("There was no update.exe in the ZIP package.", "update.exe", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The next phase runs from update2.exe, not update.exe, because ExtractFiles
                // overwrites update.exe, and that file can't be replaced while it is the running
                // program.
                Process.Start("update2.exe", "/update");
                return;
            }

            // Only args[0] is read, and the comparison is case-sensitive, so "/UPDATE" falls
            // through to the unrecognized-parameter message.
            if(String.Compare(args[0], "/update") == 0)
            {
                // The pause gives the process that started this one time to exit before its files
                // are replaced.
                Thread.Sleep(1000);

                // Extract everything from "update.zip"
                ExtractFiles(updateFile, currentFolder);
                File.Delete(updateFile);

                Process.Start("update.exe", "/cleanup");
                return;
            }

            if(String.Compare(args[0], "/cleanup") == 0)
            {
                Thread.Sleep(1000);

                // By this point the update2.exe process has had a second to exit, so its file can
                // be removed.
                if (File.Exists("update2.exe"))
                    File.Delete("update2.exe");

                MessageBox.Show("Update completed successfully.", "update.exe", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            MessageBox.Show("Unrecognized parameter.", "update.exe", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void DownloadFile(string localFile, string downloadUrl)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(downloadUrl, localFile);
            }
        }

        /// <summary>
        /// The match on FullName ignores case, so only an entry named update.exe at the root of the
        /// zip is found; "bin/update.exe" is not. The first match is extracted under
        /// targetFileName, and any existing file is deleted first because ExtractToFile without
        /// overwrite throws on an existing file.
        /// </summary>
        private static bool ExtractSingleFile(string sourceZipFile, string targetFolder, string fileToExtract, string targetFileName)
        {
            using (var fileToOpen = ZipFile.OpenRead(sourceZipFile))
            {
                foreach (var item in fileToOpen.Entries)
                {
                    if (String.Compare(item.FullName, fileToExtract, true) == 0)
                    {
                        string targetFile = Path.Combine(targetFolder, targetFileName);
                        if (File.Exists(targetFile))
                            File.Delete(targetFile);

                        // Found the file to extract
                        item.ExtractToFile(targetFile);
                        return true;
                    }
                }
            }

            return false;
        }

        private static void ExtractFiles(string sourceZipFile, string targetFolder)
        {
            using (var fileToOpen = ZipFile.OpenRead(sourceZipFile))
            {
                // The trailing separator makes the prefix check exact: with folder C:\app\, an
                // entry that resolves to C:\app2\x.dll fails the check, as does "..\x.dll".
                string folder = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var item in fileToOpen.Entries)
                {
                    string targetFile = Path.GetFullPath(Path.Combine(targetFolder, item.FullName));
                    // An entry may only write inside the folder.
                    if (!targetFile.StartsWith(folder, StringComparison.Ordinal))
                        throw new IOException("The package entry " + item.FullName + " lies outside the folder.");

                    // A folder entry has no name; its folder is made for the files inside it.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    // Skipped only after its directory has been created, so empty folders in the
                    // package are made too.
                    if (item.Name.Length == 0)
                        continue;

                    // Existing files are deleted first because ExtractToFile, called without
                    // overwrite, won't replace them.
                    if (File.Exists(targetFile))
                        File.Delete(targetFile);

                    item.ExtractToFile(targetFile);
                }
            }
        }
    }

}
