/*
 * Describes one choice in a file list UI as an index, a type, a label and an icon, all set once in
 * the constructor. Two options count as equal when their Index values match.
 */
using System;

namespace SourceTree.View.FileLists
{
	public class FileListUiOption
	{
		public FileListUiOption(int index, Type type, string label, string icon)
		{
			Index = index;
			Type = type;
			Label = label;
			Icon = icon;
		}

		public int Index { get; private set; }

		public Type Type { get; private set; }

		public string Label { get; private set; }

		public string Icon { get; private set; }

		public override bool Equals(object obj)
		{
			if (!(obj is FileListUiOption))
				return false;

			var option = (FileListUiOption)obj;
			return Index.Equals(option.Index);
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			// The four values are joined with no separators: Index 2, a type, label "Tree" and
			// icon "T" give "2", then the type's full name, then "TreeT".
			return Index.ToString() + Type + Label + Icon;
		}
	}
}
