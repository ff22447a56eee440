/*
 * Tries to reach a packing with the smallest weight count by raising a lower bound and lowering an
 * upper bound until they meet. Solve runs the pair selector, takes the lower bound from total
 * score and the knapsack bound and the upper bound from the reduction step, then tries the chain
 * solver and two range solvers, returning once one settles the answer. Every step shares one index
 * set, wired up by LinkSteps. The branch search builds candidate bin contents with Enumerate and
 * FilterCandidates and recurses through Search, using stamps on marks to flag items and RollBack
 * to undo bins.
 */
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

[ComVisible(false)]
public sealed class CombinationSolver : BinPackingSolverBase {
    /// <summary>
    /// Orders combinations by descending total score, fewer items first on ties and nulls last;
    /// e.g. sums 9 and 7 put the 9 first, and two sums of 8 with 2 and 3 items put the 2-item one
    /// first.
    /// </summary>
    private sealed class WeightComparer : IComparer<IntList>
    {
        private OrderedIndexSet indexSet;

        public WeightComparer(OrderedIndexSet indexSet)
        {
            this.indexSet = indexSet;
        }

        public int Compare(IntList x, IntList y)
        {
            if (x == null)
            {
                if (y != null)
                {
                    return 1;
                }
                return 0;
            }
            if (y == null)
            {
                return -1;
            }
            int sumX = 0;
            int sumY = 0;
            for (int i = 0; i < x.GetCount(); i++)
            {
                sumX += this.indexSet.GetScores().Get(x.Get(i));
            }
            for (int i = 0; i < y.GetCount(); i++)
            {
                sumY += this.indexSet.GetScores().Get(y.Get(i));
            }
            int result = sumY - sumX;
            if (result == 0)
            {
                result = x.GetCount() - y.GetCount();
            }
            return result;
        }
    }

    /// <summary>
    /// Keeps per-group item counts of combinations in a singly linked list. The group count is the
    /// last entry of groups plus one, so the largest group number must sit at the end, and byte
    /// counts hold 0 to 255.
    /// </summary>
    private sealed class SignatureCache
    {
        private sealed class SignatureNode
        {
            public byte[] counts;
            public SignatureCache.SignatureNode next;

            public SignatureNode(int size)
            {
                this.counts = new byte[size];
                for (int i = 0; i < size; i++)
                {
                    this.counts[i] = 0;
                }
            }
        }
        private IntList groups;
        private int groupCount;
        private CombinationSolver.SignatureCache.SignatureNode head;
        private CombinationSolver.SignatureCache.SignatureNode tail;
        public SignatureCache(IntList groups)
        {
            this.groups = groups;
            this.groupCount = this.groups.Get(this.groups.GetCount() - 1) + 1;
        }

        private void CountGroups(ref byte[] counts, IntList items)
        {
            for (int i = 0; i < this.groupCount; i++)
            {
                counts[i] = 0;
            }
            for (int i = 0; i < items.GetCount(); i++)
            {
                int group = this.groups.Get(items.Get(i));
                counts[group] += 1;
            }
        }

        /// <summary>
        /// A node matches when every group the items use has exactly the same count in it; unused
        /// groups are ignored, so counts [2,0,1] match a node [2,3,1] but not [1,0,1].
        /// </summary>
        public bool Contains(IntList items)
        {
            CombinationSolver.SignatureCache.SignatureNode node = this.head;
            byte[] counts = new byte[this.groupCount];
            this.CountGroups(ref counts, items);
            while (node != null)
            {
                bool matches = true;
                for (int i = 0; i < this.groupCount; i++)
                {
                    if (counts[i] != 0 && counts[i] != node.counts[i])
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches)
                {
                    return true;
                }
                node = node.next;
            }
            return false;
        }

