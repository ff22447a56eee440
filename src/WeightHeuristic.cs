using System.Runtime.InteropServices;

/// <summary>
/// Worst fit: each item still free goes into the bin with the most room, or into a new bin when
/// even that one is too full.
/// </summary>
[ComVisible(false)]
public sealed class WeightHeuristic : BinPackingSolverBase
{
    public WeightHeuristic()
    {
    }

    protected override void Solve()
    {
        this.exactMode = false;
        int item = this.indexSet.GetFirstIndex();
        while (item != -1)
        {
            int next = this.indexSet.GetNext(item);
            int bin = this.indexSet.FindFirstFrom(this.indexSet.GetScores().Get(item));
            if (bin == -1)
            {
                bin = this.indexSet.TakeFirst();
            }
            this.indexSet.Assign(item, bin);
            item = next;
        }
    }
}
