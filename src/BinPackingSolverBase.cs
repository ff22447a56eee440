using System.Runtime.InteropServices;

/// <summary>
/// Base of the bin packers that work on one OrderedIndexSet: each does all its work in Solve, which
/// Run calls once.
/// </summary>
[ComVisible(false)]
public abstract class BinPackingSolverBase
{
    /// <summary>
    /// The problem being packed: item sizes, bins and the current assignment.
    /// </summary>
    public OrderedIndexSet indexSet;

    /// <summary>
    /// True when the solver proves its packing optimal; heuristics clear it.
    /// </summary>
    protected bool exactMode;

    private int limit;

    private int stepCount;

    protected abstract void Solve();

    public void Run()
    {
        this.Solve();
    }

    public int GetBinCount()
    {
        return this.indexSet.GetWeightCount();
    }

    /// <summary>
    /// Sets the number of ShouldStop polls allowed, and starts counting again.
    /// </summary>
    protected void SetLimit(int value)
    {
        this.limit = value;
        this.stepCount = 0;
    }

    /// <summary>
    /// Counts one step; true once the limit is passed.
    /// </summary>
    protected bool ShouldStop()
    {
        this.stepCount++;
        return this.stepCount > this.limit;
    }
}
