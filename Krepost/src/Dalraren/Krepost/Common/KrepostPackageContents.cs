using System.Xml.Serialization;
using System.Collections.Generic;
using Dalraren.Krepost.Common.SourceSafe.Merge;
using Dalraren.Krepost.Common.SourceSafe;

namespace Dalraren.Krepost.Common
{
	public class KrepostPackageContents
	{
		[XmlAttribute]

		public System.DateTime StartTime = System.DateTime.MinValue;
		[XmlAttribute]
		public System.DateTime FinishTime;
		
		public List<string> Warnings = new List<string>();
		public List<string> Errors = new List<string>();

		public List<string> ProcessedFolders = new List<string>();

		public class Package
		{
			[XmlAttribute]
			public string ZipFileName;

			public List<VSSFile> FilesInPackage = new List<VSSFile>();

			private Package()
			{
				
			}

			public Package(string ZipFileName,List<VSSFile> filesInPackage)
			{
				this.ZipFileName = ZipFileName;
				this.FilesInPackage = filesInPackage;
			}
		}

		public List<Package> packages = new List<Package>();

		public List<VSSLabel> Labels = new List<VSSLabel>();


		public KrepostPackageContents(System.DateTime StartTime,
									  List<string> warnings,
									  List<string> errors,
									  List<string> processedFolders,
									  string ZipFileName,
									  List<VSSFile> filesInPackage,
									  List<VSSLabel> Labels)
		{
			this.StartTime = StartTime;
			this.FinishTime = System.DateTime.Now;
			this.Warnings = warnings;
			this.Errors = errors;

			this.ProcessedFolders = processedFolders;

			Package package = new Package(ZipFileName,filesInPackage);

			packages.Add(package);

			this.Labels = Labels;
		}

		public KrepostPackageContents()
		{
			this.StartTime = System.DateTime.Now;
		}


        /// <summary>
		/// Read Package Xml File
		/// </summary>
		/// <param name="xmlContents">Serialized package contents</param>
		/// <returns>Contents of Serialized XML file</returns>
		public static KrepostPackageContents FromXml(string xmlContents)
		{
		    KrepostPackageContents contents = JsonHelper.ReadObject<KrepostPackageContents>(xmlContents);
			return contents;
        }

        public void ReadChanges(List<SingleChange> target, bool ImportLabels)
        {
			foreach (VSSFile file in packages[0].FilesInPackage)
			{
				file.Package = packages[0];

				// For each file, go through and add all of its versions as individual changeset targets
				if (file.Versions != null)
				{
					// We need to set the VSSItem here instead of later, so that we can process in any order
					foreach (VSSVersion version in file.Versions)
					{
						version.VSSItem = file;

						target.Add(new IndividualChangeSetVersion(version));
					}
				}

				// Do the same for File Labels
				if (ImportLabels && file.fileLabels != null)
				{
					foreach (VSSLabel label in file.fileLabels)
					{
						target.Add(new IndividualChangeSetLabel(label));
					}
				}

				if (ImportLabels && file.folderLabels != null)
				{
					foreach (VSSLabel label in file.folderLabels)
					{
						target.Add(new IndividualChangeSetLabel(label));
					}
				}
			}

			// Do the same for Labels
			if (ImportLabels && this.Labels != null )
				foreach (VSSLabel label in this.Labels)
				{
					target.Add(new IndividualChangeSetLabel(label));
				}

		}
	}
}
