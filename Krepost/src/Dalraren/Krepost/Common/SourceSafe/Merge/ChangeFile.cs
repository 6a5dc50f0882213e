using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
	/// <summary>
	/// Represents a single file to be committed
	/// </summary>
	public class ChangeFile
	{

		/// <summary>
		/// The file (version) name as it is in the database
		/// </summary>
		[XmlAttribute]
		public string Spec;
		/// <summary>
		/// The filename of the zip that this was taken from
		/// </summary>
		[XmlAttribute]
		public string ZipFileName; // filename
		[XmlAttribute]
		/// <summary>
		/// The path in the zip that this can be retrieved at
		/// </summary>
		public string ZipFilePath; // path in zip of extracted file
		[XmlAttribute]
		/// <summary>
		/// The path (remote) in the local repository that this is to be stored at
		/// </summary>
		public string RepositoryFilePath; // final path in repository

		/// <summary>
		/// All four values are stored as given, with no checks, so any of them may be null.
		/// </summary>
		public ChangeFile(string Spec, string ZipFileName, string ZipFilePath,string RepositoryFilePath)
		{
			this.Spec = Spec;
			this.ZipFileName = ZipFileName;
			this.ZipFilePath = ZipFilePath;
			this.RepositoryFilePath = RepositoryFilePath;
		}

        /// <summary>
        /// Leaves all four fields null.
        /// </summary>
        private ChangeFile() { }
	}
}
