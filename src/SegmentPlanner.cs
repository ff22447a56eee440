/*
 * Plans strips of items on a sheet. ComputeItemSizes measures each item (height when vertical,
 * width otherwise), scales size-times-cost areas into integer range and resets the eligible and
 * placed flags that later steps read, so it has to run before FillStrip or PlanStrips. PlanStrips
 * takes each unplaced item, uses BuildStrip to gather items of exactly its size across the sheet
 * width, and fills the two leftover regions through ChooseOrientation, which compares FillStrip
 * results for several orientations and links the winner. Other helpers swap flagged branches for
 * facade placements, refill the last segment, detach required nodes and hand the segments to a
 * PlanExecutor.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class SegmentPlanner : PlacementListBase
{
	private IntList itemSizes = new IntList();

	private IntList sortOrder = new IntList();

	private IntList candidateWeights = new IntList();

	private IntList candidateLengths = new IntList();

	private double[] itemAreas;

	private SegmentList createdStrips = new SegmentList();

	private BitArray eligibleItems;

	private BitArray placedItems;

	private double areaScale;

	private double maxArea;

	private bool anyFlagged;

	private bool TryCreateChain(int width, int height, bool firstOption, bool secondOption, bool attach, bool thirdOption, ref ChainNode chain)
	{
		chain = null;
		// The attach flag is not passed to the search; it only decides whether the cloned result
		// is registered with AddPlacement.
		chain = this.GetFacade().FindFirstPlacement(width, height, this.GetSearchMode(), firstOption, secondOption, thirdOption);
		if (chain == null)
		{
			return false;
		}
		// The caller gets the Clone() result, not the node returned by the search.
		chain = chain.Clone();
		if (attach)
		{
			this.GetFacade().AddPlacement(chain, false);
		}
		return true;
	}

	private void ReplaceRootBranch(ChainNode chain)
	{
		TreeNode root = chain.Tree.GetRoot();
		if (!root.CheckFlag())
		{
			return;
		}
		// Walks child links from the chain's tree down to the node whose child is the root. If the
		// root is not reachable, nothing changes.
		TreeNode parent = chain.Tree;
		while (parent.GetChild() != root)
		{
			parent = parent.GetChild();
			if (parent == null)
			{
				return;
			}
		}
		SwappableTreeNode rootNode = (SwappableTreeNode)root;
		ChainNode replacement = null;
		// The search runs before the root is detached, so a failed search leaves the tree intact.
		if (!this.TryCreateChain(rootNode.GetValue(), rootNode.GetSecondValue(), true, true, false, true, ref replacement))
		{
			return;
		}
		parent.AttachChild(null);
		chain.Branch = replacement;
	}

	private void ReplaceNextBranch(ChainNode chain)
	{
		ChainNode replacement = null;
		ChainNode last = chain.GetLast();
		if (!last.Tree.CheckFlag())
		{
			return;
		}
		ChainNode previous = chain;
		// Finds the node just before the last one. If the chain ends first, the method returns
		// without changes.
		while (previous.Next != last)
		{
			previous = previous.Next;
			if (previous == null)
			{
				return;
			}
		}
		SwappableTreeNode lastNode = (SwappableTreeNode)last.Tree;
		if (this.TryCreateChain(lastNode.GetValue(), lastNode.GetSecondValue(), true, true, false, true, ref replacement))
		{
			previous.Next = replacement;
		}
	}

	private void RebuildFlaggedBranches()
	{
		// The last segment is skipped. In each other segment, nodes are visited until the first
		// one with a flagged tree, fixing each branch's tail and the node's root, and then the
		// segment's own tail.
		for (int i = 0; i < this.Segments.Count() - 1; i++)
		{
			for (ChainNode node = this.Segments.GetItem(i); node != null && !node.Tree.CheckFlag(); node = node.Next)
			{
				if (node.Branch != null)
				{
					this.ReplaceNextBranch(node.Branch);
				}
				this.ReplaceRootBranch(node);
			}
			this.ReplaceNextBranch(this.Segments.GetItem(i));
		}
	}

	private void RefillLastSegment()
	{
		ChainNode chain = null;
		// On success, the last segment is replaced by a full-sheet placement and a second one is
		// appended if it can be found. If no placement is found, the last segment is cleared and
		// removed.
		if (this.TryCreateChain(this.GetSheetWidth(), this.GetSheetHeight(), true, true, false, true, ref chain))
		{
			this.Segments.SetItem(this.Segments.Count() - 1, chain);
			if (this.TryCreateChain(this.GetSheetWidth(), this.GetSheetHeight(), true, true, false, true, ref chain))
			{
				this.Segments.Append(chain);
				return;
			}
		}
		else
		{
			this.Segments.SetItem(this.Segments.Count() - 1, null);
			SegmentList segments = this.Segments;
			segments.Truncate(segments.Count() - 1);
		}
	}

	private void ExecutePlan()
	{
		PlanExecutor executor = new PlanExecutor();
		executor.Segments = this.Segments;
		executor.SetSheetWidth(this.GetSheetWidth());
		executor.SetSheetHeight(this.GetSheetHeight());
		executor.Parts = this.Parts;
		executor.SetFacade(this.GetFacade());
		executor.SetSearchMode(this.GetSearchMode());
		executor.Execute();
	}

	private void DetachConsumedNodes()
	{
		TreeNode previous = null;
		for (int i = 0; i < this.ItemCount; i++)
		{
			// Each item's child chain is cut at the first node the cost model reports as required.
			// That node's edge is released only when it is not flagged, and the walk stops there
			// in both cases.
			previous = this.ItemNodes[i].Tree;
			for (TreeNode node = previous.GetChild(); node != null; node = node.GetChild())
			{
				if (this.GetFacade().GetNester().GetCostModel().IsRequired(node))
				{
					previous.AttachChild(null);
					if (node.CheckFlag())
					{
						break;
					}
					this.GetFacade().GetNester().ReleaseEdge(node, false);
					break;
				}
				else
				{
					previous = node;
				}
			}
		}
	}

	private bool IsSubtreeEnabled(TreeNode node)
	{
		// Returns true only when every part reachable through sibling and child links can rotate.
		// The recursion stops descending at the first part that cannot.
		bool enabled = this.Parts[node.GetIndex()].CanRotate();
		if (enabled)
		{
			if (node.GetSibling() != null)
			{
				enabled = (enabled && this.IsSubtreeEnabled(node.GetSibling()));
			}
			if (node.GetChild() != null)
			{
				enabled = (enabled && this.IsSubtreeEnabled(node.GetChild()));
			}
		}
		return enabled;
	}

	private void ComputeItemSizes()
	{
		this.itemSizes.SetCount(this.ItemCount);
		this.itemAreas = new double[this.ItemCount];
		this.eligibleItems = new BitArray(this.ItemCount);
		this.placedItems = new BitArray(this.ItemCount);
		// areaScale starts far above any area and maxArea far below, so the loop turns them into
		// the smallest and largest area.
		this.areaScale = 10000000000.0;
		this.maxArea = -10000000000.0;
		this.anyFlagged = false;
		for (int i = 0; i < this.ItemCount; i++)
		{
			if (this.ItemNodes[i].IsVertical)
			{
				this.itemSizes.Set(i, this.GetNodeHeight(this.ItemNodes[i]));
				this.anyFlagged = true;
			}
			else
			{
				this.itemSizes.Set(i, this.GetNodeWidth(this.ItemNodes[i]));
			}
			// -1 marks an item as unassigned; FillStrip and PlanStrips consider only such items.
			this.ItemSourceIndices[i] = -1;
			double area = this.itemSizes.Get(i) * (double)this.ItemCosts.Get(i);
			this.itemAreas[i] = area;
			if (this.areaScale > area)
			{
				this.areaScale = area;
			}
			if (this.maxArea < area)
			{
				this.maxArea = area;
			}
			this.eligibleItems[i] = this.IsSubtreeEnabled(this.ItemNodes[i].Tree);
			this.placedItems[i] = false;
		}
		// Scaling keeps the areas within int range for the cover. Example: areas 1 and 4e9 have a
		// ratio above 2e9, so the scale becomes 2 and they become 1 (rounded up from 0.5) and 2e9.
		// Areas 10 and 5e9 keep scale 10, giving 1 and 5e8. If every area is below 2e9, the scale
		// is 1.
		if (this.maxArea / this.areaScale > 2000000000.0)
		{
			this.areaScale = this.maxArea / 2000000000.0;
		}
		else if (this.maxArea < 2000000000.0)
		{
			this.areaScale = 1.0;
		}
		for (int i = 0; i < this.ItemCount; i++)
		{
			this.itemAreas[i] = Math.Ceiling(this.itemAreas[i] / this.areaScale);
		}
	}

	private void SortItemsBySize()
	{
		this.sortOrder.SetCount(this.ItemCount);
		// Nodes are copied first so that reordering ItemNodes never reads an entry that has
		// already been overwritten.
		ChainNode[] items = new ChainNode[this.ItemCount];
		for (int i = 0; i < this.ItemCount; i++)
		{
			this.sortOrder.Set(i, i);
			items[i] = this.ItemNodes[i];
		}
		// Sizes and costs are both reordered by the same index order, keeping each item's entries
		// aligned with its node.
		this.itemSizes.SortByIndexCount(this.sortOrder, false);
		this.itemSizes.OnIndexesSet(this.sortOrder);
		this.ItemCosts.OnIndexesSet(this.sortOrder);
		for (int i = 0; i < this.ItemCount; i++)
		{
			this.ItemNodes[i] = items[this.sortOrder.Get(i)];
		}
	}

	private bool FitsSize(int itemSize, int stripSize, bool exact)
	{
		if (exact)
		{
			return itemSize == stripSize;
		}
		if (itemSize <= stripSize)
		{
			int difference = stripSize - itemSize;
			// A leftover narrower than GetKerf() is rejected, so a strip either matches the
			// piece exactly or leaves at least that much.
			return difference == 0 || difference >= this.GetKerf();
		}
		return false;
	}

	private double FillStrip(int capacity, int size, bool exact, IntList selection, bool eligibleOnly, ref ChainNode chain)
	{
		this.candidateWeights.SetCount(0);
		this.candidateLengths.SetCount(0);
		this.spareList.SetCount(0);
		for (int i = 0; i < this.ItemCount; i++)
		{
			// Candidates are unassigned, unplaced items whose size fits, and, when eligibleOnly is
			// set, only those whose subtree can rotate. spareList maps each cover position back to
			// its item index.
			if (this.ItemSourceIndices[i] == -1 && !this.placedItems[i] && this.FitsSize(this.itemSizes.Get(i), size, exact) && (this.eligibleItems[i] || !eligibleOnly))
			{
				this.candidateWeights.Add((int)this.itemAreas[i]);
				this.candidateLengths.Add(this.ItemCosts.Get(i));
				this.spareList.Add(i);
			}
		}
		this.GetFacade().GetNester().GetCover().SetCapacity(capacity);
		// Item costs go to the cover as weights against the capacity, and the scaled areas go in
		// as values.
		this.GetFacade().GetNester().GetCover().SetWeights(this.candidateLengths);
		this.GetFacade().GetNester().GetCover().SetValues(this.candidateWeights);
		this.GetFacade().GetNester().GetCover().Run();
		// When the chosen total comes within GetKerf() of the capacity without filling it, the
		// capacity is lowered by GetKerf() and the cover runs again, so the leftover stays usable.
		if (this.GetFacade().GetNester().GetCover().GetSelectedSum() > capacity - this.GetKerf() && this.GetFacade().GetNester().GetCover().GetSelectedSum() < capacity)
		{
			this.GetFacade().GetNester().GetCover().SetCapacity(capacity - this.GetKerf());
			this.GetFacade().GetNester().GetCover().Run();
		}
		selection.SetCount(0);
		double total = 0.0;
		for (int i = 0; i < this.candidateWeights.GetCount(); i++)
		{
			if (this.GetFacade().GetNester().GetCover().IsSelected(i))
			{
				int itemIndex = this.spareList.Get(i);
				selection.Add(itemIndex);
				// The total uses unscaled size times cost, so it can be compared with a facade
				// placement's area.
				total += this.itemSizes.Get(itemIndex) * (double)this.ItemCosts.Get(itemIndex);
			}
		}
		if (!exact)
		{
			ChainNode candidate = null;
			// For non-exact fills, a single facade placement of the whole region replaces the
			// cover's choice only if its area is larger. The selection is then emptied, so
			// LinkSelection links that chain instead.
			if (this.TryCreateChain(capacity, size, true, true, true, true, ref candidate))
			{
				double candidateArea = this.GetChainArea(candidate);
				if (candidateArea > total)
				{
					chain = candidate;
					selection.SetCount(0);
					// The area is scaled by size / capacity before it is returned, and
					// ChooseOrientation compares these returned values.
					return candidateArea / capacity * size;
				}
			}
		}
		chain = null;
		return total / capacity * size;
	}

	private int BuildStrip(int size, ref ChainNode chain)
	{
		IntList selection = new IntList();
		ChainNode last = null;
		chain = null;
		this.FillStrip(this.GetSheetWidth(), size, true, selection, false, ref last);
		int usedLength = 0;
		// An exact strip needs at least two items. Otherwise 0 is returned, the chain stays null
		// and no item is marked placed.
		if (selection.GetCount() <= 1)
		{
			return usedLength;
		}
		for (int i = 0; i < selection.GetCount(); i++)
		{
			int itemIndex = selection.Get(i);
			if (chain == null)
			{
				chain = this.ItemNodes[itemIndex];
				last = chain;
			}
			else
			{
				last.Next = this.ItemNodes[itemIndex];
				last = last.Next;
			}
			this.placedItems[itemIndex] = true;
			// The returned length is the sum of the chosen items' costs along the sheet width.
			usedLength += this.ItemCosts.Get(itemIndex);
		}
		return usedLength;
	}

	private bool ChooseOrientation(int first, int second, int extra, bool horizontal, bool secondPass, ChainNode target)
	{
		IntList selection = new IntList();
		IntList alternative = new IntList();
		double best;
		double candidate;
		bool result = false;
		ChainNode bestChain = null;
		ChainNode candidateChain = null;
		// Up to four fills are tried: the region, the region extended by extra, the region with
		// its sides swapped, and the swapped region extended. The eligibility filter is reversed
		// between the two orientations. Only a strictly better value replaces the best, so ties
		// keep the earlier option.
		if (horizontal)
		{
			best = this.FillStrip(first, second, false, selection, !secondPass, ref bestChain);
			if (extra > 0)
			{
				candidate = this.FillStrip(first, second + extra, false, alternative, !secondPass, ref candidateChain);
				if (candidate > best)
				{
					selection.CopyFrom(alternative);
					bestChain = candidateChain;
					best = candidate;
					result = true;
				}
			}
			candidate = this.FillStrip(second, first, false, alternative, secondPass, ref candidateChain);
			if (candidate > best)
			{
				selection.CopyFrom(alternative);
				bestChain = candidateChain;
				best = candidate;
				result = false;
			}
			if (extra > 0)
			{
				candidate = this.FillStrip(second + extra, first, false, alternative, secondPass, ref candidateChain);
				if (candidate > best)
				{
					selection.CopyFrom(alternative);
					bestChain = candidateChain;
					best = candidate;
					result = true;
				}
			}
		}
		else
		{
			best = this.FillStrip(second, first, false, selection, !secondPass, ref bestChain);
			if (extra > 0)
			{
				candidate = this.FillStrip(second, first + extra, false, alternative, !secondPass, ref candidateChain);
				if (candidate > best)
				{
					selection.CopyFrom(alternative);
					bestChain = candidateChain;
					best = candidate;
					result = true;
				}
			}
			candidate = this.FillStrip(first, second, false, alternative, secondPass, ref candidateChain);
			if (candidate > best)
			{
				selection.CopyFrom(alternative);
				bestChain = candidateChain;
				best = candidate;
				result = false;
			}
			if (extra > 0)
			{
				candidate = this.FillStrip(first + extra, second, false, alternative, secondPass, ref candidateChain);
				if (candidate > best)
				{
					selection.CopyFrom(alternative);
					bestChain = candidateChain;
					best = candidate;
					result = true;
				}
			}
		}
		// The result is true only when an extended variant won. LinkSelection then transposes each
		// linked node.
		this.LinkSelection(secondPass, target, selection, bestChain, result);
		return result;
	}

	private void LinkSelection(bool asNext, ChainNode target, IntList selection, ChainNode replacement, bool rotate)
	{
		// A facade placement is linked as a whole and registered; otherwise the selected nodes are
		// chained by Next. An empty selection leaves target unchanged.
		if (replacement != null)
		{
			if (asNext)
			{
				target.Next = replacement;
			}
			else
			{
				target.Branch = replacement;
			}
			this.GetFacade().AddPlacement(replacement, true);
			return;
		}
		ChainNode node = null;
		ChainNode last = null;
		for (int i = 0; i < selection.GetCount(); i++)
		{
			int itemIndex = selection.Get(i);
			node = this.ItemNodes[itemIndex];
			if (rotate)
			{
				node.Transpose();
			}
			if (i == 0)
			{
				if (asNext)
				{
					target.Next = node;
				}
				else
				{
					target.Branch = node;
				}
				last = node;
			}
			else
			{
				last.Next = node;
				last = last.Next;
			}
			this.placedItems[itemIndex] = true;
		}
	}

	private void PlanStrips()
	{
		for (int i = 0; i < this.ItemCount; i++)
		{
			// Only items that are still unassigned and unplaced start a strip. Items placed by
			// earlier strips are skipped.
			if (this.ItemSourceIndices[i] == -1 && !this.placedItems[i])
			{
				ChainNode strip = null;
				int usedLength = this.BuildStrip(this.itemSizes.Get(i), ref strip);
				if (usedLength != 0)
				{
					this.createdStrips.Append(strip);
					if (this.anyFlagged)
					{
						// The first region lies beside the strip and may be extended by the sheet
						// width the strip leaves unused. It is linked as the strip's Branch. The
						// second region takes the rest of the width and is linked after the
						// strip's last node.
						int first = usedLength;
						int second = this.GetSheetHeight() - this.itemSizes.Get(i);
						int nextSecond;
						// If the extended layout won, the next region is only as high as this
						// strip's pieces; otherwise it uses the full GetSheetHeight() height.
						if (this.ChooseOrientation(first, second, this.GetSheetWidth() - usedLength, false, false, strip))
						{
							nextSecond = this.itemSizes.Get(i);
						}
						else
						{
							nextSecond = this.GetSheetHeight();
						}
						first = this.GetSheetWidth() - usedLength;
						this.ChooseOrientation(first, nextSecond, 0, false, true, strip.GetLast());
					}
					else
					{
						// This mirrors the vertical case with width and height swapped. The first
						// region may be extended by the height the strip leaves unused.
						int first = this.GetSheetWidth() - this.itemSizes.Get(i);
						int second = usedLength;
						int nextFirst;
						if (this.ChooseOrientation(first, second, this.GetSheetHeight() - usedLength, true, false, strip))
						{
							nextFirst = this.itemSizes.Get(i);
						}
						else
						{
							nextFirst = this.GetSheetWidth();
						}
						second = this.GetSheetHeight() - usedLength;
						this.ChooseOrientation(nextFirst, second, 0, true, true, strip.GetLast());
					}
				}
			}
		}
	}

	public void OnCompleted()
	{
	}
}
