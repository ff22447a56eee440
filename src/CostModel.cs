using System.Runtime.InteropServices;

/// <summary>
/// Sizes, areas and costs of layout trees and strips, and the settings of one layout job. A
/// vertical strip is a column as tall as the sheet, packed across its width; a horizontal strip is
/// a row. In a tree, the child continues the strip and the sibling fills across it.
/// </summary>
[ComVisible(false)]
public class CostModel
{
	public NestPart[] Parts;

	public SegmentList Segments;

	private NestingFacade facade;

	private int kerf;

	private int sheetHeight;

	private int sheetWidth;

	private int searchMode;

	public CostModel()
	{
	}

	/// <summary>
	/// Width of the node's own part, turned when the node is rotated, or of its free block.
	/// </summary>
	public virtual int GetWidth(TreeNode node)
	{
		if (node.CheckFlag())
		{
			return ((SwappableTreeNode)node).GetValue();
		}
		NestPart part = this.Parts[node.GetIndex()];
		return node.IsFlagged() ? part.Height : part.Width;
	}

	public virtual int GetHeight(TreeNode node)
	{
		if (node.CheckFlag())
		{
			return ((SwappableTreeNode)node).GetSecondValue();
		}
		NestPart part = this.Parts[node.GetIndex()];
		return node.IsFlagged() ? part.Width : part.Height;
	}

	/// <summary>
	/// Width of a row: the widths along its tree's child chain.
	/// </summary>
	public int GetNodeWidth(ChainNode chain)
	{
		int width = 0;
		for (TreeNode node = chain.Tree; node != null; node = node.GetChild())
		{
			width += this.GetWidth(node);
		}
		return width;
	}

	/// <summary>
	/// Height of a column: the heights along its tree's child chain.
	/// </summary>
	public int GetNodeHeight(ChainNode chain)
	{
		int height = 0;
		for (TreeNode node = chain.Tree; node != null; node = node.GetChild())
		{
			height += this.GetHeight(node);
		}
		return height;
	}

	/// <summary>
	/// Thickness of a strip along the packing axis.
	/// </summary>
	public int GetLength(ChainNode chain)
	{
		return chain.IsVertical ? this.GetWidth(chain.Tree) : this.GetHeight(chain.Tree);
	}

	/// <summary>
	/// Part area of the node, its sibling subtree and its child chain.
	/// </summary>
	public double GetArea(TreeNode node)
	{
		if (node == null)
		{
			return 0.0;
		}
		return this.GetValue(node) + this.GetArea(node.GetChild());
	}

	/// <summary>
	/// Part area of the node and its sibling subtree, without its child chain.
	/// </summary>
	public double GetValue(TreeNode node)
	{
		double area = 0.0;
		if (!node.CheckFlag())
		{
			area = (double)this.GetWidth(node) * this.GetHeight(node);
		}
		return area + this.GetArea(node.GetSibling());
	}

	/// <summary>
	/// A cost to compare placements of one part: the free area in its sibling subtree.
	/// </summary>
	public double Score(TreeNode node)
	{
		return this.FreeArea(node.GetSibling());
	}

	private double FreeArea(TreeNode node)
	{
		if (node == null)
		{
			return 0.0;
		}
		double area = 0.0;
		if (node.CheckFlag())
		{
			area = (double)this.GetWidth(node) * this.GetHeight(node);
		}
		return area + this.FreeArea(node.GetSibling()) + this.FreeArea(node.GetChild());
	}

	/// <summary>
	/// A free node is the one chain entry that must stay where it is: a selection keeps or drops
	/// parts, never the free space behind them.
	/// </summary>
	public bool IsRequired(TreeNode node)
	{
		return node.CheckFlag();
	}

	/// <summary>
	/// Width of a column chain: its root and the row beside it.
	/// </summary>
	public int GetTreeWidth(TreeNode root)
	{
		int width = this.GetWidth(root);
		for (TreeNode node = root.GetSibling(); node != null; node = node.GetChild())
		{
			width += this.GetWidth(node);
		}
		return width;
	}

	/// <summary>
	/// Height of a row chain: its root and the column below it.
	/// </summary>
	public int GetTreeHeight(TreeNode root)
	{
		int height = this.GetHeight(root);
		for (TreeNode node = root.GetSibling(); node != null; node = node.GetChild())
		{
			height += this.GetHeight(node);
		}
		return height;
	}

	/// <summary>
	/// Part area over all sheets in Segments.
	/// </summary>
	public double GetUsedArea()
	{
		double area = 0.0;
		for (int i = 0; i < this.Segments.Count(); i++)
		{
			area += this.GetChainArea(this.Segments.GetItem(i));
		}
		return area;
	}

	/// <summary>
	/// Part area of a chain: its tree, branch and the strips after it.
	/// </summary>
	public double GetChainArea(ChainNode chain)
	{
		if (chain == null)
		{
			return 0.0;
		}
		return this.GetArea(chain.Tree) + this.GetChainArea(chain.Branch) + this.GetChainArea(chain.Next);
	}

	/// <summary>
	/// Free area of a chain: the free blocks in its trees, branch and the strips after it.
	/// </summary>
	public double GetFreeArea(ChainNode chain)
	{
		if (chain == null)
		{
			return 0.0;
		}
		return this.FreeArea(chain.Tree) + this.GetFreeArea(chain.Branch) + this.GetFreeArea(chain.Next);
	}

	/// <summary>
	/// Length of the free strips along a sheet's chain.
	/// </summary>
	public int GetFreeLength(ChainNode chain)
	{
		int length = 0;
		for (ChainNode node = chain; node != null; node = node.Next)
		{
			if (node.Tree.CheckFlag())
			{
				length += this.GetLength(node);
			}
		}
		return length;
	}

	public NestingFacade GetFacade()
	{
		return this.facade;
	}

	public void SetFacade(NestingFacade value)
	{
		this.facade = value;
	}

	public int GetKerf()
	{
		return this.kerf;
	}

	public void SetKerf(int value)
	{
		this.kerf = value;
	}

	public int GetSheetHeight()
	{
		return this.sheetHeight;
	}

	public void SetSheetHeight(int value)
	{
		this.sheetHeight = value;
	}

	public int GetSheetWidth()
	{
		return this.sheetWidth;
	}

	public void SetSheetWidth(int value)
	{
		this.sheetWidth = value;
	}

	public int GetSearchMode()
	{
		return this.searchMode;
	}

	public void SetSearchMode(int value)
	{
		this.searchMode = value;
	}
}
