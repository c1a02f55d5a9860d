/*
 * Holds the bindable state of one DVCS extension: whether it is enabled, its name and location,
 * and whether it is internal or editable. Every property is backed by a private field and assigned
 * through the Notifier base's SetProperty rather than written directly.
 */
using SourceTree.Model.Dvcss;
using SourceTree.Utils;

namespace SourceTree.Model
{
    public class DvcsExtension : Notifier
    {
        private bool _enabled;
        private string _name;
        private string _location;
        private bool _isInternal;
        private bool _isEditable;

        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public bool IsInternal
        {
            get { return _isInternal; }
            set { SetProperty(ref _isInternal, value); }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value); }
        }
    }
}
