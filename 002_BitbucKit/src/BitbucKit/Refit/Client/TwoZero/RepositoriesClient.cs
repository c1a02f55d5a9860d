/*
 * Wraps a generated IRepositoriesApi proxy with repository operations that supply the stored user
 * agent automatically. All listing overloads end in GetByOwner. The owner-only form passes no
 * paging, query or sort. The parameter-object form unpacks its properties into the explicit
 * overload. Single repositories are fetched or posted by owner and slug.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Client.TwoZero;
using BitbucKit.Net.Api.Model.TwoZero;
using BitbucKit.Net.Refit.Client.TwoZero;
using Refit;
using WeeGems.Require;

namespace BitbucKit.Refit.Client.TwoZero
{
    public class RepositoriesClient : IRepositoriesClient
    {
        public RepositoriesClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            // Strips one trailing slash before the URL is normalized and handed to Refit.
            if (baseUrl.EndsWith("/"))
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);

            Api = RestService.For<IRepositoriesApi>(new System.Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        public RepositoriesClient(System.Net.Http.HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);

            Api = RestService.For<IRepositoriesApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        private IRepositoriesApi Api { get; }

        private string UserAgent { get; }

        public Task<BitbucketEntityCollection<Repository>> Get(string owner)
        {
            // All four optional arguments are null, so no page, pagelen, q or sort values are
            // supplied.
            return Api.GetByOwner(UserAgent, owner, default(int?), default(int?), null, null);
        }

        public Task<BitbucketEntityCollection<Repository>> Get(string owner, CollectionRequestParameters requestParameters)
        {
            // Checked because its properties are read right away. The owner argument is not
            // checked and goes straight into the route.
            Require.ArgumentNotNull(() => requestParameters);

            return Get(owner, requestParameters.PageNumber, requestParameters.PageLen, requestParameters.Query, requestParameters.SortOrder);
        }

        public Task<BitbucketEntityCollection<Repository>> Get(string owner, int? page, int? pageLen, string query, string sort)
        {
            return Api.GetByOwner(UserAgent, owner, page, pageLen, query, sort);
        }

        public Task<Repository> Get(string owner, string repoSlug)
        {
            return Api.Get(UserAgent, owner, repoSlug);
        }

        public Task<Repository> Post(string owner, string repoSlug, Repository repository)
        {
            return Api.Post(UserAgent, owner, repoSlug, repository);
        }
    }
}
