/*
 * Credentials for the personal-access-token scheme, each with its own scheme instance.
 */
namespace Sourcetree.Api.Account.Pat
{
    using SourceTree.Model;

    public class PersonalAccessTokenCredentials : AbstractUserCredentials
    {
        public PersonalAccessTokenCredentials(string username)
            : base(username, new PersonalAccessTokenAuthenticationScheme())
        {
        }

        /// <summary>
        /// Copies only Username, so the other profile fields start empty.
        /// </summary>
        public override object Clone()
        {
            return new PersonalAccessTokenCredentials(Username);
        }
    }
}
