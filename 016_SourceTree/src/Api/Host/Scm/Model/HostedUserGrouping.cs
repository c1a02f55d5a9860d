/*
 * Fixed-at-construction record of a host grouping a user belongs to, with id, login, url and
 * avatar url; HostingHandler lists each grouping's repositories.
 */
using Microsoft.Extensions.Logging;

using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Api.Host.Scm.Model
{
    public class HostedUserGrouping : Notifier
    {
        public string AvatarUrl { get; }
        public string Id { get; }
	    public string Login { get; }
	    public string Url { get; }
	    
	    
	    public HostedUserGrouping(string id, string login, string url, string avatarUrl)
	    {
	        Id = id;
	        Login = login;
	        Url = url;
	        AvatarUrl = avatarUrl;
	    }
	    
    }
}