        /// <summary>
        /// Appends at the tail to keep insertion order; the first call sets both head and tail.
        /// </summary>
        public void AddSignature(IntList items)
        {
            CombinationSolver.SignatureCache.SignatureNode node = new CombinationSolver.SignatureCache.SignatureNode(this.groupCount);
            this.CountGroups(ref node.counts, items);
            if (this.head != null)
            {
                this.tail.next = node;
                this.tail = node;
                return;
            }
            this.head = node;
            this.tail = node;
        }
    }
    private CombinationSolver.WeightComparer weightComparer;
    private IterativeOptimizer reduction = new IterativeOptimizer();
    private KnapsackLowerBound boundCalculator = new KnapsackLowerBound();
    private ChainSolver chainSolver = new ChainSolver();
    private PairSelector pairSelector = new PairSelector();
    private RangeSolver rangeSolver = new RangeSolver();
    private AltRangeSolver altRangeSolver = new AltRangeSolver();
    private int lowerBound;
    private int upperBound;
    private int slackAllowance;
    private int totalWeight;
    /// <summary>
    /// An item counts as marked only while its marks entry equals the current stamp, so raising
    /// stamp starts a new pass without clearing old marks.
    /// </summary>
    private int stamp;
    private IntList remaining = new IntList();
    private IntList marks = new IntList();
    private IntList groups = new IntList();
    private bool optimal;
    private bool aborted;

    /// <summary>
    /// Must run before any step does, as Solve ensures; the chain solver reuses the same pair
    /// selector and bound calculator.
    /// </summary>
    private void LinkSteps()
    {
        this.reduction.indexSet = this.indexSet;
        this.pairSelector.indexSet = this.indexSet;
        this.boundCalculator.indexSet = this.indexSet;
        this.chainSolver.indexSet = this.indexSet;
        this.chainSolver.boundCalculator = this.boundCalculator;
        this.chainSolver.pairSelector = this.pairSelector;
        this.rangeSolver.indexSet = this.indexSet;
        this.altRangeSolver.indexSet = this.indexSet;
    }

    private bool UseBranchSearch()
    {
        return false;
    }

    private void AssignAll(IntList items, int bin)
    {
        int item;
        for (int i = 0; i < items.GetCount(); i++)
        {
            item = items.Get(i);
            this.indexSet.Assign(item, bin);
        }
    }

    /// <summary>
    /// Starts after index itself and returns the first entry with no assignment, or -1 at the end.
    /// </summary>
    private int FindNextUnassigned(int index)
    {
        index = this.indexSet.GetNext(index);
        while (index != -1)
        {
            if (this.indexSet.GetAssignedAt(index) == -1)
            {
                return index;
            }
            index = this.indexSet.GetNext(index);
        }
        return -1;
    }

    /// <summary>
    /// Fills a bin with items, then swaps each item for the next unassigned entry after it and
    /// fills another bin, repeating while every replacement is in the same group as the item it
    /// replaces. When two items would get the same replacement, the later takes the entry after it.
    /// Stops at the first missing replacement or group change, keeping bins already filled.
    /// </summary>
    private void AssignEquivalents(IntList items)
    {
        int item, candidate;
        int previous;
        while (true)
        {
            previous = -1;
            this.AssignAll(items, this.indexSet.TakeFirst());
            for (int i = 0; i < items.GetCount(); i++)
            {
                item = items.Get(i);
                candidate = this.FindNextUnassigned(item);
                if (candidate == -1)
                {
                    return;
                }
                if (previous == candidate)
                {
                    candidate = this.indexSet.GetNext(candidate);
                }
                if (candidate == -1)
                {
                    return;
                }
                if (this.groups.Get(item) != this.groups.Get(candidate))
                {
                    return;
                }
                items.Set(i, candidate);
                previous = candidate;
            }
        }
    }

