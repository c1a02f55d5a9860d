using System.Collections.Specialized;

namespace SourceTree.Utils
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Sets one variable of the environment a started process gets, replacing any earlier value.
        /// </summary>
        public static void SetEnvironmentVariable(string name, string value, StringDictionary environment)
        {
            environment[name] = value;
        }
    }
}
