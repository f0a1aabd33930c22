using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace APIUpdater.Framework.Util
{
    public static class Utils
    {
        /// <summary>
        /// Turns a type name as metadata writes it into the way code writes it: Outer/Inner
        /// becomes Outer.Inner and List`1 becomes List.
        /// </summary>
        public static string ILToSourceCodeName(this string name)
        {
            return Regex.Replace(name, @"`\d+", string.Empty).Replace('/', '.');
        }

        /// <summary>
        /// The name itself, or the fallback when the name is the wildcard '*'.
        /// </summary>
        public static string NonWildcardOrDefault(this string name, string fallback)
        {
            return name == "*" ? fallback : name;
        }

        /// <summary>
        /// The index from which every remaining argument of a call is removed, or -1 when its last
        /// argument stays.
        /// </summary>
        public static int StartIndexForSequentialArgumentsRemoval(int argumentCount, IEnumerable<int> removals)
        {
            var index = argumentCount;
            while (index > 0 && removals.Contains(index - 1))
                index--;
            return index == argumentCount ? -1 : index;
        }
    }
}
