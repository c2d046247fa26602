/*
 * Exports files from TFS version control to a local folder without a workspace. OnExecute
 * validates the options, connects to the collection and gathers items: either the latest items
 * under a "$" path, or the items of a single label given as "L" plus its name. It then walks the
 * items, skipping folders and deleted, destroyed, VSS-binding and filtered files. Each remaining
 * file is downloaded, optionally stripped of source-control bindings by VssUnbinder and given its
 * check-in time. Counts and elapsed time are printed and sent to analytics. Preview mode does the
 * same walk without downloading.
 */
using ConsoleLibrary;
using InternalLibrary;
using Microsoft.TeamFoundation.Client;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.VersionControl.Client;


namespace TfsExport
{
    public class TfsExportArgs : ArgumentsBase
    {
        [Parameter("URL of Team Project Collection.", ParameterName = "Collection", Alias = "c", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/collection")]
        public string CollectionUrl;
        /// <summary>
        /// Either a server path starting with "$" or a label name prefixed with "L"; anything else
        /// is rejected in OnExecute.
        /// </summary>
        [Parameter("Specify a version control folder (or label).", ValueName = "<name>", Required = true)]
        public string ServerPath;
        [Parameter("Specify a local folder.", ValueName = "<name>", Required = true)]
        public string LocalPath;
        [Parameter("Sets the timestamps to the last check-in time.", Required = false)]
        public bool SetTimeStamps;
        [Parameter("Removes source control binding from files.", Required = false)]
        public bool RemoveBindings;
        [Parameter("If set, does not actually export files from TFS.", ParameterName = "preview", Required = false)]
        public bool PreviewOnly;
        /// <summary>
        /// Must start with "$"; it is matched as a case-insensitive prefix of each item's server
        /// path.
        /// </summary>
        [Parameter("If set, only files under that path are retrieved.", ParameterName = "filter", ValueName = "<path>", Required = false, Hidden = true)]
        public string PathIncludeFilter;
        /// <summary>
        /// Without this option every file goes flat into the local folder by name, so files with
        /// the same name from different folders map to the same local path.
        /// </summary>
        [Parameter("Keeps full path hierarchy on localpath.", Required = false, Hidden = true)]
        public bool KeepFullPath;
        [Parameter("If set, ignores destroyed files.", ParameterName = "ignoredestroyed", Required = false, Hidden = true)]
        public bool IgnoreDestroyedFiles;
    }

    class Program : TfsToolUsingObjectModel<TfsExportArgs>
    {
        protected override ExitCodes OnExecute()
        {
            var collectionUrl = Arguments.CollectionUrl;
            var serverPath = Arguments.ServerPath;
            var localPath = Arguments.LocalPath;
            var pathFilter = Arguments.PathIncludeFilter;
            var setTimestamps = Arguments.SetTimeStamps;
            var removeBindings = Arguments.RemoveBindings;
            var previewOnly = Arguments.PreviewOnly;
            var ignoreDestroyed = Arguments.IgnoreDestroyedFiles;

            // Checked before the local folder is touched or any connection is made.
            if (!string.IsNullOrEmpty(pathFilter) && !pathFilter.StartsWith("$"))
            {
                WriteWarning("Please specify a valid server path for /filter (e.g. $/TeamProject/Folder)");
                WriteLine("Aborting operation.");
                return ExitCodes.NothingSucceeded;
            }


            // If the local directory doesn't exist - create it
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            if (previewOnly)
            {
                WriteLine(ConsoleColor.DarkCyan, "Note: Running in PREVIEW mode. No exports will be made.");
                WriteLine();
            }

            // The using block disposes the connection on every exit, including the early returns
            // for label errors.
            using (var tpc = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(collectionUrl)))
            {
                // Authenticates before AuthorizedIdentity is read for the status line.
                tpc.EnsureAuthenticated();

                WriteLine(ConsoleColor.DarkGray, "Connected to {0} as {1}.", tpc.Name, tpc.AuthorizedIdentity.DisplayName);

                var vcs = tpc.GetService<VersionControlServer>();

                var timer = new Stopwatch();
                timer.Start();

                Item[] items;
                // Stays null for path exports; a label sets it, and that later picks the versioned
                // download overload.
                VersionSpec spec = null;

                // For example, "LRelease1" looks up the label "Release1". The test is
                // case-sensitive and is done before the "$" test.
                if (serverPath.StartsWith("L"))
                {
                    var label = serverPath.Substring(1);
                    // The last argument asks for the label's items, which become the list of files
                    // to export.
                    VersionControlLabel[] labels = vcs.QueryLabels(label, null, null, true);
                    // Exactly one label must match; none or several aborts the run.
                    switch (labels.Length)
                    {
                        case 0:
                            WriteWarning("No label exists with name: " + label);
                            WriteLine("Aborting operation.");
                            return ExitCodes.NothingSucceeded;
                        case 1:
                            VersionControlLabel l = labels[0];
                            WriteLine("Downloading label: " + label);
                            WriteLine("  Owner: " + l.OwnerDisplayName);
                            WriteLine("  Last modified: " + l.LastModifiedDate.ToString());
                            if (!string.IsNullOrEmpty(l.Comment))
                            {
                                WriteLine("  Label comment: " + l.Comment);
                            }

                            items = l.Items;
                            serverPath = l.Scope;
                            // Downloads then fetch the labelled versions rather than the latest
                            // ones.
                            spec = new LabelVersionSpec(l.Name, l.Scope);
                            break;
                        default:
                            WriteWarning("More than one label exists with name: " + label);
                            WriteLine("Aborting operation.");
                            return ExitCodes.NothingSucceeded;
                    }
                }
                else
                {
                    if (serverPath.StartsWith("$"))
                    {
                        // Only non-deleted items at the latest version are listed, recursing
                        // through all subfolders.
                        var itemset = vcs.GetItems(serverPath, VersionSpec.Latest, RecursionType.Full,
                            DeletedState.NonDeleted, ItemType.Any);
                        items = itemset.Items;
                    }
                    else
                    {
                        WriteWarning("Please specify a valid server path (e.g. $/TeamProject/Folder)");
                        WriteLine("Aborting operation.");
                        return ExitCodes.NothingSucceeded;
                    }
                }

                WriteLine();

                // filesDownloaded counts every file that reaches the download step, including in
                // preview. filesSkipped counts deleted, destroyed and filtered items. VSS files
                // and folders are counted in neither.
                var filesDownloaded = 0;
                var filesSkipped = 0;
                // The program itself is passed as the output writer, so unbinder messages go to
                // the same console.
                VssUnbinder unbinder = new VssUnbinder(this);

                foreach (var item in items)
                {
                    if (item.ItemType == ItemType.Folder)
                    {
                        continue;
                    }

                    // A nonzero DeletionId marks a deleted item; this can come from label items,
                    // since the path query already excludes deleted ones.
                    if (item.DeletionId > 0)
                    {
                        WriteVerbose("  Skipping (deleted file) {0}... ", item.ServerItem);
                        filesSkipped++;
                        continue;
                    }

                    // Destroyed items are only skipped with this option; otherwise they go on to
                    // the download step.
                    if (ignoreDestroyed && item.IsContentDestroyed)
                    {
                        WriteVerbose("  Skipping (destroyed file) {0}... ", item.ServerItem);
                        filesSkipped++;
                        continue;
                    }

                    // Files whose name ends in "scc", ignoring case, are dropped only when
                    // bindings are being removed, and they are not counted as skipped.
                    if (removeBindings && IsVssFile(item.ServerItem))
                    {
                        WriteVerbose("  Ignoring (VSS file) {0}... ", item.ServerItem);
                        continue;
                    }

                    // A plain prefix test: filter "$/Proj/Src" matches "$/proj/src/a.cs" and also
                    // "$/Proj/Src2/b.cs".
                    if (!string.IsNullOrEmpty(Arguments.PathIncludeFilter) &&
                        !item.ServerItem.StartsWith(Arguments.PathIncludeFilter, StringComparison.CurrentCultureIgnoreCase))
                    {
                        WriteVerbose("  Skipping (path filter) {0}... ", item.ServerItem);
                        filesSkipped++;
                        continue;
                    }

                    if (previewOnly)
                    {
                        WriteLine("  Found: {0}", item.ServerItem);
                    }
                    else
                    {
                        Write("  Downloading {0}... ", item.ServerItem);
                    }

                    if (!previewOnly)
                    {
                        // Substring(2) drops "$/", so "$/Proj/a/b.cs" becomes "Proj\a\b.cs" under
                        // the local folder; without KeepFullPath it becomes just "b.cs".
                        var fileDest = Arguments.KeepFullPath
                            ? Path.Combine(localPath,
                                item.ServerItem.Substring(2).Replace('/', '\\'))
                            : Path.Combine(localPath, GetFilenameFromServerPath(item.ServerItem));
                        if (spec == null)
                        {
                            vcs.DownloadFile(item.ServerItem, fileDest);
                        }
                        else
                        {
                            // For a label export, the item's DeletionId and the label version spec
                            // select the labelled version of the file.
                            vcs.DownloadFile(item.ServerItem, item.DeletionId, spec, fileDest);
                        }

                        WriteLine(ConsoleColor.Green, "done");

                        if (removeBindings)
                        {
                            // True for any project file, and for a solution file only when its
                            // binding section was actually removed.
                            if (unbinder.UnbindFile(fileDest))
                            {
                                WriteLine(ConsoleColor.DarkGray, "  Removed source control binding.");
                            }
                            else
                            {
                                WriteLine(ConsoleColor.DarkGray, "  No source control binding found.");
                            }
                        }

                        // Must run after the download and the unbinding, which write the file with
                        // the current time.
                        if (setTimestamps)
                        {
                            // Override timestamps with checked-in date
                            File.SetLastWriteTimeUtc(fileDest, item.CheckinDate.ToUniversalTime());
                        }
                    }

                    // Also counts files found in preview mode, so the same variable feeds both
                    // summaries.
                    filesDownloaded++;
                }

                timer.Stop();

                WriteLine();
                if (previewOnly)
                {
                    this.WriteLine(ConsoleColor.Cyan, "Found {0:N0} file(s) to export. {1:N0} file (s) skipped. Time elapsed: {2}.", filesDownloaded, filesSkipped, timer.Elapsed);
                    WriteLine();
                    WriteLine("Note: Running in PREVIEW mode. No downloads were made.");

                    // Metric names take the executable name as a prefix, for example
                    // "TfsExport.NumberOfFilesFound".
                    Analytics.TrackValue(ExeNameWithoutExtension + ".NumberOfFilesFound", filesDownloaded);
                    Analytics.TrackValue(ExeNameWithoutExtension + ".NumberOfFilesSkipped", filesSkipped);
                    // Convert.ToInt64 rounds to the nearest whole minute, with halves going to
                    // even: 2.5 minutes records 2, and 0.4 records 0.
                    Analytics.TrackValue(ExeNameWithoutExtension + ".TimeElapsedMinutesPreview", Convert.ToInt64(timer.Elapsed.TotalMinutes));
                }
                else
                {
                    if (removeBindings)
                        WriteLine("Source control bindings were removed.");

                    WriteLine(ConsoleColor.Green, "Exported {0:N0} files. {1:N0} files skipped. Time elapsed: {2}.", filesDownloaded, filesSkipped, timer.Elapsed);

                    Analytics.TrackValue(ExeNameWithoutExtension + ".NumberOfFilesExported", filesDownloaded);
                    Analytics.TrackValue(ExeNameWithoutExtension + ".NumberOfFilesSkipped", filesSkipped);
                    Analytics.TrackValue(ExeNameWithoutExtension + ".TimeElapsedMinutes", Convert.ToInt64(timer.Elapsed.TotalMinutes));
                }
            }

            WriteLine();
            return ExitCodes.Success;
        }

        /// <summary>
        /// "$/Proj/a/b.cs" gives "b.cs"; a path with no "/" is returned whole, because LastIndexOf
        /// returns -1 and the substring starts at 0.
        /// </summary>
        internal string GetFilenameFromServerPath(string itemPath)
        {
            var pathSplitterIndex = itemPath.LastIndexOf("/");
            return itemPath.Substring(pathSplitterIndex + 1).Replace('/', '\\');
        }

        bool IsVssFile(string filePath)
        {
            // Case-insensitive suffix test using the UI culture, so "vssver.SCC" matches.
            return filePath.EndsWith("scc", true, System.Threading.Thread.CurrentThread.CurrentUICulture);
        }

        static void Main(string[] args)
        {
            new Program().Run();
        }
    }