    /// <summary>
    /// Numbers runs of equal score in order from 0, e.g. scores 9,9,7,5,5 give groups 0,0,1,2,2.
    /// Returns false, with groups partly filled, when a run ending at a score change has more than
    /// 256 entries.
    /// </summary>
    private bool BuildGroups()
    {
        this.groups.SetCount(this.indexSet.GetSlotCount());
        int sameCount = 0;
        int index = this.indexSet.GetFirstIndex();
        int lastScore = -1;
        int group = -1;
        while (index != -1)
        {
            if (this.indexSet.GetScores().Get(index) != lastScore)
            {
                lastScore = this.indexSet.GetScores().Get(index);
                group++;
                if (sameCount > 255)
                {
                    return false;
                }
                sameCount = 0;
            }
            else
            {
                sameCount++;
            }
            this.groups.Set(index, group);
            index = this.indexSet.GetNext(index);
        }
        return true;
    }

    /// <summary>
    /// Refills remaining in index-set order and returns the total score.
    /// </summary>
    private int CollectRemaining()
    {
        this.remaining.SetCount(0);
        int index = this.indexSet.GetFirstIndex();
        int total = 0;
        while (index != -1)
        {
            total += this.indexSet.GetScores().Get(index);
            this.remaining.Add(index);
            index = this.indexSet.GetNext(index);
        }
        return total;
    }

    /// <summary>
    /// A combination counts as dominated when the first unmarked item's score is at least the sum
    /// of the combination's two last items. Such an item could take their place
    /// and leave the same or less free space.
    /// </summary>
    private bool IsDominated(IntList items)
    {
        if (items.GetCount() < 2)
        {
            return false;
        }
        int twoSmallest = this.indexSet.GetScores().Get(items.Get(items.GetCount() - 1)) + this.indexSet.GetScores().Get(items.Get(items.GetCount() - 2));
        int index = this.indexSet.GetFirstIndex();
        while (index != -1)
        {
            // Only the first entry outside every surviving candidate is tested.
            if (this.marks.Get(index) < this.stamp)
            {
                return this.indexSet.GetScores().Get(index) >= twoSmallest;
            }
            index = this.indexSet.GetNext(index);
        }
        return false;
    }

    private void MarkItems(IntList items)
    {
        for (int i = 0; i < items.GetCount(); i++)
        {
            this.marks.Set(items.Get(i), this.stamp);
        }
    }

    /// <summary>
    /// Marks the other combination's items under a fresh stamp and tests only the first candidate
    /// item outside it; e.g. other scores 6,3,2 and an outside item of 5 give true, since 5 &gt;=
    /// 3+2.
    /// </summary>
    private bool Dominates(IntList candidate, IntList other)
    {
        if (other.GetCount() < 2)
        {
            return false;
        }
        this.stamp++;
        for (int i = 0; i < other.GetCount(); i++)
        {
            this.marks.Set(other.Get(i), this.stamp);
        }
        int twoSmallest = this.indexSet.GetScores().Get(other.Get(other.GetCount() - 1)) + this.indexSet.GetScores().Get(other.Get(other.GetCount() - 2));
        for (int i = 0; i < candidate.GetCount(); i++)
        {
            if (this.marks.Get(candidate.Get(i)) != this.stamp)
            {
                return this.indexSet.GetScores().Get(candidate.Get(i)) >= twoSmallest;
            }
        }
        return false;
    }

