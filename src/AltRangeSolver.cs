using System.Runtime.InteropServices;

/// <summary>
/// RangeSolver that puts each item into the emptiest open bin instead, which spreads the load.
/// </summary>
[ComVisible(false)]
public sealed class AltRangeSolver : RangeSolver
{
    protected override int FindBin(int size)
    {
        return this.indexSet.FindFirstFrom(size);
    }
}
