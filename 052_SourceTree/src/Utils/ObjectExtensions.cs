using System;

namespace SourceTree
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the value and hands the value back.
        /// </summary>
        public static T Apply<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
