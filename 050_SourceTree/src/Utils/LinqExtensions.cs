/*
 * Lazily yields every element of a sequence except the last n.
 */
using System.Collections.Generic;

namespace SourceTree.Utils
{
	public static class LinqExtensions
	{
		public static IEnumerable<T> SkipLastN<T>(this IEnumerable<T> source, int n)
		{
			using (var it = source.GetEnumerator())
			{
				bool hasRemainingItems = false;
				// An element is released only once n newer ones are queued, so [1,2,3,4] with n =
				// 2 yields 1, 2, and n = 0 yields everything.
				var cache = new Queue<T>(n + 1);

				do
				{
					if (hasRemainingItems = it.MoveNext())
					{
						cache.Enqueue(it.Current);
						if (cache.Count > n)
							yield return cache.Dequeue();
					}
				} while (hasRemainingItems);
			}
		}
	}
}
