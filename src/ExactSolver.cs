/*
 * Picks the highest-value subset of items whose weights fit the capacity, using one bit of a
 * 32-bit mask per item. Solve builds a set mask and a clear mask for each item, runs a full
 * recursive enumeration when there are at most 12 items and the splitting path otherwise, then
 * copies the bits of bestMask into selection.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class ExactSolver : WeightedKnapsackSolverBase
{
    private uint[] bitMasks;

    private uint[] clearMasks;

    private uint bestMask;

    private uint currentMask;

    private uint[] firstHalfMasks;

    private uint[] secondHalfMasks;

    private int halfCount;

    public static int ExhaustiveLimit = 22;

    private IntList firstHalfSums = new IntList();

    private IntList secondHalfSums = new IntList();

    /// <summary>
    /// Each level first leaves item index out, then puts it in; a leaf replaces the best only with
    /// a strictly larger value within capacity, so ties keep the earlier subset. 12 items give 4096
    /// leaves.
    /// </summary>
    private void Enumerate(int index, int value, int weight)
    {
        if (index >= this.GetItemCount())
        {
            if (value > this.bestValue && weight <= this.capacity)
            {
                this.bestValue = value;
                this.bestMask = this.currentMask;
            }
            return;
        }
        this.currentMask &= this.clearMasks[index];
        this.Enumerate(index + 1, value, weight);
        this.currentMask |= this.bitMasks[index];
        this.Enumerate(index + 1, value + this.values.Get(index), weight + this.weights.Get(index));
    }

    private void PrepareHalves()
    {
        // The half size rounds up, e.g. 13 items give 7 and 128 entries per half, with masks and
        // sums zeroed.
        int half = this.GetItemCount() / 2;
        if (this.GetItemCount() % 2 != 0)
        {
            half++;
        }
        this.halfCount = (int)Math.Pow(2.0, half);
        this.firstHalfMasks = new uint[this.halfCount];
        this.secondHalfMasks = new uint[this.halfCount];
        this.firstHalfSums.SetCount(this.halfCount);
        this.secondHalfSums.SetCount(this.halfCount);
        for (int i = 0; i < this.halfCount; i++)
        {
            this.firstHalfMasks[i] = 0U;
            this.secondHalfMasks[i] = 0U;
            this.firstHalfSums.Set(i, 0);
            this.secondHalfSums.Set(i, 0);
        }
    }

    private void SolveBySplitting()
    {
        this.PrepareHalves();
    }

    protected override void Solve()
    {
        this.itemCount = this.weights.GetCount();
        this.bitMasks = new uint[this.GetItemCount()];
        this.clearMasks = new uint[this.GetItemCount()];
        for (int i = 0; i < this.GetItemCount(); i++)
        {
            this.bitMasks[i] = 1U << i;
            this.clearMasks[i] = ~this.bitMasks[i];
        }
        this.currentMask = 0U;
        this.bestMask = 0U;
        if (this.weights.GetCount() <= 12)
        {
            this.Enumerate(0, 0, 0);
        }
        else
        {
            this.SolveBySplitting();
        }
        // currentMask is reused as a one-bit probe shifted left per item.
        this.currentMask = 1U;
        for (int i = 0; i < this.GetItemCount(); i++)
        {
            this.selection[i] = ((this.bestMask & this.currentMask) > 0U);
            this.currentMask <<= 1;
        }
    }
}
