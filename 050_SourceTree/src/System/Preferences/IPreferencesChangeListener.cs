/*
 * Single callback, PreferencesChanged, implemented by listeners such as IRepositoryMonitorManager.
 */
namespace System.Preferences
{
    public interface IPreferencesChangeListener
    {
        void PreferencesChanged();
    }
}
