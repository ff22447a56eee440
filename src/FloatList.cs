/*
 * Keeps a growable array of floats for the sortable index list base, which calls the overridden
 * hooks to reallocate, sort, move, filter and reorder items by position. Values can be longer than
 * the live item count, so every loop stops at GetCount(). Copies from other lists convert each
 * item to float: doubles and point scores are narrowed and rounded, and ints above 16777216 may
 * lose their exact value. The source list's GetScore turns each point into one number.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using LordeMex;

/// <summary>
/// Float array class
/// </summary>
[ComVisible(false)]
public sealed class FloatList : SortableIndexList
{
    /// <summary>
    /// Backing storage; only the first GetCount() slots hold items, and the rest are spare
    /// capacity.
    /// </summary>
    public float[] Values;

    public FloatList()
    {
    }

    /// <summary>
    /// Reallocates Values to newCapacity and keeps the first min(old length, newCapacity) items, so
    /// growing from 4 to 8 keeps all 4 items. With no earlier capacity it only allocates.
    /// </summary>
    protected override void OnCapacityChanged(int oldCapacity, int newCapacity)
    {
        if (oldCapacity > 0)
        {
            int length = this.Values.Length;
            float[] copy = new float[length];
            int i = 0;
            while (i < length)
            {
                copy[i] = this.Values[i];
                i++;
            }
            this.Values = new float[newCapacity];
            if (length > newCapacity)
            {
                length = newCapacity;
            }
            i = 0;
            while (i < length)
            {
                this.Values[i] = copy[i];
                i++;
            }
            return;
        }
        this.Values = new float[newCapacity];
    }

    /// <summary>
    /// Copies the source's items to the same positions, casting doubles and scores down to float.
    /// It assumes room for source.GetCount() items. A source of any other type copies nothing.
    /// </summary>
    protected override void CopyItemsFrom(SortableIndexList source)
    {
        if (source is IntList)
        {
            IntList intList = (IntList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = intList.Values[i];
            }
            return;
        }
        if (source is FloatList)
        {
            FloatList floatList = (FloatList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = floatList.Values[i];
            }
            return;
        }
        if (source is DoubleList)
        {
            DoubleList doubleList = (DoubleList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = (float)doubleList.Values[i];
            }
            return;
        }
        if (source is StructList)
        {
            StructList structList = (StructList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = (float)structList.GetScore(structList.Values[i]);
            }
        }
    }

    /// <summary>
    /// Item i becomes source item indexes[i], converted as in CopyItemsFrom. The loop runs to the
    /// source count, so indexes needs at least that many entries.
    /// </summary>
    protected override void CopyItemsWithIndex(SortableIndexList source, IntList indexes)
    {
        if (source is IntList)
        {
            IntList intList = (IntList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = intList.Values[indexes.Values[i]];
            }
            return;
        }
        if (source is FloatList)
        {
            FloatList floatList = (FloatList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = floatList.Values[indexes.Values[i]];
            }
            return;
        }
        if (source is DoubleList)
        {
            DoubleList doubleList = (DoubleList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = (float)doubleList.Values[indexes.Values[i]];
            }
            return;
        }
        if (source is StructList)
        {
            StructList structList = (StructList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i] = (float)structList.GetScore(structList.Values[indexes.Values[i]]);
            }
        }
    }

    /// <summary>
    /// Returns the sign of the difference as -1, 0 or 1. A NaN difference makes Math.Sign throw
    /// ArithmeticException.
    /// </summary>
    protected override int CompareItems(int first, int second)
    {
        return Math.Sign(this.Values[first] - this.Values[second]);
    }

    /// <summary>
    /// Moves a block inside Values even when source and target overlap. A move to a higher index
    /// copies from the back, so no source item is overwritten before it is read.
    /// </summary>
    protected override void CopyRange(int sourceIndex, int targetIndex, int length)
    {
        if (sourceIndex == targetIndex)
        {
            return;
        }
        if (sourceIndex < targetIndex)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                this.Values[targetIndex + i] = this.Values[sourceIndex + i];
            }
            return;
        }
        for (int j = 0; j < length; j++)
        {
            this.Values[targetIndex + j] = this.Values[sourceIndex + j];
        }
    }

    /// <summary>
    /// Packs items whose mask bit is set to the front, keeping their order; mask [0,1,1] moves
    /// items 1 and 2 to slots 0 and 1. The source must be a FloatList, or the cast throws.
    /// </summary>
    protected override void CopyMasked(SortableIndexList source, BitArray mask)
    {
        FloatList floatList = (FloatList)source;
        int target = 0;
        for (int i = 0; i < floatList.GetCount(); i++)
        {
            if (mask[i])
            {
                this.Values[target] = floatList.Values[i];
                target++;
            }
        }
    }

    public override void SwapItems(int first, int second)
    {
        float value = this.Values[second];
        this.Values[second] = this.Values[first];
        this.Values[first] = value;
    }

    /// <summary>
    /// Appends the value and returns its index, growing first when count has reached capacity so
    /// the write stays inside the array.
    /// </summary>
    public int Add(float value)
    {
        if (this.count == this.capacity)
        {
            this.EnsureGrowth();
        }
        this.Values[this.count] = value;
        int result = this.count;
        this.count++;
        return result;
    }

    /// <summary>
    /// Closes the gap by shifting every later item one slot left, then drops the count by one.
    /// </summary>
    public override void RemoveAt(int index)
    {
        for (int i = index + 1; i < this.GetCount(); i++)
        {
            this.Values[i - 1] = this.Values[i];
        }
        this.SetCount(this.GetCount() - 1);
    }

    /// <summary>
    /// Reorders so that item j becomes old item indexes[j]. A snapshot is taken because an in-place
    /// gather would read slots already overwritten. Example: [1,2,3] with indexes [1,2,0] gives
    /// [2,3,1].
    /// </summary>
    public override void OnIndexesSet(IntList indexes)
    {
        indexes.GetCount();
        float[] copy = new float[this.GetCount()];
        for (int i = 0; i < this.GetCount(); i++)
        {
            copy[i] = this.Values[i];
        }
        for (int j = 0; j < this.GetCount(); j++)
        {
            this.Values[j] = copy[indexes.Values[j]];
        }
    }

    /// <summary>
    /// The count goes up before the shift so the new last slot is in range. The shift runs from the
    /// end down to index+1, and then the value fills the freed slot.
    /// </summary>
    public void Insert(int index, float value)
    {
        this.SetCount(this.GetCount() + 1);
        for (int i = this.GetCount() - 1; i >= index + 1; i--)
        {
            this.Values[i] = this.Values[i - 1];
        }
        this.Values[index] = value;
    }

    public float Get(int index)
    {
        return this.Values[index];
    }

    public void Set(int index, float value)
    {
        this.Values[index] = value;
    }
}
