/*
 * Keeps the count and capacity of a growable list whose items live in a subclass, and sorts,
 * removes and copies items only through abstract hooks. Every capacity change goes through
 * SetCapacity, which calls OnCapacityChanged with the old and new capacity before storing the new
 * one, and clips count if needed. Sorting is an in-place quicksort in four forms: by item
 * comparison with a direction, by a delegate, by comparing through an index list while swapping
 * items, or by reordering the index list itself. The public sort methods set sortDirection,
 * sortIndexes or comparer before recursing.
 */
using System.Collections;
using System.Runtime.InteropServices;
namespace LordeMex
{
  [ComVisible(false)]
  public abstract class SortableIndexList
  {
    /// <summary>
    /// +1 or -1; multiplying each comparison by it lets the same loops sort ascending or
    /// descending.
    /// </summary>
    private sbyte sortDirection;
    /// <summary>
    /// Index list read by QuickSortByIndex and QuickSortIndexes.
    /// </summary>
    private IntList sortIndexes;
    protected int count;
    protected int capacity;
    /// <summary>
    /// Set only while SortWithComparer runs.
    /// </summary>
    protected IntPairDelegate comparer;

    /// <summary>
    /// SetCount can call the abstract OnCapacityChanged, so a subclass override runs here before
    /// the subclass constructor body.
    /// </summary>
    public SortableIndexList(int initialCount)
    {
      this.SetCount(initialCount);
    }

    public SortableIndexList()
      : this(0)
    {
    }

    protected abstract void OnCapacityChanged(int oldCapacity, int newCapacity);

    protected abstract void CopyItemsFrom(SortableIndexList source);

    protected abstract void CopyItemsWithIndex(SortableIndexList source, IntList indexes);

    protected abstract int CompareItems(int first, int second);

    protected abstract void CopyRange(int source, int destination, int length);

    protected abstract void CopyMasked(SortableIndexList source, BitArray mask);

    public abstract void SwapItems(int first, int second);

    /// <summary>
    /// Capacity only grows here; lowering count from 10 to 3 keeps the old capacity.
    /// </summary>
    private void SetCountInternal(int newCount)
    {
      if (newCount > this.capacity)
        this.SetCapacity(newCount);
      this.count = newCount;
    }

    /// <summary>
    /// The subclass sees both capacities before the field changes, so it can resize its storage;
    /// when shrinking below count, count is clipped to the new capacity.
    /// </summary>
    private void SetCapacity(int newCapacity)
    {
      if (this.capacity == newCapacity)
        return;
      this.OnCapacityChanged(this.capacity, newCapacity);
      this.capacity = newCapacity;
      if (this.count <= this.capacity)
        return;
      this.count = this.capacity;
    }

    /// <summary>
    /// Hoare-style partition around the middle item. The loop recurses into the left part and
    /// iterates on the right part instead of recursing there too.
    /// </summary>
    private void QuickSort(int low, int high)
    {
      int left;
      do
      {
        left = low;
        int right = high;
        // + binds tighter than >>, so this is (low + high) / 2, e.g. 3 and 8 give 5.
        int pivot = low + high >> 1;
        while (left <= right)
        {
          while (this.CompareItems(left, pivot) * this.sortDirection < 0)
            ++left;
          while (this.CompareItems(right, pivot) * this.sortDirection > 0)
            --right;
          if (left <= right)
          {
            this.SwapItems(left, right);
            // pivot is a position, so when a swap moves the pivot item, pivot follows it to its
            // new place.
            if (pivot == left)
              pivot = right;
            else if (pivot == right)
              pivot = left;
            ++left;
            --right;
          }
        }
        if (low < right)
          this.QuickSort(low, right);
        low = left;
      }
      while (left < high);
    }

    /// <summary>
    /// Same scheme as QuickSort, but the delegate decides order and sortDirection is not used.
    /// </summary>
    private void QuickSortWithComparer(int low, int high)
    {
      int left;
      do
      {
        left = low;
        int right = high;
        int pivot = low + high >> 1;
        while (left <= right)
        {
          while (this.comparer(left, pivot) < 0)
            ++left;
          while (this.comparer(right, pivot) > 0)
            --right;
          if (left <= right)
          {
            this.SwapItems(left, right);
            if (pivot == left)
              pivot = right;
            else if (pivot == right)
              pivot = left;
            ++left;
            --right;
          }
        }
        if (low < right)
          this.QuickSortWithComparer(low, right);
        low = left;
      }
      while (left < high);
    }

