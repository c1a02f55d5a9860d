/*
 * Read-only texts for the preferences update section, plus commands for opening release notes and
 * starting an update.
 */
using System.Reactive;
using ReactiveUI;

namespace SourceTree.Preferences
{
    public interface IPreferencesUpdateService
    {
        string UpdateText { get; }
        string ProgressiveRolloutText { get; }
        string UpdateButtonText { get; }
        ReactiveCommand<object> ReleaseNotesCommand { get; }
        ReactiveCommand<Unit> UpdateCommand { get; }
    }
}
