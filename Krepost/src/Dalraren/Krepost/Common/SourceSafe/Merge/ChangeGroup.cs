using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
	public class ChangeGroup
	{
        /// <summary>
		/// Date/time of the last change added to this group
		/// </summary>
		[XmlAttribute]
		public DateTime MaxDateTime;

		[XmlIgnore]
		public int closedOrder = 0;

		public List<SingleChange> individualChangeSets = new List<SingleChange>();

		public ChangeGroup()
		{ }

		public void Add(SingleChange changeset)
		{
			individualChangeSets.Add(changeset);
			// This takes the time of the last change added, not the largest, so changes must be
			// added in time order.
			MaxDateTime = changeset.DateTime;
		}


	}
}
