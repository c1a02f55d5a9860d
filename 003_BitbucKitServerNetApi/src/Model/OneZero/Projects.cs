/*
 * Page of Project items with the shared paging metadata.
 */
namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Projects : AbstractPagedCollection<Project>
    {
    }
}
