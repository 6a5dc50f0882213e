/*
 * Shows a wizard page where the user ticks which source-safe projects to convert. Initialize
 * builds a checkable tree from the job's root item and fetches child nodes only when a node is
 * expanded. Checking a box walks the tree again to decide whether Next is enabled. MoveNext
 * collects the topmost checked nodes and hands their items to the job before navigating on.
 * Initialize must run before any handler fires, because the handlers use _containerWindow and
 * _rootVssView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dalraren.Krepost.Common.SourceSafe;
using Dalraren.Krepost.Forms;

namespace Dalraren.Krepost.Forms
{
    ///<summary>
    ///  Interaction logic for WizardPage20.xaml
    ///</summary>
    public sealed partial class WizardPage20 : UserControl, IWizardPage
    {
        MainWindow _containerWindow;

        /// <summary>
        /// Root node of the tree. It is wrapped in a one-element list because the tree view's
        /// ItemsSource needs a collection.
        /// </summary>
        CheckableTreeNode _rootVssView;
        List<CheckableTreeNode> _rootVssViewItems;

        ///<summary>
        ///  Initializes a new instance of the WizardPage20 class.
        ///</summary>
        public WizardPage20()
        {
            InitializeComponent();
            // Both handlers are attached to the page itself, so expand and check events bubbling
            // up from any tree item reach them.
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(this._ProjectTreeNodeExpand));
            AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(this._TreeCheckBox_Checked));
        }

        #region IWizardPage Members

        ///<summary>
        ///  Raised when form is displayed. Load data and initialize controls.
        ///</summary>
        ///<param name="window">Main window of wizard.</param>
        public void Initialize(MainWindow window)
        {
            _containerWindow = window;
            _containerWindow.FormTitle = "Connect";
            _containerWindow.FormSubTitle = "Which VSS projects to convert?";
            _containerWindow.IsBackButtonEnabled = false;
            _containerWindow.IsNextButtonEnabled = false;
            _containerWindow.IsCancelButtonEnabled = true;
            _containerWindow.FormStatusMessage = string.Empty;
            detailText.Text = string.Empty;
            nameText.Text = string.Empty;
            // The tree is built only once, so a later call to Initialize keeps the existing nodes
            // and their check states.
            if (this._rootVssViewItems == null || _rootVssView == null)
            {
                _rootVssView = _GetTreeNode(_containerWindow.Job.GetRootItem());
                _rootVssView.IsChecked = true;
                _rootVssView.InitializeHierarchy();
                _rootVssViewItems = new List<CheckableTreeNode>() { _rootVssView };
            }
            itemTree.ItemsSource = _rootVssViewItems;
            itemTree.Focus();
        }

        ///<summary>
        ///  Raised when the user moves on. Stores the selected projects and shows the next page.
        ///</summary>
        public void MoveNext()
        {
            List<VSSItem> vssFolders = new List<VSSItem>();

            List<CheckableTreeNode> checkedItems = new List<CheckableTreeNode>();
            _BuildRootList(checkedItems, _rootVssView);
            if (checkedItems.Count == 0)
            {
                MessageBox.Show(
                  "No VSS projects selected, please select one at least",
                  "Projects not selected",
                  MessageBoxButton.OK,
                  MessageBoxImage.Error);
                // Next stays disabled until a new check event finds at least one checked node
                // again.
                _containerWindow.IsNextButtonEnabled = false;
                return;
            }
            foreach (CheckableTreeNode item in checkedItems)
            {
                vssFolders.Add(item.sourceSafeItem);
            }
            // The items are passed in depth-first tree order, as _BuildRootList found them.
            _containerWindow.Job.SortItems(vssFolders);
            _containerWindow.NavigateTo(new WizardPage30());
        }

        #endregion

        void _ProjectTreeNodeExpand(Object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                TreeViewItem expandedItem = (TreeViewItem)e.OriginalSource;
                CheckableTreeNode expandedNode = expandedItem.DataContext as CheckableTreeNode;
                // IsSelected serves as an "already loaded" flag, set by _FillChildNodes, so
                // expanding the node again does not reload it.
                if (expandedNode != null && expandedNode.IsSelected == false)
                {
                    // This removes the "Loading..." placeholder before the real children are
                    // added.
                    expandedNode.Children.Clear();
                    _FillChildNodes(expandedNode);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        void _TreeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                List<CheckableTreeNode> checkedItems = new List<CheckableTreeNode>();
                _BuildRootList(checkedItems, _rootVssView);
                _containerWindow.IsNextButtonEnabled = checkedItems.Count > 0;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Project items get a placeholder child so the tree shows an expander before their
        /// contents are fetched.
        /// </summary>
        CheckableTreeNode _GetTreeNode(VSSItem item)
        {
            string itemName = item.Name;
            // The root item "$/" has no name, so its spec is used as the label.
            if (string.IsNullOrEmpty(itemName) && item.Spec == @"$/")
            {
                itemName = item.Spec;
            }
            CheckableTreeNode tn = new CheckableTreeNode(itemName, item);
            if (item.Type == VSSItemType.Project)
            {
                tn.AddChild(new CheckableTreeNode("Loading..."));
            }

            return tn;
        }

        /// <summary>
        /// Collects the highest checked nodes. A checked node is added and its subtree is skipped.
        /// A partly checked (null) node is searched recursively. An unchecked node is ignored. For
        /// example, a partial root with child A checked and child B unchecked yields only [A].
        /// </summary>
        void _BuildRootList(List<CheckableTreeNode> checkedItems, CheckableTreeNode node)
        {
            if (node.IsChecked == true)
            {
                checkedItems.Add(node);
            }
            else if (node.IsChecked == null)
            {
                foreach (CheckableTreeNode child in node.Children)
                {
                    _BuildRootList(checkedItems, child);
                }
            }
        }

        void _FillChildNodes(CheckableTreeNode node)
        {
            VSSItem item = node.sourceSafeItem;
            // Only ItemReference items can list their contents. Any other item is left unchanged
            // and is not flagged as loaded.
            if (!node.IsSelected && item is ItemReference)
            {
                List<VSSItem> folders = (item as ItemReference).GetItems();
                CheckableTreeNode child;
                foreach (VSSItem folder in folders)
                {
                    child = _GetTreeNode(folder);
                    node.AddChild(child);
                }
                node.InitializeHierarchy();
                // Marks the node as loaded, so later expansions skip the fetch.
                node.IsSelected = true;
            }
        }
    }
}
