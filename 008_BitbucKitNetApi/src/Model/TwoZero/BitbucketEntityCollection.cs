/*
 * An immutable page of results from a collection request. The constructor stores the page size,
 * total size, items, page number and next-page Uri, and nothing can change them afterwards.
 */
using System;
using System.Collections.Generic;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// All bitbucket collections will be routed through this object.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BitbucketEntityCollection<T>
    {
        public BitbucketEntityCollection(int pagelen, long size, T[] values, int page, Uri next)
        {
            PageLength = pagelen;
            Size = size;
            Values = values;
            PageNumber = page;
            Next = next;
        }

        public int PageLength { get; }
        public long Size { get; }
        /// <summary>
        /// Holds the array passed to the constructor, exposed only as a sequence.
        /// </summary>
        public IEnumerable<T> Values { get; }
        public int PageNumber { get; }
        public Uri Next { get; }       
    }
}
