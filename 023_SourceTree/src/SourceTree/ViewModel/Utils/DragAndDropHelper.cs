using System.Collections;
using System.ComponentModel;
using System.Linq;
using GongSolutions.Wpf.DragDrop;

namespace SourceTree.ViewModel.Utils;

public static class DragAndDropHelper
{
    /// <summary>
    /// The list behind a control's items: the source collection of a collection view, else the
    /// collection itself.
    /// </summary>
    public static IEnumerable GetDragDropList(IEnumerable collection)
    {
        return collection is ICollectionView view ? view.SourceCollection : collection;
    }

    /// <summary>
    /// The dragged items: a multiple selection arrives as a list, a single item on its own.
    /// </summary>
    public static IEnumerable ExtractDraggedItemsFromDropInfo(IDropInfo dropInfo)
    {
        if (dropInfo.Data is IEnumerable items && !(dropInfo.Data is string)) return items.Cast<object>().ToList();
        return dropInfo.Data == null ? new object[0] : new[] { dropInfo.Data };
    }
}
