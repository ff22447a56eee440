using System.Runtime.InteropServices;

/// <summary>
/// Looks for a packing with fewer bins than UpperBound: for each bin count from LowerBound up, it
/// opens that many bins and puts the items, largest first, each into the fullest bin that still
/// takes it. The first count that holds every item becomes the new UpperBound.
/// </summary>
[ComVisible(false)]
public class RangeSolver : BinPackingSolverBase
{
    public int LowerBound;

    public int UpperBound;

    private bool optimal;

    /// <summary>
    /// The open bin that takes an item of this size, or -1.
    /// </summary>
    protected virtual int FindBin(int size)
    {
        return this.indexSet.GetValueAt(size);
    }

    /// <summary>
    /// Leaves a complete packing in bins bins, or returns false.
    /// </summary>
    private bool TryPack(int bins)
    {
        this.indexSet.ResetAll();
        for (int i = 0; i < bins; i++)
        {
            this.indexSet.TakeFirst();
        }
        int item = this.indexSet.GetFirstIndex();
        while (item != -1)
        {
            int next = this.indexSet.GetNext(item);
            int bin = this.FindBin(this.indexSet.GetScores().Get(item));
            if (bin == -1)
            {
                return false;
            }
            this.indexSet.Assign(item, bin);
            item = next;
        }
        return true;
    }

    protected override void Solve()
    {
        this.optimal = false;
        this.exactMode = false;
        for (int bins = this.LowerBound; bins < this.UpperBound; bins++)
        {
            if (this.TryPack(bins))
            {
                this.UpperBound = bins;
                this.optimal = bins <= this.LowerBound;
                this.exactMode = this.optimal;
                return;
            }
        }
    }

    /// <summary>
    /// True when the packing left in indexSet reaches LowerBound.
    /// </summary>
    public bool IsOptimal()
    {
        return this.optimal;
    }
}
