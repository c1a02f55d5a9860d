namespace SourceTree.Utils
{
    /// <summary>
    /// A value that may be absent: Some holds one, None holds nothing.
    /// </summary>
    public struct Option<T>
    {
        private Option(T value)
        {
            Value = value;
            IsSome = true;
        }

        public bool IsSome { get; }

        public bool IsNone => !IsSome;

        public T Value { get; }

        public static Option<T> Some(T value) => new Option<T>(value);

        public static Option<T> None() => default(Option<T>);
    }
}
