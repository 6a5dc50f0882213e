using System.Xml.Serialization;
using System.Collections.Generic;
using Dalraren.Krepost.Common.SourceSafe;
using System;

namespace Dalraren.Krepost.Common
{
    /// <summary>
    /// Each constructed instance takes the next revision number from a counter shared by the whole
    /// process.
    /// </summary>
    public class Changeset
    {
        /// <summary>
        /// Unique Changeset ID
        /// </summary>
        [XmlAttribute]
        public Guid ID;

        /// <summary>
        /// The local revision number
        /// </summary>
        [XmlAttribute]
        public int RevisionNumber;

        [XmlAttribute]
        public string Username;
        [XmlAttribute]
        public DateTime DateTime;
        /// <summary>
        /// The maximum date+time of a change within this changeset
        /// </summary>
        private DateTime MaxDateTime;
        /// <summary>
        /// This is simply so we can flag this set as a label so it is recognised as one to merge with other stuff
        /// </summary>
        public bool IsLabel;
        public string Comment;

        /// <summary>
        /// List of files inside this changeset
        /// </summary>
        public List<ChangesetFileInfo> Files;
        /// <summary>
        /// This is so we can generate each changeset with succesive numbers
        /// </summary>
        private static int _sharedCounter;

        /// <summary>
        /// Leaves ID empty, Files null and RevisionNumber 0, and draws no number from the counter.
        /// </summary>
        private Changeset()
        {

        }

        public Changeset(string Username, DateTime dateTime)
        {
            this.ID = Guid.NewGuid();
            this.Files = new List<ChangesetFileInfo>();
            // Numbers start at 0 and follow construction order. The counter is not stored, and the
            // parameterless constructor never advances it.
            this.RevisionNumber = _sharedCounter++;

            this.Username = Username;
            this.DateTime = dateTime;
            // The maximum starts at the changeset's own time.
            this.MaxDateTime = dateTime;
        }

        /// <summary>
        /// Reads the whole file as text and parses it as JSON, not XML. A missing file throws
        /// before any parsing. The reader is disposed before the list is returned.
        /// </summary>
        public static List<Changeset> ReadFromFile(string filename)
        {
            using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
            {
                string fileContents = sr.ReadToEnd();

                List<Changeset> changesets = JsonHelper.ReadObject<List<Changeset>>(fileContents);

                return changesets;
            }
        }
    }

    /// <summary>
    /// Contains information about specific versions of a file in a Changeset
    /// </summary>
    [Serializable]
    public class ChangesetFileInfo
    {
        /// <summary>
        /// An instance built through the protected constructor reports an empty spec, not null, and
        /// version 0.
        /// </summary>
        private string vssFileSpec = string.Empty;
        private int vssVersionNumber;
        /// <summary>
        /// Path to file on local (client) disk
        /// </summary>
        public string FilePath;


        protected ChangesetFileInfo() { }

        public ChangesetFileInfo(string FilePath, string vssFileSpec, int vssVersionNumber)
        {
            this.FilePath = FilePath;

            this.VssFileSpec = vssFileSpec;
            this.VssVersionNumber = vssVersionNumber;
        }

        /// <summary>
        /// Spec for file in VSS
        /// </summary>
        [XmlAttribute]
        public string VssFileSpec
        {
            get { return this.vssFileSpec; }
            set { this.vssFileSpec = value; }
        }

        /// <summary>
        /// Version number in VSS of this file.
        /// </summary>
        [XmlAttribute]
        public int VssVersionNumber
        {
            get { return this.vssVersionNumber; }
            set { this.vssVersionNumber = value; }
        }
    }


}