    /// <summary>
    /// Removes source-control binding data from downloaded project and solution files by rewriting
    /// them in place. Messages go to the writer supplied by the caller.
    /// </summary>
    class VssUnbinder
    {
        private BaseLibrary.ITextOutputWriter _output;

        public VssUnbinder(BaseLibrary.ITextOutputWriter output)
        {
            if (output == null) throw new ArgumentNullException("output");

            _output = output;
        }

        public bool UnbindFile(string filename)
        {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException("filename");

            var fileInfo = new FileInfo(filename);

            if (IsProjectFile(fileInfo))
            {
                this.UnbindProject(fileInfo);
                return true;
            }
            else if (IsSolutionFile(fileInfo))
            {
                return this.UnbindSolution(fileInfo);
            }

            return false;
        }

        private bool IsProjectFile(FileInfo fileInfo)
        {
            // Matches any extension ending in "proj", such as ".csproj" or ".vdproj", plus ".dbp".
            return fileInfo.Extension.ToLower().EndsWith("proj")
                || (fileInfo.Extension.ToLower() == ".dbp");
        }

        private bool IsSolutionFile(FileInfo fileInfo)
        {
            return fileInfo.Extension.ToLower() == ".sln";
        }

        private bool UnbindSolution(FileInfo fileInfo)
        {
            var fileHeaderRegex = new Regex(@"Microsoft Visual Studio Solution File, Format Version (\d+\.\d+)", RegexOptions.Compiled | RegexOptions.Singleline);
            var startSectionRegex = new Regex(@"GlobalSection\((?<SectionName>TeamFoundationVersionControl)\)\s*=\s*(?:pre|post)Solution", RegexOptions.Compiled | RegexOptions.Singleline);
            var endSectionRegex = new Regex(@"EndGlobalSection[\r\n]", RegexOptions.Compiled | RegexOptions.Singleline);

            var fileContent = File.ReadAllText(fileInfo.FullName);

            var fhMatch = fileHeaderRegex.Match(fileContent);

            if (fhMatch.Success)
            {
                // For example, "Format Version 12.00" splits into "12" and "00"; only major
                // versions 9 to 12 pass the next check.
                var versionMatch = fhMatch.Groups[1].Value.Split('.');
                if (versionMatch.Length <= 0 || versionMatch[0] == null)
                {
                    _output.WriteLine("Unsupported solution file version.");
                    return false;
                }

                if (!versionMatch[0].Equals("9") && !versionMatch[0].Equals("10") && !versionMatch[0].Equals("11") && !versionMatch[0].Equals("12"))
                {
                    _output.WriteLine("Unsupported solution file version.");
                    return false;
                }

                // Compatible solution file
            }
            else
            {
                _output.WriteLine("Cannot find solution file header.");
                return false;
            }

            var sectionStartMatch = startSectionRegex.Match(fileContent);
            // The end search starts just after the start match. When the start is not found, its
            // Index and Length are both zero, but the Success check below still rejects the file.
            var sectionEndMatch = endSectionRegex.Match(fileContent, sectionStartMatch.Index + sectionStartMatch.Length);

            if (sectionStartMatch.Success && sectionEndMatch.Success)
            {
                int sectionStartIndex = sectionStartMatch.Index;
                int sectionEndIndex = sectionEndMatch.Index + sectionEndMatch.Length;

                // Remove section including its surrounding whitespace

                var sb = new System.Text.StringBuilder();
                // The -3 drops the three characters before "GlobalSection", and the -1 keeps the
                // line break matched after "EndGlobalSection". With CRLF and tab indenting,
                // "x\r\n\tGlobalSection(TeamFoundationVersionControl)...\tEndGlobalSection\r\n\tGlobalSection(Other)"
                // becomes "x\r\n\tGlobalSection(Other)".
                sb.Append(fileContent.Substring(0, sectionStartIndex - 3));
                sb.Append(fileContent.Substring(sectionEndIndex - 1));

                // Rewritten as UTF-8, and Encoding.UTF8 writes a byte order mark.
                File.WriteAllText(fileInfo.FullName, sb.ToString(), System.Text.Encoding.UTF8);
                return true;
            }
            else
            {
                _output.WriteVerbose("No Source Control Binding found in .sln file.");
            }

            return false;
        }

