/*
 * Wraps one SourceSafe file for either the VSS6 or the VSS2005 COM interface, recording its binary
 * flag, size and extension and announcing itself to the owning database once built. Its version
 * history is read from COM at most once, either during construction when the preload flags ask for
 * it or lazily on the first GetVersions call. While history is read, label entries are sorted into
 * file and folder label lists. Transient COM failures are retried with a growing pause before
 * being reported to the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe
{
  public class VSSFile : VSSItem
  {
    [XmlIgnore]
    public string Extension = string.Empty;
    [XmlIgnore]
    public bool Binary;
    [XmlIgnore]
    public long Size;
    /// <summary>
    /// With the default of 10, the pauses are 15, 30, ... 150 ms, about 825 ms in total before the
    /// failure is reported.
    /// </summary>
    public static int MAXRETRIES_GETVERSIONS = 10;
    /// <summary>
    /// Retry budget for reading a label's owning item; with 2 retries the pauses are 15 and 30 ms.
    /// </summary>
    public static int MAXRETRIES_PARSEACTION = 2;
    [XmlIgnore]
    public object Tag;
    /// <summary>
    /// Set after every history attempt, whether or not it succeeded, so GetVersions never reloads;
    /// without it a second load would append every version again to the same list.
    /// </summary>
    private bool historyLoaded;
    private VSSFile.VSSFileVersions versions;
    [XmlIgnore]
    public List<VSSLabel> fileLabels;
    [XmlIgnore]
    public List<VSSLabel> folderLabels;

    private VSSFile()
    {
      this.Versions = new VSSFile.VSSFileVersions();
      this.fileLabels = new List<VSSLabel>();
      this.folderLabels = new List<VSSLabel>();
    }

    public VSSFile(SourceSafeDatabase db, Microsoft.SourceSafe2005.IVSSItem item, VSSItem.PreLoadOptions preLoadOptions, ItemReference parent)
      : base(db, item, preLoadOptions, parent)
    {
      this.Versions = new VSSFile.VSSFileVersions();
      this.fileLabels = new List<VSSLabel>();
      this.folderLabels = new List<VSSLabel>();
      // A failure reading these properties is reported but does not stop construction, and
      // exceptions thrown by the handler itself are swallowed for the same reason.
      try
      {
        this.Binary = item.Binary;
        this.Size = item.Size;
      }
      catch (Exception ex)
      {
        try
        {
          this.db.OnException(this, new DatabaseMessageArgs(DatabaseMessageArgs.DatabaseMessageKind.ItemPropertiesFailed, ex, this));
        }
        catch (Exception)
        {
        }
      }
      // Extension is the text after the last occurrence of the decoded separator, lowercased; with
      // no occurrence it stays empty.
      if (this.Spec.LastIndexOf(StringDecoder.DecodeString(1907189919)) >= 0)
        this.Extension = this.Spec.Substring(this.Spec.LastIndexOf(StringDecoder.DecodeString(1907189919)) + 1).ToLower();
      if ((preLoadOptions & VSSItem.PreLoadOptions.FileHistory) == VSSItem.PreLoadOptions.FileHistory)
        this.LoadFileHistory(item);
      this.db.OnKreposterFileFound(this, new FileFoundArgs(this));
    }

    public VSSFile(SourceSafeDatabase db, Microsoft.SourceSafe6.IVSSItem item, VSSItem.PreLoadOptions preLoadOptions, ItemReference parent)
      : base(db, item, preLoadOptions, parent)
    {
      this.Versions = new VSSFile.VSSFileVersions();
      this.fileLabels = new List<VSSLabel>();
      this.folderLabels = new List<VSSLabel>();
      try
      {
        // The VSS6 path never reads a size, so Size stays -1 for these files.
        this.Size = -1L;
        this.Binary = item.Binary;
      }
      catch (Exception ex)
      {
        try
        {
          this.db.OnException(this, new DatabaseMessageArgs(DatabaseMessageArgs.DatabaseMessageKind.ItemPropertiesFailed, ex, this));
        }
        catch (Exception)
        {
        }
      }
      if (this.Spec.LastIndexOf(StringDecoder.DecodeString(1907189919)) >= 0)
        this.Extension = this.Spec.Substring(this.Spec.LastIndexOf(StringDecoder.DecodeString(1907189919)) + 1).ToLower();
      if ((preLoadOptions & VSSItem.PreLoadOptions.FileHistory) == VSSItem.PreLoadOptions.FileHistory)
        this.LoadFileHistory(item);
      this.db.OnKreposterFileFound(this, new FileFoundArgs(this));
    }

    /// <summary>
    /// Fetches the given version through the COM interface matching the database version and writes
    /// it to targetFile; for any other database version neither branch runs and no file is written.
    /// </summary>
    public void DownloadVersion(int Version, string targetFile)
    {
      try
      {
        if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
          this.item6.get_Version(Version).Get(ref targetFile, VSSVersion.GetFlags);
        else if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
          this.item2005.get_Version(Version).Get(ref targetFile, VSSVersion.GetFlags);
      }
      catch (Exception ex)
      {
        // Only an exception whose message equals one decoded text is handled: any existing target
        // is deleted and replaced by a text file holding a fixed decoded text, so a file exists at
        // targetFile afterwards. Every other exception is rethrown with its original stack trace.
        if (ex.Message == StringDecoder.DecodeString(1907189911))
        {
          Logger.Log(string.Format(StringDecoder.DecodeString(1907189880), this.Spec, Version));
          if (FileHelper.Exists(targetFile))
            FileHelper.Delete(targetFile);
          StreamWriter streamWriter = global::Alphaleonis.Win32.Filesystem.File.CreateText(targetFile);
          streamWriter.Write(StringDecoder.DecodeString(1907190193));
          streamWriter.Flush();
          streamWriter.Close();
        }
        else
          throw;
      }
    }

    public VSSFile.VSSFileVersions Versions
    {
      get
      {
        return this.versions;
      }
      // Linking the list to its owner lets VSSFileVersions.Add default each version's item to this
      // file; a null value is stored without linking.
      set
      {
        if (value != null)
          value.VSSFile = this;
        this.versions = value;
      }
    }

    /// <summary>
    /// Loads history on first use only; after a failed load this returns the empty list rather than
    /// retrying. Throws NotSupportedException when the database is neither version.
    /// </summary>
    public List<VSSVersion> GetVersions()
    {
      if (!this.historyLoaded)
      {
        if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
          this.LoadFileHistory(this.item6);
        else if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
          this.LoadFileHistory(this.item2005);
        else
          throw new NotSupportedException();
      }
      return this.versions;
    }

    private void LoadFileHistory(object item)
    {
      int retries = 0;
      Microsoft.SourceSafe6.IVSSVersions versions6;
      Microsoft.SourceSafe2005.IVSSVersions versions2005;
      // Only COM errors whose text contains a decoded marker are retried, pausing 15 ms times the
      // attempt number. Any other COM error, or running out of retries, reports GetVersionsFailed
      // and leaves the list empty. NotSupportedException is not a COMException, so it escapes the
      // loop.
      while (true)
      {
        versions6 = null;
        versions2005 = null;
        try
        {
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
          {
            versions6 = ((Microsoft.SourceSafe6.IVSSItem) item).get_Versions(0);
            break;
          }
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
          {
            versions2005 = ((Microsoft.SourceSafe2005.IVSSItem) item).get_Versions(0);
            break;
          }
          throw new NotSupportedException();
        }
        catch (COMException ex)
        {
          if (ex.ToString().ToLower().Contains(StringDecoder.DecodeString(1907190060)) && retries < VSSFile.MAXRETRIES_GETVERSIONS)
          {
            ++retries;
            Thread.Sleep(retries * 15);
          }
          else
          {
            try
            {
              this.db.OnException(this, new DatabaseMessageArgs(DatabaseMessageArgs.DatabaseMessageKind.GetVersionsFailed, ex, this));
            }
            catch (Exception)
            {
            }
            this.historyLoaded = true;
            return;
          }
        }
      }
      // Versions dated at or after this fixed cutoff are skipped entirely, including any labels
      // they carry.
      DateTime dateTime = new DateTime(2011, 1, 1);
      if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
      {
        foreach (Microsoft.SourceSafe6.VSSVersion ver in versions6)
        {
          if (((Microsoft.SourceSafe6.IVSSVersion) ver).Date >= dateTime)
            continue;
          // CheckIfLabel records each label in the label lists as a side effect; label versions
          // whose action starts with a decoded prefix are then left out of the history, while
          // other label versions are kept and flagged.
          bool isLabel = this.CheckIfLabel(ver, this.fileLabels, this.folderLabels);
          if (!isLabel || !ver.Action.StartsWith(StringDecoder.DecodeString(1907190028)))
          {
            this.versions.Add(new VSSVersion(this, (Microsoft.SourceSafe6.IVSSItem) item, ver, isLabel));
          }
        }
      }
      if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
      {
        foreach (Microsoft.SourceSafe2005.VSSVersion ver in versions2005)
        {
          if (((Microsoft.SourceSafe2005.IVSSVersion) ver).Date >= dateTime)
            continue;
          bool isLabel = this.CheckIfLabel(ver, this.fileLabels, this.folderLabels);
          if (!isLabel || !ver.Action.StartsWith(StringDecoder.DecodeString(1907190028)))
          {
            this.versions.Add(new VSSVersion(this, (Microsoft.SourceSafe2005.IVSSItem) item, ver, isLabel));
          }
        }
      }
      // All three lists are reversed together, so they keep the same ordering relative to the COM
      // enumeration.
      this.versions.Reverse();
      this.fileLabels.Reverse();
      this.folderLabels.Reverse();
      this.historyLoaded = true;
    }

    /// <summary>
    /// A version counts as a label when its Label or LabelComment is non-empty. The label goes to
    /// folderLabels under the owning item's spec when that item differs from this file, and
    /// otherwise to fileLabels under this file's spec. A label whose owning item cannot be read
    /// also lands in fileLabels.
    /// </summary>
    private bool CheckIfLabel(
      object comVersion,
      List<VSSLabel> fileLabels,
      List<VSSLabel> folderLabels)
    {
      bool isLabel = true;
      if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
        isLabel = !string.IsNullOrEmpty(((Microsoft.SourceSafe6.IVSSVersion) comVersion).Label) || !string.IsNullOrEmpty(((Microsoft.SourceSafe6.IVSSVersion) comVersion).LabelComment);
      if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
        isLabel = !string.IsNullOrEmpty(((Microsoft.SourceSafe2005.IVSSVersion) comVersion).Label) || !string.IsNullOrEmpty(((Microsoft.SourceSafe2005.IVSSVersion) comVersion).LabelComment);
      if (isLabel)
      {
        string inheritedLabel = this.CheckIfInheritedLabel(comVersion);
        if (inheritedLabel != string.Empty)
        {
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
            folderLabels.Add(new VSSLabel(inheritedLabel, (Microsoft.SourceSafe6.IVSSVersion) comVersion));
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
            folderLabels.Add(new VSSLabel(inheritedLabel, (Microsoft.SourceSafe2005.IVSSVersion) comVersion));
        }
        else
        {
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
            fileLabels.Add(new VSSLabel(this.Spec, (Microsoft.SourceSafe6.IVSSVersion) comVersion));
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
            fileLabels.Add(new VSSLabel(this.Spec, (Microsoft.SourceSafe2005.IVSSVersion) comVersion));
        }
      }
      return isLabel;
    }

    /// <summary>
    /// Returns the owning item's spec when it differs from this file's spec, and an empty string
    /// when it matches or cannot be read. Only COM errors containing a decoded marker are retried,
    /// up to MAXRETRIES_PARSEACTION times; other errors report GetLabelItemFailed.
    /// </summary>
    private string CheckIfInheritedLabel(object comVersion)
    {
      string labelItemSpec = string.Empty;
      int retries = 0;
      while (true)
      {
        try
        {
          if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
            labelItemSpec = ((Microsoft.SourceSafe6.IVSSVersion) comVersion).VSSItem.Spec;
          else if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
            labelItemSpec = ((Microsoft.SourceSafe2005.IVSSVersion) comVersion).VSSItem.Spec;
          else
            throw new NotSupportedException();
          if (labelItemSpec != this.Spec)
            return labelItemSpec;
          break;
        }
        catch (COMException ex)
        {
          if (ex.ToString().ToLower().Contains(StringDecoder.DecodeString(1907190045)) && retries < VSSFile.MAXRETRIES_PARSEACTION)
          {
            ++retries;
            Thread.Sleep(retries * 15);
          }
          else
          {
            try
            {
              this.db.OnException(this, new DatabaseMessageArgs(DatabaseMessageArgs.DatabaseMessageKind.GetLabelItemFailed, ex, this));
            }
            catch (Exception)
            {
            }
            break;
          }
        }
      }
      return string.Empty;
    }

    public class VSSFileVersions : List<VSSVersion>
    {
      [XmlIgnore]
      public VSSFile VSSFile;

      public VSSFileVersions()
      {
      }

      /// <summary>
      /// List&lt;T&gt;.Add is not virtual, so only calls made through a VSSFileVersions reference
      /// reach this method. When no owner has been linked, the version's item stays null.
      /// </summary>
      public void Add(VSSVersion version)
      {
        if (version.VSSItem == null)
          version.VSSItem = this.VSSFile;
        base.Add(version);
      }
    }
  }
}
