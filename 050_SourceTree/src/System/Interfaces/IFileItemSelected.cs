/*
 * Returns the selected file items as an IList of FileStatusRecord.
 */
using System.Collections.Generic;
using SourceTree.Model;

namespace System.Interfaces
{
    public interface IFileItemSelected
    {
        IList<FileStatusRecord> SelectedFileItemList();
    }
}
