/*
 * Keeps a list used as a stack of dialog view models, the last item being the top, and exposes
 * that top as CurrentVM while HasDialog tells whether any is open. Pushing points the dialog back
 * at this container and starts its initialisation; popping removes only the top.
 */
using System.Collections.Generic;
using ReactiveUI;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The stack of dialogs open on one repository; the top one is shown as CurrentVM.
    /// </summary>
    public class RepoDialogContainerViewModel : ReactiveObject, IRepoDialogContainer
    {
        private readonly List<AbstractDialogViewModel> _stack = new List<AbstractDialogViewModel>();

        public AbstractDialogViewModel CurrentVM => PeekDialog();

        public bool HasDialog => _stack.Count > 0;

        public void PushDialog(AbstractDialogViewModel mdl)
        {
            if (mdl == null)
                return;
            mdl.DialogContainer = this;
            // Removing first means a dialog already on the stack moves to the top instead of
            // appearing twice.
            _stack.Remove(mdl);
            _stack.Add(mdl);
            // CurrentVM and HasDialog are computed, so bindings learn of the change only through
            // these notifications, which are raised before InitAsync is called.
            RaiseStackChanged();
            mdl.InitAsync();
        }

        public AbstractDialogViewModel PopDialog()
        {
            // An empty stack gives null rather than throwing.
            if (_stack.Count == 0)
                return null;
            var top = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            RaiseStackChanged();
            return top;
        }

        public AbstractDialogViewModel PeekDialog() => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        /// <summary>
        /// A null argument gives false, and comparison is by reference, so an equal but different
        /// instance is not the top.
        /// </summary>
        public bool IsDialogTopOfTheStack(AbstractDialogViewModel mdl) => mdl != null && ReferenceEquals(PeekDialog(), mdl);

        private void RaiseStackChanged()
        {
            this.RaisePropertyChanged(nameof(CurrentVM));
            this.RaisePropertyChanged(nameof(HasDialog));
        }
    }
}
