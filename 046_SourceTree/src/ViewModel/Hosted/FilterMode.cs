/*
 * Names two filter choices, OwnedAndFollowed as 0 and All as 1.
 */
namespace SourceTree.ViewModel.Hosted
{
	public enum FilterMode
	{
		OwnedAndFollowed = 0,
		All = 1,
	}
}
