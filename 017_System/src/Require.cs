using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

// ReSharper disable once CheckNamespace
namespace System
{
	/// <summary>
    /// Provides static methods to make assertions about method arguments.
    /// </summary>
    public static class Require 
    {
		/// <summary>
        /// Ensures that the provided reference argument was not null.
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentNullException"/>.</param>
        /// <exception cref="ArgumentNullException">The provided argument is null.</exception>
        [DebuggerStepThrough]
		public static void ArgumentNotNull<T>(Expression<Func<T>> expression, string message = null) where T : class
		{
			// Compiling the expression on every call is costly, but it is the only way to read the
			// value while keeping the tree available for the argument name.
			var value = expression.Compile()();
			if (value == null)
			{
				// The cast assumes the lambda body is a bare member access such as () => name; any
				// other body (a method call, a constant, a conversion) throws InvalidCastException
				// here instead of the intended ArgumentNullException.
				var memberExpression = (MemberExpression)expression.Body;
				throw new ArgumentNullException(memberExpression.Member.Name, message);
			}
		}

		/// <summary>
		/// Checks a class to see if any of its public properties are null.
		/// </summary>
		/// <param name="arguments">The object to check.</param>
		/// <param name="message">An optional message to include with any exception.</param>
		/// <exception cref="ArgumentNullException">If any of the object's public properties are null.</exception>
		[DebuggerStepThrough]
		public static void ArgumentsNotNull(object arguments, string message = null)
		{
			// Only public instance properties are inspected, and the object is expected to be
			// non-null; an anonymous object such as new { a, b } turns local names into property
			// names.
			var illegalNulls = arguments
				.GetType()
				.GetProperties()
				.ToDictionary(p => p.Name, p => p.GetValue(arguments, null))
				.Where(p => p.Value == null)
				.Select(p => p.Key)
				.ToArray();

			// An object with no public properties yields an empty array and passes without error.
			if (illegalNulls.Any())
			{
				// All null property names are reported together in one exception, e.g. "a, b" when
				// both a and b are null, so the caller sees every missing value at once.
				throw new ArgumentNullException(string.Join(", ", illegalNulls), message);
			}
		}

		/// <summary>
        /// Ensures that the value of the provided enumeration argument has been set to one of the
        /// defined values.
        /// </summary>
        /// <typeparam name="T">The enumeration type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentException"/>.</param>
        /// <exception cref="ArgumentException">The value has not been set to one of the defined values.</exception>
        [DebuggerStepThrough]
        public static void ArgumentIsDefined<T>(Expression<Func<T>> expression, string message = null)
        {
            var value = expression.Compile()();
            // Enum.IsDefined only matches declared values, so a combination of flags such as 1 | 2
            // fails unless that combination is itself declared as a member.
            if (!Enum.IsDefined(typeof(T), value))
            {
                var memberExpression = (MemberExpression)expression.Body;
                // The caller's message replaces the generated one entirely rather than being
                // appended to it.
                message = message == null
                    ? $"The value '{value}' is not a valid value for the enumeration '{typeof(T).FullName}'"
                    : message;
                throw new ArgumentException(message, memberExpression.Member.Name);
            }
        }

        /// <summary>
        /// Ensures that the string matches the specified pattern, and throws a <see cref="FormatException" />
        /// if the string argument does not match the pattern.
        /// </summary>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="regexPattern">The <see cref="Regex"/> pattern to match against the argument.</param>
        /// <param name="regexOptions">The <see cref="RegexOptions"/> that modify the behaviour of the <see cref="Regex"/> engine.</param>
        /// <param name="message">An optional error message to provide to the <see cref="FormatException"/>.</param>
        /// <exception cref="FormatException">The argument did not match the specified pattern.</exception>
        [DebuggerStepThrough]
        public static void ArgumentInCorrectFormat(Expression<Func<string>> expression, string regexPattern, RegexOptions regexOptions = RegexOptions.None, string message = null)
        {
            var value = expression.Compile()();
            // A new Regex is built on every call, so the pattern is parsed each time; a null value
            // makes IsMatch throw ArgumentNullException rather than FormatException.
            var isMatch = new Regex(regexPattern, regexOptions).IsMatch(value);
            if (!isMatch)
            {
                var memberExpression = (MemberExpression)expression.Body;
                message = message == null
                    ? $"The argument '{memberExpression.Member.Name}' is not in the correct format. Should match the pattern '{regexPattern}'."
                    : message;
                // FormatException carries no parameter name, so the argument name appears only in
                // the generated message; a custom message loses it unless the caller includes it.
                throw new FormatException(message);
            }
        }

        /// <summary>
        /// Ensures that the provided argument was not default (0).
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentException"/>.</param>
        /// <exception cref="ArgumentException">The provided argument is default.</exception>
        [DebuggerStepThrough]
        public static void ArgumentNotDefault<T>(Expression<Func<T>> expression, string message = null) where T : struct
        {
            var value = expression.Compile()();
            // Equals against default(T) treats 0, false, Guid.Empty and a struct with all-default
            // fields as unset, so zero can never pass this check.
            if (value.Equals(default(T)))
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentException(message ?? "Argument cannot be default value for type.", memberExpression.Member.Name);
            }
        }

