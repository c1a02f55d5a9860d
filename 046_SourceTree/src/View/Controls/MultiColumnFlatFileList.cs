/*
 * An empty class whose constructor takes no arguments and does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Controls
{
    class MultiColumnFlatFileList
    {
        public MultiColumnFlatFileList()
        {
        }
    }
}
