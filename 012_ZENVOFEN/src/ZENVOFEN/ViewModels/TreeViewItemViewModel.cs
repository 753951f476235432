/*
 * Base node for tree views that load their children lazily. A node that may have children starts
 * with one shared placeholder child, so the view shows an expander. The first write to IsExpanded
 * removes the placeholder and calls the overridable LoadChildren. Expanding a node also expands
 * every ancestor, and deselecting a node leaves edit mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ZENVOFEN.ViewModels.Base;
using MAMPCore.Model;
using MAMPCore.Utility;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using ZENVOFEN.Properties;
using Prism.Commands;

namespace ZENVOFEN.ViewModels
{ 
    public class TreeViewItemViewModel : ViewModelBase
    {

        #region Data

        readonly ObservableCollection<TreeViewItemViewModel> _children;
        readonly TreeViewItemViewModel _parent;

        bool _isExpanded;
        bool _isSelected;
        bool _IsInEditMode;
        /// <summary>
        /// Single shared placeholder built with the parameterless constructor; HasDummyChild
        /// compares against it by reference.
        /// </summary>
        static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        #endregion // Data

        #region Constructors

        /// <summary>
        /// Adds the placeholder whenever lazyLoadChildren is true.
        /// </summary>
        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            _parent = parent;

            _children = new ObservableCollection<TreeViewItemViewModel>();

            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }
        /// <summary>
        /// Adds the placeholder only when IsDir and lazyLoadChildren are both true, so file nodes
        /// show no expander.
        /// </summary>
        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren, bool IsDir)
        {
            _parent = parent;

            _children = new ObservableCollection<TreeViewItemViewModel>();
            if (IsDir)
            {
                if (lazyLoadChildren)
                    _children.Add(DummyChild);
            }
        }

        /// <summary>
        /// Leaves Children and Parent null; this is how DummyChild is built.
        /// </summary>
        public TreeViewItemViewModel()
        {
        }

        #endregion // Constructors

        #region Presentation Members



        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }
        }

        public bool HasDummyChild
        {
            // True only while the placeholder is the sole child.
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            // The change is raised only when the value differs, but the ancestor walk and the lazy
            // load run on every write.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;

                // Lazy load the child items, if necessary.
                if (this.HasDummyChild)
                {
                    // Any write, including false, replaces the placeholder; afterwards
                    // HasDummyChild is false, so LoadChildren runs only once per node.
                    this.Children.Remove(DummyChild);
                    this.LoadChildren();
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    // Going from selected to not selected turns edit mode off.
                    if(_isSelected == true && value == false)
                    {
                        this.IsInEditMode = false;
                    }
                    _isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsInEditMode
        {
            get { return _IsInEditMode; }
            set
            {
                if (value != _IsInEditMode)
                {
                    _IsInEditMode = value;
                    this.RaisePropertyChanged("IsInEditMode");
                }
            }
        }


        protected virtual void LoadChildren()
        {
        }   

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
        }


        #endregion // Presentation Members
    }
}