    /// <summary>
    /// Sorts by the weight comparer, keeps at most five, drops any dominated by another in either
    /// direction, then drops those IsDominated rejects against the survivors' marked items. Nulls
    /// hold dropped slots until the final compaction.
    /// </summary>
    private List<IntList> FilterCandidates(List<IntList> candidates)
    {
        candidates.Sort(this.weightComparer);
        int maxCandidates = 5;
        if (candidates.Count > maxCandidates)
        {
            candidates.RemoveRange(maxCandidates, candidates.Count - maxCandidates);
        }
        for (int i = 0; i < candidates.Count; i++)
        {
            IntList first = candidates[i];
            if (first != null)
            {
                for (int j = i + 1; j < candidates.Count; j++)
                {
                    IntList second = candidates[j];
                    if (second != null)
                    {
                        if (this.Dominates(first, second))
                        {
                            candidates[j] = null;
                        }
                        else if (this.Dominates(second, first))
                        {
                            // Once the earlier entry is dropped the inner loop breaks, as it can
                            // no longer remove others.
                            candidates[i] = null;
                            break;
                        }
                    }
                }
            }
        }
        // A fresh stamp lets IsDominated see only survivors' items as marked.
        this.stamp++;
        for (int i = 0; i < candidates.Count; i++)
        {
            IntList first = candidates[i];
            if (first != null)
            {
                this.MarkItems(first);
            }
        }
        for (int i = 0; i < candidates.Count; i++)
        {
            IntList first = candidates[i];
            if (first != null && this.IsDominated(first))
            {
                candidates[i] = null;
            }
        }
        List<IntList> result = new List<IntList>();
        for (int i = 0; i < candidates.Count; i++)
        {
            if (candidates[i] != null)
            {
                result.Add(candidates[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Copies because Enumerate keeps changing the list it passes down.
    /// </summary>
    private void AddCopy(List<IntList> candidates, IntList items)
    {
        IntList copy = new IntList();
        copy.SetCount(items.GetCount());
        for (int i = 0; i < items.GetCount(); i++)
        {
            copy.Set(i, items.Get(i));
        }
        candidates.Add(copy);
    }

    /// <summary>
    /// Walks back from the last index while entries match items from its end and returns the score
    /// of the first entry outside that trailing run, or 0 if the walk runs out; with order a,b,c,d
    /// and items [a,d] it skips d and returns c's score.
    /// </summary>
    private int LargestUnused(IntList items)
    {
        int position = items.GetCount() - 1;
        int index = this.indexSet.GetLastIndex();
        while (index != -1 && position >= 0)
        {
            if (index == items.Get(position))
            {
                index = this.indexSet.GetPrev(index);
                position--;
            }
            else
            {
                return this.indexSet.GetScores().Get(index);
            }
        }
        return 0;
    }

    /// <summary>
    /// Depth-first over remaining from start: each item fitting in free is added, explored with
    /// free reduced and removed by restoring the count. A combination is copied at a leaf, past the
    /// end or when nothing later fits, only if free is below LargestUnused. No new siblings are
    /// tried once 100000 candidates exist.
    /// </summary>
    private void Enumerate(List<IntList> candidates, IntList items, int free, int start)
    {
        int largest;
        if (start >= this.remaining.GetCount())
        {
            largest = LargestUnused(items);
            if (free < largest)
            {
                this.AddCopy(candidates, items);
            }
            return;
        }
        int weight = 0;
        bool extended = false;
        while (start < this.remaining.GetCount() && candidates.Count < 100000)
        {
            int item = this.remaining.Get(start);
            if (this.indexSet.GetScores().Get(item) <= free)
            {
                int count = items.GetCount();
                items.Add(item);
                weight = this.indexSet.GetScores().Get(item);
                this.Enumerate(candidates, items, free - weight, start + 1);
                items.SetCount(count);
                extended = true;
            }
            start++;
        }
        if (!extended)
        {
            largest = this.LargestUnused(items);
            if (free < largest)
            {
                this.AddCopy(candidates, items);
            }
        }
    }

    /// <summary>
    /// If all remaining scores fit in one capacity, the only candidate is every item; otherwise the
    /// first remaining item is fixed and Enumerate finds companions for it.
    /// </summary>
    private List<IntList> BuildCandidates()
    {
        int total = this.CollectRemaining();
        List<IntList> candidates = new List<IntList>();
        IntList items = new IntList();
        if (total <= this.indexSet.GetCapacity())
        {
            int index = this.indexSet.GetFirstIndex();
            while (index != -1)
            {
                items.Add(index);
                index = this.indexSet.GetNext(index);
            }
            candidates.Add(items);
        }
        else
        {
            items.Add(this.remaining.Get(0));
            this.Enumerate(candidates, items, this.indexSet.GetCapacity() - this.SumWeights(items), 1);
            candidates = this.FilterCandidates(candidates);
        }
        return candidates;
    }

    private void RecordSolution()
    {
        if (this.indexSet.ShouldCommit())
        {
            this.indexSet.SaveSnapshot();
        }
        if (this.indexSet.GetWeightCount() <= this.lowerBound)
        {
            this.optimal = true;
        }
        if (this.indexSet.GetWeightCount() < this.upperBound)
        {
            this.upperBound = this.indexSet.GetWeightCount();
        }
    }

    private int SumWeights(IntList items)
    {
        int sum = 0;
        for (int i = 0; i < items.GetCount(); i++)
        {
            sum += this.indexSet.GetScores().Get(items.Get(i));
        }
        return sum;
    }

    /// <summary>
    /// E.g. capacity 10 with cumulative weights 8 and 6 gives 2+4=6.
    /// </summary>
    private int TotalSlack()
    {
        int slack = 0;
        for (int i = 0; i < this.indexSet.GetCumulativeWeights().GetCount(); i++)
        {
            slack += this.indexSet.GetCapacity() - this.indexSet.GetCumulativeWeights().Get(i);
        }
        return slack;
    }

    /// <summary>
    /// E.g. scores 7, 5 and 4 with capacity 10 give ceil(1.6) = 2.
    /// </summary>
    private int RemainingLowerBound()
    {
        double sum = 0.0;
        int index = this.indexSet.GetFirstIndex();
        while (index != -1)
        {
            sum += this.indexSet.GetScores().Get(index);
            index = this.indexSet.GetNext(index);
        }
        sum = System.Math.Ceiling(sum / this.indexSet.GetCapacity());
        return (int)sum;
    }

    /// <summary>
    /// Places items in a new bin under a fresh stamp, lets the pair selector settle what it can,
    /// then records a full packing, prunes when the count plus RemainingLowerBound can't beat
    /// upperBound, or recurses into each candidate. Candidates whose leftover fits within the total
    /// slack go first. Rejected paths roll back to their stamp; abort or optimal returns at once
    /// without rolling back.
    /// </summary>
    private void Search(IntList items, int depth)
    {
        // Once set, aborted stays true so every level unwinds.
        this.aborted = (this.aborted || this.ShouldStop());
        if (this.aborted)
        {
            return;
        }
        int mark = this.indexSet.GetStamp();
        this.indexSet.Advance();
        this.AssignAll(items, this.indexSet.TakeFirst());
        this.pairSelector.Run();
        if (this.indexSet.GetActiveCount() == 0)
        {
            this.RecordSolution();
            this.indexSet.RollBack(mark);
            return;
        }
        if (this.indexSet.GetWeightCount() + this.RemainingLowerBound() >= this.upperBound)
        {
            this.indexSet.RollBack(mark);
            return;
        }
        List<IntList> candidates = this.BuildCandidates();
        int[] sums = new int[candidates.Count];
        int slack = this.TotalSlack();
        for (int i = 0; i < candidates.Count; i++)
        {
            sums[i] = this.SumWeights(candidates[i]);
            if (this.indexSet.GetCapacity() - sums[i] <= slack)
            {
                this.Search(candidates[i], depth + 1);
                if (this.aborted || this.optimal)
                {
                    return;
                }
            }
        }
        for (int i = 0; i < candidates.Count; i++)
        {
            if (this.indexSet.GetCapacity() - sums[i] > slack)
            {
                this.Search(candidates[i], depth + 1);
                if (this.aborted || this.optimal)
                {
                    return;
                }
            }
        }
        if (!this.optimal)
        {
            this.indexSet.RollBack(mark);
        }
    }

    /// <summary>
    /// slackAllowance is capacity left under the lower bound, e.g. 3 bins of 10 over weight 27 give
    /// 3. Tight candidates go first; lowerBound then rises by one, so RecordSolution accepts a
    /// count one above the old bound as optimal.
    /// </summary>
    private void BranchSearch()
    {
        this.slackAllowance = this.lowerBound * this.indexSet.GetCapacity() - this.totalWeight;
        List<IntList> candidates = this.BuildCandidates();
        int[] sums = new int[candidates.Count];
        for (int i = 0; i < candidates.Count; i++)
        {
            sums[i] = this.SumWeights(candidates[i]);
            if (this.indexSet.GetCapacity() - sums[i] <= this.slackAllowance)
            {
                this.Search(candidates[i], 1);
                if (this.aborted || this.optimal)
                {
                    return;
                }
            }
        }
        this.lowerBound++;
        for (int i = 0; i < candidates.Count; i++)
        {
            if (this.indexSet.GetCapacity() - sums[i] > this.slackAllowance)
            {
                this.Search(candidates[i], 1);
                if (this.aborted || this.optimal)
                {
                    return;
                }
            }
        }
    }

    private void ComputeTotalWeight()
    {
        this.totalWeight = 0;
        for (int i = 0; i < this.indexSet.GetScores().GetCount(); i++)
        {
            this.totalWeight += this.indexSet.GetScores().Get(i);
        }
    }

    protected override void Solve()
    {
        // Optimal stays true on every early return, because each one occurs when the bounds have
        // met or a step has proved the answer. It is cleared before the branch search, which sets
        // it again only when it reaches the lower bound.
        this.optimal = true;
        exactMode = true;
        this.SetLimit(20000);
        this.LinkSteps();
        this.ComputeTotalWeight();
        // If the pair selector leaves nothing active, the packing is complete.
        this.pairSelector.Run();
        if (this.indexSet.GetActiveCount() == 0)
        {
            return;
        }
        // E.g. total 27 over capacity 10 gives 3, raised to the knapsack bound if larger.
        this.lowerBound = (int)System.Math.Ceiling(this.totalWeight / (double)this.indexSet.GetCapacity());
        this.boundCalculator.Run();
        this.lowerBound = System.Math.Max(this.lowerBound, this.boundCalculator.GetBound());
        this.reduction.Run();
        // The reduction's weight count is the first upper bound; meeting the lower bound ends the
        // search.
        this.upperBound = this.indexSet.GetWeightCount();
        if (this.upperBound <= this.lowerBound)
        {
            return;
        }
        this.indexSet.ResetAll();
        this.chainSolver.Run();
        if (this.chainSolver.HasImproved())
        {
            return;
        }
        // Without an improvement, the chain solver's maximum cost may raise the lower bound.
        this.lowerBound = System.Math.Max(this.lowerBound, this.chainSolver.GetMaxCost());
        if (this.upperBound <= this.lowerBound)
        {
            this.indexSet.RestoreSnapshot();
            return;
        }
        this.rangeSolver.LowerBound = this.lowerBound;
        this.rangeSolver.UpperBound = this.upperBound;
        this.rangeSolver.Run();
        if (this.rangeSolver.IsOptimal())
        {
            return;
        }
        if (this.rangeSolver.UpperBound < this.upperBound)
        {
            // Saving here pairs with the RestoreSnapshot at the end, so a better range result is
            // what remains.
            this.indexSet.SaveSnapshot();
            this.upperBound = this.rangeSolver.UpperBound;
        }
        this.altRangeSolver.LowerBound = this.lowerBound;
        this.altRangeSolver.UpperBound = this.upperBound;
        this.altRangeSolver.Run();
        if (this.altRangeSolver.IsOptimal())
        {
            return;
        }
        if (this.altRangeSolver.UpperBound < this.upperBound)
        {
            this.indexSet.SaveSnapshot();
            this.upperBound = this.altRangeSolver.UpperBound;
        }
        this.optimal = false;
        if (this.UseBranchSearch())
        {
            this.BranchSearch();
        }
        this.indexSet.RestoreSnapshot();
    }

    public bool IsOptimal()
    {
        return this.optimal;
    }
}
