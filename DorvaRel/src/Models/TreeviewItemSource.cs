using System.Collections.Generic;
using DorvaRel.ViewModels;

namespace DorvaRel.Models
{
    /// <summary>
    /// One node of the Server Explorer tree: the root, a server, or a server's SQLQSOptimizer node
    /// </summary>
    public class TreeviewItemSource : ViewModelBase
    {
        private List<TreeviewItemSource> _children;
        private bool _isSelected;
        private bool _isExpanded;

        public int Id { get; set; }

        /// <summary>
        /// Id of the parent node; null for the root
        /// </summary>
        public int? ParentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Set when the node is used from its context menu
        /// </summary>
        public bool IsContextCall { get; set; }

        public List<TreeviewItemSource> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                NotifyPropertyChanged(nameof(Children));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                NotifyPropertyChanged(nameof(IsExpanded));
            }
        }
    }
}
