/*
 * Small helpers: null-aware string tests that inform the compiler's nullable analysis, a joining
 * shortcut, an eager ForEach over any sequence, and the flattening of an exception chain into
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Precision.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// NotNullWhen lets the compiler treat the string as non-null once the test has returned
        /// false.
        /// </summary>
        public static bool IsNullOrEmpty([NotNullWhen(false)] this string? value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty([NotNullWhen(true)] this string? value) => !string.IsNullOrEmpty(value);

        public static string StringJoin(this IEnumerable<string> values, string separator) => string.Join(separator, values);
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs at once and enumerates the source exactly once.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of each inner exception, outermost first, one a line.
        /// </summary>
        public static string GetErrorMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (Exception? current = exception; current != null; current = current.InnerException)
                messages.Add(current.Message);
            // For example, an exception "A" whose inner exception is "B" gives "A", a newline,
            // then "B".
            return messages.StringJoin(Environment.NewLine);
        }
    }
}
