/*
 * Declares a four-value change kind and an experimental interface that runs a repository process
 * under summary text and returns a nullable bool.
 */
using System.Windows.Controls;

namespace SourceTree.Utils {
    public enum ChangeType {
        CHANGED,
        CREATED,
        DELETED,
        LOG
    }

    [Atlassian.Utilities.Attributes.ExperimentalApi]
    public interface IProcessUiManager {
        bool? RunProcess(Repositories.IRepoProcess process, string summaryText);
    }
}
