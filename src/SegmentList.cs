/*
 * Holds an ordered list of ChainNode heads, one per sheet, plus a parallel list of doubles used as
 * weights for sorting. Append, SetItem and CopyFrom touch only the nodes, while RemoveItemAt,
 * ClearAll, Reorder, AppendFrom and Truncate keep the weights in step. CopyFrom shares the
 * source's nodes, whereas Clone and AppendFrom copy each node through ChainNode.Clone.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;

[ComVisible(false), DefaultMember("Item")]
public sealed class SegmentList
{

	// Fields
	private bool marked;
	private List<ChainNode> items = new List<ChainNode>();
	private DoubleList weights = new DoubleList();	

	public void CopyFrom(SegmentList other)
	{
		this.items.Clear();
		this.items.Capacity = other.Count();
		for (int i = 0; i < other.Count(); i++)
		{
			this.items.Add(other.GetItem(i));
		}
	}

	public void Append(ChainNode item)
	{
		this.items.Add(item);
	}
	public void RemoveItemAt(int index)
	{
		this.items.RemoveAt(index);
		this.weights.RemoveAt(index);
	}
	public void ClearAll()
	{
		this.items.Clear();
		this.weights.SetCount(0);
	}
	public SegmentList Clone()
	{
		SegmentList copy = new SegmentList();
		copy.items.Clear();
		copy.items.Capacity = this.items.Count;
		copy.weights.Clear();
		copy.weights.Resize(this.items.Count);
		for (int i = 0; i < this.items.Count; i++)
		{
			copy.items.Add(this.GetItem(i).Clone());
			if (this.weights.GetCount() > i)
			{
				copy.weights.Add(this.weights.Get(i));
			}
		}
		return copy;
	}
	public void SortItems(IComparer<ChainNode> comparer)
	{
		this.items.Sort(comparer);
	}
	/// <summary>
	/// order[i] names the old index that moves to position i, so order 2,0,1 on items A,B,C gives
	/// C,A,B, with the weights moved the same way; weights must have at least Count entries.
	/// </summary>
	public void Reorder(IntList order)
	{
		ChainNode[] oldItems = new ChainNode[this.Count()];
		double[] oldWeights = new double[this.Count()];
		int i = 0;
		while (i < this.Count())
		{
			oldItems[i] = this.GetItem(i);
			oldWeights[i] = this.weights.Get(i);
			i++;
		}
		i = 0;
		while (i < this.Count())
		{
			int source = order.Get(i);
			this.items[i] = oldItems[source];
			this.weights.Set(i, oldWeights[source]);
			i++;
		}
	}
	public void AppendFrom(SegmentList other)
	{
		for (int i = 0; i < other.Count(); i++)
		{
			this.Append(other.GetItem(i).Clone());
			this.weights.Add(other.GetWeights().Get(i));
		}
	}
	public void SortByWeight()
	{
		IntList order = new IntList();
		order.SetCount(this.weights.GetCount());
		for (int i = 0; i < this.weights.GetCount(); i++)
		{
			order.Set(i, i);
		}
		// order starts as the identity and, after SortByIndexCount has used it with the weights,
		// Reorder applies it to the items.
		this.weights.SortByIndexCount(order, false);
		this.Reorder(order);
	}
	public DoubleList GetWeights()
	{
		return this.weights;
	}
	public ChainNode GetItem(int index)
	{
		return this.items[index];
	}
	public void SetItem(int index, ChainNode item)
	{
		this.items[index] = item;
	}
	public int SumCounts()
	{
		int total = 0;
		for (int i = 0; i < this.items.Count; i++)
		{
			total += this.GetItem(i).CountParts();
		}
		return total;
	}
	/// <summary>
	/// Returns the list's reserved capacity, not its count; PackSegments grows it before appending.
	/// </summary>
	public int GetCapacity()
	{
		return this.items.Capacity;
	}
	public void SetCapacity(int capacity)
	{
		this.items.Capacity = capacity;
	}
	public int Count()
	{
		return this.items.Count;
	}
	/// <summary>
	/// Cuts the list down, or pads it with null entries, to count, and sets the weight count to
	/// match.
	/// </summary>
	public void Truncate(int count)
	{
		if (count < this.items.Count)
		{
			this.items.RemoveRange(count, this.items.Count - count);
		}
		for (int i = this.items.Count; i < count; i++)
		{
			this.items.Add(null);
		}
		this.weights.SetCount(count);
	}
	public int SumLengths()
	{
		int total = 0;
		for (int i = 0; i < this.items.Count; i++)
		{
			total += this.items[i].CountParts();
		}
		return total;
	}
	public bool GetMarked()
	{
		return this.marked;
	}
	public void SetMarked(bool value)
	{
		this.marked = value;
	}
}
