/*
 * Tree node for a file-status view with a three-state checkbox that stays consistent in both
 * directions. Setting a node's Checked pushes the value down to every child and makes the parent
 * recompute its state from its children. The attached FileStatusRecord's Checked flag follows the
 * node's state. Attaching a record to a leaf, or setting a parent, makes that parent recompute.
 * While a node propagates, _suppressCheckStateChange makes it ignore calls that come back up from
 * its children.
 */
using System.Xml.Serialization;

namespace SourceTree.Model
{
	public class FileStatusViewNode : TreeViewNode
	{
		private bool _suppressCheckStateChange = false;
		private string _path;

		public string Path
		{
			get => _path;
			set => SetProperty(ref _path, value);
		}

		private FileStatusViewNode.CheckState _checked;
		public FileStatusViewNode.CheckState Checked
		{
			get => _checked;
			set
			{
				// Writes that arrive while this node is propagating are dropped.
				if (_suppressCheckStateChange)
					return;

				// Treats an incoming Mixed as a click: Off or Mixed becomes On, and On becomes
				// Off.
				if (value == FileStatusViewNode.CheckState.Mixed)
				{
					value = _checked == FileStatusViewNode.CheckState.Off || _checked == FileStatusViewNode.CheckState.Mixed
						? FileStatusViewNode.CheckState.On
						: FileStatusViewNode.CheckState.Off;

					//Otherwise if we're mixed, set to "on"
					SetProperty(ref _checked, FileStatusViewNode.CheckState.On);
				}

				// Raises change notification whenever the stored state changes.
				SetProperty(ref _checked, value);

				_suppressCheckStateChange = true;

				if (FileRecord != null)
					FileRecord.Checked = value == FileStatusViewNode.CheckState.On;
				UpdateChecked();

				_suppressCheckStateChange = false;
			}
		}

		private FileStatusRecord _fileRecord;
		public FileStatusRecord FileRecord
		{
			get => _fileRecord;
			set
			{
				SetProperty(ref _fileRecord, value);
				// Only leaves take their state from the record; inner nodes derive theirs from
				// their children.
				if (_fileRecord != null && IsLeaf)
				{
					Checked = _fileRecord.Checked ? FileStatusViewNode.CheckState.On : FileStatusViewNode.CheckState.Off;
					((FileStatusViewNode)Parent)?.CheckChildStates();
				}
			}
		}

		[XmlIgnore]
		public new TreeViewNode Parent
		{
			get => _parent;
			set
			{
				SetProperty(ref _parent, value);
				((FileStatusViewNode)_parent)?.CheckChildStates();
			}
		}
		/// <summary>
		/// For example, children On, On, Off: the first sets On, the second matches, the third
		/// differs, so the result is Mixed and the loop stops. With no children the result is Off.
		/// </summary>
		public void CheckChildStates()
		{
			if (_suppressCheckStateChange)
				return;

			bool firstChild = true;
			FileStatusViewNode.CheckState checkState = FileStatusViewNode.CheckState.Off;
			foreach (var item in Children)
			{
				var node = (FileStatusViewNode)item;
				var itemCheckState = node.Checked;


				if (firstChild || itemCheckState == FileStatusViewNode.CheckState.Mixed)
					checkState = itemCheckState;
				else if (checkState != itemCheckState)
					checkState = FileStatusViewNode.CheckState.Mixed;

				if (checkState == FileStatusViewNode.CheckState.Mixed)
					break;

				firstChild = false;
			}

			if (Checked != checkState)
			{
				// Writes the field rather than Checked, so the children are not overwritten, then
				// carries the change up to the parent.
				SetProperty(ref _checked, checkState, nameof(Checked));
				if (FileRecord != null)
					FileRecord.Checked = checkState == FileStatusViewNode.CheckState.On;
				((FileStatusViewNode)Parent)?.CheckChildStates();
			}
		}

		/// <summary>
		/// Child setters call back into this node's CheckChildStates, which returns early because
		/// this node is still suppressed.
		/// </summary>
		private void UpdateChecked()
		{
			((FileStatusViewNode)Parent)?.CheckChildStates();
			if (!IsLeaf)
			{
				foreach (var item in Children)
				{
					var node = (FileStatusViewNode)item;
					node.Checked = Checked;
				}
			}
		}

		private FileStatus _status;
		public FileStatus Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}


		public enum CheckState
		{
			On,
			Off,
			Mixed
		}

		/// <summary>
		/// Reads straight from FileRecord.
		/// </summary>
		public bool CheckboxEnabled => FileRecord.CheckboxEnabled;
	}
}
