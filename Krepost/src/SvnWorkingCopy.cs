/*
 * Replays change sets into a Subversion working copy through SharpSvn and commits them.
 * ApplyChangeSet is the main path. It maps change entries to paths under WorkingCopyRoot and
 * prepares folders according to Mode with CheckOutPath or an update. It then writes the content
 * (files extracted from zip packages, or a fresh property on each changed directory), fixes path
 * spelling, commits with retries and hands the result to RecordRevision. CheckOutPath remembers
 * its checkouts in FullDepthPaths and shallowPaths, so repeated calls for folders already covered
 * do nothing. Non-fatal problems go through RaiseNotification to the handlers held in
 * _notificationHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpSvn;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using ICSharpCode.SharpZipLib.Zip;
using Dalraren.Krepost.Common.SourceSafe.Merge;
using System.Windows.Forms;

public sealed partial class SvnWorkingCopy : WorkingCopyBase
{
    /// <summary>
    /// Compared with SvnException.SubversionErrorCode in AddPath; on a match the add is abandoned
    /// with a notice.
    /// </summary>
    private const int AccessDeniedError = 720005;

    /// <summary>
    /// Revision number of the last commit, set by RecordRevision.
    /// </summary>
    private Int64 _revision;
    private EventHandler<ProgressEventArgs> _notificationHandler;

    public string RepositoryUrl;
    public readonly string WorkingCopyRoot;

    /// <summary>
    /// Selects the preparation step in ApplyChangeSet. Full checks out folders, Sync updates them,
    /// and NoSync checks out the root and the common parent. None does neither.
    /// </summary>
    public UpdateMode Mode = UpdateMode.None;
    /// <summary>
    /// Absolute folder paths checked out at infinite depth; CheckOutPath skips any path that starts
    /// with one of them. shallowPaths holds the folders checked out at a lesser depth.
    /// </summary>
    public List<string> FullDepthPaths = new List<string>();
    private List<string> shallowPaths = new List<string>();

    public SvnWorkingCopy(string svnClientPath, string repositoryUrl, string userName, string repositoryPath, string workingCopyPath)
        : base(svnClientPath, repositoryUrl, userName)
    {
        // Leaves exactly one trailing backslash: both "C:\wc\\" and "C:\wc" become "C:\wc\".
        // CheckOutPath and the length filters in ApplyChangeSet rely on this form.
        WorkingCopyRoot = workingCopyPath.TrimEnd(@"\".ToCharArray()) + @"\";
        RepositoryUrl = ChangeMerger.CombineUri(this.repositoryRootUrl, repositoryPath);
    }

    /// <summary>
    /// Static, so every instance shares them; ApplyChangeSet reads both when handling directory
    /// change sets.
    /// </summary>
    public static bool SetDepthOnDirectories = true;
    public static bool RefreshDirectories = false;
    /// <summary>
    /// Checks out one folder at the given depth unless an earlier call already covers it. path may
    /// be absolute under WorkingCopyRoot or relative to it, with either kind of slash.
    /// </summary>
    public void CheckOutPath(string path, SvnDepth depth)
    {
        // With root "C:\wc\", the input "C:\wc\a/b" becomes relative "a\b\" and absolutepath
        // "C:\wc\a\b\". The trailing backslash stops the prefix tests below from matching a
        // sibling such as "C:\wc\ab\".
        path = path.Replace('/', '\\');
        path = path.TrimEnd(@"\".ToCharArray()) + @"\";
        if (path.StartsWith(WorkingCopyRoot))
        {
            path = path.Substring(WorkingCopyRoot.Length);
        }
        var absolutepath = Path.Combine(WorkingCopyRoot, path);
        // A shallow request for a folder already checked out at any shallow depth is skipped. A
        // request for infinite depth still runs, so it can deepen that folder.
        if (depth == SvnDepth.Children || depth == SvnDepth.Empty || depth == SvnDepth.Files)
        {
            if (shallowPaths.Contains(absolutepath))
            {
                return;
            }
        }
        // Case-sensitive prefix test against the folders already checked out in full.
        foreach (string s in FullDepthPaths)
        {
            if (absolutepath.StartsWith(s))
            {
                return;
            }
        }
        SvnCheckOutArgs arg = new SvnCheckOutArgs();
        {
            var uri = new Uri(ChangeMerger.CombineUri(RepositoryUrl, path));
            arg.Depth = depth;
            arg.Revision = new SvnRevision(SvnRevisionType.Head);
            arg.AddExpectedError(SvnErrorCode.SVN_ERR_RA_ILLEGAL_URL);
            // Allows the checkout to proceed over existing unversioned items in the target folder.
            arg.AllowObstructions = true;
            // Both catch blocks share the counter. On an obstruction the folder is moved aside;
            // for the first six obstructions it is deleted first, ignoring errors, and after that
            // a message asks the user to commit local changes by hand. Other errors are retried
            // every 100 ms and rethrown once i exceeds 20, that is on the 22nd failure if only
            // these occur.
            for (int i = 0; ; )
            {
                try
                {
                    _client.CheckOut(uri, absolutepath, arg);
                    break;
                }
                catch (SvnObstructedUpdateException)
                {
                    if (i > 5)
                    {
                        MessageBox.Show(string.Format("Не зафиксированы локальные изменения файлов в папке {0}.\r\nДля предотвращения конфликтов требуется зафиксировать эти изменения вручную.", absolutepath), "Ошибка получения изменений Subversion", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        try
                        {
                            new DirectoryInfo(absolutepath).Delete(true, true);
                        }
                        catch (Exception) { }
                    }
                    try
                    {
                        // Renames the folder to its name plus "_" and a new GUID, so the next
                        // attempt finds the path free. If the delete above worked, this fails and
                        // the error is ignored.
                        new DirectoryInfo(absolutepath).MoveTo(absolutepath + "_" + Guid.NewGuid().ToString());
                    }
                    catch (Exception) { }
                    i++;
                }
                catch (Exception)
                {
                    if (i > 20)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                        i++;
                    }
                }
            }
            // Recorded only after a successful checkout, so a failed path is tried again by later
            // calls.
            if (depth == SvnDepth.Infinity)
            {
                FullDepthPaths.Add(absolutepath);
            }
            else
            {
                shallowPaths.Add(absolutepath);
            }
        }
    }
    /// <summary>
    /// Only e.Message is forwarded, always at Info level with this as the source. Without handlers,
    /// nothing happens.
    /// </summary>
    public void RaiseNotification(object sender, ProgressEventArgs e)
    {
        if (_notificationHandler != null)
        {
            _notificationHandler(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, e.Message, this));
        }
    }
    public void AddNotificationHandler(EventHandler<ProgressEventArgs> value)
    {
        // Lock-free add: combines the handler with the current list and publishes the result with
        // CompareExchange, retrying if another thread changed the field in between.
        EventHandler<ProgressEventArgs> handler = this._notificationHandler;
        EventHandler<ProgressEventArgs> handler2;
        do
        {
            handler2 = handler;
            EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._notificationHandler, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveNotificationHandler(EventHandler<ProgressEventArgs> value)
    {
        // Same compare-and-swap loop, this time removing the handler.
        EventHandler<ProgressEventArgs> handler = this._notificationHandler;
        EventHandler<ProgressEventArgs> handler2;
        do
        {
            handler2 = handler;
            EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._notificationHandler, value2, handler2);
        }
        while (handler != handler2);
    }
    /// <summary>
    /// Returns the longest directory prefix, ending in a backslash and compared ignoring case, that
    /// all items share, spelled as in the first item. For ["C:\wc\a\x.txt", "C:\wc\b\y.txt"] it
    /// starts at "C:\wc\a\", and the second item cuts it to "C:\wc\" at i = 6. A single item, even
    /// a file, comes back unchanged; an empty list throws.
    /// </summary>
    public static string CommonParentPath(List<string> list)
    {
        if (list.Count == 1)
        {
            return list[0];
        }
        string toCut = list[0];
        toCut = toCut.Substring(0, toCut.LastIndexOf(@"\") + 1);
        foreach (string item in list)
        {
            string toCompare = item;
            toCompare = toCompare.Substring(0, toCompare.LastIndexOf(@"\") + 1);
            // Scans from the longest possible length downward and stops at the first length that
            // ends in a backslash and matches. If none matches, toCut keeps its value.
            for (int i = Math.Min(toCut.Length, toCompare.Length); i > 0; i--)
            {
                if (toCut.Substring(i - 1, 1) == @"\" && toCut.Substring(0, i).Equals(toCompare.Substring(0, i), StringComparison.CurrentCultureIgnoreCase))
                {
                    toCut = toCut.Substring(0, i);
                    break;
                }
            }
        }
        return toCut;
    }
    /// <summary>
    /// Applies one change set to the working copy and commits it; packageDirectory goes to
    /// PackageReader for file change sets. cs.Type picks the content step: "файл" for files,
    /// "директория" for directories.
    /// </summary>
    public void ApplyChangeSet(ChangeSet cs, string packageDirectory)
    {
        var files = new List<string>();
        foreach (var item in cs.changeFiles)
        {
            files.Add(Path.Combine(WorkingCopyRoot, item.RepositoryFilePath));
        }
        if (Mode == UpdateMode.Sync || Mode == UpdateMode.Full)
        {
            var folders = new List<string>();
            foreach (var file in files)
            {
                folders.AddRange(Logger.DirectoryTree(Path.Combine(WorkingCopyRoot, file)));
            }
            // Sorting by length puts parents before children. Entries shorter than
            // WorkingCopyRoot, which lie above the root, are dropped.
            folders = folders.OrderBy(x => x.Length).Distinct().ToList();
            folders.RemoveAll(x => x.Length < WorkingCopyRoot.Length);

            if (Mode == UpdateMode.Full)
            {
                foreach (var item in folders)
                {
                    // Only entries ending in a backslash are treated as folders and checked out.
                    // In a directory change set, a folder that is itself a changed item gets
                    // infinite depth and the rest only their children; a file change set always
                    // uses Children.
                    if (item.EndsWith(@"\"))
                    {
                        if (cs.Type == "директория")
                        {
                            if (!files.Contains(item) && !files.Contains(item.TrimEnd(@"\".ToCharArray())))
                            {
                                CheckOutPath(item, SvnDepth.Children);
                            }
                            else
                            {
                                CheckOutPath(item, SvnDepth.Infinity);
                            }
                        }
                        else
                        {
                            CheckOutPath(item, SvnDepth.Children);
                        }
                    }
                }
            }
            if (Mode == UpdateMode.Sync)
            {
                SvnUpdateArgs updateArg = new SvnUpdateArgs();
                updateArg.Depth = SvnDepth.Children;
                // A single update call brings every collected folder to depth Children.
                _client.Update(folders, updateArg);
            }
        }
        var absolutePath = CommonParentPath(files);

        if (!files.Contains(absolutePath))
        {
            files.Add(absolutePath);
        }
        // NoSync checks out the root with its children, then the common parent of all changed
        // paths in full.
        if (Mode == UpdateMode.NoSync)
        {
            CheckOutPath(WorkingCopyRoot, SvnDepth.Children);
            CheckOutPath(absolutePath, SvnDepth.Infinity);
        }
        if (cs.Comment == null)
        {
            cs.Comment = string.Empty;
        }
        var addedFiles = new List<string>();
        var updatedList = new List<string>();
        if (cs.Type == "файл")
        {
            // Groups entries by package name as entry path → repository path, both passed through
            // ZipEntry.CleanName. An entry repeated with the same path is kept once; repeated with
            // a different path it throws.
            var entriesByPackage = new Dictionary<string, Dictionary<string, string>>();
            foreach (var iFile in cs.changeFiles)
            {
                Dictionary<string, string> packageEntries;
                if (entriesByPackage.ContainsKey(iFile.ZipFileName))
                {
                    packageEntries = entriesByPackage[iFile.ZipFileName];
                }
                else
                {
                    packageEntries = new Dictionary<string, string>();
                    entriesByPackage.Add(iFile.ZipFileName, packageEntries);
                }
                var entryPath = ZipEntry.CleanName(iFile.ZipFilePath);
                var relPath = ZipEntry.CleanName(iFile.RepositoryFilePath);
                if (!packageEntries.ContainsKey(entryPath))
                {
                    packageEntries.Add(entryPath, relPath);
                }
                else if (!packageEntries[entryPath].Equals(relPath))
                {
                    throw new Exception(string.Format("Неоднопеременый путь путь файла {0} в архиве {1}.", entryPath, relPath));
                }
            }

            foreach (var item in entriesByPackage)
            {
                var reader = new PackageReader(item.Key, packageDirectory);
                List<string> extractedFiles;
                // The files reported through extractedFiles join the commit list.
                addedFiles.AddRange(reader.ExtractList(item.Value, WorkingCopyRoot, this, out extractedFiles));
                updatedList.AddRange(extractedFiles);
            }
        }
        if (cs.Type == "директория")
        {
            foreach (var iFile in cs.changeFiles)
            {
                var iPath = Path.Combine(WorkingCopyRoot, iFile.RepositoryFilePath);
                // Each directory is updated before its property is set.
                _client.Update(iPath);
                var propArg = new SvnSetPropertyArgs();
                propArg.LogMessage = cs.Comment;
                // For an existing directory the property is set at infinite depth, so the items
                // under it also get a change. RefreshDirectories adds a full update that keeps the
                // working depth.
                if (SetDepthOnDirectories && Directory.Exists(iPath))
                {
                    propArg.Depth = SvnDepth.Infinity;
                    if (RefreshDirectories)
                    {
                        SvnUpdateArgs updArg = new SvnUpdateArgs();
                        updArg.Depth = SvnDepth.Infinity;
                        updArg.KeepDepth = true;
                        SvnUpdateResult svnUpdateResult;
                        _client.Update(iPath, updArg, out svnUpdateResult);
                    }
                }
                // Writing a new GUID into the "gor" property gives the directory a change to
                // commit every time. Node-kind and entry-not-found errors drop the path from the
                // commit without notice. A missing working-copy path is retried every 100 ms and
                // dropped with a notice on the 22nd failure; other errors are retried the same way
                // and then rethrown.
                for (int i = 0; ; )
                {
                    try
                    {
                        _client.SetProperty(iPath, "gor", Guid.NewGuid().ToString(), propArg);
                        updatedList.Add(iPath);
                        break;
                    }
                    catch (SvnInvalidNodeKindException)
                    {
                        break;
                    }
                    catch (SvnEntryNotFoundException)
                    {
                        break;
                    }
                    catch (SvnWorkingCopyPathNotFoundException)
                    {
                        if (i > 20)
                        {
                            this.RaiseNotification(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Ошибка при установке изменения записи {0} проблема с доступом к файлу 'folder.svn',  проверьте права доступа к файлу, вручную зафиксируйте изменения.", iPath), this));
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                            i++;
                        }
                    }
                    catch (Exception)
                    {
                        if (i > 20)
                        {
                            throw;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                            i++;
                        }
                    }
                }
            }
        }
        if (updatedList.Count > 0)
        {
            // The common parent joins the list, which is then sorted by length, deduplicated and
            // trimmed to paths inside the root, as done for folders above.
            var commitParent = CommonParentPath(updatedList);
            if (!updatedList.Contains(commitParent))
            {
                updatedList.Add(commitParent);
            }
            updatedList = updatedList.OrderBy(x => x.Length).Distinct().ToList();
            updatedList.RemoveAll(x => x.Length < WorkingCopyRoot.Length);
            // Each existing path is rewritten to the spelling its directory listings report; a
            // trailing backslash is removed for the lookup and put back afterwards. Any failure
            // leaves that entry unchanged.
            for (int i = 0; i < updatedList.Count; i++)
            {
                try
                {
                    if (FileHelper.Exists(updatedList[i]))
                    {
                        updatedList[i] = CorrectFileName(updatedList[i]);
                    }
                    else if (Directory.Exists(updatedList[i]))
                    {
                        var dirEnding = string.Empty;
                        if (updatedList[i].EndsWith(@"\"))
                        {
                            updatedList[i] = updatedList[i].TrimEnd(@"\".ToCharArray());
                            dirEnding = @"\";
                        }
                        updatedList[i] = CorrectFolderName(new DirectoryInfo(updatedList[i])) + dirEnding;
                    }
                }
                catch (Exception) { }
            }
        }
        if (updatedList.Count > 0)
        {
            var commitArg = new SvnCommitArgs();
            // Files use the change set's comment. Directories use "Метка: " plus the label and, on
            // a new line, the label comment when there is one.
            if (cs.Type == "файл") commitArg.LogMessage = cs.Comment;
            else if (cs.Type == "директория")
            {
                commitArg.LogMessage = "Метка: " + cs.Label;
                if (!string.IsNullOrEmpty(cs.LabelComment))
                {
                    commitArg.LogMessage += Environment.NewLine + cs.LabelComment;
                }
            }
            SvnCommitResult result = null;
            // Disk full asks the user: OK retries without counting, Cancel rethrows. Other
            // failures wait 100 ms and retry, rethrowing on the 22nd. Success falls through to the
            // break.
            for (int i = 0; ; )
            {
                try
                {
                    _client.Commit(updatedList, commitArg, out result);
                }
                catch (SvnDiskFullException)
                {
                    var s = System.Windows.MessageBox.Show("На диске отсутствует свободное место.\r\nНажмите 'OK', чтобы повторить запись.\r\nНажмите 'Cancel', чтобы прервать запись и отменить внесение изменений.", "Ошибка записи в репозиторий Subversion", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                    if (s == System.Windows.MessageBoxResult.OK)
                        continue;
                    else throw;
                }
                catch (SvnFileSystemException)
                {
                    if (i > 20)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                        i++;
                        continue;
                    }
                }
                catch (Exception)
                {
                    if (i > 20)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                        i++;
                        continue;
                    }
                }
                break;
            }
            // A null result is reported as nothing written and no revision is recorded.
            if (result != null)
            {
                RecordRevision(result, cs);
            }
            else
            {
                this.RaiseNotification(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("В репозиторий SVN ничего не записано. Проверьте корректность данных какой-либо записи объекта {0}. Или весь объект был зафиксирован в репозитории ранее.", cs.Description), this));
            }
        }
        else
        {
            this.RaiseNotification(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("В репозиторий SVN ничего не записано для объекта {0}. Или весь объект был зафиксирован в репозитории ранее.", cs.Description), this));
        }
    }
    /// <summary>
    /// Rebuilds the full path one level at a time from the top, taking each name as its parent's
    /// listing returns it when searched by the current name. Recursion stops at a directory that
    /// has no parent, or whose parent has the same full name ignoring case.
    /// </summary>
    private static string CorrectFolderName(Alphaleonis.Win32.Filesystem.DirectoryInfo directory)
    {
        DirectoryInfo di = directory.Parent;
        if (di == null || di.FullName.ToLower() == directory.FullName.ToLower())
        {
            return directory.FullName;
        }
        string currentShortName = directory.Name;
        if (string.IsNullOrEmpty(currentShortName))
        {
            throw new Exception("Криповщина - путь к файлу в короткой нотации дает пустую строку.");
        }
        return Path.Combine(CorrectFolderName(di), di.GetDirectories(currentShortName)[0].Name);
    }
    /// <summary>
    /// Same for a file: the folder part goes through CorrectFolderName and the file name comes from
    /// the folder's listing.
    /// </summary>
    private static string CorrectFileName(string filePath)
    {
        FileInfo fi = new FileInfo(filePath);
        DirectoryInfo directory = fi.Directory;
        if (string.IsNullOrEmpty(fi.Name))
        {
            throw new Exception("Криповщина - путь к файлу в короткой нотации дает пустую строку.");
        }
        return Path.Combine(CorrectFolderName(directory), directory.GetFiles(fi.Name)[0].Name);
    }
    /// <summary>
    /// Asks only for the local status of this one item, at depth Empty and without contacting the
    /// server. A path outside any working copy gives NotVersioned. Only the first result is judged:
    /// NotVersioned, Modified, Added and Normal are returned, while any other status, or no result
    /// at all, throws.
    /// </summary>
    public SvnStatus GetLocalStatus(string file) 
    {
        Collection<SvnStatusEventArgs> results;
        SvnStatusArgs stArg = new SvnStatusArgs();
        stArg.RetrieveAllEntries = true;
        stArg.RetrieveRemoteStatus = false;
        stArg.Depth = SvnDepth.Empty;
        try
        {
            this._client.GetStatus(file, stArg, out results);
        }
        catch(SvnInvalidNodeKindException ex)
        {
            if (ex.SubversionErrorCode == (int)SvnErrorCode.SVN_ERR_WC_NOT_WORKING_COPY)
            {
                return SvnStatus.NotVersioned;
            }
            else throw;
        }
        if (results.Count > 0)
        {
            foreach (var result in results)
            {
                //Вообще возможны множество состояний, но работа в свн не должна их давать. 
                //В случае возникновения будет вылет программы.
                if (result.LocalContentStatus == SvnStatus.NotVersioned)
                {
                    return result.LocalContentStatus;
                }
                if (result.LocalContentStatus == SvnStatus.Modified)
                {
                    return result.LocalContentStatus;
                }
                if (result.LocalContentStatus == SvnStatus.Added)
                {
                    return result.LocalContentStatus;
                }
                if (result.LocalContentStatus == SvnStatus.Normal)
                {
                    return result.LocalContentStatus;
                }
                else
                {
                    throw new Exception(string.Format("Неопознано состояние файла {0}.", file));
                }
            }
        }
        throw new Exception(string.Format("Неизвестен файл {0}.", file));
    }
    public void AddPath(string file, bool folders) 
    {
        // Adds the path together with any missing parents. i is counted before each try, so the
        // 21st failure ends the loop with a notice. A message containing "уже" ends it silently,
        // and the access-denied code ends it with a notice.
        SvnAddArgs args = new SvnAddArgs();
        args.AddParents = true;
        for (int i = 0; ; )
        {
            try
            {
                i++;
                _client.Add(file, args);
                break;
            }
            catch (Exception ex)
            {
                if (!ex.Message.ToLower().Contains("уже"))
                {
                    var svnerr = ex as SvnException;
                    if (svnerr != null && svnerr.SubversionErrorCode == AccessDeniedError)
                    {
                        this.RaiseNotification(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Файл {0} отсутствует в репозитории, попытка добавления неверсионного файла с тем же именем. Добавление не требуется.", file), this));
                        break;
                    }
                    else if (i > 20)
                    {
                        this.RaiseNotification(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Файл {0} не был добавлен, поскольку при попытке добавления возникли ошибки. Проверьте корректность данных.", file), this));
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                else break;
            }
        }
    }
    /// <summary>
    /// Throws on null. Otherwise keeps the revision number and, when globalPath is set, saves it to
    /// a KeyValueFile with the change set's user name and time.
    /// </summary>
    public void RecordRevision(SvnCommitResult svnResult, ChangeSet changeSet)
    {
        string userName = changeSet.Username;
        DateTime date = changeSet.DateTime;
        if (svnResult != null)
        {
            this._revision = svnResult.Revision;
            if (!string.IsNullOrEmpty(this.globalPath))
            {
                var revisionFile = new KeyValueFile(this.globalPath, this._revision);
                revisionFile.SetTitle(userName);
                revisionFile.SetTimestamp(date);
                revisionFile.Save();
            }
        }
        else
        {
            throw new Exception("Не передан параметр времени синхронизации и информация о пользователе.");
        }
    }
    public void OpenWorkingCopy()
    {
        // /c runs the script and exits; the root is one quoted argument.
        string updateAttrCommand = string.Format("/c whatset.cmd \"{0}\"", WorkingCopyRoot);
        ProcessStartInfo processStartInfo = new ProcessStartInfo
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            FileName = "cmd.exe",
            Arguments = updateAttrCommand
        };
        // Runs whatset.cmd from cmd.exe without a window and blocks until it exits. Its output and
        // exit code are not read.
        Process process = Process.Start(processStartInfo);
        if (process != null)
        {
            process.WaitForExit();
        }
    }
}