    /// <summary>
    /// Compares the items at the positions stored in sortIndexes, but swaps the items themselves;
    /// the index list is only read.
    /// </summary>
    private void QuickSortByIndex(int low, int high)
    {
      int left;
      do
      {
        left = low;
        int right = high;
        int pivot = low + high >> 1;
        while (left <= right)
        {
          while (this.CompareItems(this.sortIndexes.Values[left], this.sortIndexes.Values[pivot]) * this.sortDirection < 0)
            ++left;
          while (this.CompareItems(this.sortIndexes.Values[right], this.sortIndexes.Values[pivot]) * this.sortDirection > 0)
            --right;
          if (left <= right)
          {
            this.SwapItems(left, right);
            if (pivot == left)
              pivot = right;
            else if (pivot == right)
              pivot = left;
            ++left;
            --right;
          }
        }
        if (low < right)
          this.QuickSortByIndex(low, right);
        low = left;
      }
      while (left < high);
    }

    /// <summary>
    /// Swaps only the entries of sortIndexes and leaves the items in place, giving an index list
    /// ordered by the items it points to.
    /// </summary>
    private void QuickSortIndexes(int low, int high)
    {
      int left;
      do
      {
        left = low;
        int right = high;
        int pivot = low + high >> 1;
        while (left <= right)
        {
          while (this.CompareItems(this.sortIndexes.Values[left], this.sortIndexes.Values[pivot]) * this.sortDirection < 0)
            ++left;
          while (this.CompareItems(this.sortIndexes.Values[right], this.sortIndexes.Values[pivot]) * this.sortDirection > 0)
            --right;
          if (left <= right)
          {
            this.sortIndexes.SwapItems(left, right);
            if (pivot == left)
              pivot = right;
            else if (pivot == right)
              pivot = left;
            ++left;
            --right;
          }
        }
        if (low < right)
          this.QuickSortIndexes(low, right);
        low = left;
      }
      while (left < high);
    }

    /// <summary>
    /// Growth step: above 64 the capacity grows by a quarter (100 becomes 125), from 9 to 64 by 16,
    /// and at 8 or below by 4, so an empty list goes to 4.
    /// </summary>
    protected void EnsureGrowth()
    {
      int growth;
      if (this.capacity > 64)
        growth = this.capacity / 4;
      else if (this.capacity > 8)
        growth = 16;
      else
        growth = 4;
      this.SetCapacity(this.capacity + growth);
    }

    protected void CopyRangeSwap(int source, int destination)
    {
      this.CopyRange(source, destination, 1);
    }

    public void CopyFrom(SortableIndexList source)
    {
      // Count is set first so the subclass storage has room before the items are copied.
      this.SetCount(source.GetCount());
      this.CopyItemsFrom(source);
    }

    public void CopyFromWithIndex(SortableIndexList source, IntList indexes)
    {
      this.SetCount(source.GetCount());
      this.CopyItemsWithIndex(source, indexes);
    }

    /// <summary>
    /// An empty source clears the list, including its capacity. A selectedCount of -1 makes the
    /// method count the set bits (mask 1,0,1,1 gives 3); any other value is used as the new count
    /// unchecked.
    /// </summary>
    public void CopyFromMask(SortableIndexList source, BitArray mask, int selectedCount)
    {
      if (source.GetCount() == 0)
      {
        this.Clear();
      }
      else
      {
        int length;
        if (selectedCount == -1)
        {
          length = 0;
          for (int index = 0; index < mask.Count; ++index)
          {
            if (mask[index])
              ++length;
          }
        }
        else
          length = selectedCount;
        this.SetCount(length);
        this.CopyMasked(source, mask);
      }
    }

    public void CopyFromMaskAll(SortableIndexList source, BitArray mask)
    {
      this.CopyFromMask(source, mask, -1);
    }

    public void Clear()
    {
      // Capacity 0 reaches OnCapacityChanged as (old, 0), letting the subclass drop its storage.
      this.SetCountInternal(0);
      this.SetCapacity(0);
    }

