/*
 * Contract for clearing, loading and saving the list of application paths the user picked.
 */
using System.Collections.Generic;

namespace SourceTree.Applications
{
    public interface IUserPickedAppsManager
    {
        void ClearUserPickedApps();

        List<string> LoadUserPickedApps();

        void SaveUserPickedApps(List<string> list);
    }
}
