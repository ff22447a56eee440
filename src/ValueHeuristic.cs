using System.Runtime.InteropServices;

/// <summary>
/// First fit: each item still free goes into the first bin, in opening order, that has room for
/// it, or into a new bin.
/// </summary>
[ComVisible(false)]
public sealed class ValueHeuristic : BinPackingSolverBase
{
    public ValueHeuristic()
    {
    }

    protected override void Solve()
    {
        this.exactMode = false;
        int item = this.indexSet.GetFirstIndex();
        while (item != -1)
        {
            int next = this.indexSet.GetNext(item);
            int size = this.indexSet.GetScores().Get(item);
            int bin = 0;
            while (bin < this.indexSet.GetWeightCount() && this.indexSet.GetCapacity() - this.indexSet.GetCumulativeWeights().Get(bin) < size)
            {
                bin++;
            }
            if (bin == this.indexSet.GetWeightCount())
            {
                bin = this.indexSet.TakeFirst();
            }
            this.indexSet.Assign(item, bin);
            item = next;
        }
    }
}
