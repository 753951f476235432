/*
 * Shows the contents of a document root as a tree of SingleItemViewModel nodes in a tool pane,
 * keeps that tree in step with the disk, and copies dragged items into the root. The constructor
 * loads the top level once through FileManager, then starts a FileSystemWatcher. Its Created,
 * Deleted and Renamed handlers find nodes by path and add, remove or rename them. Collection
 * changes from those handlers go through the WPF dispatcher, because watcher events arrive on
 * background threads. A rename is also published on the event aggregator so the editor can follow
 * it. Drops only copy into the root after confirmation; the new entries reach the tree through the
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using MAMPCore.Utility;
using ZENVOFEN.Model;
using ZENVOFEN.ViewModels.Base;
using Microsoft.Win32;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using DragDropEffects = System.Windows.DragDropEffects;
using DataObject = System.Windows.DataObject;
using Prism.Modularity;
using Prism.Regions;
using System.Windows.Input;
using MAMPCore.Model;
using Infrastructure.Services;
using System.Threading.Tasks;
using Prism.Events;
using ZENVOFEN.Aggregators;
using ZENVOFEN.Commands;

namespace ZENVOFEN.ViewModels
{
    /// <summary>
    /// Implements IDropTarget so the GongSolutions drag-and-drop handler can call DragOver and Drop
    /// directly on this view model.
    /// </summary>
    public class RecentFilesViewModel : ToolViewModel, IDropTarget
    {


        /// <summary>
        /// Copied into ContentId by the constructor, so every instance carries the same content id.
        /// </summary>
        public const string ToolContentId = "RecentFilesTool";
        /// <summary>
        /// One converter shared by all instances; IconSource uses it to turn the pack URI into an
        /// ImageSource on each read.
        /// </summary>
        private static ImageSourceConverter ISC = new ImageSourceConverter();
        IModuleManager moduleManager;
        IRegionManager regionManager;
        IModel modeldata;
        IEventAggregator eventAggregator;

        /// <summary>
        /// Held in a field so the watcher stays reachable for as long as the view model lives; its
        /// events drive all later tree changes.
        /// </summary>
        FileSystemWatcher watcher;

        /// <summary>
        /// Backing list for Children. InitilizeChildrenItems replaces it as a whole; the watcher
        /// handlers change it in place through Dispatcher.Invoke.
        /// </summary>
        ObservableCollection<SingleItemViewModel> _items;
        /// <summary>
        /// Command fields start null and are created on first access by their properties, so each
        /// property returns one instance for the object's lifetime.
        /// </summary>
        ICommand _selectItemCommand;
        ICommand _DoubleClickCommand;
        ICommand _SearchItemCommand;
        ICommand _itemsDropCommand;
        ICommand _itemsDragCommand;
        Workspace _workspace;
        SingleItemViewModel _SelectedItemInTree;
        /// <summary>
        /// Order matters here. documentRoot and workspace must be set before InitilizeChildrenItems
        /// reads them. The tree must exist before the watcher starts, because any Created, Deleted
        /// or Renamed event walks Children.
        /// </summary>
        public RecentFilesViewModel(string documentroot, Workspace workspace, IEventAggregator eventAggregator, string EditorDocumentRoot) : base("File Manager")
        {
            ContentId = RecentFilesViewModel.ToolContentId;
            this.documentRoot = documentroot;
            this.workspace = workspace;
            this.eventAggregator = eventAggregator;
            this.EditorDocumentRoot = EditorDocumentRoot;
            InitilizeChildrenItems();
            InitilizeFileSystemWatcher();
        }

        /// <summary>
        /// Reads the entries of documentRoot through FileManager.GetFilesDirsWrapped and wraps each
        /// one, in the order returned, as a SingleItemViewModel tied to the current workspace.
        /// </summary>
        public void InitilizeChildrenItems()
        {
            ICollection<FileDir> regions = FileManager.GetFilesDirsWrapped(documentRoot);
            _items = new ObservableCollection<SingleItemViewModel>((from region in regions
                                                                    select new SingleItemViewModel(region, this.workspace)).ToList<SingleItemViewModel>());
        }

        /// <summary>
        /// Watches the folder given by Path.GetDirectoryName(documentRoot), including
        /// subdirectories. For "C:\www\site\" that is C:\www\site itself. For "C:\www\site" without
        /// the trailing separator it is the parent C:\www, so sibling folders are watched as well.
        /// </summary>
        private void InitilizeFileSystemWatcher()
        {
            string newPath = FileManager.GetDirectoryPathFromFileNamePath(this.documentRoot);
            watcher = new FileSystemWatcher();
            watcher.Created += new FileSystemEventHandler(watcher_Created);
            watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
            watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
            // Setting Path throws ArgumentException when the folder does not exist, which would
            // abort the constructor.
            watcher.Path = Path.GetDirectoryName(this.documentRoot);
            watcher.IncludeSubdirectories = true;

            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
                | NotifyFilters.LastAccess;
            // Enabled last, after handlers, path and filter are in place, so no event is raised
            // before the watcher is fully configured.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a watcher thread. The old path is matched exactly against node paths, and only a
        /// SingleItemViewModel match counts. Renaming anything that is not in the loaded tree
        /// changes nothing and publishes nothing.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            //Find the renamed tree item. 
            TreeViewItemViewModel removeitem = FindChildForExactPath(e.OldFullPath) as SingleItemViewModel;
            if (removeitem != null)
            {
                //get the new name.
                string newName = FileManager.GetDirectoryNameFromPath(FileManager.AppendBackSlashOnEndPath(e.FullPath));
                // Renaming a folder also rewrites the paths of all its loaded descendants through
                // UpdateAllModelFilesAndFoldersPaths.
                FindObjectAndUpdateFromList(removeitem, e.FullPath, newName);

                //Raise notify event.
                NotifyFileObjectRename notifyItemRename = new NotifyFileObjectRename();
                notifyItemRename.OldFullPath = e.OldFullPath;
                notifyItemRename.OldName = e.OldName;
                notifyItemRename.FullPath = e.FullPath;
                notifyItemRename.Name = newName;
                //Inform editor that the file or folder has been renamed.
                eventAggregator.GetEvent<NotifyRenameFileObjectAggregator>().Publish(notifyItemRename);
            }
        }

        /// <summary>
        /// The deleted path is matched exactly; when no node has it, the lookup yields null and the
        /// removal walk removes nothing.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            TreeViewItemViewModel removeitem = FindChildForExactPath(e.FullPath);
            FindObjectAndRemoveFromList(removeitem);
        }

        /// <summary>
        /// Both existence checks throw when the path is already gone by the time the handler runs.
        /// The catch below logs the message and leaves the tree unchanged.
        /// </summary>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (FileManager.IsFile(e.FullPath))
                {
                    if (!FileManager.FileExists(e.FullPath))
                    {
                        throw new Exception("new file missing!");
                    }
                }
                else
                {
                    if (!FileManager.DoesDirectoryExists(e.FullPath))
                    {
                        throw new Exception("new directory missing!");
                    }
                }

                // The third FileDir argument is true for directories. A directory name is read
                // from a path ending in a backslash, while the FileDir path keeps e.FullPath
                // without it.
                FileDir fdnewitem;
                if (FileManager.IsFile(e.FullPath))
                {
                    fdnewitem = new FileDir(FileManager.GetFileNameFromPath(e.FullPath), e.FullPath, !FileManager.IsFile(e.FullPath));
                }
                else
                {
                    string newPath = e.FullPath;
                    if (!newPath.EndsWith("\\"))
                    {
                        newPath = newPath + "\\";
                    }
                    fdnewitem = new FileDir(FileManager.GetDirectoryNameFromPath(newPath), e.FullPath, !FileManager.IsFile(e.FullPath));
                }


                // Any exception from placing the node is caught and logged below as well,
                // including one raised inside the dispatcher call, which Invoke passes back to
                // this thread.
                AddObjectToList(fdnewitem);
            }
            catch (Exception exc)
            {
                // An exception left unhandled in a watcher event handler would surface on a
                // thread-pool thread and end the process, so it is only logged.
                SimpleLogger.Add2LogDirectly("Create file exception: " + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
            }
        }

        /// <summary>
        /// Places a new node by comparing it with the top-level nodes in order, and stops at the
        /// first top-level node that yields a place, so the node is added at most once. A top-level
        /// directory with the same parent makes a new directory a top-level sibling. A top-level
        /// item in the same containing folder makes the entry top-level, or a child of that item
        /// when the item is a directory. Failing both, that node's subtree is searched. When no
        /// top-level node yields a place, nothing is added.
        /// </summary>
        private void AddObjectToList(FileDir fileSystemObject)
        {
            //try to add the item to the proper place
            foreach (SingleItemViewModel newitem in this.Children)
            {
                SingleItemViewModel itemRoot = null;
                if (newitem.IsDir && fileSystemObject.IsDir)
                {
                    if (FileManager.GetDirectoryParent(newitem.FullPath) == FileManager.GetDirectoryParent(fileSystemObject.Path))
                    {
                        itemRoot = new SingleItemViewModel(fileSystemObject, null, fileSystemObject.IsDir, this.workspace);
                    }
                }
                else if (FileManager.GetDirectoryPathFromFileNamePath(newitem.FullPath) == FileManager.GetDirectoryPathFromFileNamePath(fileSystemObject.Path))
                {
                    itemRoot = new SingleItemViewModel(fileSystemObject, null, fileSystemObject.IsDir, this.workspace);
                    if (newitem.IsDir)
                    {
                        // This replaces the parentless node built just above, so when the
                        // top-level item is a directory the new file is created with it as parent.
                        itemRoot = new SingleItemViewModel(fileSystemObject, newitem, fileSystemObject.IsDir, this.workspace);
                    }
                }

                if (itemRoot != null)
                {
                    //Add new item to foldertree.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A parentless directory goes to the top level. A node with a parent joins
                        // the top-level directory only while that directory is expanded, and is
                        // otherwise not added. Anything else goes to the top level.
                        if (itemRoot.IsDir && itemRoot.Parent == null)
                        {
                            this.Children.Add(itemRoot);
                        }
                        else
                        {
                            if (newitem.IsDir && itemRoot.Parent != null)
                            {
                                if (newitem.IsExpanded)
                                {
                                    newitem.Children.Add(itemRoot);
                                }

                            }
                            else
                            {
                                this.Children.Add(itemRoot);
                            }
                        }
                    });

                    // The loop must end right after the add. this.Children may just have changed,
                    // and advancing its enumerator would then throw InvalidOperationException.
                    break;
                }
                else
                {
                    // Otherwise the search moves below this top-level node; the first directory
                    // FindDirectoryRootInChildren returns becomes the new node's parent.
                    TreeViewItemViewModel itemRootneighbour = FindDirectoryRootInChildren(newitem, fileSystemObject.Path);
                    if (itemRootneighbour != null)
                    {
                        SingleItemViewModel parentItem = itemRootneighbour as SingleItemViewModel;

                        SingleItemViewModel item = new SingleItemViewModel(fileSystemObject, parentItem, fileSystemObject.IsDir, this.workspace);

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            parentItem.Children.Add(item);
                        });


                        // Stops at the first match, so no other top-level node is searched
                        // afterwards.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the directory node a new path should go under, returning the
        /// first match. A node with an empty child list is tested itself, and only for a directory
        /// path: it matches when its containing folder equals the new directory's parent. Otherwise
        /// each child is tested. A directory child matches a new directory when both have the same
        /// parent, and matches a new file when both sit in the same containing folder. The child's
        /// own children are then searched the same way.
        /// </summary>
        private TreeViewItemViewModel FindDirectoryRootInChildren(TreeViewItemViewModel item, string path)
        {
            //find subdirectories from the list
            if (item.Children != null && item.Children.Count == 0) // search only in directories with no children.
            {
                SingleItemViewModel singleItem = item as SingleItemViewModel;
                if (singleItem != null && singleItem.IsDir)
                {
                    if (!FileManager.IsFile(path))
                    {
                        string directory = FileManager.GetDirectoryPathFromFileNamePath(singleItem.FullPath);
                        string directory2 = !FileManager.IsFile(path) ? FileManager.GetDirectoryParent(path) : FileManager.GetDirectoryPathFromFileNamePath(path);
                        if (directory == directory2)
                        {
                            return singleItem;
                        }
                    }
                }
            }
            else
            {
                foreach (TreeViewItemViewModel tvitem in item.Children)
                {

                    SingleItemViewModel singleItem = tvitem as SingleItemViewModel;
                    if (singleItem != null)
                    {
                        bool isdir = !FileManager.IsFile(path);
                        if (singleItem.IsDir && isdir)
                        {
                            string directory = FileManager.GetDirectoryParent(singleItem.FullPath);
                            string directory2 = !FileManager.IsFile(path) ? FileManager.GetDirectoryParent(path) : FileManager.GetDirectoryPathFromFileNamePath(path);
                            if (directory == directory2)
                            {
                                return singleItem;
                            }
                        }
                        else if (singleItem.IsDir)
                        {
                            string directory = FileManager.GetDirectoryPathFromFileNamePath(singleItem.FullPath);
                            string directory2 = !FileManager.IsFile(path) ? FileManager.GetDirectoryParent(path) : FileManager.GetDirectoryPathFromFileNamePath(path);
                            if (directory == directory2)
                            {
                                return singleItem;
                            }
                        }
                    }
                    // Recursion reaches every level, and the first non-null result ends the whole
                    // search.
                    if (tvitem.Children != null)
                    {
                        TreeViewItemViewModel navv = FindDirectoryRootInChildren(tvitem, path);
                        if (navv != null)
                        {

                            return navv;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes item from the top level if it is there, otherwise from a nested list that holds
        /// it. Comparison is by reference, so item must be the very node returned by the path
        /// lookup.
        /// </summary>
        private void FindObjectAndRemoveFromList(TreeViewItemViewModel item)
        {
            foreach (TreeViewItemViewModel childitem in this.Children)
            {
                if (childitem == item)
                {
                    SingleItemViewModel singleItem = childitem as SingleItemViewModel;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Children.Remove(singleItem);
                    });
                    // Ends the loop right after the removal, so the enumerator of the changed
                    // collection is not advanced.
                    break;
                }
                else
                {
                    bool fo = FindObjectAndRemove(childitem, item);
                }
            }
        }

        /// <summary>
        /// Depth-first search for item by reference below itemList. It returns true once the node
        /// is removed, so every caller up the recursion stops iterating. A node whose child list is
        /// null ends that branch with false.
        /// </summary>
        private bool FindObjectAndRemove(TreeViewItemViewModel itemList, TreeViewItemViewModel item)
        {
            if (itemList.Children != null)
            {
                foreach (TreeViewItemViewModel childitem in itemList.Children)
                {
                    if (childitem == item)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            // This return only ends the lambda; the method itself returns true on
                            // the next line.
                            itemList.Children.Remove(childitem); return;
                        });

                        // Returning at once keeps the enumerator of the list that was just
                        // modified from being advanced.
                        return true;
                    }
                    else
                    {
                        if (FindObjectAndRemove(childitem, item))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Top-level matches are updated on the dispatcher. Nested matches are found by
        /// FindObjectAndUpdate, which searches every level below each top-level item.
        /// </summary>
        private void FindObjectAndUpdateFromList(TreeViewItemViewModel item, string path, string name)
        {
            foreach (TreeViewItemViewModel childitem in this.Children)
            {
                if (childitem == item)
                {
                    SingleItemViewModel singleItem = childitem as SingleItemViewModel;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (singleItem != null)
                        {
                            // The node's own FullPath is set before the descendants are visited,
                            // because UpdateAllModelFilesAndFoldersPaths builds each child's path
                            // from its parent's FullPath.
                            singleItem.FullPath = path;
                            singleItem.Name = name;
                            if (singleItem.IsDir)
                            {
                                //change paths of all children and their children.
                                UpdateAllModelFilesAndFoldersPaths(singleItem);
                            }
                        }
                    });
                    break;
                }
                else
                {
                    FindObjectAndUpdate(childitem, item, path, name);
                }
            }
        }

        /// <summary>
        /// Rewrites the FullPath of every loaded descendant as the parent's FullPath, a backslash
        /// and the child's Name, then passes it through ClearExcessBackSlashes. For a parent
        /// renamed to C:\www\new and a child named a.txt, this gives C:\www\new\a.txt. Only
        /// FullPath changes and Name is reused, so each Name must hold the last path segment.
        /// Recursion covers nested folders, but only children already present in the tree.
        /// </summary>
        private void UpdateAllModelFilesAndFoldersPaths(SingleItemViewModel parentitem)
        {
            foreach (TreeViewItemViewModel childitem in parentitem.Children)
            {
                SingleItemViewModel ci = childitem as SingleItemViewModel;
                if (ci != null)
                {
                    string newpath = parentitem.FullPath + "\\" + ci.Name;
                    newpath = FileManager.ClearExcessBackSlashes(newpath);
                    ci.FullPath = newpath;
                    if (ci.IsDir)
                    {
                        //change paths of all children and their children.
                        UpdateAllModelFilesAndFoldersPaths(ci);
                    }
                }
            }
        }
        /// <summary>
        /// Walks every level below itemList, comparing by reference, and gives the matching node
        /// its new path and name, then refreshes its descendants' paths. Only nodes whose child
        /// list is not null are descended into.
        /// </summary>
        private void FindObjectAndUpdate(TreeViewItemViewModel itemList, TreeViewItemViewModel item, string path, string name)
        {
            foreach (TreeViewItemViewModel childitem in itemList.Children)
            {
                if (childitem == item)
                {
                    SingleItemViewModel singleItem = childitem as SingleItemViewModel;
                    if (singleItem != null)
                    {
                        singleItem.FullPath = path;
                        singleItem.Name = name;
                        if (singleItem.IsDir)
                        {
                            //change paths of all children and their children.
                            UpdateAllModelFilesAndFoldersPaths(singleItem);
                        }
                    }
                }
                else if (childitem.Children != null)
                {
                    FindObjectAndUpdate(childitem, item, path, name);
                }
            }
        }

        private TreeViewItemViewModel FindChildForPath(string path)
        {
            foreach (SingleItemViewModel item in this.Children)
            {
                string directory = FileManager.GetDirectoryPathFromFileNamePath(item.FullPath);
                string directory2 = FileManager.GetDirectoryPathFromFileNamePath(path);
                if (directory == directory2)
                {

                    return item;
                }
                else
                {
                    TreeViewItemViewModel nav = FindInChildren(item, path);
                    if (nav != null)
                    {
                        return nav;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first node whose FullPath equals path exactly, checking each top-level node
        /// and then the subtree below it before moving on. The comparison is ordinal and
        /// case-sensitive, so "C:\Www\a.txt" does not match "C:\www\a.txt". A trailing backslash on
        /// only one side also prevents a match. Returns null when nothing matches.
        /// </summary>
        private TreeViewItemViewModel FindChildForExactPath(string path)
        {
            foreach (SingleItemViewModel item in this.Children)
            {
                if (item.FullPath == path)
                {
                    return item;
                }
                else
                {
                    TreeViewItemViewModel navv = FindChildWithPath(item, path);
                    if (navv != null)
                    {
                        return navv;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order search of the descendants: each child is compared before its own children are
        /// searched, and the first hit is passed up through every recursion level. Children that
        /// are not SingleItemViewModel are not compared but are still searched.
        /// </summary>
        private TreeViewItemViewModel FindChildWithPath(TreeViewItemViewModel item, string path)
        {
            if (item.Children != null)
            {
                foreach (TreeViewItemViewModel tvitem in item.Children)
                {

                    SingleItemViewModel singleItem = tvitem as SingleItemViewModel;
                    if (singleItem != null)
                    {
                        if (singleItem.FullPath == path)
                        {
                            return singleItem;
                        }
                    }
                    if (tvitem.Children != null)
                    {
                        TreeViewItemViewModel navv = FindChildWithPath(tvitem, path);
                        if (navv != null)
                        {
                            return navv;
                        }
                    }
                }
            }
            return null;
        }

        private TreeViewItemViewModel FindInChildren(TreeViewItemViewModel item, string path)
        {
            foreach (TreeViewItemViewModel itemchild in item.Children)
            {
                SingleItemViewModel singleItem = itemchild as SingleItemViewModel;
                if (singleItem != null)
                {
                    string directory = FileManager.GetDirectoryPathFromFileNamePath(singleItem.FullPath);
                    string directory2 = FileManager.GetDirectoryPathFromFileNamePath(path);
                    if (directory == directory2)
                    {
                        return singleItem;
                    }
                }
                if (itemchild.Children != null)
                {
                    TreeViewItemViewModel all = GetAllChildren(itemchild);
                }
            }
            return null;
        }

        private void GetRootElements()
        {
            Task ticket = Task.Factory.StartNew(() =>
            {
                foreach (SingleItemViewModel item in this.Children)
                {
                    TreeViewItemViewModel all = GetAllChildren(item);
                }
            }).ContinueWith((continuation) =>
            {
            });
        }

        private TreeViewItemViewModel GetAllChildren(TreeViewItemViewModel item)
        {
            foreach (TreeViewItemViewModel itemchild in item.Children)
            {
                if (itemchild.Children != null)
                {
                    TreeViewItemViewModel all = GetAllChildren(itemchild);
                }
            }
            return null;
        }

        /// <summary>
        /// Converted from the pack URI on every read; the URI points at an image among the
        /// application's own resources.
        /// </summary>
        public override ImageSource IconSource
        {
            get
            {
                return ISC.ConvertFromInvariantString("pack://application:,,,/Images/filemanager.png") as ImageSource;
            }
        }

        /// <summary>
        /// The setter raises no property change, so bindings only see changes made inside the
        /// current collection.
        /// </summary>
        public ObservableCollection<SingleItemViewModel> Children
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }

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
        /// <summary>
        /// A parameter that is not a SingleItemViewModel, including null, sets the selection to
        /// null.
        /// </summary>
        private void LoadPage(object selectedMenuItem)
        {
            SelectedItemInTree = selectedMenuItem as SingleItemViewModel;
        }
        /// <summary>
        /// Only files are opened. Null or other parameters and directory nodes are ignored, and a
        /// file node is passed as the parameter of the workspace's OpenFileCommand.
        /// </summary>
        private void OpenPage(object selectedMenuItem)
        {
            SingleItemViewModel singleItem = selectedMenuItem as SingleItemViewModel;
            if (singleItem == null)
            {
                return;
            }
            if (!singleItem.IsDir)
            {
                workspace.OpenFileCommand.Execute(singleItem);
            }
        }

        /// <summary>
        /// Does nothing when the tree is empty.
        /// </summary>
        internal void PerformSearch()
        {
            SingleItemViewModel sivm = this._items.FirstOrDefault<SingleItemViewModel>();
            if (sivm == null)
            {
                return;
            }

            // Only the first top-level node is changed; the other nodes keep their selection and
            // expansion state.
            sivm.IsSelected = true;
            sivm.IsExpanded = true;
        }
        /// <summary>
        /// The command parameter is ignored; every execution runs PerformSearch.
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

        public ICommand ItemsDropCommand
        {
            get
            {
                return _itemsDropCommand
                    ?? (_itemsDropCommand = new RelayCommand((param) => ItemsDropHandler(param)));
            }
        }

        private object ItemsDropHandler(object param)
        {
            return null;
        }

        public ICommand ItemsDragCommand
        {
            get
            {
                return _itemsDragCommand
                    ?? (_itemsDragCommand = new RelayCommand((param) => ItemsDragHandler(param)));
            }
        }

        private object ItemsDragHandler(object param)
        {
            return null;
        }

        /// <summary>
        /// Offers Copy or None for three data shapes, checked in turn. A sequence of Assets gives
        /// Copy when it has at least one element, and a single Assets always gives Copy. Anything
        /// else is read as a DataObject file drop list, giving Copy when it holds at least one
        /// path. The drop position is not read; Drop always copies into documentRoot.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            List<Assets> draggedAssets = (dropInfo.Data as IEnumerable<Assets>)?.ToList();
            if (draggedAssets != null)
            {
                dropInfo.Effects = draggedAssets.Any(item => true) ? DragDropEffects.Copy : DragDropEffects.None;
                return;
            }

            Assets El = dropInfo.Data as Assets;
            if (El != null)
            {
                dropInfo.Effects = DragDropEffects.Copy;
                return;
            }
            IEnumerable<string> dragdropfiles = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
            dropInfo.Effects = dragdropfiles.Any(item =>
            {
                String itemExt = System.IO.Path.GetExtension(item);

                return true;
            }) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Copies dropped items into documentRoot in three branches with the same steps. It
        /// confirms the whole copy once, then handles each item. An existing target needs its own
        /// confirmation. A file is copied with overwrite enabled; a missing folder is created
        /// before its contents are copied. Any answer other than Yes, including No, Cancel or
        /// closing the box, ends the whole drop, and items already copied stay. The tree is not
        /// changed here: copies land inside the watched folder, so they raise Created events for
        /// watcher_Created.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is IEnumerable<Assets>)
            {
                var draggedAssets = ((IEnumerable<Assets>)dropInfo.Data).Cast<Assets>().ToList();
                // The prompt appears only for a non-empty list; an empty list skips it, and the
                // loop below copies nothing.
                if (draggedAssets.Count() > 0)
                {
                    MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to copy?", "Confirm copy",
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (sureAnswer != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                dropInfo.Effects = DragDropEffects.Copy;
                foreach (Assets El in draggedAssets)
                {
                    // The target name comes from El.Name, while the source is read from El.Path.
                    string newPath = FileManager.AppendBackSlashOnEndPath(documentRoot) + FileManager.GetFileNameFromPath(El.Name);
                    if (!El.IsFolder)
                    {
                        if (FileManager.FileExists(newPath))
                        {

                            MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite file " + newPath + " ?", "Confirm overwrite",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                            if (sureAnswer != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        // Overwrite is passed as true; when the file already existed, that was
                        // confirmed just above.
                        FileManager.CopyFile(El.Path, newPath, true);
                    }
                    else
                    {
                        // An existing folder is reused after confirmation, and a missing one is
                        // created first; in both cases the source folder's contents are then
                        // copied with overwrite allowed.
                        if (FileManager.DoesDirectoryExists(newPath))
                        {
                            MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite folder " + newPath + " ?", "Confirm overwrite",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                            if (sureAnswer != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        else
                        {
                            FileManager.CheckAndCreateDirectory(newPath);
                        }
                        FileManager.CopyAllFilesFromSourceToDestination(El.Path, newPath, true);
                    }
                }
            }
            else
            {
                // A single Assets is wrapped in a one-element list so the same steps as in the
                // branch above run.
                if (dropInfo.Data is Assets)
                {
                    List<Assets> l2 = new List<Assets>();
                    if (dropInfo.Data is Assets)
                    {
                        l2.Add(dropInfo.Data as Assets);
                    }
                    else
                    {
                        l2 = dropInfo.Data as List<Assets>;
                    }
                    if (l2.Count() > 0)
                    {
                        MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to copy?", "Confirm copy",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (sureAnswer != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    dropInfo.Effects = DragDropEffects.Copy;
                    foreach (Assets El in l2)
                    {
                        string newPath = FileManager.AppendBackSlashOnEndPath(documentRoot) + FileManager.GetFileNameFromPath(El.Name);
                        if (!El.IsFolder)
                        {
                            if (FileManager.FileExists(newPath))
                            {
                                MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite " + newPath + " ?", "Confirm overwrite",
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                if (sureAnswer != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            FileManager.CopyFile(El.Path, newPath, true);
                        }
                        else
                        {
                            if (FileManager.DoesDirectoryExists(newPath))
                            {
                                MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite " + newPath + " ?", "Confirm overwrite",
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                if (sureAnswer != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                FileManager.CheckAndCreateDirectory(newPath);
                            }
                            FileManager.CopyAllFilesFromSourceToDestination(El.Path, newPath, true);
                        }
                    }
                }
                else
                {
                    // Any other data is treated as a DataObject, and its file drop list is used;
                    // each entry is a full path on disk.
                    var dragdropfiles = (((DataObject)dropInfo.Data).GetFileDropList()).Cast<string>().ToList();

                    if (dragdropfiles.Count() > 0)
                    {
                        // Unlike the asset branches, this prompt names the host through HostName.
                        MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to copy files to document root of the host " + HostName + " ?",
                            "Confirm copy", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (sureAnswer != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    dropInfo.Effects = DragDropEffects.Copy;
                    foreach (string s in dragdropfiles)
                    {
                        String itemExt = System.IO.Path.GetExtension(s);
                        string newPath = FileManager.AppendBackSlashOnEndPath(documentRoot) + FileManager.GetFileNameFromPath(s);

                        // Entries are split by FileManager.IsFile; anything not reported as a file
                        // is handled as a folder.
                        if (FileManager.IsFile(s))
                        {
                            if (FileManager.FileExists(newPath))
                            {
                                MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite file " + newPath + " ?", "Confirm overwrite",
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                if (sureAnswer != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            FileManager.CopyFile(s, newPath, true);
                        }
                        else
                        {
                            if (FileManager.DoesDirectoryExists(newPath))
                            {
                                MessageBoxResult sureAnswer = System.Windows.MessageBox.Show("Are you sure you want to overwrite folder " + newPath + " ?", "Confirm overwrite",
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                if (sureAnswer != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                FileManager.CheckAndCreateDirectory(newPath);
                            }
                            FileManager.CopyAllFilesFromSourceToDestination(s, newPath, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the workspace value.
        /// </summary>
        public Workspace workspace
        {
            get
            {
                return _workspace;
            }
            set
            {
                if (_workspace != value)
                {
                    _workspace = value;
                    RaisePropertyChanged("workspace");
                }
            }
        }

        /// <summary>
        /// Set through selectItemCommand by LoadPage; the change notification fires only for a
        /// different value.
        /// </summary>
        public SingleItemViewModel SelectedItemInTree
        {
            get
            {
                return this._SelectedItemInTree;
            }
            set
            {
                if (_SelectedItemInTree != value)
                {
                    _SelectedItemInTree = value;
                    RaisePropertyChanged("SelectedItemInTree");
                }
            }
        }
    }
}
