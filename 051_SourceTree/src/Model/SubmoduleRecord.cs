/*
 * Field record of one submodule: path, sources, commit, branch and repository type.
 */
namespace SourceTree.Model
{
	public class SubmoduleRecord
	{
		public string localPath;
		public string sourceLocal;
		public string sourceOriginal;
		public string commit;
		public string branch;
		public RepoType repoType;
	}
}
