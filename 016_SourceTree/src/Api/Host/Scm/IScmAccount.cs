/*
 * Extends an account with its SCM host instance and a default-account flag.
 */
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Api.Host.Scm
{
	public interface IScmAccount : IAccount
    {
        IScmHostInstance ScmHostInstance { get; }        

        bool IsDefaultScmAccount { get; }
	}
}
