using System.Collections.Generic;

namespace zenvevan.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// A new list holding the same items, so filtering the copy leaves the original whole.
        /// </summary>
        public static List<T> Clone<T>(this List<T> list)
        {
            return new List<T>(list);
        }
    }
}
