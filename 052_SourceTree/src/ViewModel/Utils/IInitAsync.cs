/*
 * Marks types that finish setup asynchronously through an awaitable InitAsync call.
 */
using System.Threading.Tasks;

namespace SourceTree.ViewModel.Utils {
	public interface IInitAsync {
		Task InitAsync();
	}
}
