/*
 * Walks items in index-set order and puts each into a bin alone, with one partner or with two
 * others, opening a bin with TakeFirst and counting the bins opened. CountFitting limits how many
 * items could join the current one, and FindBestPair finds the pair closest to the free space
 * without passing it. An item for which no rule applies stays unassigned.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class PairSelector : ChainSolverBase
{
    private int pairCount;

    private IntList group = new IntList();

    /// <summary>
    /// Subtracts scores from the last index backwards, skipping excluded, counting those that keep
    /// remaining at zero or above; the walk ends once remaining is zero or below. E.g. remaining 10
    /// and scores 3,4,5 from the end count 2.
    /// </summary>
    private int CountFitting(int remaining, int excluded)
    {
        int count = 0;
        int index = this.indexSet.GetLastIndex();
        while (index != -1 && remaining > 0)
        {
            if (index != excluded)
            {
                remaining -= this.indexSet.GetScores().Get(index);
                if (remaining >= 0)
                {
                    count++;
                }
            }
            index = this.indexSet.GetPrev(index);
        }
        return count;
    }

    /// <summary>
    /// Two-pointer scan inward from first and last, comparing positions numerically and stepping
    /// over excluded: an exact match returns, a sum over target moves low forward, and a smaller
    /// sum is kept if it beats the best before high moves back. With no fitting sum, first and last
    /// keep their inputs.
    /// </summary>
    private void FindBestPair(int target, int excluded, ref int first, ref int last)
    {
        int best = 0;
        int low = first;
        int high = last;
        if (low == excluded)
        {
            low = this.indexSet.GetNext(low);
        }
        if (high == excluded)
        {
            high = this.indexSet.GetPrev(high);
        }
        while (low < high)
        {
            int sum = this.indexSet.GetScores().Get(low) + this.indexSet.GetScores().Get(high);
            if (sum == target)
            {
                first = low;
                last = high;
                return;
            }
            if (sum > target)
            {
                low = this.indexSet.GetNext(low);
                if (low == excluded)
                {
                    low = this.indexSet.GetNext(low);
                }
            }
            else
            {
                if (sum > best)
                {
                    best = sum;
                    first = low;
                    last = high;
                }
                high = this.indexSet.GetPrev(high);
                if (high == excluded)
                {
                    high = this.indexSet.GetPrev(high);
                }
            }
        }
    }

    protected override void Solve()
    {
        this.group.Resize(3);
        this.pairCount = 0;
        int current = this.indexSet.GetFirstIndex();
        this.indexSet.Advance();
        while (current != -1)
        {
            bool advanced = false;
            this.group.SetCount(0);
            int item = current;
            int remaining = this.indexSet.GetCapacity() - this.indexSet.GetScores().Get(item);
            int fitting = this.CountFitting(remaining, item);
            if (fitting > 0)
            {
                // If SelectNextFrom returns the item itself, the next entry becomes the partner.
                int partner = this.indexSet.SelectNextFrom(0, this.indexSet.GetSlotCount(), remaining);
                if (item == partner)
                {
                    partner = this.indexSet.GetNext(item);
                }
                if (fitting == 1 || this.indexSet.GetScores().Get(item) + this.indexSet.GetScores().Get(partner) == this.indexSet.GetCapacity())
                {
                    this.group.Add(item);
                    this.group.Add(partner);
                }
                else if (fitting == 2)
                {
                    int low = this.indexSet.GetFirstIndex();
                    int high = this.indexSet.GetLastIndex();
                    this.FindBestPair(remaining, item, ref low, ref high);
                    // A triple replaces the partner only when it scores more, the partner ties low
                    // and the two entries before high can't also join; otherwise this round
                    // assigns nothing. A partner at least as good forms a pair.
                    if (this.indexSet.GetScores().Get(partner) < this.indexSet.GetScores().Get(low) + this.indexSet.GetScores().Get(high))
                    {
                        int beforeHigh = this.indexSet.GetPrev(high);
                        int beforeThat = this.indexSet.GetPrev(beforeHigh);
                        if (this.indexSet.GetScores().Get(partner) == this.indexSet.GetScores().Get(low) && (beforeThat <= low || this.indexSet.GetScores().Get(item) + this.indexSet.GetScores().Get(beforeHigh) + this.indexSet.GetScores().Get(beforeThat) > this.indexSet.GetCapacity()))
                        {
                            this.group.Add(item);
                            this.group.Add(low);
                            this.group.Add(high);
                        }
                    }
                    else
                    {
                        this.group.Add(item);
                        this.group.Add(partner);
                    }
                }
            }
            else
            {
                this.group.Add(item);
            }
            if (this.group.GetCount() > 0)
            {
                int bin = this.indexSet.TakeFirst();
                this.pairCount++;
                for (int i = 0; i < this.group.GetCount(); i++)
                {
                    // The successor is read before assignment so the walk continues past the
                    // placed item.
                    if (this.group.Get(i) == current)
                    {
                        current = this.indexSet.GetNext(current);
                        advanced = true;
                    }
                    this.indexSet.Assign(this.group.Get(i), bin);
                }
            }
            if (!advanced)
            {
                current = this.indexSet.GetNext(current);
            }
        }
    }

    public int GetPairCount()
    {
        return this.pairCount;
    }
}
