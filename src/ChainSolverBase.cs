using System.Runtime.InteropServices;

/// <summary>
/// Base of the reduction and bound steps on one OrderedIndexSet, with the binary searches over its
/// sizes, which are sorted in decreasing order.
/// </summary>
[ComVisible(false)]
public abstract class ChainSolverBase
{
    public OrderedIndexSet indexSet;

    protected abstract void Solve();

    public void Run()
    {
        this.Solve();
    }

    /// <summary>
    /// The first index in [start, end) whose value is at most key, or -1.
    /// </summary>
    public static int FindCeilingIndex(int start, int end, IntList values, double key)
    {
        int low = start;
        int high = end;
        while (low < high)
        {
            int middle = (low + high) >> 1;
            if (values.Get(middle) <= key)
            {
                high = middle;
            }
            else
            {
                low = middle + 1;
            }
        }
        return low < end ? low : -1;
    }

    /// <summary>
    /// The last index in [start, end) whose value is at least key, or -1.
    /// </summary>
    public static int FindFloorIndex(int start, int end, IntList values, double key)
    {
        int low = start;
        int high = end;
        while (low < high)
        {
            int middle = (low + high) >> 1;
            if (values.Get(middle) >= key)
            {
                low = middle + 1;
            }
            else
            {
                high = middle;
            }
        }
        return low > start ? low - 1 : -1;
    }
}
