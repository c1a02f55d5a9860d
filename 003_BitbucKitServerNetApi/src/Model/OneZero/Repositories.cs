/*
 * Page of Repository items with the shared paging metadata.
 */
namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Repositories : AbstractPagedCollection<Repository>
    {
    }
}
