using System.Runtime.InteropServices;

/// <summary>
/// One pass that moves each item from GetFirstIndex to the target found by GetValueAt, or to
/// TakeFirst when none is found.
/// </summary>
[ComVisible(false)]
public sealed class ReassignmentStep : BinPackingSolverBase
{
	public ReassignmentStep()
	{
	}

	protected override void Solve()
	{
		exactMode = false;
		int item = indexSet.GetFirstIndex();
		while (item != -1)
		{
			int target = indexSet.GetValueAt(indexSet.GetScores().Get(item));
			if (target != -1)
			{
				indexSet.Assign(item, target);
			}
			else
			{
				indexSet.Assign(item, indexSet.TakeFirst());
			}
			item = indexSet.GetNext(item);
		}
	}
}
