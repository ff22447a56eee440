using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Commits a group of sheet layouts: each part goes onto its line with its position, rotation and
/// sheet, each cut into the cut tree of its sheet, and each free block into the waste pieces.
/// Layouts are in grid units, the results in real units.
/// </summary>
[ComVisible(false)]
public sealed class PlacementContext : CostModel
{
	/// <summary>The cut tree, one node per stock.</summary>
	public RouteSet CutTree;

	/// <summary>The lines of the parts, in the order of Parts.</summary>
	public CapacityRule Lines;

	/// <summary>Each part's orientation before nesting.</summary>
	public BitArray InitialStates;

	/// <summary>Real length of one grid unit.</summary>
	public double Scale;

	/// <summary>Where free blocks go; none are kept when null.</summary>
	public CapacityRule WastePieces;

	/// <summary>The stock of the group's first sheet; sheet i is stock StartIndex + i.</summary>
	public int StartIndex;

	private int placedCount;

	private int sheet;

	/// <summary>The parts placed on the current sheet, in grid units.</summary>
	private List<IntRect> placed = new List<IntRect>();

	public PlacementContext()
	{
	}

	public void Commit()
	{
		this.placedCount = 0;
		for (int i = 0; i < this.Segments.Count(); i++)
		{
			this.sheet = this.StartIndex + i;
			this.placed.Clear();
			ChainNode chain = this.Segments.GetItem(i);
			int width = chain.IsVertical ? this.GetChainLength(chain) : this.GetNodeWidth(chain);
			int height = chain.IsVertical ? this.GetNodeHeight(chain) : this.GetChainLength(chain);
			this.CommitChain(chain, 0, 0);
			// A planned sheet can reach past its first strip, so the parts widen the region too.
			for (int k = 0; k < this.placed.Count; k++)
			{
				width = System.Math.Max(width, this.placed[k].X2);
				height = System.Math.Max(height, this.placed[k].Y2);
			}
			this.AddCuts(this.CutTree.GetNode(this.sheet), this.placed, 0, 0, width, height, chain.IsVertical);
		}
	}

	/// <summary>The number of parts the last Commit placed.</summary>
	public int GetPlacedCount()
	{
		return this.placedCount;
	}

	private int GetChainLength(ChainNode chain)
	{
		int length = 0;
		for (; chain != null; chain = chain.Next)
		{
			length += this.GetLength(chain);
		}
		return length;
	}

	/// <summary>
	/// Strips follow one another from (x, y); a branch fills the area after its strip's tree.
	/// </summary>
	private void CommitChain(ChainNode chain, int x, int y)
	{
		for (; chain != null; chain = chain.Next)
		{
			int length = this.GetLength(chain);
			int along = this.CommitTree(chain.Tree, x, y, chain.IsVertical);
			if (chain.IsVertical)
			{
				if (chain.Branch != null)
				{
					this.CommitChain(chain.Branch, x, y + along);
				}
				x += length;
			}
			else
			{
				if (chain.Branch != null)
				{
					this.CommitChain(chain.Branch, x + along, y);
				}
				y += length;
			}
		}
	}

	/// <summary>
	/// Lays out a strip tree from (x, y): the child goes on along the strip, the sibling beside
	/// the node across it. Returns the length the tree takes along its strip.
	/// </summary>
	private int CommitTree(TreeNode node, int x, int y, bool vertical)
	{
		int along = 0;
		for (; node != null; node = node.GetChild())
		{
			int width = this.GetWidth(node);
			int height = this.GetHeight(node);
			if (node.CheckFlag())
			{
				this.AddWaste(x, y, width, height);
			}
			else
			{
				this.PlacePart(node, x, y);
				this.placed.Add(new IntRect(x, y, x + width, y + height));
			}
			if (vertical)
			{
				if (node.GetSibling() != null)
				{
					this.CommitTree(node.GetSibling(), x + width, y, false);
				}
				y += height;
				along += height;
			}
			else
			{
				if (node.GetSibling() != null)
				{
					this.CommitTree(node.GetSibling(), x, y + height, true);
				}
				x += width;
				along += width;
			}
		}
		return along;
	}

