using System.Runtime.InteropServices;

/// <summary>
/// One pass that moves each item from method_26 to the target found by method_22, or to method_17
/// when none is found.
/// </summary>
[ComVisible(false)]
public sealed class ReassignmentStep : SolverBase3
{
	public ReassignmentStep()
	{
	}

	protected override void Solve()
	{
		bool_0 = false;
		int item = gclass82_0.method_26();
		while (item != -1)
		{
			int target = gclass82_0.method_22(gclass82_0.method_37().method_29(item));
			if (target != -1)
			{
				gclass82_0.method_10(item, target);
			}
			else
			{
				gclass82_0.method_10(item, gclass82_0.method_17());
			}
			item = gclass82_0.method_29(item);
		}
	}
}
