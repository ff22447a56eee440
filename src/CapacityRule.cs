using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Ordered list of pieces shared by optimizers, sheets and evaluators.
/// </summary>
[ComVisible(false)]
public sealed class CapacityRule
{
	private List<Piece> items = new List<Piece>();

	private bool autoSort;

	public CapacityRule()
	{
	}

	public void Clear()
	{
		items.Clear();
	}

	/// <summary>
	/// Appends, whatever the sort flag says: SeriesList.CopyFrom adds each item and fills it
	/// afterwards, so sorting here would scramble the copy.
	/// </summary>
	public void Add(Piece item)
	{
		items.Add(item);
	}

	public void RemoveAt(int index)
	{
		items.RemoveAt(index);
	}

	/// <summary>
	/// Sets whether the list must be sorted after each addition.
	/// </summary>
	public void SetAutoSort(bool value)
	{
		autoSort = value;
	}

	public void Sort(IComparer<Piece> value)
	{
		items.Sort(value);
	}

	public Piece GetItem(int index)
	{
		return items[index];
	}

	public int GetCount()
	{
		return items.Count;
	}

	/// <summary>
	/// A value copy: each item is cloned, so later changes to the source leave this list as it
	/// was.
	/// </summary>
	public void CopyFrom(CapacityRule source)
	{
		items.Clear();
		for (int i = 0; i < source.GetCount(); i++)
		{
			items.Add(source.GetItem(i).Clone());
		}
	}
}
