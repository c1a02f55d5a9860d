namespace BitbucKit.Net.Api.Model.OneZero
{
    /// <summary>
    /// The privileges of the authenticated user, as the Bitbucket 1.0 api returns them.
    /// </summary>
    public class LegacyUserPrivileges
    {
    }
}
