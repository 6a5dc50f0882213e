using System.Linq;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
	/// <summary>
	/// This class is created from a committable change, from the changeset data structures created when checking out from VSS.
	/// </summary>
	public class ChangeSet
	{
		/// <summary>
		/// The data of a single "changeset" as defined in VSS.
		/// </summary>
		public ChangeSet(DateTime DateTime,
		                 string   Username,
		                 string   Comment,
		                 string   Label,
		                 string   LabelComment,
		                 string   Type)
		{
			// Values are stored unchecked. Type is expected to be "File" or "Folder".
			this.DateTime = DateTime;
			this.Username = Username;
			this.Comment = Comment;
			this.Label = Label;
			this.LabelComment = LabelComment;
			this.Type = Type;
		}

		/// <summary>
		/// This is a list of all the files in the changeset, with paths in both the repository (in VSS) and locally
		/// </summary>
		public List<ChangeFile> changeFiles = new List<ChangeFile>();

		[XmlAttribute]
		/// <summary>
		/// Date/Time that this changeset was checked in
		/// </summary>
		public DateTime DateTime;
		[XmlAttribute]
		/// <summary>
		/// The VSS Username
		/// </summary>
		public string Username;

		[XmlAttribute]
		/// <summary>
		/// File comment
		/// </summary>
		public string Comment;

		[XmlAttribute]
		/// <summary>
		/// Label comment
		/// </summary>
		public string LabelComment;

		[XmlAttribute]
		/// <summary>
		/// Label
		/// </summary>
		public string Label;

		[XmlAttribute]
		/// <summary>
		/// Type of commitable changes (Folder/File)
		/// </summary>
		public String Type; //(File|Folder)

        public string Description {
            get {
                // With Username "build" and three files this gives "<formatted date>-build-3
                // files". It throws if changeFiles has been set to null.
                return string.Format("{0}-{1}-{2} files", ChangeMerger.FormatDate(DateTime), Username, changeFiles.Count);
            }
        }

        /// <summary>
        /// The field initializer still gives this instance an empty changeFiles list.
        /// </summary>
        private ChangeSet()
        {

        }

	}
}
