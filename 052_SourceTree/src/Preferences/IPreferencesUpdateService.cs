/*
 * Describes where a preferences screen gets its update wording and button text, with reactive
 * commands to show release notes and to run an update.
 */
using ReactiveUI;
using System.Reactive;

namespace SourceTree.Preferences {
    public interface IPreferencesUpdateService {
        string UpdateText { get; }
        string ProgressiveRolloutText { get; }
        string UpdateButtonText { get; }
        ReactiveCommand<Unit, Unit> ReleaseNotesCommand { get; }
        ReactiveCommand<Unit, Unit> UpdateCommand { get; }
    }
}
