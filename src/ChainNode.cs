using System.Runtime.InteropServices;

/// <summary>
/// One strip of a sheet: a column (vertical) or a row, laid out by its tree. A sheet is a chain of
/// strips along Next; Branch holds a sub-chain that fills a free area of this strip.
/// </summary>
[ComVisible(false)]
public sealed class ChainNode
{
	public ChainNode Next;

	public ChainNode Branch;

	public TreeNode Tree;

	public bool IsVertical;

	public ChainNode()
	{
	}

	/// <summary>
	/// Turns the strip to the other orientation: the tree is mirrored on the diagonal, so its
	/// parts turn too.
	/// </summary>
	public void Transpose()
	{
		this.IsVertical = !this.IsVertical;
		this.Tree.Reverse();
		this.FlipParts(this.Tree);
	}

	private void FlipParts(TreeNode node)
	{
		if (node == null)
		{
			return;
		}
		if (!node.CheckFlag())
		{
			node.Flip();
		}
		this.FlipParts(node.GetSibling());
		this.FlipParts(node.GetChild());
	}

	/// <summary>
	/// Area of this strip's own free block: its tree when that is free space, else 0.
	/// </summary>
	public long GetFreeBlockArea()
	{
		if (this.Tree.CheckFlag())
		{
			SwappableTreeNode space = (SwappableTreeNode)this.Tree;
			return (long)space.GetValue() * space.GetSecondValue();
		}
		return 0L;
	}

	/// <summary>
	/// Area of all free space in the trees of this chain, its branches and the strips after it.
	/// </summary>
	public long GetFreeArea()
	{
		long area = ChainNode.FreeArea(this.Tree);
		if (this.Branch != null)
		{
			area += this.Branch.GetFreeArea();
		}
		if (this.Next != null)
		{
			area += this.Next.GetFreeArea();
		}
		return area;
	}

	private static long FreeArea(TreeNode node)
	{
		if (node == null)
		{
			return 0L;
		}
		long area = 0L;
		if (node.CheckFlag())
		{
			SwappableTreeNode space = (SwappableTreeNode)node;
			area = (long)space.GetValue() * space.GetSecondValue();
		}
		return area + ChainNode.FreeArea(node.GetSibling()) + ChainNode.FreeArea(node.GetChild());
	}

	/// <summary>
	/// A deep copy of the strip, its tree, branch and the strips after it.
	/// </summary>
	public ChainNode Clone()
	{
		ChainNode copy = new ChainNode();
		copy.IsVertical = this.IsVertical;
		copy.Tree = this.Tree.Clone();
		if (this.Branch != null)
		{
			copy.Branch = this.Branch.Clone();
		}
		if (this.Next != null)
		{
			copy.Next = this.Next.Clone();
		}
		return copy;
	}

	public ChainNode GetLast()
	{
		ChainNode node = this;
		while (node.Next != null)
		{
			node = node.Next;
		}
		return node;
	}

	/// <summary>
	/// Strips along Next, this one included.
	/// </summary>
	public int CountNodes()
	{
		int count = 0;
		for (ChainNode node = this; node != null; node = node.Next)
		{
			count++;
		}
		return count;
	}

	/// <summary>
	/// Part nodes in the trees of this chain, its branches and the strips after it.
	/// </summary>
	public int CountParts()
	{
		int count = this.Tree.CountNodes();
		if (this.Branch != null)
		{
			count += this.Branch.CountParts();
		}
		if (this.Next != null)
		{
			count += this.Next.CountParts();
		}
		return count;
	}
}
