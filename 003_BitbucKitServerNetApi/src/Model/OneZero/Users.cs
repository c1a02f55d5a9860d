/*
 * Page of User items with the shared paging metadata.
 */
namespace BitbucKitServer.Net.Api.Model.OneZero {
    public class Users : AbstractPagedCollection<User> {
    }
}
