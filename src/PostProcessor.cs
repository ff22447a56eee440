using System.Runtime.InteropServices;

/// <summary>
/// Tidies the sheets of one layout: strips move from the last sheets into free space on earlier
/// ones, so the first sheets fill up, and sheets left without parts are dropped.
/// </summary>
[ComVisible(false)]
public sealed class PostProcessor : PlacementListBase
{
	private bool[] received;

	public PostProcessor()
	{
	}

	/// <summary>
	/// Lists the strips of every sheet with their lengths, and each sheet's free length.
	/// </summary>
	public void Prepare()
	{
		this.BuildItemList(false, true);
		this.ComputeItemCosts();
		this.ComputeSheetLoads();
		this.received = new bool[this.Segments.Count()];
	}

	/// <summary>
	/// From the last strip back, moves each strip to the first earlier sheet with room for it. A
	/// sheet that took a strip gives none away, since the moved strip changes its links, and a
	/// sheet keeps its only strip when nothing else is left on it.
	/// </summary>
	public void Optimize()
	{
		for (int item = this.ItemCount - 1; item >= 0; item--)
		{
			int sheet = this.ItemSourceIndices[item];
			ChainNode node = this.ItemNodes[item];
			if (this.received[sheet] || (this.Segments.GetItem(sheet) == node && node.Next == null))
			{
				continue;
			}
			for (int target = 0; target < sheet; target++)
			{
				if (this.SheetLoads.Get(target) >= this.ItemCosts.Get(item))
				{
					this.RemoveItem(item);
					this.MoveItemAfter(target, item);
					this.received[target] = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Drops the sheets that hold only free space.
	/// </summary>
	public void Apply()
	{
		for (int i = this.Segments.Count() - 1; i >= 0; i--)
		{
			if (this.Segments.GetItem(i).CountParts() == 0)
			{
				this.Segments.RemoveItemAt(i);
			}
		}
	}
}