        private void UnbindProject(FileInfo fileInfo)
        {
            // ".vdproj" and ".dbp" have their own formats; every other "proj" file is treated as
            // MSBuild XML.
            switch (fileInfo.Extension.ToLower())
            {
                case ".vdproj":
                    UnbindDeploymentProject(fileInfo);
                    break;
                case ".dbp":
                    UnbindDbProject(fileInfo);
                    break;
                default:
                    StreamReader csProjReader = fileInfo.OpenText();
                    StreamWriter csProjWriter = new StreamWriter(fileInfo.FullName + ".temp", false, System.Text.Encoding.UTF8);
                    String tempLine;
                    while ((tempLine = csProjReader.ReadLine()) != null)
                    {
                        // Works line by line, dropping lines whose trimmed text starts with
                        // "<Scc", such as a "<SccProjectName>" element.
                        if (!tempLine.Trim().StartsWith("<Scc"))
                            csProjWriter.WriteLine(tempLine);
                    }
                    // The writer is closed to flush the temp file, and the reader is closed so the
                    // original can be deleted and replaced by the temp file.
                    csProjWriter.Close();
                    csProjReader.Close();
                    fileInfo.Delete();
                    File.Move(fileInfo.FullName + ".temp", fileInfo.FullName);
                    break;
            }
        }

