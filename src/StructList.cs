/*
 * Keeps a growable array of X/Y points for the sortable index list base. A sort key chooses
 * whether ordering uses X, Y or the X*Y product. The same key drives GetScore, which the int,
 * float and double lists call to turn a point into one number when they copy from this list.
 * Points are copied field by field throughout. Copies from scalar lists place each value on both
 * coordinates. Only the first GetCount() slots hold items.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using LordeMex;

/// <summary>
/// Point array class
/// </summary>
[ComVisible(false)]
public sealed class StructList : SortableIndexList
{
    /// <summary>
    /// Backing storage; slots past GetCount() are spare capacity.
    /// </summary>
    public DoublePoint[] Values;

    /// <summary>
    /// Defaults to ordering by X. Changing it affects later comparisons and every score that other
    /// lists read from this list.
    /// </summary>
    private SortKey sortKey = SortKey.ByX;
    public SortKey GetSortKey()
    {
        return this.sortKey;
    }
    public void SetSortKey(SortKey key)
    {
        this.sortKey = key;
    }

    public StructList()
    {
    }

    /// <summary>
    /// Reallocates to newCapacity and keeps the first min(old length, newCapacity) points. With no
    /// earlier capacity it only allocates.
    /// </summary>
    protected override void OnCapacityChanged(int oldCapacity, int newCapacity)
    {
        if (oldCapacity > 0)
        {
            int length = this.Values.Length;
            DoublePoint[] copy = new DoublePoint[length];
            int i = 0;
            while (i < length)
            {
                copy[i].X = this.Values[i].X;
                copy[i].Y = this.Values[i].Y;
                i++;
            }
            this.Values = new DoublePoint[newCapacity];
            if (length > newCapacity)
            {
                length = newCapacity;
            }
            i = 0;
            while (i < length)
            {
                this.Values[i].X = copy[i].X;
                this.Values[i].Y = copy[i].Y;
                i++;
            }
            return;
        }
        this.Values = new DoublePoint[newCapacity];
    }

    /// <summary>
    /// A scalar value v becomes the point (v, v), and a point source copies both coordinates. It
    /// needs room for source.GetCount() items. A source of any other type copies nothing.
    /// </summary>
    protected override void CopyItemsFrom(SortableIndexList source)
    {
        if (source is IntList)
        {
            IntList intList = (IntList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = intList.Values[i];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is FloatList)
        {
            FloatList floatList = (FloatList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = floatList.Values[i];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is DoubleList)
        {
            DoubleList doubleList = (DoubleList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = doubleList.Values[i];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is StructList)
        {
            StructList structList = (StructList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = structList.Values[i].X;
                this.Values[i].Y = structList.Values[i].Y;
            }
        }
    }

    /// <summary>
    /// Uses the same conversions as CopyItemsFrom, but item i comes from source item indexes[i].
    /// The loop runs to the source count.
    /// </summary>
    protected override void CopyItemsWithIndex(SortableIndexList source, IntList indexes)
    {
        if (source is IntList)
        {
            IntList intList = (IntList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = intList.Values[indexes.Values[i]];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is FloatList)
        {
            FloatList floatList = (FloatList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = floatList.Values[indexes.Values[i]];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is DoubleList)
        {
            DoubleList doubleList = (DoubleList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = doubleList.Values[indexes.Values[i]];
                this.Values[i].Y = this.Values[i].X;
            }
            return;
        }
        if (source is StructList)
        {
            StructList structList = (StructList)source;
            for (int i = 0; i < source.GetCount(); i++)
            {
                this.Values[i].X = structList.Values[indexes.Values[i]].X;
                this.Values[i].Y = structList.Values[indexes.Values[i]].Y;
            }
        }
    }

    /// <summary>
    /// ByX orders by X and then Y, and ByY by Y and then X. ByArea orders by X*Y with no tie-break,
    /// so (2,3) and (1,6) both have area 6 and compare equal. Any other key leaves the result at 0.
    /// </summary>
    protected override int CompareItems(int first, int second)
    {
        int result = 0;
        DoublePoint firstPoint = this.Values[first];
        DoublePoint secondPoint = this.Values[second];
        if (this.GetSortKey() == SortKey.ByX)
        {
            result = Math.Sign(firstPoint.X - secondPoint.X);
            if (result == 0)
            {
                result = Math.Sign(firstPoint.Y - secondPoint.Y);
            }
        }
        else if (this.GetSortKey() == SortKey.ByY)
        {
            result = Math.Sign(firstPoint.Y - secondPoint.Y);
            if (result == 0)
            {
                result = Math.Sign(firstPoint.X - secondPoint.X);
            }
        }
        else if (this.GetSortKey() == SortKey.ByArea)
        {
            result = Math.Sign(firstPoint.X * firstPoint.Y - secondPoint.X * secondPoint.Y);
        }
        else if (this.GetSortKey() == SortKey.ByArea)
        {
            result = Math.Sign(this.GetScore(firstPoint) - this.GetScore(secondPoint));
        }
        return result;
    }

    /// <summary>
    /// Moves points safely across overlapping ranges. A move to a higher index runs backwards, so
    /// no source point is overwritten before it is read.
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
                this.Values[targetIndex + i].X = this.Values[sourceIndex + i].X;
                this.Values[targetIndex + i].Y = this.Values[sourceIndex + i].Y;
            }
            return;
        }
        for (int j = 0; j < length; j++)
        {
            this.Values[targetIndex + j].X = this.Values[sourceIndex + j].X;
            this.Values[targetIndex + j].Y = this.Values[sourceIndex + j].Y;
        }
    }

    /// <summary>
    /// Packs the points whose mask bit is set to the front, in order. The source must be a
    /// StructList, or the cast throws.
    /// </summary>
    protected override void CopyMasked(SortableIndexList source, BitArray mask)
    {
        StructList structList = (StructList)source;
        int target = 0;
        for (int i = 0; i < structList.GetCount(); i++)
        {
            if (mask[i])
            {
                this.Values[target].X = structList.Values[i].X;
                this.Values[target].Y = structList.Values[i].Y;
                target++;
            }
        }
    }

    public override void SwapItems(int first, int second)
    {
        DoublePoint point = this.Values[second];
        this.Values[second].X = this.Values[first].X;
        this.Values[second].Y = this.Values[first].Y;
        this.Values[first].X = point.X;
        this.Values[first].Y = point.Y;
    }

    /// <summary>
    /// Appends the point and returns its index, growing first when the array is full.
    /// </summary>
    public int Add(DoublePoint point)
    {
        if (this.count == this.capacity)
        {
            this.EnsureGrowth();
        }
        this.Values[this.count].X = point.X;
        this.Values[this.count].Y = point.Y;
        int result = this.count;
        this.count++;
        return result;
    }

    /// <summary>
    /// Shifts later points one slot left over the removed one, then lowers the count.
    /// </summary>
    public override void RemoveAt(int index)
    {
        for (int i = index + 1; i < this.GetCount(); i++)
        {
            this.Values[i - 1].X = this.Values[i].X;
            this.Values[i - 1].Y = this.Values[i].Y;
        }
        this.SetCount(this.GetCount() - 1);
    }

    /// <summary>
    /// Reorders so that point j becomes old point indexes[j], reading from a snapshot so no source
    /// slot is overwritten first.
    /// </summary>
    public override void OnIndexesSet(IntList indexes)
    {
        indexes.GetCount();
        DoublePoint[] copy = new DoublePoint[this.GetCount()];
        for (int i = 0; i < this.GetCount(); i++)
        {
            copy[i] = this.Values[i];
        }
        for (int j = 0; j < this.GetCount(); j++)
        {
            this.Values[j].X = copy[indexes.Values[j]].X;
            this.Values[j].Y = copy[indexes.Values[j]].Y;
        }
    }

    /// <summary>
    /// Raises the count first, then shifts points from the end down to index+1 before writing the
    /// new point.
    /// </summary>
    public void Insert(int index, DoublePoint point)
    {
        this.SetCount(this.GetCount() + 1);
        for (int i = this.GetCount() - 1; i >= index + 1; i--)
        {
            this.Values[i].X = this.Values[i - 1].X;
            this.Values[i].Y = this.Values[i - 1].Y;
        }
        this.Values[index].X = point.X;
        this.Values[index].Y = point.Y;
    }

    /// <summary>
    /// Under each key, (3,4) scores 3 by X, 4 by Y and 12 by area. Any other key scores 0.0.
    /// </summary>
    public double GetScore(DoublePoint point)
    {
        if (this.GetSortKey() == SortKey.ByX)
        {
            return point.X;
        }
        if (this.GetSortKey() == SortKey.ByY)
        {
            return point.Y;
        }
        if (this.GetSortKey() == SortKey.ByArea)
        {
            return point.X * point.Y;
        }
        if (this.GetSortKey() == SortKey.ByArea)
        {
            return Math.Sqrt(point.X * point.X + point.Y * point.Y);
        }
        return 0.0;
    }

    public DoublePoint GetItem(int index)
    {
        return this.Values[index];
    }

    /// <summary>
    /// Writes any slot of Values, including spare slots past the count.
    /// </summary>
    public void SetItem(int index, DoublePoint point)
    {
        this.Values[index] = point;
    }
}