	/// <summary>
	/// The line first turns back to its orientation from before nesting, then turns again when
	/// the node is rotated.
	/// </summary>
	private void PlacePart(TreeNode node, int x, int y)
	{
		int index = node.GetIndex();
		CutLine line = (CutLine)this.Lines.GetItem(index);
		if (this.InitialStates[index] != line.IsRotated())
		{
			line.Rotate();
		}
		line.SetX(x * this.Scale);
		line.SetY(y * this.Scale);
		line.SetSheetIndex(this.sheet);
		if (node.IsFlagged())
		{
			line.Rotate();
		}
		line.SetPlaced(true);
		this.placedCount++;
	}

	private void AddWaste(int x, int y, int width, int height)
	{
		if (this.WastePieces == null || width <= 0 || height <= 0)
		{
			return;
		}
		CutLine line = new CutLine(width * this.Scale, height * this.Scale);
		line.SetX(x * this.Scale);
		line.SetY(y * this.Scale);
		line.SetSheetIndex(this.sheet);
		line.SetIsWaste(true);
		this.WastePieces.Add(line);
		line.SetName(this.WastePieces.GetCount().ToString());
	}

	/// <summary>
	/// Cuts the region (x1, y1)-(x2, y2) the guillotine way: a straight cut through the whole
	/// region that runs through no part, between two groups of parts where there is one, else
	/// along a part's edge to cut off free space. The node becomes the cut and its children the
	/// two sides. A region with no parts, or none that a straight cut can free, stays a leaf.
	/// </summary>
	private void AddCuts(RouteNode node, List<IntRect> parts, int x1, int y1, int x2, int y2, bool vertical)
	{
		if (parts.Count == 0)
		{
			return;
		}
		int cut = this.FindCut(parts, x1, x2, vertical, true);
		if (cut < 0)
		{
			vertical = !vertical;
			cut = this.FindCut(parts, vertical ? x1 : y1, vertical ? x2 : y2, vertical, true);
		}
		if (cut < 0)
		{
			cut = this.FindCut(parts, vertical ? x1 : y1, vertical ? x2 : y2, vertical, false);
		}
		if (cut < 0)
		{
			vertical = !vertical;
			cut = this.FindCut(parts, vertical ? x1 : y1, vertical ? x2 : y2, vertical, false);
		}
		if (cut < 0)
		{
			return;
		}
		List<IntRect> before = new List<IntRect>();
		List<IntRect> after = new List<IntRect>();
		for (int i = 0; i < parts.Count; i++)
		{
			if ((vertical ? parts[i].X2 : parts[i].Y2) <= cut)
			{
				before.Add(parts[i]);
			}
			else
			{
				after.Add(parts[i]);
			}
		}
		node.Start.X = (vertical ? cut : x1) * this.Scale;
		node.Start.Y = (vertical ? y1 : cut) * this.Scale;
		node.End.X = (vertical ? cut : x2) * this.Scale;
		node.End.Y = (vertical ? y2 : cut) * this.Scale;
		node.SetFirstChild(new RouteNode());
		node.SetSecondChild(new RouteNode());
		if (vertical)
		{
			this.AddCuts(node.GetFirstChild(), before, x1, y1, cut, y2, true);
			this.AddCuts(node.GetSecondChild(), after, cut, y1, x2, y2, true);
		}
		else
		{
			this.AddCuts(node.GetFirstChild(), before, x1, y1, x2, cut, false);
			this.AddCuts(node.GetSecondChild(), after, x1, cut, x2, y2, false);
		}
	}

	/// <summary>
	/// A position strictly inside (low, high) on a part edge that no part crosses; with split, one
	/// that has parts on both sides. Returns -1 when there is none.
	/// </summary>
	private int FindCut(List<IntRect> parts, int low, int high, bool vertical, bool split)
	{
		for (int i = 0; i < parts.Count; i++)
		{
			for (int edge = 0; edge < 2; edge++)
			{
				int cut = vertical ? (edge == 0 ? parts[i].X2 : parts[i].X1) : (edge == 0 ? parts[i].Y2 : parts[i].Y1);
				if (cut <= low || cut >= high)
				{
					continue;
				}
				bool crossed = false;
				int before = 0;
				for (int j = 0; j < parts.Count && !crossed; j++)
				{
					int start = vertical ? parts[j].X1 : parts[j].Y1;
					int end = vertical ? parts[j].X2 : parts[j].Y2;
					crossed = start < cut && end > cut;
					if (end <= cut)
					{
						before++;
					}
				}
				if (!crossed && (!split || (before > 0 && before < parts.Count)))
				{
					return cut;
				}
			}
		}
		return -1;
	}
}
