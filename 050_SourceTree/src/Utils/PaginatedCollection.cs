/*
 * Holds one page of items plus a flag telling whether more pages follow.
 */
using System.Collections.Generic;

namespace SourceTree.Utils
{
	public class PaginatedCollection<T>
	{
		public IEnumerable<T> Items { get; }
		public bool HasMore { get; }

		public PaginatedCollection(IEnumerable<T> items, bool hasMore = false)
		{
			Items = items;
			HasMore = hasMore;
		}
	}
}
