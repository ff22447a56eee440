using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Line segments grouped by sheet (or by pre-cut), read per group or over all groups in order.
/// </summary>
[ComVisible(false)]
public sealed class GuideLines
{
	private List<List<DoubleRect>> groups = new List<List<DoubleRect>>();

	private List<DoubleRect> sheetInfo = new List<DoubleRect>();

	public GuideLines()
	{
	}

	public void AddLine(int sheet, double x1, double y1, double x2, double y2)
	{
		groups[sheet].Add(new DoubleRect(x1, y1, x2, y2));
	}

	/// <summary>
	/// Keeps the sheet's width, height and span beside its lines.
	/// </summary>
	public void SetSheetInfo(int sheet, double width, double height, double span)
	{
		sheetInfo[sheet] = new DoubleRect(width, height, span, 0.0);
	}

	/// <summary>
	/// 0 for a sheet that has no group.
	/// </summary>
	public int GetLineCount(int sheet)
	{
		if (sheet < 0 || sheet >= groups.Count)
		{
			return 0;
		}
		return groups[sheet].Count;
	}

	/// <summary>
	/// Returns false, with zero outputs, when the sheet or index is out of range.
	/// </summary>
	public bool GetLine(int sheet, int index, out double x1, out double y1, out double x2, out double y2)
	{
		x1 = y1 = x2 = y2 = 0.0;
		if (sheet < 0 || sheet >= groups.Count || index < 0 || index >= groups[sheet].Count)
		{
			return false;
		}
		DoubleRect line = groups[sheet][index];
		x1 = line.X1;
		y1 = line.Y1;
		x2 = line.X2;
		y2 = line.Y2;
		return true;
	}

	/// <summary>
	/// The index runs over all groups, group 0 first, each in insertion order.
	/// </summary>
	public bool GetLineAt(int index, out int sheet, out double x1, out double y1, out double x2, out double y2)
	{
		for (sheet = 0; sheet < groups.Count && index >= 0; sheet++)
		{
			if (index < groups[sheet].Count)
			{
				return GetLine(sheet, index, out x1, out y1, out x2, out y2);
			}
			index -= groups[sheet].Count;
		}
		sheet = -1;
		x1 = y1 = x2 = y2 = 0.0;
		return false;
	}

	/// <summary>
	/// Removes the lines and the groups.
	/// </summary>
	public void Clear()
	{
		groups.Clear();
		sheetInfo.Clear();
	}

	public int GetSheetCount()
	{
		return groups.Count;
	}

	/// <summary>
	/// Existing groups are kept when the count grows.
	/// </summary>
	public void SetSheetCount(int count)
	{
		while (groups.Count < count)
		{
			groups.Add(new List<DoubleRect>());
			sheetInfo.Add(new DoubleRect(0.0, 0.0, 0.0, 0.0));
		}
		if (groups.Count > count)
		{
			groups.RemoveRange(count, groups.Count - count);
			sheetInfo.RemoveRange(count, sheetInfo.Count - count);
		}
	}

	public int GetTotalCount()
	{
		int total = 0;
		for (int i = 0; i < groups.Count; i++)
		{
			total += groups[i].Count;
		}
		return total;
	}
}
