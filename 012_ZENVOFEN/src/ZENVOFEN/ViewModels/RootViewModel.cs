/*
 * Builds a fixed, read-only list of SingleItemViewModel nodes from a collection of FileDir entries
 * and exposes select, double-click and search commands over it. Only the search command changes
 * node state, by selecting and expanding the first node.
 */
using MAMPCore.Model;
using MAMPCore.Utility;
using ZENVOFEN.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZENVOFEN.ViewModels
{
    public class RootViewModel
    {
        /// <summary>
        /// Filled once by the constructor; nothing can be added or removed afterwards, so the list
        /// never follows later disk changes.
        /// </summary>
        readonly ReadOnlyCollection<SingleItemViewModel> _items;
        ICommand _selectItemCommand;
        ICommand _DoubleClickCommand;
        ICommand _SearchItemCommand;

        /// <summary>
        /// Each FileDir becomes one node, in input order, through the one-argument
        /// SingleItemViewModel constructor, with no workspace passed.
        /// </summary>
        public RootViewModel(ICollection<FileDir> children)
        {
            this._items = new ReadOnlyCollection<SingleItemViewModel>(
                 (from region in children
                  select new SingleItemViewModel(region))
                 .ToList());
        }

        public ReadOnlyCollection<SingleItemViewModel> Children
        {
            get { return this._items; }
        }

        /// <summary>
        /// Created on first access and reused, so bindings always get the same command instance.
        /// </summary>
        public ICommand selectItemCommand
        {
            get
            {
                return _selectItemCommand
                    ?? (_selectItemCommand = new RelayCommand((param) => LoadPage(param)));
            }
        }
        public ICommand DoubleClickCommand
        {
            get
            {
                return _DoubleClickCommand
                    ?? (_DoubleClickCommand = new RelayCommand((param) => OpenPage(param)));
            }
        }
        private void LoadPage(object selectedMenuItem)
        {
        }
        private void OpenPage(object selectedMenuItem)
        {
        }

        /// <summary>
        /// Does nothing when there are no children.
        /// </summary>
        internal void PerformSearch()
        {
            SingleItemViewModel sivm = this._items.FirstOrDefault<SingleItemViewModel>();
            if (sivm == null)
            {
                return;
            }

            sivm.IsSelected = true;

            sivm.IsExpanded = true;
        }


        /// <summary>
        /// Ignores its parameter; every execution runs PerformSearch.
        /// </summary>
        public ICommand SearchItemCommand
        {
            get
            {
                return _SearchItemCommand
                    ?? (_SearchItemCommand = new RelayCommand(SelectSearchItem));
            }
        }
        private void SelectSearchItem(object selectedMenuItem)
        {
            PerformSearch();
        }
    }
}
