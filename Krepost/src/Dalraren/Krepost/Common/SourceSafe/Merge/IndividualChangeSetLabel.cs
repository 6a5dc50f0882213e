/*
 * Wraps a VSSLabel as a SingleChange of kind Label, passing the label's username, date and spec to
 * the base, so ReadChanges can add labels to the same list as file versions; equality and hashing
 * combine the base fields with the label.
 */
using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
	public sealed class IndividualChangeSetLabel : SingleChange
	{
		public VSSLabel label;

        public IndividualChangeSetLabel(VSSLabel label)
            : base(label.Username, label.Date, label.Spec, SingleChange.ChangeKind.Label)
		{
			this.label = label;
		}

        private IndividualChangeSetLabel() { }

		public override string ToString()
		{
			return label.ToString();
		}

		/// <summary>
		/// DoEquals adds only the label comment to the base comparison, whereas Equals compares the
		/// whole VSSLabel.
		/// </summary>
		public override bool DoEquals(SingleChange other)
		{
			// Do base check first
			if (!base.DoEquals(other))
				return false;

			IndividualChangeSetLabel o = (IndividualChangeSetLabel)other;

			if (!this.label.Comment.Equals(o.label.Comment))
				return false;

			return true;
		}

		public override bool Equals(object obj)
		{
			// Do base check first
			if (!base.Equals(obj))
				return false;

			IndividualChangeSetLabel other = (IndividualChangeSetLabel)obj;

			if (!this.label.Equals(other.label))
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ this.label.GetHashCode();
		}
	}
}
