/*
 * Opens preferences for an owner of any type, optionally at a given tab index.
 */
namespace System.Preferences
{
    public interface IPreferencesManager
    {
        void OpenPreferences<T>(T owner);
        void OpenPreference<T>(T owner, int tabIndex);
    }
}
