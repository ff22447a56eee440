/*
 * Speeds up nesting when many parts share the same width and height. Runs of consecutive available
 * parts with equal dimensions become groups. A pricing search then picks how many parts of each
 * group to put on one trial layout, and the base solver nests that selection. The layout is copied
 * onto later items by swapping in other parts from the same groups. freeParts is the shared state:
 * it marks the parts outside the current selection, MarkFreeParts passes these to every worker's
 * nester, and copying uses them up. SolveGroup runs the whole process for several target fill
 * ratios and keeps the candidate with the fewest segments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

[ComVisible(false)]
public sealed class GroupedSolver : NestingOptimizer
{
	/// <summary>
	/// X is the index of a run's first part and Y the run length; BuildGroups stores a part's area
	/// with each entry, and after it runs the list is ordered by Y, largest first.
	/// </summary>
	private List<Coordinate> groups = new List<Coordinate>();

	/// <summary>
	/// Position in groups for each part index, or -1 for a part in no group; must be rebuilt
	/// whenever groups is reordered.
	/// </summary>
	private IntList groupOfPart = new IntList();

	/// <summary>
	/// Root part indices of solution items that could not be copied even once in TryExtendSolution;
	/// cleared at the start of each SolveWithGroups.
	/// </summary>
	private List<int> unmatchedParts = new List<int>();

	/// <summary>
	/// Trial results keyed by the selection string built in EvaluateCounts; only meaningful for one
	/// groups list, hence cleared in SelectGroups.
	/// </summary>
	private Dictionary<string, int> countCache = new Dictionary<string, int>();

	private double targetRatio = 0.75;

	/// <summary>
	/// A set bit marks a part outside the current selection that CopyTree may claim.
	/// </summary>
	private BitArray freeParts;

	/// <summary>
	/// For each part index, the tree node placing that part in the solution being compacted; null
	/// where the part is unused.
	/// </summary>
	private TreeNode[] nodeOfPart;

	/// <summary>
	/// Once CopyTree clears this, every later CopyTree call returns null until TryExtendSolution
	/// sets it again.
	/// </summary>
	private bool copySucceeded;

	/// <summary>
	/// Passed to PricingSearch as its sheet cap; zero or less leaves the estimate uncapped.
	/// </summary>
	private int searchLimit;

	private PricingSearch pricingSearch;

	public GroupedSolver()
	{
	}

	/// <summary>
	/// Every part starts at -1, then each part in a run gets its group's current position, e.g. a
	/// group with X 4 and Y 3 stamps parts 4, 5 and 6.
	/// </summary>
	private void IndexGroups()
	{
		int part;
		groupOfPart.SetCount(nestParts.Length);
		for (part = 0; part < groupOfPart.GetCount(); part++)
		{
			groupOfPart.Set(part, -1);
		}
		Coordinate group;
		int last;
		int groupCount = groups.Count;
		for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
		{
			group = groups[groupIndex];
			last = group.X + group.Y - 1;
			for (part = group.X; part <= last; part++)
			{
				groupOfPart.Set(part, groupIndex);
			}
		}
	}

	/// <summary>
	/// Scans parts in index order. A run grows while parts stay available and keep the previous
	/// part's width and height, and an unavailable part or a size change closes it. Returns true
	/// when some run has two or more parts, since only those can be replicated, e.g. available
	/// parts 100x50, 100x50, 80x40 give runs (0,2) and (2,1) and true.
	/// </summary>
	private bool BuildGroups()
	{
		int part;
		int width = 0;
		int height = 0;
		int start = 0;
		int size = 0;
		double area = 0;
		bool result = false;
		groups.Clear();
		// All bits start clear, so no part is free until SelectFreeParts runs.
		freeParts = new BitArray(nestParts.Length);
		for (part = 0; part < nestParts.Length; part++)
		{
			freeParts[part] = false;
			if (!facades[0].GetNester().IsAvailable(part))
			{
				if (size > 0)
				{
					groups.Add(new Coordinate(start, size, area));
					if (size > 1)
					{
						result = true;
					}
				}
				size = 0;
				width = 0;
				height = 0;
			}
			else
			{
				NestPart nestPart = nestParts[part];
				if (nestPart.Width != width || nestPart.Height != height)
				{
					if (size > 0)
					{
						groups.Add(new Coordinate(start, size, area));
						if (size > 1)
						{
							result = true;
						}
					}
					start = part;
					size = 1;
					width = nestPart.Width;
					height = nestPart.Height;
					area = nestPart.GetArea();
				}
				else
				{
					size = size + 1;
					area = nestPart.GetArea();
				}
			}
		}
		// Closes the run still open when the scan reaches the end.
		if (size > 0)
		{
			groups.Add(new Coordinate(start, size, area));
			if (size > 1)
			{
				result = true;
			}
		}
		// Longest runs first; IndexGroups has to follow so groupOfPart matches the new order.
		groups.Sort(new CountComparer());
		IndexGroups();
		return result;
	}

	/// <summary>
	/// Returns the lowest-indexed free part in the same group as part, skipping non-rotatable ones
	/// when requireRotatable is set; -1 when part has no group or nothing suitable is free.
	/// </summary>
	private int FindFreePart(int part, bool requireRotatable)
	{
		int groupIndex = groupOfPart.Get(part);
		if (groupIndex < 0)
		{
			return -1;
		}
		Coordinate group = groups[groupIndex];
		int last = group.X + group.Y - 1;
		int candidate = group.X;
		while (candidate <= last)
		{
			if (freeParts[candidate])
			{
				if (requireRotatable)
				{
					if (nestParts[candidate].CanRotate())
					{
						return candidate;
					}
				}
				else
				{
					return candidate;
				}
			}
			candidate++;
		}
		return -1;
	}

	/// <summary>
	/// Copies node's tree, replacing each placed part with a free part of the same group and
	/// claiming it in freeParts; an IsFlagged node needs a rotatable substitute. Nodes with
	/// CheckFlag true keep their two values, take no part, and come back without sibling or child.
	/// On the first failure copySucceeded goes false and the partly built tree is returned, so the
	/// caller can release what it claimed.
	/// </summary>
	private TreeNode CopyTree(TreeNode node)
	{
		if (!copySucceeded)
		{
			return null;
		}
		if (node == null)
		{
			return null;
		}
		int part;
		TreeNode copy;
		if (node.CheckFlag())
		{
			SwappableTreeNode swappable = (SwappableTreeNode)node;
			return new SwappableTreeNode(swappable.GetValue(), swappable.GetSecondValue());
		}
		part = FindFreePart(node.GetIndex(), node.IsFlagged());
		if (part == -1)
		{
			copySucceeded = false;
			return null;
		}
		freeParts[part] = false;
		copy = new TreeNode(part, node.IsFlagged());
		copy.AttachSibling(CopyTree(node.GetSibling()));
		copy.AttachChild(CopyTree(node.GetChild()));
		return copy;
	}

	private ChainNode CopyChain(ChainNode chain)
	{
		if (chain == null)
		{
			return null;
		}
		ChainNode copy = new ChainNode();
		copy.IsVertical = chain.IsVertical;
		copy.Tree = CopyTree(chain.Tree);
		copy.Branch = CopyChain(chain.Branch);
		copy.Next = CopyChain(chain.Next);
		return copy;
	}

	/// <summary>
	/// Marks every part held by the tree free again; CheckFlag nodes hold no part and are skipped.
	/// </summary>
	private void ReleaseTree(TreeNode node)
	{
		if (node == null)
		{
			return;
		}
		if (!node.CheckFlag())
		{
			freeParts[node.GetIndex()] = true;
		}
		ReleaseTree(node.GetSibling());
		ReleaseTree(node.GetChild());
	}

	private void ReleaseChain(ChainNode chain)
	{
		if (chain == null)
		{
			return;
		}
		ReleaseTree(chain.Tree);
		ReleaseChain(chain.Branch);
		ReleaseChain(chain.Next);
	}

	/// <summary>
	/// Appends copies of each item of solution, each with the original's weight, for as long as
	/// free parts and remaining (further items still wanted) allow. The loop runs over a clone, so
	/// copies are not copied again. e.g. remaining 5, item 0 copyable three times: three copies of
	/// item 0, then at most two of item 1. An item not copied even once while room remains goes to
	/// unmatchedParts. Returns true if anything was recorded.
	/// </summary>
	protected bool TryExtendSolution(SegmentList solution, int remaining)
	{
		int index;
		bool result;
		int copies;
		if (remaining <= 0)
		{
			result = false;
			return result;
		}
		SegmentList original = solution.Clone();
		ChainNode copy;
		result = false;
		for (index = 0; index < original.Count(); index++)
		{
			copies = 1;
			while (remaining > 0)
			{
				copySucceeded = true;
				copy = CopyChain(original.GetItem(index));
				if (copySucceeded)
				{
					solution.Append(copy);
					solution.GetWeights().Add(original.GetWeights().Get(index));
					copies++;
					remaining--;
					result = true;
				}
				else
				{
					// A failed copy can still hold parts claimed before the failure; releasing
					// returns them to freeParts.
					ReleaseChain(copy);
					break;
				}
			}
			// copies still at 1 means no copy of this item was appended.
			if (copies == 1 && remaining > 0)
			{
				unmatchedParts.Add(original.GetItem(index).Tree.GetIndex());
				result = true;
			}
		}
		return result;
	}

	private void IndexNodes(TreeNode node)
	{
		if (node == null)
		{
			return;
		}
		if (!node.CheckFlag())
		{
			nodeOfPart[node.GetIndex()] = node;
		}
		IndexNodes(node.GetSibling());
		IndexNodes(node.GetChild());
	}

	/// <summary>
	/// Records each part-bearing node reachable through tree, branch and next links in nodeOfPart.
	/// </summary>
	private void IndexChain(ChainNode chain)
	{
		if (chain == null)
		{
			return;
		}
		IndexNodes(chain.Tree);
		IndexChain(chain.Branch);
		IndexChain(chain.Next);
	}

	/// <summary>
	/// Renumbers placed parts so each group's used parts take the lowest indices of its run,
	/// keeping freeParts in step; parts of a group share width and height, so only the node index
	/// changes. e.g. group X 4, Y 3 with parts 5 and 6 placed: 5 moves to 4, 6 finds 4 taken and
	/// moves to 5, and 6 becomes free.
	/// </summary>
	private void CompactNodes(SegmentList solution)
	{
		int index, target, groupIndex;
		TreeNode node;
		nodeOfPart = new TreeNode[nestParts.Length];
		for (index = 0; index < solution.Count(); index++)
		{
			IndexChain(solution.GetItem(index));
		}
		for (index = 0; index < nodeOfPart.Length; index++)
		{
			node = nodeOfPart[index];
			if (node == null)
			{
				continue;
			}
			groupIndex = groupOfPart.Get(index);
			if (groupIndex < 0)
			{
				continue;
			}
			for (target = groups[groupIndex].X; target < index; target++)
			{
				if (nodeOfPart[target] == null)
				{
					nodeOfPart[target] = node;
					node.SetIndex(target);
					nodeOfPart[index] = null;
					freeParts[target] = false;
					freeParts[index] = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Calls ReleasePart(part, value) on each worker's nester for every part whose bit is set;
	/// callers call it with true before a solve and with false after, and the false call covers
	/// whatever is free at that moment.
	/// </summary>
	private void MarkFreeParts(bool value)
	{
		int part, worker;
		worker = 0;
		while (worker < facades.Length)
		{
			for (part = 0; part < freeParts.Length; part++)
			{
				if (freeParts[part])
				{
					facades[worker].GetNester().ReleasePart(part, value);
				}
			}
			worker++;
		}
	}

	/// <summary>
	/// Groups of two or more parts, the only ones worth replicating.
	/// </summary>
	private int CountRepeatedGroups()
	{
		int repeated = 0;
		int groupCount = groups.Count;
		for (int index = 0; index < groupCount; index++)
		{
			Coordinate group = groups[index];
			if (group.Y > 1)
			{
				repeated++;
			}
		}
		return repeated;
	}

	/// <summary>
	/// counts[i] is how many parts of groups[i] to keep: the first counts[i] of the run are cleared
	/// and every other available part is marked free. e.g. group X 10, Y 5 with count 2 keeps parts
	/// 10 and 11 and frees 12 to 14.
	/// </summary>
	private void SelectFreeParts(IntList counts)
	{
		int index, first, last, part;
		Coordinate group;
		for (part = 0; part < freeParts.Length; part++)
		{
			if (facades[0].GetNester().IsAvailable(part))
			{
				freeParts[part] = true;
			}
			else
			{
				freeParts[part] = false;
			}
		}
		for (index = 0; index < counts.GetCount(); index++)
		{
			group = groups[index];
			first = group.X;
			last = group.X + counts.Get(index) - 1;
			for (part = first; part <= last; part++)
			{
				freeParts[part] = false;
			}
		}
	}

	/// <summary>
	/// Returns false without searching when no group repeats; on success freeParts reflects the
	/// chosen counts.
	/// </summary>
	private bool SelectGroups()
	{
		int repeated;
		repeated = CountRepeatedGroups();
		if (repeated == 0)
		{
			return false;
		}
		countCache.Clear();
		if (pricingSearch.TrySearch())
		{
			SelectFreeParts(pricingSearch.GetCounts());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Nests the selection described by counts on trial and returns how many items the base solver
	/// produced, or 0 when it returned null. Results are memoized by a key joining the counts, e.g.
	/// counts 2, 0, 1 give "2;0;1;". All freeParts bits are cleared afterwards so the trial leaves
	/// no selection behind.
	/// </summary>
	private int EvaluateCounts(IntList counts)
	{
		int index;
		StringBuilder keyBuilder = new StringBuilder(counts.GetCount());
		for (index = 0; index < counts.GetCount(); index++)
		{
			keyBuilder.Append(counts.Get(index) + ";");
		}
		string key = keyBuilder.ToString();
		if (!countCache.ContainsKey(key))
		{
			SelectFreeParts(counts);
			MarkFreeParts(true);
			// Every trial uses the same fixed range and flags, so sheet counts are comparable
			// between selections.
			SegmentList trial = base.SolveGroup(0, 2, -1, false);
			int sheets = 0;
			if (trial != null)
			{
				sheets = trial.Count();
			}
			countCache.Add(key, sheets);
			MarkFreeParts(false);
			for (index = 0; index < freeParts.Length; index++)
			{
				freeParts[index] = false;
			}
			return sheets;
		}
		return countCache[key];
	}

	/// <summary>
	/// Each pass selects, nests one item, compacts and replicates, while items are still wanted and
	/// BuildGroups still finds a repeated group among the parts the nester reports available. The
	/// base solver then handles the rest of the range with the caller's complete flag. done counts
	/// items, copies included. e.g. first 0, last 9: one nested item plus four copies sets done to
	/// 5.
	/// </summary>
	private SegmentList SolveWithGroups(int first, int last, int limit, bool complete)
	{
		SegmentList combined = new SegmentList();
		SegmentList partial = null;
		unmatchedParts.Clear();
		int done = 0;
		int total = last - first + 1;
		while (done < total && BuildGroups())
		{
			// Area capacity is stripPartCount times span; a fresh search is needed each pass
			// because groups was rebuilt.
			pricingSearch = new PricingSearch((double)stripPartCount * span, targetRatio, searchLimit, groups, EvaluateCounts);
			if (!SelectGroups())
			{
				break;
			}
			MarkFreeParts(true);
			partial = base.SolveGroup(first + done, first + done, limit, false);
			if (partial == null)
			{
				MarkFreeParts(false);
				break;
			}
			CompactNodes(partial);
			// Asks for enough copies to fill the range: total minus done minus the items just
			// nested.
			TryExtendSolution(partial, last - first - done - partial.Count() + 1);
			done += partial.Count();
			ApplyGroupToWorkers(partial, true);
			combined.AppendFrom(partial);
			MarkFreeParts(false);
		}
		// When no pass ran, this covers the whole range.
		partial = base.SolveGroup(first + done, last, limit, complete);
		if (partial != null)
		{
			ApplyGroupToWorkers(partial, true);
			combined.AppendFrom(partial);
		}
		return combined;
	}

	/// <summary>
	/// Tries several target ratios: with uniformWidth from 0.87 in steps of 0.02 while not above
	/// 0.97, otherwise 0.75 and 0.90. Each candidate is applied with false, then measured by a
	/// placement run. The winner has the fewest segments, with ties going to fewer items and exact
	/// ties to the earlier ratio. e.g. segments 12, 10, 10 with item counts 3, 4, 3 pick the third.
	/// Only the winner is applied with true.
	/// </summary>
	protected override SegmentList SolveGroup(int first, int last, int limit, bool complete)
	{
		List<SegmentList> candidates = new List<SegmentList>();
		IntList segmentCounts = new IntList();
		SegmentList best;
		SegmentList candidate;
		int index, bestCount;
		if (uniformWidth)
		{
			targetRatio = 0.87;
			while (targetRatio <= 0.97)
			{
				candidate = SolveWithGroups(first, last, limit, complete);
				candidates.Add(candidate);
				ApplyGroupToWorkers(candidate, false);
				GetSegments().Clear();
				StartPlacementJob(candidate, first);
				segmentCounts.Add(GetSegments().Count);
				targetRatio += 0.02;
			}
		}
		else
		{
			targetRatio = 0.75;
			while (targetRatio < 0.95)
			{
				candidate = SolveWithGroups(first, last, limit, complete);
				candidates.Add(candidate);
				ApplyGroupToWorkers(candidate, false);
				GetSegments().Clear();
				StartPlacementJob(candidate, first);
				segmentCounts.Add(GetSegments().Count);
				targetRatio += 0.15;
			}
		}
		GetSegments().Clear();
		bestCount = segmentCounts.Get(0);
		best = candidates[0];
		for (index = 1; index < candidates.Count; index++)
		{
			candidate = candidates[index];
			if (bestCount >= segmentCounts.Get(index))
			{
				if (bestCount > segmentCounts.Get(index))
				{
					best = candidate;
					bestCount = segmentCounts.Get(index);
				}
				else if (best.Count() > candidate.Count())
				{
					best = candidate;
					bestCount = segmentCounts.Get(index);
				}
			}
		}
		ApplyGroupToWorkers(best, true);
		return best;
	}

	public int GetSearchLimit()
	{
		return searchLimit;
	}

	public void SetSearchLimit(int value)
	{
		searchLimit = value;
	}

	/// <summary>
	/// Builds a selection of parts per group greedily. A selection must fit the area capacity and
	/// be repeatable at least minimum times from the available parts. Once it fills more than 40%
	/// of the capacity, it must also nest into one trial item.
	/// </summary>
	private sealed class PricingSearch
	{
		private IntList counts = new IntList();

		private IntList available = new IntList();

		private List<Coordinate> groups;

		private double totalArea;

		/// <summary>
		/// Whole number of times the current counts can be taken from available.
		/// </summary>
		private int repeatCount;

		private double remainingArea;

		private double targetRatio;

		private int limit;

		private double fillRatio;

		/// <summary>
		/// Best repeatCount among selections that reached targetRatio; above zero means the target
		/// was met.
		/// </summary>
		private int acceptedCount;

		private ResidualReducer reducer;

		private CountEvaluator evaluator;

		public PricingSearch(double area, double ratio, int maxSheets, List<Coordinate> groupList, CountEvaluator countEvaluator)
		{
			groups = groupList;
			evaluator = countEvaluator;
			totalArea = area;
			targetRatio = ratio;
			limit = maxSheets;
			counts.SetCount(groups.Count);
			available.SetCount(groups.Count);
			for (int index = 0; index < groups.Count; index++)
			{
				counts.Set(index, 0);
				available.Set(index, groups[index].Y);
			}
		}

		private void ClearCounts(IntList values)
		{
			for (int index = 0; index < values.GetCount(); index++)
			{
				values.Set(index, 0);
			}
		}

		/// <summary>
		/// Sum of count times group Weight, e.g. counts 2, 1 with weights 30, 50 give 110.
		/// </summary>
		private double TotalArea(IntList values)
		{
			double total = 0;
			for (int index = 0; index < values.GetCount(); index++)
			{
				total += values.Get(index) * groups[index].Weight;
			}
			return total;
		}

		/// <summary>
		/// Called after every change, rollbacks included, so the derived fields match counts. e.g.
		/// totalArea 200 with 110 used gives remaining 90 and fillRatio 0.45.
		/// </summary>
		private void Evaluate()
		{
			remainingArea = totalArea - TotalArea(counts);
			fillRatio = 1 - remainingArea / totalArea;
			reducer.Reduce(counts);
			repeatCount = reducer.GetMinRatio();
		}

		/// <summary>
		/// Rejects overfull selections and those repeatable fewer than minimum times. The costly
		/// trial nest runs only above 40% fill and rejects results of more than one item. At or
		/// past the target fill, the repeat count may not drop below the best accepted so far, and
		/// an accepted one becomes the new best.
		/// </summary>
		private bool IsRejected(int minimum)
		{
			if (remainingArea < 0 || repeatCount < minimum)
			{
				return true;
			}
			if (fillRatio > 0.4 && evaluator(counts) > 1)
			{
				return true;
			}
			if (fillRatio >= targetRatio)
			{
				if (repeatCount < acceptedCount)
				{
					return true;
				}
				acceptedCount = repeatCount;
			}
			return false;
		}

		/// <summary>
		/// Starts empty and adds one part of each group that fits the remaining area and has at
		/// least minimum parts. It then cycles through the selected groups adding one more each,
		/// until a full cycle adds nothing. Returns false only if the first sweep selected nothing;
		/// the caller reads acceptedCount for success.
		/// </summary>
		private bool SearchWithMinimum(int minimum)
		{
			int index;
			bool changed;
			ClearCounts(counts);
			remainingArea = totalArea;
			acceptedCount = 0;
			changed = false;
			for (index = 0; index < counts.GetCount(); index++)
			{
				if (groups[index].Weight <= remainingArea && available.Get(index) >= minimum)
				{
					counts.Set(index, counts.Get(index) + 1);
					Evaluate();
					if (IsRejected(minimum))
					{
						counts.Set(index, counts.Get(index) - 1);
						Evaluate();
					}
					else
					{
						changed = true;
					}
				}
			}
			if (!changed)
			{
				return false;
			}
			index = 0;
			changed = false;
			while (true)
			{
				if (counts.Get(index) > 0)
				{
					counts.Set(index, counts.Get(index) + 1);
					Evaluate();
					if (IsRejected(minimum))
					{
						counts.Set(index, counts.Get(index) - 1);
						Evaluate();
					}
					else
					{
						changed = true;
					}
				}
				index++;
				if (index >= counts.GetCount())
				{
					if (!changed)
					{
						break;
					}
					index = 0;
					changed = false;
				}
			}
			return true;
		}

		/// <summary>
		/// Items needed by area alone, rounded up: area 250 over capacity 100 gives 3.
		/// </summary>
		private int EstimateSheets(IntList values)
		{
			double area = TotalArea(values);
			return (int)Math.Ceiling(area / totalArea);
		}

		/// <summary>
		/// Tries minimum repeat counts from the estimate (capped at limit when positive) down to 2
		/// and stops at the first one that reaches the target fill; an estimate below 2 means no
		/// search and false.
		/// </summary>
		public bool TrySearch()
		{
			int sheets;
			reducer = new ResidualReducer(available);
			sheets = EstimateSheets(available);
			if (limit > 0 && sheets > limit)
			{
				sheets = limit;
			}
			for (int minimum = sheets; minimum >= 2; minimum--)
			{
				SearchWithMinimum(minimum);
				if (acceptedCount > 0)
				{
					Evaluate();
					return true;
				}
			}
			return false;
		}

		public IntList GetCounts()
		{
			return counts;
		}

		public int GetBestCount()
		{
			return repeatCount;
		}
	}

	/// <summary>
	/// Finds how many whole times a selection fits in the available counts and what is left over.
	/// e.g. available 6, 4 with counts 2, 1: ratios 3 and 4, minRatio 3, residual 0, 1. Zero counts
	/// are ignored for the ratio, and minRatio stays 0 when all are zero.
	/// </summary>
	private sealed class ResidualReducer
	{
		private IntList available;

		private int minRatio;

		private IntList residual = new IntList();

		public ResidualReducer(IntList source)
		{
			available = source;
			residual.SetCount(available.GetCount());
		}

		public void Reduce(IntList counts)
		{
			int index;
			minRatio = 0;
			for (index = available.GetCount() - 1; index >= 0; index += -1)
			{
				if (counts.Get(index) > 0)
				{
					int ratio = available.Get(index) / counts.Get(index);
					if (minRatio == 0)
					{
						minRatio = ratio;
					}
					else if (minRatio > ratio)
					{
						minRatio = ratio;
					}
				}
			}
			for (index = available.GetCount() - 1; index >= 0; index += -1)
			{
				residual.Set(index, available.Get(index) - minRatio * counts.Get(index));
			}
		}

		public int GetMinRatio()
		{
			return minRatio;
		}

		public IntList GetResidual()
		{
			return residual;
		}
	}

	/// <summary>
	/// Shape of EvaluateCounts as handed to PricingSearch.
	/// </summary>
	private delegate int CountEvaluator(IntList counts);

	/// <summary>
	/// Orders groups by run length, longest first.
	/// </summary>
	private sealed class CountComparer : IComparer<Coordinate>
	{
		public CountComparer()
		{
		}

		public int Compare(Coordinate x, Coordinate y)
		{
			Coordinate first = x;
			Coordinate second = y;
			return Math.Sign(second.Y - first.Y);
		}
	}

	/// <summary>
	/// When both groups repeat, orders by Weight times Y, largest first; otherwise by Y, largest
	/// first.
	/// </summary>
	private sealed class DensityComparer : IComparer<Coordinate>
	{
		public DensityComparer()
		{
		}

		public int Compare(Coordinate x, Coordinate y)
		{
			Coordinate first = x;
			Coordinate second = y;
			if (first.Y > 1 && second.Y > 1)
			{
				double firstArea = first.Weight * first.Y;
				double secondArea = second.Weight * second.Y;
				return Math.Sign(secondArea - firstArea);
			}
			return second.Y - first.Y;
		}
	}
}
