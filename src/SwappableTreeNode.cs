/*
 * A TreeNode variant that carries a second value and whose flag always reads as set. Because of
 * that, Reverse swaps the two values at each such node, a parent's Prune cuts it off, and
 * CountNodes counts neither it nor anything linked under it.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class SwappableTreeNode : TreeNode
{
  private int secondValue;

  public SwappableTreeNode(int value, int secondValue)
    : base(value)
  {
    this.secondValue = secondValue;
  }

  protected override bool ComputeFlag()
  {
    return true;
  }

  protected override void SetChild(TreeNode node)
  {
    base.SetChild(node);
  }

  protected override void SetSibling(TreeNode node)
  {
    base.SetSibling(node);
  }

  /// <summary>
  /// Swaps the two values, so two calls restore the original pair; Flip does this instead of
  /// changing the sign.
  /// </summary>
  public override void Reset()
  {
    int value = this.rawValue;
    this.rawValue = this.secondValue;
    this.secondValue = value;
  }

  public override void Flip()
  {
    this.Reset();
  }

  public int GetSecondValue()
  {
    return this.secondValue;
  }

  public void SetSecondValue(int value)
  {
    this.secondValue = value;
  }

  public int GetValue()
  {
    return this.rawValue;
  }

  public void SetValue(int value)
  {
    this.rawValue = value;
  }

  /// <summary>
  /// Deep copy that keeps the subclass and both values, cloning sibling and child recursively.
  /// </summary>
  public override TreeNode Clone()
  {
    SwappableTreeNode copy = new SwappableTreeNode(this.rawValue, this.secondValue);
    if (this.GetSibling() != null)
      copy.AttachSibling(this.GetSibling().Clone());
    if (this.GetChild() != null)
      copy.AttachChild(this.GetChild().Clone());
    return copy;
  }
}
