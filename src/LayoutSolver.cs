/*
 * Lays parts out on sheets in two stages: it grows strips, each a tree of part nodes and
 * free-space placeholders spanning the sheet in one direction, then packs those strips side by
 * side into sheets. Run tries each selector in the allowed orientations. BuildCandidate asks the
 * selector for a start part, and PlaceSelected with the mutually recursive FillVertical and
 * FillHorizontal fills that strip, while SelectChain trims overlong chains with the cover solver.
 * PackSegments or PackSubset then groups the strips into sheets, and a candidate scoring above
 * bestScore replaces segments. Part usage is shared base-class state, so trial builds release the
 * usage of nodes they drop.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

[ComVisible(false), DefaultMember("Item")]
public sealed class LayoutSolver : SolverBase
{
	// Fields
	bool improved;
	/// <summary>
	/// Per-strip work budget for the recursive fills: CanStep resets both at the top level and
	/// counts each deeper fill against stepLimit, and the second-pass loops also stop once
	/// stepCount reaches it.
	/// </summary>
	int stepLimit;
	int stepCount;
	/// <summary>
	/// Used instead of the selectors list when useFinalStep is set; CreateSelectors rebuilds it on
	/// every Run.
	/// </summary>
	BestFitFinder finalStep;
	List<SheetSelectorBase> selectors = new List<SheetSelectorBase>();
	/// <summary>
	/// When set, Run tries only finalStep; otherwise it tries every entry in selectors in order.
	/// </summary>
	bool useFinalStep;
	/// <summary>
	/// Makes BuildCandidate use PackSubset, which builds one sheet from a chosen subset of strips
	/// and releases the rest, instead of PackSegments, which spreads all strips over bins.
	/// </summary>
	bool useSubsets;
	SheetSelectorBase currentSelector;
	/// <summary>
	/// Highest EvaluateScore seen so far. Only ResetScore zeroes it, so it carries across Run
	/// calls, and a Run whose candidates never beat it leaves segments empty.
	/// </summary>
	double bestScore;
	/// <summary>
	/// Length available along a sheet for placing strips side by side: sheetWidth for vertical
	/// strips, sheetHeight for horizontal ones, reduced by kerf before unfilled sheets are packed
	/// again.
	/// </summary>
	int stripLength;	
	/// <summary>
	/// Accepted layout: one entry per sheet, each a Next-linked chain of strips that ends in a
	/// placeholder strip when space is left.
	/// </summary>
	SegmentList segments = new SegmentList();
	/// <summary>
	/// Layout under construction by BuildCandidate. costModel.Segments points at it, and
	/// AcceptCandidate copies it into segments when it scores better.
	/// </summary>
	SegmentList candidateSegments = new SegmentList();	
	/// <summary>
	/// Scratch buffers filled by CollectChain or CollectSegments and read by SolveSelection and
	/// SelectChain. Entries at the same index describe the same item; the optional lists hold only
	/// items costModel does not mark required, and optionalIndexes gives their index in the full
	/// lists.
	/// </summary>
	List<TreeNode> chainNodes = new List<TreeNode>();	
	IntList scaledValues = new IntList();
	IntList sizes = new IntList();	
	IntList scaledOptionalValues = new IntList();
	IntList optionalSizes = new IntList();	
	IntList optionalIndexes = new IntList();
	DoubleList values = new DoubleList();
	DoubleList optionalValues = new DoubleList();	
	/// <summary>
	/// cover picks a subset of items under a capacity in SolveSelection; partitioner assigns strips
	/// to sheets in PackSegments.
	/// </summary>
	SortedPlacementSolver cover = new SortedPlacementSolver();
	BinPackingSolverBase partitioner = new CombinationSolver();	
	/// <summary>
	/// One bit per collected item after SolveSelection, true where the cover solver kept it.
	/// </summary>
	BitArray selection = new BitArray(1);	
	IntList lengths = new IntList();	
	CostModel costModel = new CostModel();

	// Methods
	private SheetSelectorBase Configure(SheetSelectorBase selector)
	{
		// Hands the solver's part tables, sheet size (as PositionX and PositionY) and kerf to
		// selector, and returns it so a selector can be created and configured in one expression.
		selector.Parts = this.parts;
		selector.PositionX = this.sheetWidth;
		selector.PositionY = this.sheetHeight;
		selector.Kerf = this.kerf;
		selector.Quantities = this.quantities;
		selector.RemainingQuantities = this.remainingQuantities;
		selector.Widths = this.widths;
		selector.Heights = this.heights;
		selector.Priorities = this.priorities;
		selector.UsedCounts = this.usedCounts;
		return selector;
	}
	/// <summary>
	/// Rebuilt on each Run so the selectors see the current tables. finalStep is cast back from the
	/// base type that Configure returns.
	/// </summary>
	private void CreateSelectors()
	{
		this.selectors.Clear();
		this.selectors.Add(this.Configure(new BestCandidateSelector()));
		this.selectors.Add(this.Configure(new BestFitSheetSelector()));
		this.finalStep = (BestFitFinder)this.Configure(new BestFitFinder());
	}
	/// <summary>
	/// Rates the candidate as used area over the total area of its sheets; for example, 1,500,000
	/// used on two 1000 by 1000 sheets gives 0.75. A strictly higher score than bestScore sets
	/// improved, and an equal or lower one clears it.
	/// </summary>
	private void EvaluateScore()
	{
		double usedArea = this.costModel.GetUsedArea();
		double width = this.sheetWidth;
		double height = this.sheetHeight;
		double count = this.candidateSegments.Count();
		double score = usedArea / (width * height * count);
		if (score > this.bestScore)
		{
			this.bestScore = score;
			this.improved = true;
			return;
		}
		this.improved = false;
	}
	/// <summary>
	/// Takes the candidate's sheet entries into segments and empties candidateSegments for the next
	/// trial.
	/// </summary>
	private void AcceptCandidate()
	{
		this.segments.CopyFrom(this.candidateSegments);
		this.candidateSegments.ClearAll();
	}
	/// <summary>
	/// Skips a repeat of the previous part's size once its run has used up the remaining length.
	/// A new size resets the caller's remaining to the whole length.
	/// </summary>
	private bool IsNewSize(NestPart part, int length, ref int remaining, ref int lastWidth, ref int lastHeight, bool vertical)
	{
		// The caller subtracts each placed part's extent from remaining, so consecutive equal
		// sizes are offered until their total reaches the length. With length 100 and parts 40
		// long, the first resets remaining to 100, which then falls to 60, 20 and -20, so a fourth
		// copy is refused and the chain's later SelectChain trims the overshoot. Only parts
		// adjacent in the parts array count as repeats.
		if (part.Height == lastHeight && part.Width == lastWidth)
		{
			return remaining > 0;
		}
		remaining = length;
		lastHeight = part.Height;
		lastWidth = part.Width;
		return true;
	}
	/// <summary>
	/// Builds the rotated option and keeps whichever of it and best leaves less free area (the lower
	/// cost score), releasing the other's usage. If candidate wins, it becomes best.
	/// </summary>
	private void PlaceRotated(int depth, int index, int height, int width, ref TreeNode best, ref TreeNode candidate, bool vertical)
	{
		// best's usage is released first so the rotated fill can draw on the parts it held. If the
		// rotated option loses, its usage is released and best's is applied again; if it wins,
		// best's stays released. candidate is assigned before it is read, so callers pass a
		// throwaway local.
		if (best != null)
		{
			this.UpdateUsage(best, false, false);
		}
		candidate = this.CreateNode(index, true);
		if (vertical)
		{
			candidate.AttachSibling(this.FillVertical(width, height, depth));
		}
		else
		{
			candidate.AttachSibling(this.FillHorizontal(width, height, depth));
		}
		if (best != null)
		{
			if (this.costModel.Score(candidate) > this.costModel.Score(best))
			{
				this.UpdateUsage(candidate, false, false);
				this.UpdateUsage(best, true, false);
				return;
			}
			best = candidate;
			return;
		}
		else
		{
			best = candidate;
		}
	}
	/// <summary>
	/// The top-level fill of a strip arrives with depth 1, because PlaceSelected passes 0 and the
	/// fill increments first. That call resets the budget to the larger of remainingCount and 300,
	/// so with 50 parts left it is 300 deeper steps. Each later call uses one step and refuses once
	/// stepCount reaches stepLimit, which makes the caller return a placeholder.
	/// </summary>
	private bool CanStep(int depth)
	{
		if (depth <= 1)
		{
			this.stepLimit = Math.Max(this.remainingCount, 300);
			this.stepCount = 0;
			return true;
		}
		if (this.stepCount >= this.stepLimit)
		{
			return false;
		}
		this.stepCount++;
		return true;
	}
	/// <summary>
	/// Fills a column of the given width and height and returns the head of a Child-linked stack of
	/// part nodes, each possibly with a Sibling subtree filling the space beside it, or a
	/// placeholder when nothing fits. A first pass stacks parts whose width, plain or rotated,
	/// equals the column width. A second pass, one depth deeper, adds narrower parts and fills
	/// their side space with FillHorizontal. Zero width or height yields null.
	/// </summary>
	private TreeNode FillVertical(int width, int height, int depth)
	{
		if (width == 0 | height == 0)
		{
			return null;
		}
		depth++;
		// Past the depth limit or out of steps, the whole area is returned as free space.
		if (depth > (int)this.GetMaxDepth() || !this.CanStep(depth))
		{
			return new SwappableTreeNode(width, height);
		}
		int remaining = height;
		int lastHeight = -1;
		int lastWidth = -1;
		int free = height;
		int minLeftover = int.MaxValue;
		TreeNode first = null;
		TreeNode last = null;
		TreeNode node = null;
		for (int j = 0; j < this.parts.Length; j++)
		{
			NestPart part = this.parts[j];
			if (this.IsAvailable(j))
			{
				node = null;
				// Exact-width parts need no side fill, and every one that fits the height is
				// chained, even if together they overflow it.
				if (part.Width == width && part.Height <= height)
				{
					node = this.CreateNode(j, false);
				}
				else if (part.CanRotate() && part.Height == width && part.Width <= height)
				{
					node = this.CreateNode(j, true);
				}
				if (node != null)
				{
					free -= this.costModel.GetHeight(node);
					if (last != null)
					{
						last.AttachChild(node);
					}
					last = node;
					if (first == null)
					{
						first = last;
					}
				}
				else
				{
					// Smallest leftover MeasureLeftover reports for parts that cannot fill the
					// width exactly; used below to decide whether to skip the second pass.
					minLeftover = Math.Min(minLeftover, this.MeasureLeftover(part, width, height, true));
				}
			}
		}
		// If the exact-width stack overflows, SelectChain keeps the subset the cover solver picks,
		// and free becomes the height that subset leaves. When that free height is below the
		// smallest measured leftover, the stack is returned as it is. Otherwise last is moved to
		// the end of the kept part nodes so the second pass appends after them.
		if (first != null && free < 0)
		{
			free = height - this.SelectChain(ref first, height, true);
			if (first != null && minLeftover < int.MaxValue)
			{
				if (free < minLeftover)
				{
					return first;
				}
				last = first;
				while (last != null && last.GetChild() != null && !last.GetChild().CheckFlag())
				{
					last = last.GetChild();
				}
			}
		}
		else
		{
			// With no overflow, the second pass is given the full height even when exact-width
			// parts are already chained; the closing SelectChain trims the combined chain back to
			// height.
			free = height;
		}
		// Second pass: parts narrower than the column and no taller than free are stacked, each
		// with FillHorizontal filling the restWidth by part-height area beside it.
		depth++;
		if (depth <= (int)this.GetMaxDepth())
		{
			remaining = free;
			lastHeight = -1;
			lastWidth = -1;
			for (int k = 0; k < this.parts.Length; k++)
			{
				node = null;
				NestPart candidatePart = this.parts[k];
				if (this.IsAvailable(k))
				{
					if (this.stepCount >= this.stepLimit)
					{
						break;
					}
					if (candidatePart.Width < width && candidatePart.Height <= free)
					{
						int restWidth = width - candidatePart.Width;
						// A side gap narrower than kerf, or a repeated size whose run already
						// fills free, skips this part entirely, rotated try included.
						if (restWidth < this.kerf || !this.IsNewSize(candidatePart, free, ref remaining, ref lastWidth, ref lastHeight, true))
						{
							continue;
						}
						node = this.CreateNode(k, false);
						node.AttachSibling(this.FillHorizontal(restWidth, candidatePart.Height, depth));
					}
					// Rotated, the part takes Height of the column's width, leaving width minus
					// Height beside it.
					if (candidatePart.CanRotate() && candidatePart.Width <= free && candidatePart.Height <= width)
					{
						int rotatedRestWidth = width - candidatePart.Height;
						if (rotatedRestWidth >= this.kerf && this.IsNewSize(candidatePart, free, ref remaining, ref lastWidth, ref lastHeight, false))
						{
							TreeNode rotated = null;
							this.PlaceRotated(depth, k, candidatePart.Width, rotatedRestWidth, ref node, ref rotated, false);
						}
					}
					// remaining tracks the run of equal sizes for IsNewSize: a flagged node counts
					// the part's Width along the column, and an unflagged one its Height.
					if (node != null)
					{
						if (node.IsFlagged())
						{
							remaining -= candidatePart.Width;
						}
						else
						{
							remaining -= candidatePart.Height;
						}
						if (last != null)
						{
							last.AttachChild(node);
						}
						last = node;
						if (first == null)
						{
							first = last;
						}
					}
				}
			}
		}
		// The closing SelectChain trims the chain to height and appends any leftover as a
		// placeholder, which RefillFreeSpace then tries to fill.
		if (first != null)
		{
			this.SelectChain(ref first, height, true);
			this.RefillFreeSpace(first, depth, true);
		}
		if (first == null)
		{
			first = new SwappableTreeNode(width, height);
		}
		return first;
	}
	/// <summary>
	/// Mirror of FillVertical for a row: parts are laid along the width through Child links, exact
	/// matches are on height, and FillVertical fills the part.Width by restHeight area left next to
	/// each shorter part.
	/// </summary>
	private TreeNode FillHorizontal(int width, int height, int depth)
	{
		if (width == 0 | height == 0)
		{
			return null;
		}
		depth++;
		if (depth > (int)this.GetMaxDepth() || !this.CanStep(depth))
		{
			return new SwappableTreeNode(width, height);
		}
		int remaining = width;
		int lastWidth = -1;
		int lastHeight = -1;
		int free = width;
		int minLeftover = int.MaxValue;
		TreeNode first = null;
		TreeNode last = null;
		TreeNode node = null;
		for (int j = 0; j < this.parts.Length; j++)
		{
			NestPart part = this.parts[j];
			if (this.IsAvailable(j))
			{
				node = null;
				if (part.Height == height && part.Width <= width)
				{
					node = this.CreateNode(j, false);
				}
				else if (part.CanRotate() && part.Width == height && part.Height <= width)
				{
					node = this.CreateNode(j, true);
				}
				if (node != null)
				{
					free -= this.costModel.GetWidth(node);
					if (last != null)
					{
						last.AttachChild(node);
					}
					last = node;
					if (first == null)
					{
						first = last;
					}
				}
				else
				{
					minLeftover = Math.Min(minLeftover, this.MeasureLeftover(part, width, height, false));
				}
			}
		}
		// Same overflow handling as FillVertical, measured along the width.
		if (first != null && free < 0)
		{
			free = width - this.SelectChain(ref first, width, false);
			if (first != null && minLeftover < int.MaxValue)
			{
				if (free < minLeftover)
				{
					return first;
				}
				last = first;
				while (last != null && last.GetChild() != null && !last.GetChild().CheckFlag())
				{
					last = last.GetChild();
				}
			}
		}
		else
		{
			free = width;
		}
		depth++;
		if (depth <= (int)this.GetMaxDepth())
		{
			remaining = free;
			lastWidth = -1;
			lastHeight = -1;
			for (int k = 0; k < this.parts.Length; k++)
			{
				node = null;
				NestPart candidatePart = this.parts[k];
				if (this.IsAvailable(k))
				{
					if (this.stepCount >= this.stepLimit)
					{
						break;
					}
					if (candidatePart.Height < height && candidatePart.Width <= free)
					{
						int restHeight = height - candidatePart.Height;
						if (restHeight < this.kerf || !this.IsNewSize(candidatePart, free, ref remaining, ref lastWidth, ref lastHeight, false))
						{
							continue;
						}
						node = this.CreateNode(k, false);
						node.AttachSibling(this.FillVertical(candidatePart.Width, restHeight, depth));
					}
					if (candidatePart.CanRotate() && candidatePart.Width <= height && candidatePart.Height <= free)
					{
						int rotatedRestHeight = height - candidatePart.Width;
						if (rotatedRestHeight >= this.kerf && this.IsNewSize(candidatePart, free, ref remaining, ref lastWidth, ref lastHeight, true))
						{
							TreeNode rotated = null;
							this.PlaceRotated(depth, k, rotatedRestHeight, candidatePart.Height, ref node, ref rotated, true);
						}
					}
					// For IsNewSize, a flagged node counts the part's Height along the row, and an
					// unflagged one its Width.
					if (node != null)
					{
						if (node.IsFlagged())
						{
							remaining -= candidatePart.Height;
						}
						else
						{
							remaining -= candidatePart.Width;
						}
						if (last != null)
						{
							last.AttachChild(node);
						}
						last = node;
						if (first == null)
						{
							first = last;
						}
					}
				}
			}
		}
		if (first != null)
		{
			this.SelectChain(ref first, width, false);
			this.RefillFreeSpace(first, depth, false);
		}
		if (first == null)
		{
			first = new SwappableTreeNode(width, height);
		}
		return first;
	}
	/// <summary>
	/// Walks a filled tree and tries to fill its placeholders, passing each placeholder's two
	/// stored values as width and height. A placeholder Sibling is refilled in the crosswise
	/// direction one level deeper, and a placeholder Child in the same direction at the same depth.
	/// Non-placeholder siblings are walked with the direction flipped, and children with it kept.
	/// </summary>
	private void RefillFreeSpace(TreeNode node, int depth, bool vertical)
	{
		if (node == null)
		{
			return;
		}
		if (node.GetSibling() != null)
		{
			if (node.GetSibling().CheckFlag())
			{
				SwappableTreeNode space = (SwappableTreeNode)node.GetSibling();
				TreeNode filled;
				if (vertical)
				{
					filled = this.FillHorizontal(space.GetValue(), space.GetSecondValue(), depth + 1);
				}
				else
				{
					filled = this.FillVertical(space.GetValue(), space.GetSecondValue(), depth + 1);
				}
				// A fill that found nothing comes back as a placeholder and is discarded, leaving
				// the old one in place.
				if (!filled.CheckFlag())
				{
					node.AttachSibling(filled);
				}
			}
			else
			{
				this.RefillFreeSpace(node.GetSibling(), depth + 1, !vertical);
			}
		}
		if (node.GetChild() != null)
		{
			if (node.GetChild().CheckFlag())
			{
				SwappableTreeNode space = (SwappableTreeNode)node.GetChild();
				TreeNode filled;
				if (vertical)
				{
					filled = this.FillVertical(space.GetValue(), space.GetSecondValue(), depth);
				}
				else
				{
					filled = this.FillHorizontal(space.GetValue(), space.GetSecondValue(), depth);
				}
				if (!filled.CheckFlag())
				{
					// Once a child placeholder is replaced the walk stops, since the new subtree
					// was already refilled by its own fill call.
					node.AttachChild(filled);
					return;
				}
			}
			else
			{
				this.RefillFreeSpace(node.GetChild(), depth, vertical);
			}
		}
	}
	/// <summary>
	/// Chooses items for capacity with the cover solver and returns the summed size of the chosen
	/// ones, which SelectChain treats as the length used; selection gets one bit per item.
	/// </summary>
	private int SolveSelection(int capacity)
	{
		this.sizes.Get(this.sizes.IndexOfMax());
		this.cover.SetCapacity(capacity);
		this.selection.Length = this.scaledValues.GetCount();
		this.selection.SetAll(false);
		if (this.optionalSizes.GetCount() > 0)
		{
			this.cover.SetWeights(this.optionalSizes);
			this.cover.SetValues(this.scaledOptionalValues);
			this.cover.Run();
			// When every item is optional, the cover runs on the optional lists and
			// optionalIndexes maps each result back to its place in selection.
			if (this.optionalSizes.GetCount() == this.sizes.GetCount())
			{
				for (int i = 0; i < this.cover.GetItemCount(); i++)
				{
					int index = this.optionalIndexes.Get(i);
					this.selection[index] = this.cover.IsSelected(i);
				}
				return this.cover.GetSelectedSum();
			}
		}
		// Otherwise the cover runs on all items with their scaled values, and its picks map one to
		// one onto selection.
		this.cover.SetWeights(this.sizes);
		this.cover.SetValues(this.scaledValues);
		this.cover.Run();
		for (int i = 0; i < this.selection.Length; i++)
		{
			this.selection[i] = this.cover.IsSelected(i);
		}
		return this.cover.GetSelectedSum();
	}
	/// <summary>
	/// Flattens the Child chain from root up to the first placeholder into the scratch lists. Each
	/// item gets its extent along the strip (height when vertical, width otherwise) as its size and
	/// costModel's value, and items not marked required are also copied to the optional lists.
	/// </summary>
	private void CollectChain(TreeNode root, bool vertical)
	{
		this.chainNodes.Clear();
		this.scaledValues.SetCount(0);
		this.sizes.SetCount(0);
		this.scaledOptionalValues.SetCount(0);
		this.optionalSizes.SetCount(0);
		this.optionalIndexes.SetCount(0);
		this.values.SetCount(0);
		this.optionalValues.SetCount(0);
		TreeNode node = root;
		int index = 0;
		double minValue = 1E+20;
		double maxValue = 1.0;
		while (node != null && !node.CheckFlag())
		{
			this.chainNodes.Add(node);
			int size;
			if (vertical)
			{
				size = this.costModel.GetHeight(node);
			}
			else
			{
				size = this.costModel.GetWidth(node);
			}
			double value = this.costModel.GetValue(node);
			if (value < minValue)
			{
				minValue = value;
			}
			if (value > maxValue)
			{
				maxValue = value;
			}
			if (!this.costModel.IsRequired(node))
			{
				this.optionalIndexes.Add(index);
				this.optionalValues.Add(value);
				this.optionalSizes.Add(size);
			}
			this.sizes.Add(size);
			this.values.Add(value);
			index++;
			TreeNode current = node;
			node = node.GetChild();
			// Each node is cut from its successor so SelectChain can relink only the kept ones;
			// this also drops the trailing placeholder from the chain.
			current.AttachChild(null);
		}
		// Values become ints for the cover solver by dividing by minValue and rounding up. If the
		// largest is over 2e9 times the smallest, the divisor becomes max / 2e9 so the top value
		// scales to 2e9, under int.MaxValue; values 0.5 and 3e9 give divisor 1.5 and scaled values
		// 1 and 2e9. If max stays under 2e9 the divisor is 1, so 120.4 becomes 121; otherwise the
		// smallest value is the divisor.
		if (maxValue / minValue > 2000000000.0)
		{
			minValue = maxValue / 2000000000.0;
		}
		else if (maxValue < 2000000000.0)
		{
			minValue = 1.0;
		}
		for (int i = 0; i < this.values.GetCount(); i++)
		{
			double scaled = Math.Ceiling(this.values.Get(i) / minValue);
			this.scaledValues.Add((int)scaled);
		}
		for (int i = 0; i < this.optionalValues.GetCount(); i++)
		{
			double scaled = Math.Ceiling(this.optionalValues.Get(i) / minValue);
			this.scaledOptionalValues.Add((int)scaled);
		}
	}
	/// <summary>
	/// Like CollectChain but over strips: every ChainNode in each source entry, up to the first
	/// placeholder strip, is detached and appended to target as its own entry. Its size is
	/// GetLength and its value is its tree's area. No items go to the optional lists, so
	/// SolveSelection runs on all of them, and scaling follows CollectChain.
	/// </summary>
	private void CollectSegments(SegmentList source, SegmentList target, bool vertical)
	{
		this.scaledValues.SetCount(0);
		this.sizes.SetCount(0);
		this.scaledOptionalValues.SetCount(0);
		this.optionalSizes.SetCount(0);
		this.optionalIndexes.SetCount(0);
		this.values.SetCount(0);
		this.optionalValues.SetCount(0);
		double minValue = 1E+20;
		double maxValue = 1.0;
		for (int i = 0; i < source.Count(); i++)
		{
			ChainNode next;
			for (ChainNode node = source.GetItem(i); node != null && !node.Tree.CheckFlag(); node = next)
			{
				next = node.Next;
				node.Next = null;
				target.Append(node);
				int length = this.costModel.GetLength(node);
				this.sizes.Add(length);
				double value = this.costModel.GetArea(node.Tree);
				this.values.Add(value);
				if (value < minValue)
				{
					minValue = value;
				}
				if (value > maxValue)
				{
					maxValue = value;
				}
			}
		}
		if (maxValue / minValue > 2000000000.0)
		{
			minValue = maxValue / 2000000000.0;
		}
		else if (maxValue < 2000000000.0)
		{
			minValue = 1.0;
		}
		for (int j = 0; j < this.values.GetCount(); j++)
		{
			double scaled = Math.Ceiling(this.values.Get(j) / minValue);
			this.scaledValues.Add((int)scaled);
		}
	}
	/// <summary>
	/// Looks only at root's direct child, which after SelectChain is the trailing free space when a
	/// single node was kept. If that space is thinner than kerf either way, the tree is replaced by
	/// one placeholder of its full width and height and false is returned, which makes SelectChain
	/// report 0 used.
	/// </summary>
	private bool CheckRemainder(ref TreeNode root)
	{
		if (root.GetChild() == null || !root.GetChild().CheckFlag())
		{
			return true;
		}
		SwappableTreeNode space = (SwappableTreeNode)root.GetChild();
		if (space.GetValue() < this.kerf || space.GetSecondValue() < this.kerf)
		{
			int width = this.costModel.GetTreeWidth(root);
			int height = this.costModel.GetTreeHeight(root);
			root = new SwappableTreeNode(width, height);
			return false;
		}
		return true;
	}
	/// <summary>
	/// Trims the chain from root to the subset whose summed extent fits length, relinks the kept
	/// nodes in their old order with a placeholder for any leftover, and returns the extent used.
	/// root comes back null when nothing is collected or kept.
	/// </summary>
	private int SelectChain(ref TreeNode root, int length, bool vertical)
	{
		int used = 0;
		this.CollectChain(root, vertical);
		int rest = length;
		root = null;
		if (this.sizes.GetCount() == 0)
		{
			return used;
		}
		int selected = this.SolveSelection(length);
		// A leftover between 0 and kerf is avoided by solving again with kerf less capacity: with
		// length 1000 and kerf 4, choosing 998 leaves 2, so it reruns with 996.
		if (this.kerf > 0 && length > selected && length - selected < this.kerf)
		{
			selected = this.SolveSelection(length - this.kerf);
		}
		used = selected;
		TreeNode[] kept = new TreeNode[this.selection.Length];
		// Releases the usage of parts that were not selected. Kept nodes stay at their own index,
		// then are added back in the original order.
		for (int i = this.selection.Length - 1; i >= 0; i--)
		{
			if (!this.selection[i])
			{
				this.UpdateUsage(this.chainNodes[i], false, false);
				kept[i] = null;
			}
			else
			{
				kept[i] = this.chainNodes[i];
			}
		}
		this.chainNodes.Clear();
		for (int i = 0; i < this.selection.Length; i++)
		{
			if (kept[i] != null)
			{
				this.chainNodes.Add(kept[i]);
			}
		}
		if (this.chainNodes.Count == 0)
		{
			return used;
		}
		rest -= selected;
		root = this.chainNodes[0];
		TreeNode tail = root;
		for (int i = 1; i < this.chainNodes.Count; i++)
		{
			tail.AttachChild(this.chainNodes[i]);
			tail = tail.GetChild();
			if (this.debug)
			{
				this.ValidateNode(tail);
			}
		}
		// The free placeholder spans the chain's full breadth and the unused length: tree width by
		// rest for a column, rest by tree height for a row.
		if (rest > 0)
		{
			if (vertical)
			{
				tail.AttachChild(new SwappableTreeNode(this.costModel.GetTreeWidth(root), rest));
			}
			else
			{
				tail.AttachChild(new SwappableTreeNode(rest, this.costModel.GetTreeHeight(root)));
			}
		}
		if (!this.CheckRemainder(ref root))
		{
			used = 0;
		}
		return used;
	}
	/// <summary>
	/// Starts a strip with the selector's chosen part, plain unless the selector says rotated, and
	/// also rotated if the part can turn and still fits the sheet. Each option is filled along the
	/// strip and scored as placed area over strip area, where strip area is breadth times sheet
	/// height or width. The higher score wins, ties go to rotated, and the winner is returned with
	/// its usage released for BuildCandidate to apply.
	/// </summary>
	private TreeNode PlaceSelected(bool vertical)
	{
		TreeNode rotatedNode = null;
		TreeNode normalNode = null;
		double normalScore = 0.0;
		double rotatedScore = 0.0;
		double area = 0.0;
		if (!this.currentSelector.IsRotated())
		{
			normalNode = this.CreateNode(this.currentSelector.GetSelectedIndex(), false);
			int size;
			if (vertical)
			{
				size = this.costModel.GetWidth(normalNode);
				area = size * (double)this.sheetHeight;
				normalNode.AttachChild(this.FillVertical(size, this.sheetHeight - this.costModel.GetHeight(normalNode), 0));
			}
			else
			{
				size = this.costModel.GetHeight(normalNode);
				area = size * (double)this.sheetWidth;
				normalNode.AttachChild(this.FillHorizontal(this.sheetWidth - this.costModel.GetWidth(normalNode), size, 0));
			}
			normalScore = this.costModel.GetArea(normalNode) / area;
			// Releasing each option's usage lets the rotated option be built from the same
			// available parts.
			this.UpdateUsage(normalNode, false, true);
		}
		NestPart part = this.parts[this.currentSelector.GetSelectedIndex()];
		if (part.CanRotate() && part.Width <= this.sheetHeight && part.Height <= this.sheetWidth)
		{
			rotatedNode = this.CreateNode(this.currentSelector.GetSelectedIndex(), true);
			int size;
			if (vertical)
			{
				size = this.costModel.GetWidth(rotatedNode);
				area = size * (double)this.sheetHeight;
				rotatedNode.AttachChild(this.FillVertical(size, this.sheetHeight - this.costModel.GetHeight(rotatedNode), 0));
			}
			else
			{
				size = this.costModel.GetHeight(rotatedNode);
				area = size * (double)this.sheetWidth;
				rotatedNode.AttachChild(this.FillHorizontal(this.sheetWidth - this.costModel.GetWidth(rotatedNode), size, 0));
			}
			rotatedScore = this.costModel.GetArea(rotatedNode) / area;
			this.UpdateUsage(rotatedNode, false, true);
		}
		if (rotatedScore >= normalScore)
		{
			return rotatedNode;
		}
		return normalNode;
	}
	/// <summary>
	/// Detaches every strip of source into collected, then has partitioner spread their lengths
	/// over bins of an index set built with stripLength, one bin per sheet. Each bin becomes a Next
	/// chain of its strips plus a placeholder strip for the space left, and the bin heads are
	/// appended to target. Returns false, before target is touched, if any of the set's scores
	/// exceeds its capacity.
	/// </summary>
	private bool PackSegments(SegmentList source, SegmentList target, bool vertical, bool append, int extra)
	{
		SegmentList collected = new SegmentList();
		OrderedIndexSet indexSet = new OrderedIndexSet(this.stripLength);
		for (int i = 0; i < source.Count(); i++)
		{
			ChainNode next;
			for (ChainNode node = source.GetItem(i); node != null && !node.Tree.CheckFlag(); node = next)
			{
				next = node.Next;
				node.Next = null;
				collected.Append(node);
				indexSet.Append(this.costModel.GetLength(node));
			}
		}
		for (int i = 0; i < indexSet.GetSlotCount(); i++)
		{
			if (indexSet.GetScores().Get(i) > indexSet.GetCapacity())
			{
				return false;
			}
		}
		this.partitioner.indexSet = indexSet;
		indexSet.SyncWeights();
		this.partitioner.Run();
		indexSet.CommitPending();
		ChainNode[] tails = new ChainNode[indexSet.GetWeightCount()];
		ChainNode[] heads = new ChainNode[indexSet.GetWeightCount()];
		int[] space = new int[indexSet.GetWeightCount()];
		for (int j = 0; j < indexSet.GetWeightCount(); j++)
		{
			// extra widens the free space counted per sheet. In the kerf re-pack, stripLength was
			// cut by kerf and extra adds it back, so with width 2440 and kerf 4 the strips are
			// packed into 2436, but the placeholder covers what is left of 2440.
			space[j] = indexSet.GetCapacity() + extra;
		}
		for (int k = 0; k < indexSet.GetSlotCount(); k++)
		{
			int bin = indexSet.GetAssignedAt(k);
			ChainNode node = collected.GetItem(k);
			if (heads[bin] == null)
			{
				heads[bin] = node;
				tails[bin] = node;
			}
			else
			{
				tails[bin].Next = node;
				tails[bin] = node;
			}
			if (vertical)
			{
				space[bin] -= this.costModel.GetWidth(node.Tree);
			}
			else
			{
				space[bin] -= this.costModel.GetHeight(node.Tree);
			}
		}
		for (int l = 0; l < indexSet.GetWeightCount(); l++)
		{
			if (space[l] > 0)
			{
				ChainNode tail = tails[l];
				tail.Next = new ChainNode();
				tail = tail.Next;
				tail.IsVertical = vertical;
				if (vertical)
				{
					tail.Tree = new SwappableTreeNode(space[l], this.sheetHeight);
				}
				else
				{
					tail.Tree = new SwappableTreeNode(this.sheetWidth, space[l]);
				}
			}
		}
		// source and target may be the same list; its nodes already sit in collected, so clearing
		// target here loses none.
		if (!append)
		{
			target.ClearAll();
		}
		target.SetCapacity(target.GetCapacity() + this.partitioner.GetBinCount());
		for (int m = 0; m < this.partitioner.GetBinCount(); m++)
		{
			target.Append(heads[m]);
		}
		return true;
	}
	/// <summary>
	/// Builds a single sheet from the highest-value subset of strips whose lengths fit stripLength,
	/// and releases the usage of the strips left out. The kept strips are chained in reverse index
	/// order under one new target entry, followed by a placeholder for the free length, which
	/// includes extra.
	/// </summary>
	private bool PackSubset(SegmentList source, SegmentList target, bool vertical, bool append, int extra)
	{
		SegmentList collected = new SegmentList();
		this.CollectSegments(source, collected, vertical);
		if (this.sizes.GetCount() == 0)
		{
			return false;
		}
		int rest = this.stripLength - this.SolveSelection(this.stripLength) + extra;
		if (!append)
		{
			target.ClearAll();
		}
		ChainNode tail = null;
		for (int i = this.selection.Length - 1; i >= 0; i--)
		{
			if (this.selection[i])
			{
				if (tail != null)
				{
					tail.Next = collected.GetItem(i);
					tail = tail.Next;
				}
				else
				{
					tail = collected.GetItem(i);
					target.Append(tail);
				}
			}
			else
			{
				this.UpdateUsage(collected.GetItem(i).Tree, false, false);
			}
		}
		if (rest > 0)
		{
			tail.Next = new ChainNode();
			tail = tail.Next;
			tail.IsVertical = vertical;
			if (vertical)
			{
				tail.Tree = new SwappableTreeNode(rest, this.sheetHeight);
			}
			else
			{
				tail.Tree = new SwappableTreeNode(this.sheetWidth, rest);
			}
		}
		return true;
	}
	/// <summary>
	/// Splits candidateSegments: a sheet whose chain holds a placeholder of any length other than
	/// exactly kerf moves to the returned list, and the rest stay in their old order. With kerf 4,
	/// a sheet with no gap, or only gaps exactly 4 long, stays.
	/// </summary>
	private SegmentList ExtractUnfilled()
	{
		SegmentList unfilled = new SegmentList();
		ChainNode[] kept = new ChainNode[this.candidateSegments.Count()];
		for (int i = 0; i < this.candidateSegments.Count(); i++)
		{
			ChainNode node = this.candidateSegments.GetItem(i);
			kept[i] = node;
			ChainNode head = node;
			while (node != null)
			{
				if (node.Tree.CheckFlag() && this.costModel.GetLength(node) != this.kerf)
				{
					unfilled.Append(head);
					kept[i] = null;
					break;
				}
				node = node.Next;
			}
		}
		this.candidateSegments.ClearAll();
		for (int i = 0; i < kept.Length; i++)
		{
			if (kept[i] != null)
			{
				this.candidateSegments.Append(kept[i]);
			}
		}
		return unfilled;
	}
	/// <summary>
	/// Builds one trial layout in candidateSegments from remainingCount parts. It keeps asking
	/// currentSelector for a start part and grows a strip from it until the selector declines or a
	/// strip places nothing, then packs the strips into sheets. Returns false if no parts are left,
	/// none were placed, or packing fails.
	/// </summary>
	private bool BuildCandidate(bool vertical)
	{
		if (this.remainingCount == 0)
		{
			return false;
		}
		this.candidateSegments.ClearAll();
		int startCount = this.remainingCount;
		int lastCount = this.remainingCount;
		while (this.remainingCount > 0)
		{
			ChainNode segment = new ChainNode();
			segment.IsVertical = vertical;
			if (!this.currentSelector.SelectSheet())
			{
				break;
			}
			TreeNode tree = this.PlaceSelected(vertical);
			this.UpdateUsage(tree, true, true);
			segment.Tree = tree;
			this.candidateSegments.Append(segment);
			// A strip that does not lower remainingCount ends the loop, even if the selector keeps
			// succeeding.
			if (this.remainingCount >= lastCount)
			{
				break;
			}
			lastCount = this.remainingCount;
		}
		if (startCount == this.remainingCount)
		{
			return false;
		}
		// Vertical strips are columns laid across the sheet width; horizontal ones are rows
		// stacked along its height.
		if (vertical)
		{
			this.stripLength = this.sheetWidth;
		}
		else
		{
			this.stripLength = this.sheetHeight;
		}
		if (this.useSubsets)
		{
			if (!this.PackSubset(this.candidateSegments, this.candidateSegments, vertical, false, 0))
			{
				return false;
			}
		}
		else if (!this.PackSegments(this.candidateSegments, this.candidateSegments, vertical, false, 0))
		{
			return false;
		}
		// With a kerf, sheets left with a gap are packed again into stripLength less kerf, with
		// the kerf added back to their free space, and appended after the full ones.
		if (this.kerf > 0)
		{
			this.stripLength -= this.kerf;
			SegmentList unfilled = this.ExtractUnfilled();
			if (unfilled.Count() > 0)
			{
				if (this.useSubsets)
				{
					if (!this.PackSubset(unfilled, this.candidateSegments, vertical, true, this.kerf))
					{
						return false;
					}
				}
				else if (!this.PackSegments(unfilled, this.candidateSegments, vertical, true, this.kerf))
				{
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Passes the index of every part node in the tree to ReleasePart with the given flag, Sibling
	/// before Child; placeholders are skipped.
	/// </summary>
	public void ReleaseEdge(TreeNode node, bool used)
	{
		if (node == null)
		{
			return;
		}
		if (!node.CheckFlag())
		{
			this.ReleasePart(node.GetIndex(), used);
		}
		this.ReleaseEdge(node.GetSibling(), used);
		this.ReleaseEdge(node.GetChild(), used);
	}
	/// <summary>
	/// Same release for a strip chain, following Tree, then Branch, then Next.
	/// </summary>
	public void ReleaseTree(ChainNode chain, bool used)
	{
		if (chain != null)
		{
			this.ReleaseEdge(chain.Tree, used);
			this.ReleaseTree(chain.Branch, used);
			this.ReleaseTree(chain.Next, used);
		}
	}
	private void ReleaseAll(bool used)
	{
		this.ReleaseRange(0, this.SegmentCount() - 1, used);
	}
	/// <summary>
	/// Releases every strip of segments from index from through to, both inclusive; with to below
	/// from, nothing happens.
	/// </summary>
	public void ReleaseRange(int from, int to, bool used)
	{
		while (from <= to)
		{
			for (ChainNode node = this.GetSegment(from); node != null; node = node.Next)
			{
				this.ReleaseEdge(node.Tree, used);
			}
			from++;
		}
	}
	/// <summary>
	/// Resets usage and sets remainingCount to count, builds a candidate in one orientation, and
	/// accepts it if it beats bestScore. A failed build resets usage again, while a built one that
	/// does not improve keeps its usage until the next trial resets it.
	/// </summary>
	private void TryOrientation(int count, bool vertical)
	{
		this.remainingCount = count;
		this.ResetUsage();
		if (this.BuildCandidate(vertical))
		{
			this.EvaluateScore();
			if (this.improved)
			{
				this.AcceptCandidate();
				return;
			}
		}
		else
		{
			this.ResetUsage();
		}
	}
	/// <summary>
	/// Vertical is tried before horizontal, and acceptance needs a strictly higher score, so on
	/// equal scores the vertical layout stays.
	/// </summary>
	private void TryOrientations(int count)
	{
		if (this.AllowVertical())
		{
			this.TryOrientation(count, true);
		}
		if (this.AllowHorizontal())
		{
			this.TryOrientation(count, false);
		}
	}
	/// <summary>
	/// Counts the parts to place once and gives every trial the same count. segments starts empty
	/// and fills only when some trial beats bestScore; after the trials, ReleaseAll(true) runs over
	/// the accepted layout.
	/// </summary>
	protected override bool Run()
	{
		if (!this.continued)
		{
			this.iteration++;
		}
		int count = this.CountRemaining();
		this.costModel.Parts = this.parts;
		this.costModel.Segments = this.candidateSegments;
		this.segments.ClearAll();
		this.candidateSegments.ClearAll();
		this.CreateSelectors();
		if (!this.useFinalStep)
		{
			for (int i = 0; i < this.selectors.Count; i++)
			{
				this.currentSelector = this.selectors[i];
				this.TryOrientations(count);
			}
		}
		else
		{
			this.currentSelector = this.finalStep;
			this.TryOrientations(count);
		}
		this.ReleaseAll(true);
		return true;
	}
	/// <summary>
	/// Lets the next candidate be accepted on any positive score.
	/// </summary>
	public void ResetScore()
	{
		this.bestScore = 0.0;
	}
	public int SegmentCount()
	{
		return this.segments.Count();
	}
	public ChainNode GetSegment(int index)
	{
		return this.segments.GetItem(index);
	}
	public SegmentList GetSegments()
	{
		return this.segments;
	}
	public void SetSegments(SegmentList value)
	{
		this.segments.CopyFrom(value);
	}
	public bool IsImproved()
	{
		return this.improved;
	}
	public CostModel GetCostModel()
	{
		return this.costModel;
	}
	public BestFitFinder GetFinalStep()
	{
		return this.finalStep;
	}
	public bool GetUseFinalStep()
	{
		return this.useFinalStep;
	}
	public void SetUseFinalStep(bool value)
	{
		this.useFinalStep = value;
	}
	public SortedPlacementSolver GetCover()
	{
		return this.cover;
	}
	public BinPackingSolverBase GetPartitioner()
	{
		return this.partitioner;
	}
	public bool GetUseSubsets()
	{
		return this.useSubsets;
	}
	public void SetUseSubsets(bool value)
	{
		this.useSubsets = value;
	}
}
