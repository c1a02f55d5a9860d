/*
 * An immutable bag of the paging, query and sort values that IRepositoriesClient's collection Get
 * overloads accept.
 */
namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Wrapper class to pass Request parameters
    /// </summary>
    public class CollectionRequestParameters
    {
        /// <summary>
        /// Each value may be null, so an unset page or page length stays distinct from zero.
        /// </summary>
        public CollectionRequestParameters(int? pageNumber, int? pageLen, string query, string sortOrder)
        {
            PageNumber = pageNumber;
            PageLen = pageLen;
            Query = query;
            SortOrder = sortOrder;
        }

        public int? PageNumber { get; }
        public int? PageLen { get; }
        public string Query { get; }
        public string SortOrder { get; }
    }
}