        private void UnbindDbProject(FileInfo fileInfo)
        {
            StreamReader csProjReader = fileInfo.OpenText();
            StreamWriter csProjWriter = new StreamWriter(fileInfo.FullName + ".temp", false, System.Text.Encoding.UTF8);
            String tempLine;
            while ((tempLine = csProjReader.ReadLine()) != null)
            {
                // Drops lines whose trimmed text starts with "Scc", then swaps in the temp file
                // the same way as for MSBuild projects.
                if (!tempLine.Trim().StartsWith("Scc"))
                    csProjWriter.WriteLine(tempLine);
            }
            csProjWriter.Close();
            csProjReader.Close();
            fileInfo.Delete();
            File.Move(fileInfo.FullName + ".temp", fileInfo.FullName);
        }

        private void UnbindDeploymentProject(FileInfo fileInfo)
        {
            StreamReader vdProjReader = fileInfo.OpenText();
            StreamWriter vdProjWriter = new StreamWriter(fileInfo.FullName + ".temp", false, System.Text.Encoding.UTF8);
            String tempLine;
            while ((tempLine = vdProjReader.ReadLine()) != null)
            {
                // The line is not trimmed, so only a quoted Scc key at the very start of a line is
                // removed.
                if (!tempLine.StartsWith("\"Scc"))
                    vdProjWriter.WriteLine(tempLine);
            }
            vdProjWriter.Close();
            vdProjReader.Close();
            fileInfo.Delete();
            // Replaces the original file with the filtered copy.
            File.Move(fileInfo.FullName + ".temp", fileInfo.FullName);
        }

    }
}
