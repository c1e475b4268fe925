/*
 * Extension helpers for sequences and ReactiveUI's ReactiveList.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Util
{
    public static class Linq
    {
        /// <summary>
        /// Runs the action eagerly on every item, then returns the same sequence for chaining.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach(var item in list)
            {
                action(item);
            }
            return list;
        }
        /// <summary>
        /// Keeps the items of original that match no exclude under compareFunc, in their original
        /// order. excludes is enumerated once per item of original.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> original, IEnumerable<T> excludes, Func<T, T, bool> compareFunc)
        {
            foreach(var first in original)
            {
                if(excludes.All(second => !compareFunc(first, second)))
                {
                    yield return first;
                }
            }
        }
        public static int IndexOf<T>(this IList<T> list, Func<T, bool> predicate) 
            => list.IndexOf(list.FirstOrDefault(predicate));

        public static void RemoveAll<T>(this ReactiveList<T> list, Func<T, bool> predicate)
        {
            // i advances only when nothing was removed, because RemoveAt shifts the next item into
            // slot i. For example, removing a and b from [a,b,c] checks slot 0 three times.
            for(int i = 0; i < list.Count;)
            {
                if(predicate(list[i]))
                {
                    list.RemoveAt(i);
                    continue;
                }

                i++;
            }
        }
    }
}
