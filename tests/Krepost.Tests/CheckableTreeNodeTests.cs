using Xunit;

public class CheckableTreeNodeTests
{
    private static CheckableTreeNode Tree()
    {
        CheckableTreeNode root = new CheckableTreeNode("root");
        root.Children.Add(new CheckableTreeNode("a"));
        root.Children.Add(new CheckableTreeNode("b"));
        root.Children[0].Children.Add(new CheckableTreeNode("a1"));
        // Built in full before InitializeHierarchy, so a1 is already under a when the tree is set
        // up; the ticks in both tests travel across all four nodes.
        root.InitializeHierarchy();
        return root;
    }

    [Fact]
    public void ParentTickReachesAllChildren()
    {
        CheckableTreeNode root = Tree();
        root.IsChecked = true;
        Assert.True(root.Children[0].IsChecked);
        Assert.True(root.Children[1].IsChecked);
        Assert.True(root.Children[0].Children[0].IsChecked);
    }

    [Fact]
    public void MixedChildrenMakeParentIndeterminateAndAgreeingChildrenDecide()
    {
        CheckableTreeNode root = Tree();
        root.Children[0].Children[0].IsChecked = true;
        Assert.True(root.Children[0].IsChecked);
        // a follows its only child a1, while root sees a ticked and b not, so root reads null.
        Assert.Null(root.IsChecked);
        root.Children[1].IsChecked = true;
        Assert.True(root.IsChecked);
    }
}
