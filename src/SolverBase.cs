using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Base of the layout searches on one sheet size: the parts, the sheet, the minimum usable
/// leftover, and which parts are in use. A part is committed once a kept layout holds it, and in
/// use while a search attempt holds it; ResetUsage drops the in-search uses between attempts.
/// </summary>
[ComVisible(false)]
public abstract class SolverBase
{
	public NestPart[] parts;

	public int sheetWidth;

	public int sheetHeight;

	/// <summary>
	/// The minimum usable leftover: a gap must be 0 or at least this wide; 0 means no limit.
	/// </summary>
	public int kerf;

	/// <summary>
	/// Uses per part, committed ones included; the selectors read it as UsedCounts.
	/// </summary>
	protected IntList usedCounts = new IntList();

	protected IntList widths = new IntList();

	protected IntList heights = new IntList();

	protected IntList priorities = new IntList();

	protected IntList quantities = new IntList();

	protected IntList remainingQuantities = new IntList();

	/// <summary>
	/// Rows planned by a dispatcher: part indexes, -i-1 for part i rotated.
	/// </summary>
	protected List<IntList> plannedRows = new List<IntList>();

	protected int remainingCount;

	protected int iteration;

	protected bool continued;

	protected bool debug;

	private IntList committed = new IntList();

	private SearchMode searchMode = SearchMode.Fast;

	private bool allowVertical = true;

	private bool allowHorizontal = true;

	protected abstract bool Run();

	/// <summary>
	/// Prepares one entry pair per part for the dispatchers: the part upright at 2i and turned at
	/// 2i+1, with its across and along sizes, its signed index and quantity; the pair shares one
	/// remaining quantity.
	/// </summary>
	protected virtual void Optimize()
	{
		this.widths.SetCount(0);
		this.heights.SetCount(0);
		this.priorities.SetCount(0);
		this.quantities.SetCount(0);
		this.remainingQuantities.SetCount(0);
		for (int i = 0; i < this.parts.Length; i++)
		{
			NestPart part = this.parts[i];
			this.widths.Add(part.Width);
			this.heights.Add(part.Height);
			this.priorities.Add(i);
			this.quantities.Add(this.IsAvailable(i) ? 1 : 0);
			this.widths.Add(part.Height);
			this.heights.Add(part.Width);
			this.priorities.Add(-i - 1);
			this.quantities.Add(this.IsAvailable(i) && part.CanRotate() ? 1 : 0);
			this.remainingQuantities.Add(this.IsAvailable(i) ? 1 : 0);
		}
	}

	/// <summary>
	/// Runs the search; afterwards only committed parts count as used.
	/// </summary>
	public bool Execute()
	{
		this.Optimize();
		bool result = this.Run();
		this.ResetUsage();
		return result;
	}

	/// <summary>
	/// Sizes the per-part lists to the parts and clears every committed mark.
	/// </summary>
	public void Initialize()
	{
		this.committed.SetCount(this.parts.Length);
		this.usedCounts.SetCount(this.parts.Length);
		for (int i = 0; i < this.parts.Length; i++)
		{
			this.committed.Set(i, 0);
			this.usedCounts.Set(i, 0);
		}
	}

	public bool IsAvailable(int part)
	{
		return !this.parts[part].Placed && this.usedCounts.Get(part) <= 0;
	}

	/// <summary>
	/// Sets the committed mark of a part: true holds it, false frees it.
	/// </summary>
	public void ReleasePart(int part, bool used)
	{
		this.committed.Set(part, used ? 1 : 0);
		this.usedCounts.Set(part, used ? 1 : 0);
	}

	public SearchMode GetMaxDepth()
	{
		return this.searchMode;
	}

	public void SetSearchMode(SearchMode value)
	{
		this.searchMode = value;
	}

	public bool AllowVertical()
	{
		return this.allowVertical;
	}

	/// <summary>
	/// Allows strips across the width (columns).
	/// </summary>
	public void SetAllowRotation(bool value)
	{
		this.allowVertical = value;
	}

	public bool AllowHorizontal()
	{
		return this.allowHorizontal;
	}

	/// <summary>
	/// Allows strips down the height (rows).
	/// </summary>
	public void SetStrictOrder(bool value)
	{
		this.allowHorizontal = value;
	}

	/// <summary>
	/// A node for the part, upright or rotated, which takes one use of it.
	/// </summary>
	protected TreeNode CreateNode(int part, bool rotated)
	{
		this.usedCounts.Set(part, this.usedCounts.Get(part) + 1);
		this.remainingCount--;
		return new TreeNode(part, rotated);
	}

	/// <summary>
	/// Takes (use) or gives back one use of each part in the node and its sibling subtree, and in
	/// its child chain too when withChildren is set.
	/// </summary>
	protected void UpdateUsage(TreeNode node, bool use, bool withChildren)
	{
		if (node == null)
		{
			return;
		}
		if (!node.CheckFlag())
		{
			int part = node.GetIndex();
			this.usedCounts.Set(part, this.usedCounts.Get(part) + (use ? 1 : -1));
			this.remainingCount += use ? -1 : 1;
		}
		this.UpdateUsage(node.GetSibling(), use, true);
		if (withChildren)
		{
			this.UpdateUsage(node.GetChild(), use, true);
		}
	}

	/// <summary>
	/// The shortest length along the strip that the part needs, upright or rotated, or
	/// int.MaxValue when it fits neither way.
	/// </summary>
	protected int MeasureLeftover(NestPart part, int width, int height, bool vertical)
	{
		int length = int.MaxValue;
		if (part.Width <= width && part.Height <= height)
		{
			length = vertical ? part.Height : part.Width;
		}
		if (part.CanRotate() && part.Height <= width && part.Width <= height)
		{
			length = System.Math.Min(length, vertical ? part.Width : part.Height);
		}
		return length;
	}

	/// <summary>
	/// Debug check of a relinked chain node: a part node must name an existing part.
	/// </summary>
	protected void ValidateNode(TreeNode node)
	{
		if (!node.CheckFlag() && node.GetIndex() >= this.parts.Length)
		{
			throw new System.InvalidOperationException("Chain node names part " + node.GetIndex());
		}
	}

	/// <summary>
	/// Drops the uses of the current attempt; committed parts stay used.
	/// </summary>
	protected void ResetUsage()
	{
		for (int i = 0; i < this.parts.Length; i++)
		{
			this.usedCounts.Set(i, this.committed.Get(i));
		}
	}

	/// <summary>
	/// Parts neither committed nor placed.
	/// </summary>
	protected int CountRemaining()
	{
		int count = 0;
		for (int i = 0; i < this.parts.Length; i++)
		{
			if (!this.parts[i].Placed && this.committed.Get(i) == 0)
			{
				count++;
			}
		}
		return count;
	}
}
