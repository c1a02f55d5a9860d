/*
 * Holds one sidebar tree entry: its kind, its display and lookup strings, and any attached object,
 * with each setter going through the base class's SetProperty. Every node starts as a leaf whose
 * Name, FullName and Data all equal the given name.
 */
using System;
using SourceTree.Utils;

namespace SourceTree.Model
{
    public class SidebarNode : TreeViewNode
    {
        private SidebarNodeType _type;
        private string _data;
        private string _linkedBranch;
        private string _annotation;
        private string _extraText;
        private string _fullName;
        private object _customData;

        public SidebarNodeType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }
        
        public string LinkedBranch
        {
            get => _linkedBranch;
            set => SetProperty(ref _linkedBranch, value);
        }
        
        public string Annotation
        {
            get => _annotation;
            set => SetProperty(ref _annotation, value);
        }
        
        public string ExtraText
        {
            get => _extraText;
            set => SetProperty(ref _extraText, value);
        }

        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        public object CustomData
        {
            get => _customData;
            set => SetProperty(ref _customData, value);
        }

        /// <summary>
        /// Set only by the constructors: null for the name-only one, the enum name for the
        /// two-argument one (CurrentBranch gives "CurrentBranch"), or the given string for the
        /// three-argument one.
        /// </summary>
        public string SubType { get; private set; }

        public override bool ShowIcon => Type == SidebarNodeType.CurrentBranch;

        /// <summary>
        /// Always false, since nothing here ever reports loading.
        /// </summary>
        public bool IsLoading => false;

        public SidebarNode(string name)
        {
            Name = name;
            FullName = name;
            Data = name;
            IsLeaf = true;
            SubType = null;
        }

        public SidebarNode(SidebarNodeType t, string name) : this(name)
        {
            Type = t;
            SubType = t.ToString();
        }

        public SidebarNode(SidebarNodeType t, string name, string subType) : this(name)
        {
            Type = t;
            SubType = subType;
        }
    }
}
