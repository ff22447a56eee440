/*
 * Base for subset-sum solvers over integer item sizes: Run resets the result, sizes selected to
 * the item count, and times the subclass's Solve by wall clock; IsFeasible then checks the
 * selection Solve left behind.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;


[DefaultMember("Item")]
[ComVisible(false)]
public abstract class KnapsackSolverBase
{
	private double elapsedSeconds;

	protected IntList items;

	protected int capacity;

	protected int totalValue;

	protected BitArray selected;

	protected int itemCount;

	protected abstract void Solve();

	protected KnapsackSolverBase()
	{
	}

	/// <summary>
	/// items must be set before Run, which reads its count; selected starts all false, so Solve
	/// only needs to set chosen bits.
	/// </summary>
	public void Run()
	{
		elapsedSeconds = 0;
		totalValue = 0;
		itemCount = items.GetCount();
		long ticks;
		ticks = DateTime.Now.Ticks;
		selected = new BitArray(GetItemCount(), false);
		Solve();
		ticks = DateTime.Now.Ticks - ticks;
		elapsedSeconds = (double)ticks / TimeSpan.TicksPerSecond;
	}

	/// <summary>
	/// True only when totalValue matches the selected sum within capacity and no unselected item
	/// would still fit in the leftover room.
	/// </summary>
	public bool IsFeasible()
	{
		int index;
		int sum = 0;
		for (index = 0; index < itemCount; index++)
		{
			if (selected[index])
			{
				sum = sum + items.Get(index);
			}
		}
		if (totalValue != sum || sum > capacity)
		{
			bool result;
			result = false;
			return result;
		}
		// Leftover room, e.g. capacity 10 with 7 selected leaves 3, so any unselected item of size
		// 3 or less fails the check.
		sum = capacity - sum;
		for (index = 0; index < itemCount; index++)
		{
			if (!selected[index] && items.Get(index) <= sum)
			{
				bool result;
				result = false;
				return result;
			}
		}
		return true;
	}

	public IntList GetItems()
	{
		return items;
	}

	public void SetItems(IntList value)
	{
		items = value;
	}

	public int GetCapacity()
	{
		return capacity;
	}

	public void SetCapacity(int value)
	{
		capacity = value;
	}

	public int GetTotalValue()
	{
		return totalValue;
	}

	public int GetItemCount()
	{
		return itemCount;
	}

	public bool IsSelected(int index)
	{
		return selected[index];
	}

	public double GetElapsedSeconds()
	{
		return elapsedSeconds;
	}
}
