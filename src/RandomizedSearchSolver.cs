/*
 * Searches for a subset of item sizes whose sum comes as close to capacity as possible without
 * exceeding it. Each of up to maxIterations passes fills randomly and then greedily, then swaps
 * chosen items for larger unused ones. The best sum's selection is stored, and an exact fill ends
 * the search early. usedInPass holds the pass that last used each item, so a new pass needs no
 * reset.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class RandomizedSearchSolver : KnapsackSolverBase
{
	private int pass;

	private int maxIterations = 50;

	private IntList chosen = new IntList();

	private IntList usedInPass = new IntList();

	/// <summary>
	/// Fixed seed, so repeated runs on the same items give the same result.
	/// </summary>
	private Random random = new Random(123875566);

	private IntList order = new IntList();

	public RandomizedSearchSolver()
	{
	}

	private void StoreSelection()
	{
		int index;
		for (index = 0; index < GetItemCount(); index++)
		{
			selected[index] = false;
		}
		for (index = 0; index < chosen.GetCount(); index++)
		{
			selected[chosen.Get(index)] = true;
		}
	}

	/// <summary>
	/// Random picks stop at the first one that would overflow; the second loop then adds, in index
	/// order, each unused item that still fits.
	/// </summary>
	private void FillRandomly()
	{
		int index;
		int value;
		for (int attempt = 0; attempt < GetItemCount(); attempt++)
		{
			index = random.Next(GetItemCount() - 1);
			if (usedInPass.Get(index) < pass)
			{
				value = items.Get(index);
				if (totalValue + value > capacity)
				{
					break;
				}
				totalValue += value;
				chosen.Add(index);
				usedInPass.Set(index, pass);
			}
		}
		for (int item = 0; item < GetItemCount(); item++)
		{
			if (usedInPass.Get(item) < pass)
			{
				value = items.Get(item);
				if (totalValue + value <= capacity)
				{
					totalValue += value;
					chosen.Add(item);
					usedInPass.Set(item, pass);
				}
			}
		}
	}

	private int FindUnusedAtOrBelow(int start)
	{
		int item;
		int position;
		for (position = start; position >= 0; position += -1)
		{
			item = order.Get(position);
			if (usedInPass.Get(item) != pass)
			{
				return position;
			}
		}
		return -1;
	}

	/// <summary>
	/// Looks for an unused item larger than currentValue that fits the room freed by removing it,
	/// treating order as sizes from largest to smallest. e.g. capacity 100, total 90, current 15:
	/// room 25, so an unused item of 16 to 25 qualifies. Returns -1 when even the smallest item
	/// exceeds the room.
	/// </summary>
	private int FindReplacement(int currentValue)
	{
		int room;
		int value;
		int position;
		int step;
		room = capacity - (totalValue - currentValue);
		position = order.Get(GetItemCount() - 1);
		if (room < items.Get(position))
		{
			return -1;
		}
		step = GetItemCount() / 2;
		position = step;
		while (step > 0)
		{
			value = items.Get(order.Get(position));
			if (value == room)
			{
				break;
			}
			step /= 2;
			if (value > room)
			{
				position = position + step;
			}
			else
			{
				position = position - step;
			}
		}
		position = FindUnusedAtOrBelow(position);
		if (position == -1)
		{
			return -1;
		}
		value = items.Get(order.Get(position));
		// The unused position found may exceed the room; the next position holds the closest
		// smaller size, checked below.
		if (value > room)
		{
			position++;
		}
		int candidate = order.Get(position);
		value = items.Get(candidate);
		if (value > currentValue && value <= room && usedInPass.Get(candidate) != pass)
		{
			return candidate;
		}
		return -1;
	}

	private void ImproveBySwaps()
	{
		int item;
		int replacement;
		int slot;
		int attempt;
		attempt = 0;
		while (attempt < chosen.GetCount())
		{
			slot = random.Next(chosen.GetCount());
			item = chosen.Get(slot);
			replacement = FindReplacement(items.Get(item));
			if (replacement != -1)
			{
				totalValue = totalValue + (items.Get(replacement) - items.Get(item));
				chosen.Set(slot, replacement);
				// The removed item is free again for this pass.
				usedInPass.Set(item, -1);
				usedInPass.Set(replacement, pass);
			}
			if (totalValue == capacity)
			{
				break;
			}
			attempt++;
		}
	}

	protected override void Solve()
	{
		int index;
		order.SetCount(GetItemCount());
		usedInPass.SetCount(GetItemCount());
		for (index = 0; index < GetItemCount(); index++)
		{
			order.Set(index, index);
			usedInPass.Set(index, -1);
		}
		chosen.Resize(GetItemCount());
		chosen.SetCount(0);
		items.SortByIndexCount(order, false);
		int best = 0;
		pass = 1;
		while (pass <= maxIterations)
		{
			totalValue = 0;
			chosen.SetCount(0);
			FillRandomly();
			ImproveBySwaps();
			if (totalValue <= best)
			{
				pass++;
				continue;
			}
			best = totalValue;
			StoreSelection();
			if (totalValue != capacity)
			{
				pass++;
				continue;
			}
			break;
		}
		// Reports the best pass, whose selection StoreSelection saved, rather than the last one.
		totalValue = best;
	}

	public int GetMaxIterations()
	{
		return maxIterations;
	}

	public void SetMaxIterations(int value)
	{
		maxIterations = value;
	}
}
