/*
 * A node in a tree linked by one child and one sibling pointer, storing an index with a sign flag
 * in rawValue. Operations recurse through both links: Clone copies the whole structure and Reverse
 * swaps child and sibling everywhere. Prune and CountNodes stop at nodes whose virtual ComputeFlag
 * is true, which this base class never reports.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public class TreeNode
{
  /// <summary>
  /// Flagged indexes are stored as -1 - index, so index 3 flagged is -4 and index 0 flagged is -1;
  /// a non-negative value means unflagged.
  /// </summary>
  protected int rawValue;
  private TreeNode child;
  private TreeNode sibling;

  public TreeNode(int index, bool flagged)
  {
    if (flagged)
    {
      this.rawValue = -1 - index;
    }
    else
    {
      this.rawValue = index;
    }
  }

  public TreeNode(int index)
  {
    this.rawValue = index;
  }

  public TreeNode()
  {
  }

  protected virtual bool ComputeFlag()
  {
    return false;
  }

  public virtual void Reset()
  {
  }

  public bool CheckFlag()
  {
    return this.ComputeFlag();
  }

  protected virtual void SetChild(TreeNode node)
  {
    this.child = node;
  }

  public TreeNode GetChild()
  {
    return this.child;
  }

  public void AttachChild(TreeNode node)
  {
    this.SetChild(node);
  }

  protected virtual void SetSibling(TreeNode node)
  {
    this.sibling = node;
  }

  public TreeNode GetSibling()
  {
    return this.sibling;
  }

  public void AttachSibling(TreeNode node)
  {
    this.SetSibling(node);
  }

  /// <summary>
  /// Follows child links only and returns the deepest node on that path.
  /// </summary>
  public TreeNode GetRoot()
  {
    if (this.child != null)
      return this.child.GetRoot();
    return this;
  }

  /// <summary>
  /// Always builds a base TreeNode, so subclasses must override it to keep their type.
  /// </summary>
  public virtual TreeNode Clone()
  {
    TreeNode copy = new TreeNode(this.rawValue);
    if (this.GetSibling() != null)
      copy.AttachSibling(this.GetSibling().Clone());
    if (this.GetChild() != null)
      copy.AttachChild(this.GetChild().Clone());
    return copy;
  }

  public bool IsFlagged()
  {
    return this.rawValue < 0;
  }

  public int GetIndex()
  {
    if (this.rawValue < 0)
      return -this.rawValue - 1;
    return this.rawValue;
  }

  public int GetRawValue()
  {
    return this.rawValue;
  }

  /// <summary>
  /// Toggles the flag while keeping the index: 3 becomes -4 and -4 becomes 3.
  /// </summary>
  public virtual void Flip()
  {
    this.rawValue = -this.rawValue - 1;
  }

  /// <summary>
  /// Swaps sibling and child on this node and on everything reachable, flipping each node whose
  /// CheckFlag is true. The swap comes first, so the recursion follows the swapped links.
  /// </summary>
  public void Reverse()
  {
    TreeNode node = this.GetSibling();
    this.AttachSibling(this.GetChild());
    this.AttachChild(node);
    if (this.CheckFlag())
      this.Flip();
    if (this.GetSibling() != null)
      this.GetSibling().Reverse();
    if (this.GetChild() == null)
      return;
    this.GetChild().Reverse();
  }

  /// <summary>
  /// Walks down the child chain and cuts it at the first child whose CheckFlag is true; siblings
  /// are not visited.
  /// </summary>
  public void Prune()
  {
    if (this.child == null)
      return;
    if (this.child.CheckFlag())
      this.child = null;
    else
      this.child.Prune();
  }

  /// <summary>
  /// Replaces the index but keeps the current flag state.
  /// </summary>
  public void SetIndex(int index)
  {
    if (this.IsFlagged())
      this.rawValue = -1 - index;
    else
      this.rawValue = index;
  }

  /// <summary>
  /// Counts this node and its sibling and child subtrees, skipping every node whose CheckFlag is
  /// true together with everything linked under it.
  /// </summary>
  public int CountNodes()
  {
    if (this.CheckFlag())
      return 0;
    int count = 1;
    if (this.GetSibling() != null)
      count += this.GetSibling().CountNodes();
    if (this.GetChild() != null)
      count += this.GetChild().CountNodes();
    return count;
  }
}
