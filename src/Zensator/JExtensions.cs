using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zensator
{
    /// <summary>
    /// Small helpers the scripts call on tasks, dictionaries and strings.
    /// </summary>
    public static class JExtensions
    {
        /// <summary>
        /// Observes a task that nobody awaits, so that a fault is printed and never lost.
        /// </summary>
        public static void WrapErrors(this Task task)
        {
            task.ContinueWith(t => JLogger.WriteError(t.Exception.ToString()),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        public static bool TryRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.Remove(key);
        }

        /// <summary>
        /// The number the text holds, 0 when it holds none.
        /// </summary>
        public static int ToInt(this string text)
        {
            int.TryParse(text, out var value);
            return value;
        }

        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}