        /// <summary>
        /// Ensures that the provided string argument was not null or consisted only of whitespace.
        /// </summary>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentNullException"/>.</param>
        /// <exception cref="ArgumentNullException">The argument is null or consisted only of whitespace.</exception>
        [DebuggerStepThrough]
        public static void ArgumentNotNullOrWhitespace(Expression<Func<string>> expression, string message = null)
        {
            var value = expression.Compile()();
            // Null, the empty string and whitespace-only strings all fail here and are reported
            // with ArgumentNullException alike.
            if (string.IsNullOrWhiteSpace(value))
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentNullException(memberExpression.Member.Name, message);
            }
        }

        /// <summary>
        /// Ensures that the collection argument contains one or more elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements within the collection.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentException"/>.</param>
        /// <exception cref="ArgumentException">The collection did not contain any elements.</exception>
        [DebuggerStepThrough]
        public static void ArgumentCollectionNotEmpty<T>(Expression<Func<IEnumerable<T>>> expression, string message = null)
        {
            var value = expression.Compile()();

            // Any() stops at the first element, so a lazy sequence is only partly enumerated; a
            // null collection throws ArgumentNullException from Any rather than the
            // ArgumentException below.
            if (!value.Any())
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentException(message ?? "Collection argument cannot be empty", memberExpression.Member.Name);
            }
        }

        /// <summary>
        /// Ensures that the value of the provided reference argument is greater than or equal to the provided minimum value.
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="minimumValue">The minimum allowed value for the argument to be considered valid.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentOutOfRangeException"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">The argument value is less than the specified minimum value.</exception>
        [DebuggerStepThrough]
        public static void ArgumentGreaterThanOrEqual<T>(Expression<Func<T>> expression, T minimumValue, string message = null) where T : IComparable<T>
        {
            var value = expression.Compile()();
            var comparer = Comparer<T>.Default;
            // Comparer<T>.Default uses the IComparable<T> implementation; the bound is inclusive,
            // so a value equal to minimumValue passes.
            if (comparer.Compare(value, minimumValue) < 0)
            {
                var memberExpression = (MemberExpression)expression.Body;
                // When message is null the exception falls back to the framework's default
                // out-of-range text.
                throw new ArgumentOutOfRangeException(memberExpression.Member.Name, message);
            }
        }

        /// <summary>
        /// Ensures that the value of the provided reference argument is less than or equal to the provided maximum value.
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="maximumValue">The maximum allowed value for the argument to be considered valid.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentOutOfRangeException"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">The argument value is greater than the specified maximum value.</exception>
        [DebuggerStepThrough]
        public static void ArgumentLessThanOrEqual<T>(Expression<Func<T>> expression, T maximumValue, string message = null) where T : IComparable<T>
        {
            var value = expression.Compile()();
            var comparer = Comparer<T>.Default;
            // The bound is inclusive, so a value equal to maximumValue passes.
            if (comparer.Compare(value, maximumValue) > 0)
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentOutOfRangeException(memberExpression.Member.Name, message);
            }
        }

        /// <summary>
        /// Ensures that the value of the provided comparable argument is located within the expected range.
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be checked.</typeparam>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="minimumValue">The minimum allowed value for the argument to be considered valid.</param>
        /// <param name="maximumValue">The maximum allowed value for the argument to be considered valid.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentOutOfRangeException"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">The argument value is outside of the expected range.</exception>
        [DebuggerStepThrough]
        public static void ArgumentWithinRange<T>(Expression<Func<T>> expression, T minimumValue, T maximumValue, string message = null) where T : IComparable<T>
        {
            var value = expression.Compile()();
            var comparer = Comparer<T>.Default;
            // Both bounds are inclusive: for the range 1 to 10, the values 1 and 10 pass while 0
            // and 11 fail; if minimumValue exceeds maximumValue, every value fails.
            if (comparer.Compare(value, minimumValue) < 0 || comparer.Compare(value, maximumValue) > 0)
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentOutOfRangeException(memberExpression.Member.Name, message);
            }
        }

        /// <summary>
        /// Ensures that the provided double is within the mathematical rules for a finite number.
        /// </summary>
        /// <param name="expression">A lambda expression containing the argument to check.</param>
        /// <param name="message">An optional error message to provide to the <see cref="ArgumentException"/>.</param>
        /// <exception cref="ArgumentException">The argument is not a mathematically finite number.</exception>
        [DebuggerStepThrough]
        public static void ArgumentIsFinite(Expression<Func<double>> expression, string message = null)
        {
            var value = expression.Compile()();
            // NaN is checked separately because it is not an infinity, and positive and negative
            // infinity are both rejected.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                var memberExpression = (MemberExpression)expression.Body;
                throw new ArgumentException(message ?? "The specified value is not a finite number.", memberExpression.Member.Name);
            }
        }
    }
}
