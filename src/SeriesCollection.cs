using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// One GuideLines per sheet.
/// </summary>
[ComVisible(false)]
public sealed class SeriesCollection
{
	private List<GuideLines> items = new List<GuideLines>();

	public SeriesCollection()
	{
	}

	public void Clear()
	{
		items.Clear();
	}

	public GuideLines GetItem(int index)
	{
		return items[index];
	}

	public int GetCount()
	{
		return items.Count;
	}

	/// <summary>
	/// Makes the count up with empty GuideLines.
	/// </summary>
	public void SetCount(int count)
	{
		while (items.Count < count)
		{
			items.Add(new GuideLines());
		}
		if (items.Count > count)
		{
			items.RemoveRange(count, items.Count - count);
		}
	}
}
