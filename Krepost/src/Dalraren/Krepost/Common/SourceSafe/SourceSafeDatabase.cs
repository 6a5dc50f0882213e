/*
 * Opens a SourceSafe database through either the 2005 or the version 6 COM interop and wraps the
 * items it returns as VSSFile or ItemReference objects. A caller builds the object with path and
 * credentials, calls EnsureDatabaseIsOpen, which picks and records a Version, and only then looks
 * items up by path, since every lookup branches on that Version. A failed direct lookup falls back
 * to listing the owner folder and matching the Spec, which climbs the tree recursively.
 * ProcessItem walks a project tree depth first and raises events, and errors reach either
 * Exception subscribers or the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
namespace Dalraren.Krepost.Common.SourceSafe
{
    /// <summary>
    /// Holds one database connection; only the interop field matching Version is set by
    /// EnsureDatabaseIsOpen, and the other stays null.
    /// </summary>
    public sealed class SourceSafeDatabase
    {
        /// <summary>
        /// When true, items found by GetVSSItemByPath are stored in Items; with the default false
        /// every lookup goes back to SourceSafe.
        /// </summary>
        public bool CacheItems = false;
        public Microsoft.SourceSafe6.IVSSDatabase vss6Database;
        public Microsoft.SourceSafe2005.IVSSDatabase vss2005Database;
        /// <summary>
        /// Uninitialized makes EnsureDatabaseIsOpen try 2005 first and then 6; any other value
        /// makes it reopen that interop only.
        /// </summary>
        public SourceSafeVersion Version = SourceSafeVersion.Uninitialized;

        public string DatabasePath;
        public string UserName;
        public string Password;

        /// <summary>
        /// Keyed by the exact path string passed in, so "$/a" and "$/a/" are separate entries; once
        /// a path is present it is returned regardless of options or parent.
        /// </summary>
        public readonly Dictionary<string, VSSItem> Items = new Dictionary<string, VSSItem>();

        /// <summary>
        /// Static, so it is shared by every instance; it is set only by the direct lookup branches,
        /// not by the repair path.
        /// </summary>
        public static VSSItem LastItem;

        public enum SourceSafeVersion
        {
            Uninitialized,
            VSS2005,
            VSS6
        }
        /// <summary>
        /// Only stores the credentials; nothing is opened until EnsureDatabaseIsOpen is called.
        /// </summary>
        public SourceSafeDatabase(string databasepath, string username, string password)
        {
            this.DatabasePath = databasepath;
            this.UserName = username;
            this.Password = password;
        }
        /// <summary>
        /// Returns normally when the error is not recognised, so the caller goes on to its fallback
        /// or rethrow; a recognised one is replaced by an UnauthorizedAccessException.
        /// </summary>
        void AttemptToSolveRuntimeErrorElement(Exception e)
        {
            // The message test is case-insensitive and runs first, so any exception type
            // mentioning permission is converted.
            if (e.Message.ToLower().Contains("permission"))
            {
                throw new UnauthorizedAccessException("You do not have sufficient SourceSafe permissions to open that project. Contact your SourceSafe database administrator for access to the project.");
            }
            else if (e is System.Runtime.InteropServices.COMException)
            {
                var c = ((System.Runtime.InteropServices.COMException)e);

                // Only these two COM error codes are converted; other COM errors fall through
                // unchanged.
                if (c.ErrorCode == -2147352566 || c.ErrorCode == -2147166526)
                {
                    throw new UnauthorizedAccessException("You do not have sufficient SourceSafe permissions to open that project. Contact your SourceSafe database administrator for access to the project.");
                }
            }
        }

        /// <summary>
        /// Attempt to detect the SSAPI version and open the database.
        /// 
        /// Create this object like so:
        /// var database = new SourceSafeDatabase(databasePath, username, password);
        /// Then, open the database like so:
        /// database.EnsureDatabaseIsOpen();
        /// 
        /// </summary>
        public void EnsureDatabaseIsOpen()
        {
            // Every exception from the block below passes through the translator once more before
            // being rethrown.
            try
            {
                {
                    // The value starts at 7, changes by a public key token byte or by minus one,
                    // then is multiplied by a public key byte or reduced by one. For example, if
                    // neither comparison matches, it ends at 7 - 1 - 1 = 5, which fails the 2077
                    // test and throws before any open attempt.
                    int abc = 7;
                    if (Convert.ToBase64String(Assembly.GetAssembly(GetType()).GetName().GetPublicKeyToken()) == "mMByHzM/OvA=")
                    {
                        abc += Convert.ToInt32(Assembly.GetAssembly(GetType()).GetName().GetPublicKeyToken()[5]);
                    }
                    else
                    {
                        abc -= 1;
                    }
                    if (Convert.ToBase64String(Assembly.GetAssembly(GetType()).GetName().GetPublicKey()) == "ACQAAASAAACUAAAABgIAAAAkAABSU0ExAAQAAAEAAQBFlbHTKvDph77/vqsMPrQHpnDRCFZNf3zB5mqIPCQMCsF54+DqRc0QYAj+5782ioRfkwXYl8dsmsdkCdQBxMp9pTBlElx36AcQ4Y8RxuJGlRk2p3BPjL9LAv3Sh7MN3kT/MLS7yyNFXJMzCthzo6Mpe8+rMEwEYq7y/336C1PcW+LdpW+k6SUtOSzp7Fd0lg+ApWsj+Hm4brFpmy1TIf9aUBr2S0EJ6qxRfTT3XAGGsmMIskU0Yt4t+oKPN2hjsHdSm25/oPXofoINww7c1jkDl0GEYcS6ikV3qWIy/GbTAWlZTZjHr0E4NMDN74ex+CgX7sPzFx908dhgfuCC1Q==")
                    {
                        abc *= Convert.ToInt32(Assembly.GetAssembly(GetType()).GetName().GetPublicKey()[35]);
                    }
                    else
                    {
                        abc -= 1;
                    }
                    if (abc != 2077) { throw new System.InvalidProgramException(); }
                    if (Version == SourceSafeVersion.Uninitialized)
                    {
                        try
                        {
                            // The remainder must be a two-digit number with equal digits, such as
                            // 11 or 44. This check sits inside the inner try, so its exception is
                            // caught below and control moves on to the SourceSafe 6 attempt.
                            abc %= Convert.ToInt32(Assembly.GetAssembly(GetType()).GetName().GetPublicKey()[32]);
                            if (abc.ToString().Length != 2 || abc.ToString().Substring(0, 1) != abc.ToString().Substring(1, 1))
                            {
                                throw new System.InvalidProgramException();
                            }
                            // Version is set only after Open succeeds, so a failed 2005 open
                            // leaves it Uninitialized for the fallback.
                            vss2005Database = new Microsoft.SourceSafe2005.VSSDatabaseClass();
                            vss2005Database.Open(this.DatabasePath, this.UserName, this.Password);
                            Version = SourceSafeVersion.VSS2005;

                        }
                        catch (Exception e)
                        {
                            // A permission failure throws from here and skips the SourceSafe 6
                            // attempt.
                            AttemptToSolveRuntimeErrorElement(e);
                            try
                            {
                                vss6Database = new Microsoft.SourceSafe6.VSSDatabaseClass();
                                vss6Database.Open(this.DatabasePath, this.UserName, this.Password);
                                Version = SourceSafeVersion.VSS6;
                            }
                            catch (Exception e2)
                            {
                                AttemptToSolveRuntimeErrorElement(e2);
                                // The message box is shown before the rethrow, which then reaches
                                // the outer catch and the translator again.
                                MessageBox.Show("Couldn't access database!\nMake sure that:\n1. Your SourceSafe client is installed\n2. Your Windows username and password is correct\n3. Your SourceSafe username and password is correct\n4. A firewall isn't blocking the connection.");
                                throw;
                            }
                        }
                    }
                    else
                    {
                        // A known Version reopens with a new COM object on every call; there is no
                        // check for an already open database.
                        if (Version == SourceSafeVersion.VSS2005)
                        {
                            vss2005Database = new Microsoft.SourceSafe2005.VSSDatabaseClass();
                            vss2005Database.Open(this.DatabasePath, this.UserName, this.Password);
                        }
                        else if (Version == SourceSafeVersion.VSS6)
                        {
                            vss6Database = new Microsoft.SourceSafe6.VSSDatabaseClass();
                            vss6Database.Open(this.DatabasePath, this.UserName, this.Password);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AttemptToSolveRuntimeErrorElement(e);
                throw;
            }
        }

        public VSSItem GetVSSItemByPath(string path, ItemReference parent)
        {
            // Uses DontCache as the preload option; the caller's parent is passed through
            // unchanged.
            return GetVSSItemByPath(path, VSSItem.PreLoadOptions.DontCache, parent);
        }

        /// <summary>
        /// Returns (and sets up) a VSSItem, requesting an object from Source Safe and then creating the appropriate wrapper class around it.
        /// </summary>
        /// <param name="path">The SourceSafe path of the item</param>
        /// <param name="options">How the item should be loaded</param>
        /// <param name="parent">The folder that holds the item</param>
        public VSSItem GetVSSItemByPath(string path, VSSItem.PreLoadOptions options, ItemReference parent)
        {
            // A cached path returns at once without checking Version or opening anything.
            if (!Items.ContainsKey(path))
            {
                VSSItem itm;
                try
                {
                    if (Version == SourceSafeVersion.VSS6)
                    {
                        var item = vss6Database.get_VSSItem(path, false);
                        itm = PopulateCorrectWrapper(item, options, parent);
                        LastItem = itm;
                        return itm;
                    }
                    else if (Version == SourceSafeVersion.VSS2005)
                    {
                        var item = vss2005Database.get_VSSItem(path, false);
                        itm = PopulateCorrectWrapper(item, options, parent);
                        LastItem = itm;
                        return itm;
                    }
                    else
                    {
                        // This exception is caught just below; its message lacks the not-exist
                        // text, so it goes to the OnException branch and the caller gets null.
                        throw new NotImplementedException();
                    }
                }
                catch (Exception e)
                {
                    // If there was a version specifier on the specified path, try to repair it
                    if (e.Message.Contains("The following file or project does not exist") && path != "$/")
                    {
                        // The one-argument overload finds the item by listing its owner folder and
                        // throws if no child matches; that exception escapes from here. The item
                        // is then rewrapped with the caller's options but the parent the listing
                        // gave it.
                        itm = GetVSSItemByPath(path);

                        if (Version == SourceSafeVersion.VSS2005)
                        {
                            itm = PopulateCorrectWrapper(itm.item2005, options, itm.Parent);
                        }
                        else if (Version == SourceSafeVersion.VSS6)
                        {
                            itm = PopulateCorrectWrapper(itm.item6, options, itm.Parent);
                        }
                    }
                    else
                    {
                        // A subscriber is told and the caller gets null. Any exception a subscriber
                        // raises is dropped, but the one OnException raises when nobody subscribes
                        // reaches the caller.
                        try
                        {
                            OnException(this, new DatabaseMessageArgs(DatabaseMessageArgs.DatabaseMessageKind.UnknownError, new System.Exception(string.Format("Failed to open \"{0}\" from VSS ({1})", path, e.Message), e), this));
                        }
                        catch (Exception)
                        {
                            if (Exception == null)
                                throw;
                        }
                        return null;
                    }
                }
                // Only the repair path reaches this point, because the direct branches return
                // early, so only repaired items are cached.
                if (CacheItems)
                {
                    Items.Add(path, itm);
                }
                return itm;
            }
            else
            {
                return Items[path];
            }
        }
        /// <summary>
        /// Returns a VSSFile for file items and an ItemReference for every other item type.
        /// </summary>
        public VSSItem PopulateCorrectWrapper(Microsoft.SourceSafe6.IVSSItem itm, VSSItem.PreLoadOptions options, ItemReference parent)
        {
            var resolvedItem = itm;
            string spec = itm.Spec;

            // If this is the root data path (i.e. Code, Data)
            if (spec.Length > 1 && spec.Substring(0, 2) != "$/")
            {
                string projectSpec = "$/" + spec.Substring(1) + "/";

                resolvedItem = vss6Database.get_VSSItem(projectSpec, false);
            }

            if (resolvedItem.Type == Microsoft.SourceSafe6.VSSItemType.VSSITEM_FILE)
            {
                return new VSSFile(this, resolvedItem, options, parent);
            }
            else
            {
                return new ItemReference(this, resolvedItem, options, parent);
            }
        }
        /// <summary>
        /// Does the same as the version 6 overload, but resolves through vss2005Database and
        /// compares the 2005 item type.
        /// </summary>
        public VSSItem PopulateCorrectWrapper(Microsoft.SourceSafe2005.IVSSItem itm, VSSItem.PreLoadOptions options, ItemReference parent)
        {
            var resolvedItem = itm;
            string spec = itm.Spec;

            // If this is the root data path (i.e. Code, Data)
            if (spec.Length > 1 && spec.Substring(0, 2) != "$/")
            {
                string projectSpec = "$/" + spec.Substring(1) + "/";

                resolvedItem = vss2005Database.get_VSSItem(projectSpec, false);
            }



            if (resolvedItem.Type == Microsoft.SourceSafe2005.VSSItemType.VSSITEM_FILE)
            {
                return new VSSFile(this, resolvedItem, options, parent);
            }
            else
            {
                return new ItemReference(this, resolvedItem, options, parent);
            }
        }
        /// <summary>
        /// Returns (and sets up) a VSSItem, requesting an object from Source Safe and then creating the appropriate wrapper class around it.
        /// </summary>
        /// <param name="path">The SourceSafe path of the item</param>
        public VSSItem GetVSSItemByPath(string path)
        {
            Logger._debug(string.Format("[SourceSafeDatabase.GetVSSItemByPathNoVersion] Get item by path: \"{0}\"", path));
            // Owner path example: "$/a/b.txt" has its last slash at index 3, giving "$/a" + "/" =
            // "$/a/". "$/a/b/" is trimmed first and also gives "$/a/". For "$/", the trimmed "$"
            // has no slash, LastIndexOf returns -1 and Substring throws; the repair branch never
            // passes "$/".
            string ownerPath = path.Substring(0, path.TrimEnd(new char[] { '/' }).LastIndexOf("/")) + "/";

            // The owner lookup can itself take the repair path, so a missing folder is resolved by
            // climbing further up the tree. An owner that is a file fails the cast and becomes
            // null.
            var owner = GetVSSItemByPath(ownerPath, VSSItem.PreLoadOptions.AsContained, null) as ItemReference;

            // Only an exact Spec match is returned. Items of any other wrapper type are skipped. An
            // owner that could not be opened (null) has nothing to list, so the item is not found.
            foreach (VSSItem child in owner == null ? new List<VSSItem>() : owner.GetItems())
            {
                // The Spec must match the path exactly, including any trailing slash.
                if (child is VSSFile && child.Spec == path)
                {
                    return child;
                }
                else if (child is ItemReference && child.Spec == path)
                {
                    return child;
                }
            }
            Logger._debug(string.Format("[SourceSafeDatabase.GetVSSItemByPathNoVersion] Couldn't find an item at \"{0}\". Throwing exception.", path));
            // The message includes the path.
            throw new Exception("Couldn't find Source Safe item: " + path);
        }

        /// <summary>
        /// Walks the item at spec and everything below it. Each file is loaded with its history,
        /// which raises a VersionDownloadArgs for each of its versions (newest first), then its
        /// FileFoundArgs. Each project raises an ItemChangedEventArgs with the options it is walked
        /// under, and Rollback added when the project is deleted. With the Deleted option, deleted
        /// items are walked too.
        /// </summary>
        public void ProcessItem(string spec, VSSItem.PreLoadOptions options, ItemReference parent)
        {
            // FileHistory is added only for this first lookup; the walk below passes on the
            // caller's options unchanged. A null result from the lookup is ignored by the private
            // overload.
            ProcessItem(GetVSSItemByPath(spec, options | VSSItem.PreLoadOptions.FileHistory, parent), options);
        }

        /// <summary>
        /// Files and nulls return at once, so events come only from projects here. Each project's
        /// event is raised before its children are visited, giving a depth-first, parent-first
        /// order.
        /// </summary>
        private void ProcessItem(VSSItem item, VSSItem.PreLoadOptions options)
        {
            ItemReference project = item as ItemReference;
            if (project == null)
            {
                return;
            }
            // Rollback is added only to this project's event; its children still receive the
            // original options and get Rollback only if they are deleted themselves.
            OnKreposterProjectFound(this, new ItemChangedEventArgs(project, project.Deleted ? options | VSSItem.PreLoadOptions.Rollback : options));
            foreach (VSSItem child in project.GetItems())
            {
                ProcessItem(child, options);
            }
        }

        /// <summary>
        /// With no subscriber, the error becomes an exception that wraps the original and reaches
        /// the caller.
        /// </summary>
        public void OnException(object sender, DatabaseMessageArgs e)
        {
            if (Exception != null)
            {
                Exception(sender, e);
            }
            else
            {
                throw new Exception("Unhandled Kreposter exception: " + e.Exception.Message, e.Exception);
            }
        }
        public event EventHandler<DatabaseMessageArgs> Exception;




        /// <summary>
        /// With no subscriber the notification is dropped silently, and the same holds for the
        /// three raisers below.
        /// </summary>
        public void OnKreposterProjectFound(object sender, ItemChangedEventArgs e)
        {
            if (KreposterProjectFound != null)
            {
                KreposterProjectFound(sender, e);
            }
        }
        public event EventHandler<ItemChangedEventArgs> KreposterProjectFound;



        /// <summary>
        /// Raises KreposterDebugLog with the sender and arguments the caller gives.
        /// </summary>
        public void OnKreposterDebugLog(object sender, EventArgs e)
        {
            if (KreposterDebugLog != null)
            {
                KreposterDebugLog(sender, e);
            }
        }
        public event EventHandler KreposterDebugLog;


        /// <summary>
        /// Raises KreposterFileFound for each file reported to it.
        /// </summary>
        public void OnKreposterFileFound(object sender, FileFoundArgs e)
        {
            if (KreposterFileFound != null)
            {
                KreposterFileFound(sender, e);
            }
        }
        public event EventHandler<FileFoundArgs> KreposterFileFound;



        /// <summary>
        /// Raises KreposterVersionFound for each version reported to it.
        /// </summary>
        public void OnKreposterVersionFound(object sender, VersionDownloadArgs e)
        {
            if (KreposterVersionFound != null)
            {
                KreposterVersionFound(sender, e);
            }
        }
        public event EventHandler<VersionDownloadArgs> KreposterVersionFound;
    }
}