    public virtual void OnIndexesSet(IntList indexes)
    {
    }

    public void Sort()
    {
      this.SortWithDirection(true);
    }

    public void SortWithComparer(IntPairDelegate newComparer)
    {
      // The delegate receives two item positions; it is cleared only after a sort of two or more
      // items.
      this.comparer = newComparer;
      if (this.GetCount() <= 1)
        return;
      this.QuickSortWithComparer(0, this.GetCount() - 1);
      this.comparer = null;
    }

    public void SortWithDirection(bool ascending)
    {
      if (this.GetCount() <= 1)
        return;
      if (ascending)
        this.sortDirection = 1;
      else
        this.sortDirection = -1;
      this.QuickSort(0, this.GetCount() - 1);
    }

    public void SortByIndex(IntList indexes)
    {
      this.SortByIndexDirection(indexes, true);
    }

    public void SortByIndexDirection(IntList indexes, bool ascending)
    {
      if (this.GetCount() <= 1)
        return;
      this.sortIndexes = indexes;
      if (ascending)
        this.sortDirection = 1;
      else
        this.sortDirection = -1;
      this.QuickSortByIndex(0, this.GetCount() - 1);
    }

    public void SortByIndexCount(IntList indexes, bool ascending)
    {
      if (this.GetCount() <= 1)
        return;
      this.sortIndexes = indexes;
      if (ascending)
        this.sortDirection = 1;
      else
        this.sortDirection = -1;
      // The range is the index list's length, while the early return tests this list's own count.
      this.QuickSortIndexes(0, this.sortIndexes.GetCount() - 1);
    }

    /// <summary>
    /// Opens slots at the ascending positions in indexes, which are positions in the grown list,
    /// shifting each tail once from the end. Example: [a b c d e] with [1,3] copies c d e to 4..6,
    /// then b to 2, leaving slots 1 and 3 holding old contents for the caller to fill.
    /// </summary>
    public void InsertSorted(IntList indexes)
    {
      this.SetCount(this.GetCount() + indexes.GetCount());
      int end = this.GetCount();
      for (int index = indexes.GetCount() - 1; index >= 0; --index)
      {
        int position = indexes.Values[index];
        int target = position + 1;
        this.CopyRange(position - index, target, end - target);
        end = position;
      }
    }

    /// <summary>
    /// Indexes must be ascending, distinct and in range; kept runs are shifted left in one pass.
    /// Example: [a b c d e] minus [1,3] copies c to 1 and e to 2, giving [a c e].
    /// </summary>
    public void RemoveIndexes(IntList indexes)
    {
      int target = 0;
      for (int index = 0; index < indexes.GetCount(); ++index)
      {
        int removedIndex = indexes.Values[index];
        int source = target + index;
        this.CopyRange(source, target, removedIndex - source);
        target = removedIndex - index;
      }
      int count = this.GetCount();
      int lastSource = target + indexes.GetCount();
      this.CopyRange(lastSource, target, count - lastSource);
      this.SetCount(this.GetCount() - indexes.GetCount());
    }

    public virtual void RemoveAt(int index)
    {
      // Shifts the tail left by one; capacity is unchanged.
      this.CopyRange(index + 1, index, this.GetCount() - index - 1);
      this.SetCount(this.GetCount() - 1);
    }

    /// <summary>
    /// Returns 0 on an empty list; the strict comparison keeps the earliest of equal items.
    /// </summary>
    public int IndexOfMax()
    {
      int index = 0;
      for (int candidate = 1; candidate < this.GetCount(); ++candidate)
      {
        if (this.CompareItems(index, candidate) < 0)
          index = candidate;
      }
      return index;
    }

    public int IndexOfMin()
    {
      // Like IndexOfMax: 0 on an empty list, and the earliest of equal items wins.
      int index = 0;
      for (int candidate = 1; candidate < this.GetCount(); ++candidate)
      {
        if (this.CompareItems(index, candidate) > 0)
          index = candidate;
      }
      return index;
    }

    public int GetCapacity()
    {
      return this.capacity;
    }

    public void Resize(int newCapacity)
    {
      this.SetCapacity(newCapacity);
    }

    public int GetCount()
    {
      return this.count;
    }

    public void SetCount(int newCount)
    {
      this.SetCountInternal(newCount);
    }
  }
}
