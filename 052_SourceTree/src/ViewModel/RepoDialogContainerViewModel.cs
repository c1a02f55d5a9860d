using System;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Preferences;
using ReactiveUI;
using System.Reactive.Subjects;
using SourceTree.ViewModel.Repositories;
using System.Reactive.Linq;
using System.Windows;

namespace SourceTree.ViewModel {
    /// <summary>
    /// Holds the current stack of dialogs related to a repository
    /// </summary>
    public interface IRepoDialogContainer {
        /// <summary>
        /// Current Dialog or NULL
        /// </summary>
        AbstractDialogViewModel CurrentVM {
            // Null when no dialog is open for the repository.
            get;
        }

        /// <summary>
        /// Push a dialog onto the stack
        /// </summary>
        /// <param name="mdl"></param>
        void PushDialog(AbstractDialogViewModel mdl);

        /// <summary>
        /// Pop a dialog off the stack
        /// </summary>
        /// <returns>The popped dialog or NULL</returns>
        AbstractDialogViewModel PopDialog();

        /// <summary>
        /// Returns the first item on the stack, or NULL if empty
        /// </summary>
        /// <returns>The dialog at the top of the stack or NULL</returns>
        AbstractDialogViewModel PeekDialog();

        /// <summary>
        /// Test to see if a specific dialog is at the top of the stack
        /// </summary>
        /// <param name="mdl">The dialog to test</param>
        /// <returns>True if the dialog is at the top of the stack; False otherwise</returns>
        bool IsDialogTopOfTheStack(AbstractDialogViewModel mdl);
    }

    /// <summary>
    /// Tabs can be compared directly with a string through IEquatable&lt;string&gt;, and each tab
    /// must be disposed when it closes.
    /// </summary>
    public interface IBaseTabViewModel : IDisposable, IEquatable<string> {
        string TabTitle { get; set; }

        string RepositoryTooltip { get; set; }

        string TabIcon { get; }
    }
}
