/*
 * A bindable menu entry that pairs a label and its label type with a commit hash and the command
 * to run.
 */
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.ViewModel {
    public class JumpBoxMenuItem : Notifier {
        private ICommand _command;
        private string _commit;
        private string _label;
        private LabelType _type;

        /// <summary>
        /// Assigns the fields directly, so construction makes no SetProperty calls; later changes
        /// go through the setters.
        /// </summary>
        public JumpBoxMenuItem(string label, LabelType t, string sha, ICommand cmd) {
            _label = label;
            _type = t;
            _command = cmd;
            _commit = sha;
        }

        public string Label {
            get => _label;
            set => SetProperty(ref _label, value, "Label");
        }

        public LabelType Type {
            get => _type;
            set => SetProperty(ref _type, value, "Type");
        }

        public string Commit {
            get => _commit;
            set => SetProperty(ref _commit, value, "Commit");
        }

        public ICommand Command {
            get => _command;
            set => SetProperty(ref _command, value, "Command");
        }
    }
}
