/*
 * Reorders a permutation of item indices by the sign of a 2x2 determinant of each item's (primary,
 * secondary) key pair. It does not fully sort: it keeps partitioning only the side holding the
 * point where the running sum of secondary keys passes the partition threshold. Ranges that end
 * before that point are recorded as low spans, and ranges after it as high spans, both stored as
 * flat start/end pairs. Recursion stops at a range of at most four positions, whose bounds and the
 * key total of all positions before it are kept. Keys and threshold must be set before Sort.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class IndexQuickSorter
{
	private IntList secondaryKeys;

	private IntList primaryKeys;

	private int partitionThreshold;

	private IntList lowSpans = new IntList();

	private int rangeStart;

	private int rangeEnd;

	private int rangeTotal;

	private IntList highSpans = new IntList();

	private IntList permutation = new IntList();

	private int Compare(int left, int right)
	{
		int leftItem = this.permutation.Get(left);
		int rightItem = this.permutation.Get(right);
		// The determinant is taken as a long. Only a zero determinant falls back to the difference
		// of secondary keys, and callers look only at the sign of the result.
		long determinant = MathUtils.Determinant2x2Long(this.primaryKeys.Get(leftItem), this.secondaryKeys.Get(leftItem), this.primaryKeys.Get(rightItem), this.secondaryKeys.Get(rightItem));
		if (determinant < 0L)
		{
			return -1;
		}
		if (determinant > 0L)
		{
			return 1;
		}
		return this.secondaryKeys.Get(leftItem) - this.secondaryKeys.Get(rightItem);
	}

	/// <summary>
	/// Same test as Compare, but against pivot keys copied out before the scan, because swaps move
	/// items around the permutation while partitioning runs.
	/// </summary>
	private int CompareToPivot(int position, int pivotPrimary, int pivotSecondary)
	{
		int item = this.permutation.Get(position);
		long determinant = MathUtils.Determinant2x2Long(this.primaryKeys.Get(item), this.secondaryKeys.Get(item), pivotPrimary, pivotSecondary);
		if (determinant < 0L)
		{
			return -1;
		}
		if (determinant > 0L)
		{
			return 1;
		}
		return this.secondaryKeys.Get(item) - pivotSecondary;
	}

	private void AddLowSpan(int start, int end)
	{
		this.lowSpans.Add(start);
		this.lowSpans.Add(end);
	}

	private void AddHighSpan(int start, int end)
	{
		this.highSpans.Add(start);
		this.highSpans.Add(end);
	}

	private void Prepare()
	{
		// Both span lists are sized to the item count and emptied, and the permutation restarts as
		// the identity, so every Sort discards any earlier order.
		this.lowSpans.Resize(this.secondaryKeys.GetCount());
		this.lowSpans.SetCount(0);
		this.highSpans.Resize(this.secondaryKeys.GetCount());
		this.highSpans.SetCount(0);
		this.permutation.SetCount(this.secondaryKeys.GetCount());
		for (int i = 0; i < this.permutation.GetCount(); i++)
		{
			this.permutation.Set(i, i);
		}
	}

	private void Swap(int left, int right)
	{
		this.permutation.SwapItems(left, right);
	}

	private void Partition(int low, int high, int total)
	{
		// This parses as (low + high) >> 1. The three swaps leave the largest of the three samples
		// by Compare at low, the median at middle and the smallest at high, so the order built is
		// descending.
		int middle = low + high >> 1;
		if (this.Compare(low, high) < 0)
		{
			this.Swap(low, high);
		}
		if (this.Compare(low, middle) < 0)
		{
			this.Swap(low, middle);
		}
		if (this.Compare(middle, high) < 0)
		{
			this.Swap(middle, high);
		}
		// A range of four or fewer positions is left as it is and reported through GetRangeStart,
		// GetRangeEnd and GetRangeTotal.
		if (high - low < 3)
		{
			this.rangeStart = low;
			this.rangeEnd = high;
			this.rangeTotal = total;
			return;
		}
		int runningTotal = total;
		int pivotPrimary = this.primaryKeys.Get(this.permutation.Get(middle));
		int pivotSecondary = this.secondaryKeys.Get(this.permutation.Get(middle));
		int left = low;
		int right = high;
		while (true)
		{
			// Each position's secondary key is added as left passes it, so at the break
			// runningTotal equals total plus the keys of positions low to left - 1. An item
			// swapped into left is counted on the next pass.
			runningTotal += this.secondaryKeys.Get(this.permutation.Get(left));
			left++;
			if (this.CompareToPivot(left, pivotPrimary, pivotSecondary) <= 0)
			{
				do
				{
					right--;
				}
				while (this.CompareToPivot(right, pivotPrimary, pivotSecondary) < 0);
				if (left < right)
				{
					this.Swap(left, right);
				}
				if (left > right)
				{
					break;
				}
			}
		}
		// Example: threshold 10, total 4. If the left keys sum to 5, the result is 9, not above
		// 10, so [low, left-1] becomes a low span and the right side is searched with total 9. A
		// sum of 7 gives 11 instead, so [left, high] becomes a high span and the left side is
		// searched with total 4.
		if (runningTotal > this.partitionThreshold)
		{
			this.AddHighSpan(left, high);
			this.Partition(low, left - 1, total);
			return;
		}
		this.AddLowSpan(low, left - 1);
		this.Partition(left, high, runningTotal);
	}

	public void Sort()
	{
		this.Prepare();
		this.rangeTotal = 0;
		this.rangeStart = 0;
		this.rangeEnd = 0;
		if (this.permutation.GetCount() > 1)
		{
			this.Partition(0, this.permutation.GetCount() - 1, 0);
			return;
		}
		// With a single item the total is that item's key; an empty list keeps the total zero.
		if (this.permutation.GetCount() == 1)
			this.rangeTotal = this.secondaryKeys.Get(0);
	}

	public void SortRange(int low, int high, int total)
	{
		// Prepare is not called, so this works on the permutation and spans left by an earlier
		// Sort and appends more spans.
		this.rangeTotal = 0;
		this.Partition(low, high, total);
	}

	public IntList GetSecondaryKeys()
	{
		return this.secondaryKeys;
	}

	public void SetSecondaryKeys(IntList keys)
	{
		this.secondaryKeys = keys;
	}

	public IntList GetPrimaryKeys()
	{
		return this.primaryKeys;
	}

	public void SetPrimaryKeys(IntList keys)
	{
		this.primaryKeys = keys;
	}

	public int GetPartitionThreshold()
	{
		return this.partitionThreshold;
	}

	public void SetPartitionThreshold(int threshold)
	{
		this.partitionThreshold = threshold;
	}

	public int GetRangeTotal()
	{
		return this.rangeTotal;
	}

	public int GetRangeStart()
	{
		return this.rangeStart;
	}

	public int GetRangeEnd()
	{
		return this.rangeEnd;
	}

	public int GetLowSpanCount()
	{
		// Each span takes two entries, start then end.
		return this.lowSpans.GetCount() / 2;
	}

	public void GetLowSpan(int index, ref int start, ref int end)
	{
		index *= 2;
		start = this.lowSpans.Get(index);
		end = this.lowSpans.Get(index + 1);
	}

	public void RemoveLowSpan(int index)
	{
		index *= 2;
		// The second RemoveAt at the same position removes the end, which has shifted down into
		// it. For example, removing index 0 from [0,3,5,7] leaves [5,7].
		this.lowSpans.RemoveAt(index);
		this.lowSpans.RemoveAt(index);
	}

	public int GetHighSpanCount()
	{
		return this.highSpans.GetCount() / 2;
	}

	public void GetHighSpan(int index, ref int start, ref int end)
	{
		index *= 2;
		start = this.highSpans.Get(index);
		end = this.highSpans.Get(index + 1);
	}

	public void RemoveHighSpan(int index)
	{
		index *= 2;
		this.highSpans.RemoveAt(index);
		this.highSpans.RemoveAt(index);
	}

	public IntList GetPermutation()
	{
		return this.permutation;
	}
}
