/*
 * Holds one row's state: a Delete flag, a Name, a Type and an IsLocal flag. Each setter stores its
 * value through the inherited SetProperty, passing that property's own name so the change is
 * reported under the right name.
 */
using System;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Git
{
    public class DeleteBranchRow : Notifier
    {
        private Boolean _delete;
        private Boolean _isLocal;
        private String _name;
        private String _type;

        public Boolean Delete
        {
            get { return _delete; }
            set { SetProperty(ref _delete, value, "Delete"); }
        }

        public String Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public String Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, "Type"); }
        }

        public Boolean IsLocal
        {
            get { return _isLocal; }
            set { SetProperty(ref _isLocal, value, "IsLocal"); }
        }
    }
}
