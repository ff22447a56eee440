using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class BoundaryAdjuster : BinPackingSolverBase
{
	protected override void Solve()
	{
		this.exactMode = false;
		int item = this.indexSet.GetFirstIndex();
		int boundary = this.indexSet.GetWeightCount() - 1;
		// Moves through the items in order; a negative or zero remaining amount closes the current
		// boundary and opens a new one via TakeFirst().
		while (item != -1)
		{
			int remaining;
			if (boundary != -1)
			{
				remaining = this.indexSet.GetCapacity() - this.indexSet.GetCumulativeWeights().Get(boundary) - this.indexSet.GetScores().Get(item);
			}
			else
			{
				remaining = this.indexSet.GetCapacity() - this.indexSet.GetScores().Get(item);
				boundary = this.indexSet.TakeFirst();
			}
			if (remaining == 0)
			{
				this.indexSet.Assign(item, boundary);
				boundary = this.indexSet.TakeFirst();
			}
			else if (remaining < 0)
			{
				boundary = this.indexSet.TakeFirst();
				this.indexSet.Assign(item, boundary);
			}
			else
			{
				this.indexSet.Assign(item, boundary);
			}
			item = this.indexSet.GetNext(item);
		}
	}
}
