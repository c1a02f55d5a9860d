namespace System.Preferences
{
    /// <summary>
    /// The preferences window's tabs, by index, for IPreferencesManager.OpenPreference.
    /// </summary>
    public static class Preference
    {
        public const int General = 0;
        public const int Accounts = 1;
        public const int CustomActions = 2;
        public const int Diff = 3;
        public const int Git = 4;
        public const int Hg = 5;
        public const int Network = 6;
        public const int Updates = 7;
    }
}
