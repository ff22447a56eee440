using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class BoundaryAdjuster : SolverBase3
{
	protected override void AdjustBoundaries()
	{
		this.bool_0 = false;
		int item = this.gclass82_0.method_26();
		int boundary = this.gclass82_0.method_38() - 1;
		// Moves through the items in order; a negative or zero remaining amount closes the current
		// boundary and opens a new one via method_17().
		while (item != -1)
		{
			int remaining;
			if (boundary != -1)
			{
				remaining = this.gclass82_0.method_39() - this.gclass82_0.method_40().method_29(boundary) - this.gclass82_0.method_37().method_29(item);
			}
			else
			{
				remaining = this.gclass82_0.method_39() - this.gclass82_0.method_37().method_29(item);
				boundary = this.gclass82_0.method_17();
			}
			if (remaining == 0)
			{
				this.gclass82_0.method_10(item, boundary);
				boundary = this.gclass82_0.method_17();
			}
			else if (remaining < 0)
			{
				boundary = this.gclass82_0.method_17();
				this.gclass82_0.method_10(item, boundary);
			}
			else
			{
				this.gclass82_0.method_10(item, boundary);
			}
			item = this.gclass82_0.method_29(item);
		}
	}
}
