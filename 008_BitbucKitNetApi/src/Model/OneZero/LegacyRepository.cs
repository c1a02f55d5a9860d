namespace BitbucKit.Net.Api.Model.OneZero
{
    /// <summary>
    /// A repository as the Bitbucket 1.0 api lists it.
    /// </summary>
    public class LegacyRepository
    {
    }
}
