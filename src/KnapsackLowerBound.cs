/*
 * Computes a lower bound on how many capacity-sized bins the active items of indexSet need and
 * keeps it for GetBound. Solve picks one of three estimates by comparing the sizes of the first
 * and last items in the chain with half the capacity. Each estimate adds GetWeightCount() to its
 * count. The split estimate walks forward through runs of equal sizes. As it goes, it pulls
 * earlier items that fit beside the current size into a paired total, and it keeps the largest bin
 * estimate it sees.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class KnapsackLowerBound : ChainSolverBase
{
    private int bound;

    /// <summary>
    /// largeCount, pairedCount and pairedSum are shared by CalculateSplitBound and EstimateBins.
    /// </summary>
    private int largeCount;

    private int pairedCount;

    private int smallSum;

    private int pairedSum;

    private int runningSum;

    public KnapsackLowerBound()
    {
    }

    /// <summary>
    /// Sums all active sizes, divides by the capacity in floating point and rounds up. Sizes 4, 3
    /// and 3 with capacity 10 give 1.
    /// </summary>
    private void CalculateContinuousBound()
    {
        double total = 0.0;
        int item = this.indexSet.GetFirstIndex();
        while (item != -1)
        {
            total += this.indexSet.GetScores().Get(item);
            item = this.indexSet.GetNext(item);
        }
        total /= this.indexSet.GetCapacity();
        this.bound = (int)Math.Ceiling(total) + this.indexSet.GetWeightCount();
    }

    /// <summary>
    /// Counts one bin for each active item.
    /// </summary>
    private void CalculateLargeItemsBound()
    {
        this.bound = this.indexSet.GetActiveCount() + this.indexSet.GetWeightCount();
    }

    /// <summary>
    /// Adds sizes along the chain from item while its index is at most last, and returns how many
    /// items were added through itemCount.
    /// </summary>
    private int SumSizes(int item, int last, ref int itemCount)
    {
        int sum = 0;
        itemCount = 0;
        while (item != -1 && item <= last)
        {
            sum += this.indexSet.GetScores().Get(item);
            item = this.indexSet.GetNext(item);
            itemCount++;
        }
        return sum;
    }

    /// <summary>
    /// Sums the run of items that share item's size and leaves item on the last item of that run.
    /// Sizes 5, 5, 3 give 10, with item on the second 5.
    /// </summary>
    private int SumEqualSizes(ref int item)
    {
        int size = this.indexSet.GetScores().Get(item);
        int sum = 0;
        int current = item;
        while (current != -1 && this.indexSet.GetScores().Get(current) == size)
        {
            sum += size;
            item = current;
            current = this.indexSet.GetNext(current);
        }
        return sum;
    }

    /// <summary>
    /// Example: largeCount 2, pairedSum 8, pairedCount 1, sum 12 and capacity 10 give ceil(20/10 -
    /// 1) = 1, for 3 bins in all.
    /// </summary>
    private int EstimateBins(int sum)
    {
        double bins = (sum + this.pairedSum) / (double)this.indexSet.GetCapacity() - this.pairedCount;
        bins = Math.Ceiling(bins);
        return this.largeCount + (int)bins;
    }

    /// <summary>
    /// Walks back while sizes stay at most maxSize, so they still fit beside the starting item, and
    /// returns the earliest such item.
    /// </summary>
    private int FindFirstAtMost(int item, int maxSize)
    {
        int result = item;
        while (item != -1 && this.indexSet.GetScores().Get(item) <= maxSize)
        {
            result = item;
            item = this.indexSet.GetPrev(item);
        }
        return result;
    }

    /// <summary>
    /// Takes the largest EstimateBins value as each run of equal sizes joins the running sum. It
    /// stops early once the estimate over the whole small sum can no longer exceed the best value
    /// found.
    /// </summary>
    private void CalculateSplitBound()
    {
        int smallCount = 0;
        int firstSmall = this.indexSet.SelectNext(this.indexSet.GetSlotCount(), this.indexSet.GetCapacity() / 2);
        if (firstSmall == -1)
        {
            firstSmall = this.indexSet.SelectNext(this.indexSet.GetSlotCount(), this.indexSet.GetCapacity() / 2);
        }
        this.largeCount = this.indexSet.CountChain(firstSmall);
        this.smallSum = this.SumSizes(firstSmall, this.indexSet.GetSlotCount() - 1, ref smallCount);
        int paired = this.FindFirstAtMost(firstSmall, this.indexSet.GetCapacity() - this.indexSet.GetScores().Get(firstSmall));
        this.pairedSum = this.SumSizes(paired, firstSmall - 1, ref this.pairedCount);
        int current = firstSmall;
        this.runningSum = this.SumEqualSizes(ref current);
        int best = this.largeCount;
        paired = this.indexSet.GetPrev(paired);
        while (current != -1)
        {
            best = Math.Max(best, this.EstimateBins(this.runningSum));
            current = this.indexSet.GetNext(current);
            if (current == -1)
            {
                break;
            }
            this.runningSum += this.SumEqualSizes(ref current);
            // Adds earlier items to the paired totals while each still fits beside the current
            // item's size.
            while (paired >= 0 && this.indexSet.GetScores().Get(paired) <= this.indexSet.GetCapacity() - this.indexSet.GetScores().Get(current))
            {
                this.pairedCount++;
                this.pairedSum += this.indexSet.GetScores().Get(paired);
                paired = this.indexSet.GetPrev(paired);
            }
            if (this.EstimateBins(this.smallSum) <= best)
            {
                break;
            }
        }
        this.bound = best + this.indexSet.GetWeightCount();
    }

    protected override void Solve()
    {
        // The reset comes first so that an empty set reports 0.
        this.bound = 0;
        if (this.indexSet.GetActiveCount() == 0)
        {
            return;
        }
        if (this.indexSet.GetScores().Get(this.indexSet.GetFirstIndex()) <= this.indexSet.GetCapacity() / 2)
        {
            this.CalculateContinuousBound();
            return;
        }
        if (this.indexSet.GetScores().Get(this.indexSet.GetLastIndex()) > this.indexSet.GetCapacity() / 2)
        {
            this.CalculateLargeItemsBound();
            return;
        }
        this.CalculateSplitBound();
    }

    public int GetBound()
    {
        return this.bound;
    }
}
