using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
/// Exact subset sum for few items: the largest total of items that stays within capacity, found
/// by a depth-first search that tries each item in and out.
/// </summary>
[ComVisible(false)]
public sealed class SmallSolver : KnapsackSolverBase
{
	/// <summary>
	/// The largest item count this solver is chosen for.
	/// </summary>
	public static int MaxItems = 20;

	private BitArray current;

	private int[] remainingSums;

	public SmallSolver()
	{
	}

	protected override void Solve()
	{
		current = new BitArray(itemCount, false);
		// remainingSums[i] is the sum of items i and later, the most the rest can still add.
		remainingSums = new int[itemCount + 1];
		for (int i = itemCount - 1; i >= 0; i--)
		{
			remainingSums[i] = remainingSums[i + 1] + items.Get(i);
		}
		Search(0, 0);
	}

	private void Search(int index, int sum)
	{
		if (sum > totalValue)
		{
			totalValue = sum;
			selected = (BitArray)current.Clone();
		}
		if (index == itemCount || totalValue == capacity || sum + remainingSums[index] <= totalValue)
		{
			return;
		}
		if (sum + items.Get(index) <= capacity)
		{
			current[index] = true;
			Search(index + 1, sum + items.Get(index));
			current[index] = false;
		}
		Search(index + 1, sum);
	}
}
