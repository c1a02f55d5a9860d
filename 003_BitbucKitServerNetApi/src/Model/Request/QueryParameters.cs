/*
 * Request paging options that default to limit 1000, start 0 and no filter.
 */
namespace BitbucKitServer.Net.Api.Model.Request {
    public class QueryParameters {
        public int? Limit { set; get; } = 1000;

        public int? Start { set; get; } = 0;

        public string Filter { set; get; }
    }
}
