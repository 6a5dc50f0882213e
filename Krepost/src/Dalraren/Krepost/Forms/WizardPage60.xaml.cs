using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Shell;


namespace Dalraren.Krepost.Forms {
    /// <summary>
    /// WizardPage60
    /// </summary>
    public sealed partial class WizardPage60 : System.Windows.Controls.UserControl, IWizardPage {
        
        private MainWindow mainWindow;
        
        private CheckableTreeNode mRootItem;
        
        private System.Collections.Generic.List<CheckableTreeNode> mStaticRootList;
        
        public WizardPage60() {
            this.InitializeComponent();
            // Registered on the page, so it catches the Expanded event bubbling up from tree items
            // at any depth.
            this.AddHandler(System.Windows.Controls.TreeViewItem.ExpandedEvent, new System.Windows.RoutedEventHandler(this.GenericExpandHandler));
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            // The selection must be a tree node; otherwise a hint is shown and the page stays.
            CheckableTreeNode selectedItem = this.TreeFolders.SelectedItem as CheckableTreeNode;
            if ((selectedItem == null)) {
                this.LblSelectionHint.Text = "Sélectionnez un répertoire.";
                return;
            }
            this.mainWindow.Job.SetRepositoryPath(selectedItem.Path);
            this.mainWindow.NavigateTo(new WizardPage70());
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            this.mainWindow.FormTitle = "Sélectionner le module de travail";
            this.mainWindow.FormSubTitle = "Choisissez le répertoire Subversion qui contient les fichiers sur lesquels vous devez travailler.";
            this.mainWindow.IsBackButtonEnabled = false;
            this.mainWindow.IsNextButtonEnabled = true;
            this.mainWindow.IsCancelButtonEnabled = true;
            this.mainWindow.FormStatusMessage = System.String.Empty;
            this.LblError.Text = System.String.Empty;
            this.LblSelectionHint.Text = System.String.Empty;
            // The tree is built once per page instance; coming back to the page reuses the loaded
            // nodes.
            if (((this.mStaticRootList == null) 
                        || (this.mRootItem == null))) {
                // The root gets a placeholder child so it shows an expander before anything is
                // listed.
                this.mRootItem = this.CreateCheckableTreeNode("(racine)", System.String.Empty, true);
                this.mRootItem.IsChecked = true;
                this.mRootItem.InitializeHierarchy();
                this.mStaticRootList = new System.Collections.Generic.List<CheckableTreeNode>(new CheckableTreeNode[] {
                            this.mRootItem});
            }
            this.TreeFolders.ItemsSource = this.mStaticRootList;
            this.TreeFolders.Focus();
        }
        
        /* When tree is expanded, events come back here. */
        private void GenericExpandHandler(object sender, System.Windows.RoutedEventArgs e) {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try {
                System.Windows.Controls.TreeViewItem item = ((System.Windows.Controls.TreeViewItem)(e.OriginalSource));
                CheckableTreeNode treeNode = (item.DataContext as CheckableTreeNode);
                // IsSelected marks a node as already listed, so only the first expansion queries
                // Subversion. Clearing first drops the placeholder child.
                if (((treeNode != null) 
                            && (treeNode.IsSelected == false))) {
                    treeNode.Children.Clear();
                    this.RebuildSvnStructure(treeNode);
                }
            }
            finally {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        
        /// <summary>
        /// The placeholder child gives a node an expander without listing its contents.
        /// </summary>
        private CheckableTreeNode CreateCheckableTreeNode(string name, string relativePath, bool dummyChild) {
            CheckableTreeNode item = new CheckableTreeNode(name, relativePath);
            if (dummyChild) {
                item.AddChild(new CheckableTreeNode("(XXX-dummy)"));
            }
            return item;
        }
        
        /// <summary>
        /// A checked node is taken whole, without descending. A partly checked node (null) is
        /// searched child by child. An unchecked node is skipped with its subtree.
        /// </summary>
        private void BuildCheckedList(System.Collections.Generic.List<CheckableTreeNode> checkedList, CheckableTreeNode itemToProcess) {
            if ((itemToProcess.IsChecked == true)) {
                checkedList.Add(itemToProcess);
                return;
            }
            if ((itemToProcess.IsChecked.HasValue == false)) {
                foreach (CheckableTreeNode childToProcess in itemToProcess.Children) {
                    this.BuildCheckedList(checkedList, childToProcess);
                }
            }
        }
        
        /**
             * Populate tree at user's request.
             */
        private void RebuildSvnStructure(CheckableTreeNode fromItem) {
            string relativePath = fromItem.Path;
            System.Collections.ObjectModel.Collection<SharpSvn.SvnListEventArgs> entries = this.mainWindow.Job.Job.SvnList(relativePath);
            foreach (SharpSvn.SvnListEventArgs entry in entries) {
                string partialName = entry.EntryUri.ToString();
                // Entry URIs are made relative to the repository root, ignoring case. For example
                // root ".../repo/" and entry ".../repo/trunk/src" give "trunk/src".
                if (partialName.StartsWith(this.mainWindow.Job.Job.RepositoryRootUri.ToString(), System.StringComparison.InvariantCultureIgnoreCase)) {
                    partialName = partialName.Substring(this.mainWindow.Job.Job.RepositoryRootUri.ToString().Length);
                }
                // Only directories get a placeholder, so files show no expander.
                CheckableTreeNode item = this.CreateCheckableTreeNode(entry.Name, partialName, (entry.Entry.NodeKind == SharpSvn.SvnNodeKind.Directory));
                fromItem.AddChild(item);
            }
            // Marks the node as populated even when the listing was empty, so an empty folder is
            // not queried again.
            fromItem.InitializeHierarchy();
            // We have visited and populated this node. Do not do it again.
            fromItem.IsSelected = true;
        }
    }
}
