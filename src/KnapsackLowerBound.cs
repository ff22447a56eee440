using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class KnapsackLowerBound : ChainSolverBase
{
    private int bound;

    private int largeCount;

    private int pairedCount;

    private int smallSum;

    private int pairedSum;

    private int runningSum;

    public KnapsackLowerBound()
    {
    }

    /// <summary>
    /// Ceiling of total size over capacity, plus bins already used. For example, sizes 40, 30 and
    /// 20 with capacity 50 give ceil(1.8) = 2 bins.
    /// </summary>
    private void CalculateContinuousBound()
    {
        double total = 0.0;
        int item = this.Problem.GetFirst();
        while (item != -1)
        {
            total += (double)this.Problem.GetSizes().Get(item);
            item = this.Problem.GetNext(item);
        }
        total /= (double)this.Problem.GetCapacity();
        this.bound = (int)Math.Ceiling(total) + this.Problem.GetUsedBinCount();
    }

    /// <summary>
    /// Every remaining item is over half the capacity, so no two can share a bin.
    /// </summary>
    private void CalculateLargeItemsBound()
    {
        this.bound = this.Problem.GetRemainingCount() + this.Problem.GetUsedBinCount();
    }

    /// <summary>
    /// Sums from item onward, stopping at -1 or at the first item whose index exceeds last.
    /// itemCount receives the number summed.
    /// </summary>
    private int SumSizes(int item, int last, ref int itemCount)
    {
        int sum = 0;
        itemCount = 0;
        while (item != -1 && item <= last)
        {
            sum += this.Problem.GetSizes().Get(item);
            item = this.Problem.GetNext(item);
            itemCount++;
        }
        return sum;
    }

    /// <summary>
    /// Advances item to the last member of its run of equal sizes and returns the run's total.
    /// Sizes 30,30,30,20 starting at the first 30 return 90 and leave item on the third 30.
    /// </summary>
    private int SumEqualSizes(ref int item)
    {
        int size = this.Problem.GetSizes().Get(item);
        int sum = 0;
        int current = item;
        while (current != -1 && this.Problem.GetSizes().Get(current) == size)
        {
            sum += size;
            item = current;
            current = this.Problem.GetNext(current);
        }
        return sum;
    }

    /// <summary>
    /// Returns largeCount + ceil((sum + pairedSum) / capacity - pairedCount). With capacity 100,
    /// sum 150, pairedSum 120, pairedCount 2 and largeCount 3, this gives 3 + ceil(0.7) = 4.
    /// </summary>
    private int EstimateBins(int sum)
    {
        double bins = (double)(sum + this.pairedSum) / (double)this.Problem.GetCapacity() - (double)this.pairedCount;
        bins = Math.Ceiling(bins);
        return this.largeCount + (int)bins;
    }

    /// <summary>
    /// Walks back while sizes stay at least minSize and returns the earliest such item. If the
    /// starting item is already below minSize, it returns the starting item.
    /// </summary>
    private int FindLastAtLeast(int item, int minSize)
    {
        int result = item;
        while (item != -1 && this.Problem.GetSizes().Get(item) >= minSize)
        {
            result = item;
            item = this.Problem.GetPrevious(item);
        }
        return result;
    }

    private void CalculateSplitBound()
    {
        int smallCount = 0;
        int firstSmall = this.Problem.FindFirstAtMost(this.Problem.GetItemCount(), this.Problem.GetCapacity() / 2);
        if (firstSmall == -1)
        {
            firstSmall = this.Problem.FindFirstAtMost(this.Problem.GetItemCount(), this.Problem.GetCapacity() / 2);
        }
        this.largeCount = this.Problem.GetRank(firstSmall);
        this.smallSum = this.SumSizes(firstSmall, this.Problem.GetItemCount() - 1, ref smallCount);
        int paired = this.FindLastAtLeast(firstSmall, this.Problem.GetCapacity() - this.Problem.GetSizes().Get(firstSmall));
        this.pairedSum = this.SumSizes(paired, firstSmall - 1, ref this.pairedCount);
        int current = firstSmall;
        this.runningSum = this.SumEqualSizes(ref current);
        int best = this.largeCount;
        paired = this.Problem.GetPrevious(paired);
        // Each pass widens the small-item prefix by one run of equal sizes. It then draws in the
        // large items that fit beside the current small size and keeps the highest estimate.
        while (current != -1)
        {
            best = Math.Max(best, this.EstimateBins(this.runningSum));
            current = this.Problem.GetNext(current);
            if (current == -1)
            {
                break;
            }
            this.runningSum += this.SumEqualSizes(ref current);
            while (paired >= 0 && this.Problem.GetSizes().Get(paired) <= this.Problem.GetCapacity() - this.Problem.GetSizes().Get(current))
            {
                this.pairedCount++;
                this.pairedSum += this.Problem.GetSizes().Get(paired);
                paired = this.Problem.GetPrevious(paired);
            }
            // Stops once the estimate using every small item can no longer raise best.
            if (this.EstimateBins(this.smallSum) <= best)
            {
                break;
            }
        }
        this.bound = best + this.Problem.GetUsedBinCount();
    }

    /// <summary>
    /// The checks treat the first item as the largest and the last as the smallest. With nothing
    /// remaining, the bound is 0.
    /// </summary>
    protected override void Calculate()
    {
        this.bound = 0;
        if (this.Problem.GetRemainingCount() == 0)
        {
            return;
        }
        if (this.Problem.GetSizes().Get(this.Problem.GetFirst()) <= this.Problem.GetCapacity() / 2)
        {
            this.CalculateContinuousBound();
            return;
        }
        if (this.Problem.GetSizes().Get(this.Problem.GetLast()) > this.Problem.GetCapacity() / 2)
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
