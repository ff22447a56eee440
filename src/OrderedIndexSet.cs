/*
 * Tracks an assignment of scored items to bins of equal capacity. assigned maps each item to a
 * bin, -1 for free or -2 for disabled. Free items also form a doubly linked chain in ascending
 * index order through nextLinks and prevLinks, rebuilt lazily when isDirty is set. loads keeps
 * each bin's total score, and tracker pairs each bin with its free room for best-fit and extreme
 * lookups. Stamps on bins and assignments let RollBack undo everything newer than a given stamp,
 * and a snapshot keeps the best complete layout for comparison and restore.
 */
using System.Reflection;
using System.Runtime.InteropServices;

[ComVisible(false)]
[DefaultMember("Item")]
public sealed class OrderedIndexSet
{
  /// <summary>
  /// These are the ends of the free chain; both are -1 when no item is free.
  /// </summary>
  private int firstIndex;
  private int lastIndex;
  /// <summary>
  /// The current stamp is given to each new bin and assignment; Advance raises it and RollBack
  /// lowers it.
  /// </summary>
  private int stamp;
  /// <summary>
  /// Number of bins in the saved snapshot; 0 means no snapshot has been taken.
  /// </summary>
  private int savedBinCount;
  private int capacity;
  /// <summary>
  /// Count of free items, kept in step by Assign, Release, Disable and TruncateTo and recounted by
  /// RebuildChain.
  /// </summary>
  private int activeCount;
  /// <summary>
  /// Set when the chain is stale; chain readers and mutators check it and rebuild first.
  /// </summary>
  private bool isDirty;
  private IntList loads = new IntList();
  private IntList scores = new IntList();
  private IntList assigned = new IntList();
  /// <summary>
  /// Permutation buffer filled by SyncWeights and consumed and cleared by CommitPending.
  /// </summary>
  private IntList order = new IntList();
  private IntList nextLinks = new IntList();
  private IntList prevLinks = new IntList();
  /// <summary>
  /// Stamp at which each item was assigned, -1 while free.
  /// </summary>
  private IntList assignStamps = new IntList();
  /// <summary>
  /// Stamp at which each bin was opened. Bins are only appended and RollBack drops newer ones
  /// first, so these never decrease from front to back.
  /// </summary>
  private IntList binStamps = new IntList();
  private IntList savedAssigned = new IntList();
  /// <summary>
  /// Loads of the emptiest and fullest bins when the snapshot was taken, -1 when there was no such
  /// bin.
  /// </summary>
  private int savedFirstLoad = -1;
  private int savedLastLoad = -1;
  /// <summary>
  /// Holds (free room, bin) pairs; TakeFirst, Assign, Release and TruncateTo keep one pair per bin.
  /// </summary>
  private SortedIntTree tracker = new SortedIntTree();

  /// <summary>
  /// All items start free, with the chain spanning 0 to itemCount - 1; scores are sized here but
  /// not filled.
  /// </summary>
  public OrderedIndexSet(int capacity, int itemCount)
  {
    this.capacity = capacity;
    this.loads.SetCount(0);
    this.binStamps.SetCount(0);
    this.scores.SetCount(itemCount);
    this.assigned.SetCount(itemCount);
    this.assignStamps.SetCount(itemCount);
    this.nextLinks.SetCount(itemCount);
    this.prevLinks.SetCount(itemCount);
    this.firstIndex = 0;
    this.lastIndex = itemCount - 1;
    this.stamp = 0;
    this.ClearAssignments();
  }

  /// <summary>
  /// Starts with no items; isDirty makes the first chain access rebuild after items are added with
  /// Append.
  /// </summary>
  public OrderedIndexSet(int capacity)
  {
    this.capacity = capacity;
    this.loads.SetCount(0);
    this.binStamps.SetCount(0);
    this.stamp = 0;
    this.isDirty = true;
  }

  /// <summary>
  /// Removes an item from the free chain by joining its neighbours and moving the ends if needed.
  /// The item's own links are left as they were, which lets a caller keep walking with GetNext from
  /// an item it has just assigned.
  /// </summary>
  private void Unlink(int index)
  {
    int prev = this.prevLinks.Get(index);
    int next = this.nextLinks.Get(index);
    if (this.firstIndex == index)
      this.firstIndex = next;
    if (this.lastIndex == index)
      this.lastIndex = prev;
    if (prev != -1)
      this.nextLinks.Set(prev, this.nextLinks.Get(index));
    if (next == -1)
      return;
    this.prevLinks.Set(next, this.prevLinks.Get(index));
  }

  private int FindNextFree(int index)
  {
    for (int current = index + 1; current <= this.lastIndex; ++current)
    {
      if (this.assigned.Get(current) == -1)
        return current;
    }
    return -1;
  }

  private int FindPrevFree(int index)
  {
    for (int current = index - 1; current >= this.firstIndex; --current)
    {
      if (this.assigned.Get(current) == -1)
        return current;
    }
    return -1;
  }

  /// <summary>
  /// Puts a freed item back into the chain in index order: as sole member, new head, new tail, or
  /// just before the nearest free item above it. FindNextFree only scans above index and skips
  /// items still marked assigned, so an item not yet relinked is never used as the successor.
  /// </summary>
  private void Link(int index)
  {
    if (this.firstIndex == -1 || this.lastIndex == -1)
    {
      this.firstIndex = index;
      this.lastIndex = index;
      this.nextLinks.Set(index, -1);
      this.prevLinks.Set(index, -1);
    }
    else if (this.firstIndex > index)
    {
      this.nextLinks.Set(index, this.firstIndex);
      this.prevLinks.Set(this.firstIndex, index);
      this.prevLinks.Set(index, -1);
      this.firstIndex = index;
    }
    else if (this.lastIndex < index)
    {
      this.nextLinks.Set(this.lastIndex, index);
      this.prevLinks.Set(index, this.lastIndex);
      this.nextLinks.Set(index, -1);
      this.lastIndex = index;
    }
    else
    {
      if (this.firstIndex >= index || this.lastIndex <= index)
        return;
      int next = this.FindNextFree(index);
      int prev = this.prevLinks.Get(next);
      this.nextLinks.Set(prev, index);
      this.prevLinks.Set(next, index);
      this.nextLinks.Set(index, next);
      this.prevLinks.Set(index, prev);
    }
  }

  private void ClearAssignments()
  {
    for (int index = 0; index < this.assigned.GetCount(); ++index)
      this.assigned.Set(index, -1);
    this.RebuildChain(false);
  }

  /// <summary>
  /// Rebuilds the chain and activeCount from assigned alone, turning -2 items free first when
  /// restoreDisabled is set. Example: assigned [-1, 0, -1, -2] gives chain 0 then 2 with
  /// activeCount 2; with restoreDisabled the chain is 0, 2, 3.
  /// </summary>
  private void RebuildChain(bool restoreDisabled)
  {
    int previous = -1;
    this.lastIndex = -1;
    this.firstIndex = -1;
    this.activeCount = 0;
    for (int index = 0; index < this.assigned.GetCount(); ++index)
    {
      if (restoreDisabled && this.assigned.Get(index) == -2)
        this.assigned.Set(index, -1);
      if (this.assigned.Get(index) == -1)
      {
        if (previous == -1)
        {
          this.firstIndex = index;
          this.prevLinks.Set(index, -1);
        }
        else
        {
          this.nextLinks.Set(previous, index);
          this.prevLinks.Set(index, previous);
        }
        previous = index;
        ++this.activeCount;
      }
    }
    if (previous != -1)
    {
      this.nextLinks.Set(previous, -1);
      this.lastIndex = previous;
    }
    this.isDirty = false;
  }

  public int Select(int end, double ratio)
  {
    return this.SelectFrom(0, end, ratio);
  }

  /// <summary>
  /// Takes the index from ChainSolverBase.FindFloorIndex. If that item is not free, it steps down
  /// to the nearest free index, giving -1 when none lies below. Out-of-range results are passed
  /// through unchanged.
  /// </summary>
  public int SelectFrom(int start, int end, double ratio)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    int index = ChainSolverBase.FindFloorIndex(start, end, this.scores, ratio);
    if (index >= this.assigned.GetCount() || index <= -1)
      return index;
    if (this.assigned.Get(index) != -1)
    {
      do
      {
        --index;
      }
      while (index >= 0 && this.assigned.Get(index) != -1);
    }
    return index;
  }

  public int SelectNext(int end, double ratio)
  {
    return this.SelectNextFrom(0, end, ratio);
  }

  /// <summary>
  /// Works like SelectFrom but uses FindCeilingIndex and steps up; running past the last item gives
  /// -1.
  /// </summary>
  public int SelectNextFrom(int start, int end, double ratio)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    int index = ChainSolverBase.FindCeilingIndex(start, end, this.scores, ratio);
    if (index >= this.assigned.GetCount() || index <= -1)
      return index;
    if (this.assigned.Get(index) != -1)
    {
      do
      {
        ++index;
        if (index >= this.assigned.GetCount())
          return -1;
      }
      while (this.assigned.Get(index) != -1);
    }
    return index;
  }

  /// <summary>
  /// Does not check capacity, so callers must. The bin's tracker pair is replaced to keep its free
  /// room current: with capacity 100, load 30 and score 50, (70, bin) becomes (20, bin).
  /// </summary>
  public void Assign(int item, int bin)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    int freeSpace = this.capacity - this.loads.Get(bin);
    this.tracker.RemovePair(freeSpace, bin);
    this.loads.Set(bin, this.loads.Get(bin) + this.scores.Get(item));
    this.assigned.Set(item, bin);
    this.assignStamps.Set(item, this.stamp);
    this.Unlink(item);
    int newFreeSpace = this.capacity - this.loads.Get(bin);
    this.tracker.AddPair(newFreeSpace, bin);
    --this.activeCount;
  }

  /// <summary>
  /// Ignored unless the item is in that bin. Reverses Assign: the load drops by the score, the
  /// tracker pair grows by it, and the item rejoins the chain in index order.
  /// </summary>
  public void Release(int item, int bin)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    if (this.assigned.Get(item) != bin)
      return;
    int freeSpace = this.capacity - this.loads.Get(bin);
    this.tracker.RemovePair(freeSpace, bin);
    this.loads.Set(bin, this.loads.Get(bin) - this.scores.Get(item));
    int newFreeSpace = freeSpace + this.scores.Get(item);
    this.assigned.Set(item, -1);
    this.assignStamps.Set(item, -1);
    this.Link(item);
    this.tracker.AddPair(newFreeSpace, bin);
    ++this.activeCount;
  }

  /// <summary>
  /// Removes the newest count bins from the end, freeing every item they hold and dropping their
  /// tracker pairs.
  /// </summary>
  public void TruncateTo(int count)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    while (count > 0)
    {
      int bin = this.loads.GetCount() - 1;
      for (int index = 0; index < this.GetSlotCount(); ++index)
      {
        if (this.assigned.Get(index) == bin)
        {
          this.Link(index);
          this.assigned.Set(index, -1);
          this.assignStamps.Set(index, -1);
          ++this.activeCount;
        }
      }
      int freeSpace = this.capacity - this.loads.Get(bin);
      this.tracker.RemovePair(freeSpace, bin);
      IntList loadList = this.loads;
      loadList.SetCount(loadList.GetCount() - 1);
      IntList stampList = this.binStamps;
      stampList.SetCount(stampList.GetCount() - 1);
      --count;
    }
  }

  /// <summary>
  /// A disabled item holds no bin and stays out of the chain until Invalidate or ResetAll frees it.
  /// </summary>
  public void Disable(int item)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    this.assigned.Set(item, -2);
    this.Unlink(item);
    --this.activeCount;
  }

  public void Invalidate()
  {
    this.RebuildChain(true);
  }

  public void SyncWeights()
  {
    // Only rebuilds when the item count has changed since the last call; order starts as the
    // identity before it is handed to the score list.
    if (this.order.GetCount() == this.assigned.GetCount())
      return;
    this.order.SetCount(this.assigned.GetCount());
    for (int index = 0; index < this.order.GetCount(); ++index)
      this.order.Set(index, index);
    this.scores.SortByIndexCount(this.order, false);
    this.scores.OnIndexesSet(this.order);
  }

  /// <summary>
  /// Inverts the pending permutation, reusing nextLinks as scratch: order [2, 0, 1] gives
  /// nextLinks[2] = 0, nextLinks[0] = 1 and nextLinks[1] = 2. That inverse is applied to scores and
  /// assigned, and order is emptied.
  /// </summary>
  public void CommitPending()
  {
    if (this.order.GetCount() == 0)
      return;
    for (int index = 0; index < this.order.GetCount(); ++index)
    {
      int item = this.order.Get(index);
      this.nextLinks.Set(item, index);
    }
    this.scores.OnIndexesSet(this.nextLinks);
    this.assigned.OnIndexesSet(this.nextLinks);
    this.order.SetCount(0);
  }

  /// <summary>
  /// Opens an empty bin stamped with the current stamp, with full capacity as its free room, and
  /// returns its index.
  /// </summary>
  public int TakeFirst()
  {
    int bin = this.loads.Add(0);
    this.binStamps.Add(this.stamp);
    this.tracker.AddPair(this.capacity, bin);
    return bin;
  }

  /// <summary>
  /// Adds a free item with the given score; the link lists grow to match but the item is not
  /// linked.
  /// </summary>
  public void Append(int score)
  {
    this.scores.Add(score);
    this.assigned.Add(-1);
    this.assignStamps.Add(-1);
    IntList next = this.nextLinks;
    next.SetCount(next.GetCount() + 1);
    IntList prev = this.prevLinks;
    prev.SetCount(prev.GetCount() + 1);
  }

  public void RemoveAt(int size)
  {
    this.scores.Resize(size);
    this.assigned.Resize(size);
    this.assignStamps.Resize(size);
    this.nextLinks.Resize(size);
    this.prevLinks.Resize(size);
  }

  /// <summary>
  /// Frees every item, disabled ones included, drops all bins and tracker pairs, and resets the
  /// stamp; the chain is rebuilt on next use.
  /// </summary>
  public void ResetAll()
  {
    for (int index = 0; index < this.assigned.GetCount(); ++index)
    {
      this.assigned.Set(index, -1);
      this.assignStamps.Set(index, -1);
    }
    this.loads.SetCount(0);
    this.binStamps.SetCount(0);
    this.isDirty = true;
    this.tracker.Clear();
    this.stamp = 0;
  }

  /// <summary>
  /// Counts bins opened after limit by scanning from the newest back to the first one at or below
  /// it, which works because bin stamps never decrease. Example: bin stamps [0, 1, 3, 4] with limit
  /// 2 give 2.
  /// </summary>
  private int CountStepsAfter(int limit)
  {
    int count = 0;
    for (int index = this.binStamps.GetCount() - 1; index >= 0; --index)
    {
      if (this.binStamps.Get(index) <= limit)
        break;
      ++count;
    }
    return count;
  }

  /// <summary>
  /// Best-fit lookup: returns the bin the tracker pairs with the ceiling of key as free room, or -1
  /// when the tracker finds none.
  /// </summary>
  public int GetValueAt(int key)
  {
    int bin;
    this.tracker.FindCeilingWithNext(key, out bin);
    if (bin != int.MinValue)
      return bin;
    return -1;
  }

  /// <summary>
  /// Takes the tracker's largest free room. Its bin is returned when that room is at least minKey
  /// or negative; otherwise the result is -1.
  /// </summary>
  public int FindFirstFrom(int minKey)
  {
    int bin;
    int key = this.tracker.GetMax(out bin);
    if (bin != int.MinValue)
    {
      if (key < 0 || key >= minKey)
        return bin;
      return -1;
    }
    return -1;
  }

  /// <summary>
  /// A minKey of -1 accepts any room, so this is the emptiest bin, or -1 when there are no bins.
  /// </summary>
  public int FirstAvailable()
  {
    return this.FindFirstFrom(-1);
  }

  /// <summary>
  /// Returns the bin with the least free room, that is the fullest, or -1.
  /// </summary>
  public int GetLastValue()
  {
    int bin;
    this.tracker.GetMin(out bin);
    if (bin != int.MinValue)
      return bin;
    return -1;
  }

  public int GetFirstIndex()
  {
    if (this.isDirty)
      this.RebuildChain(false);
    return this.firstIndex;
  }

  public int GetLastIndex()
  {
    if (this.isDirty)
      this.RebuildChain(false);
    return this.lastIndex;
  }

  public int GetActiveCount()
  {
    if (this.isDirty)
      this.RebuildChain(false);
    return this.activeCount;
  }

  public int GetNext(int index)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    return this.nextLinks.Get(index);
  }

  public int GetPrev(int index)
  {
    if (this.isDirty)
      this.RebuildChain(false);
    return this.prevLinks.Get(index);
  }

  public void Advance()
  {
    ++this.stamp;
  }

  /// <summary>
  /// Undoes everything newer than target. Bins opened after it go first, freeing their items. Items
  /// assigned after target in the surviving bins are then released, from the highest index down.
  /// Finally the stamp returns to target.
  /// </summary>
  public void RollBack(int target)
  {
    int count = this.CountStepsAfter(target);
    this.TruncateTo(count);
    for (int index = this.assignStamps.GetCount() - 1; index >= 0; --index)
    {
      if (this.assignStamps.Get(index) > target)
        this.Release(index, this.assigned.Get(index));
    }
    this.stamp = target;
  }

  /// <summary>
  /// Compares the current layout with the snapshot. With no snapshot it always commits. Otherwise
  /// only a layout with no free item left can win: by using fewer bins, or with the same count by a
  /// lighter emptiest bin, with ties going to a lighter fullest bin. Example: both use 5 bins, the
  /// saved emptiest load is 40 and the current one is 25, so it commits.
  /// </summary>
  public bool ShouldCommit()
  {
    if (this.savedBinCount == 0)
      return true;
    if (this.activeCount == 0)
    {
      if (this.savedBinCount == this.loads.GetCount())
      {
        int first = this.FirstAvailable();
        int last = this.GetLastValue();
        if (first != -1 && this.savedFirstLoad != -1)
        {
          if (this.loads.Get(first) == this.savedFirstLoad)
            return last != -1 && this.savedLastLoad != -1 && this.loads.Get(last) < this.savedLastLoad;
          return this.loads.Get(first) < this.savedFirstLoad;
        }
      }
      if (this.savedBinCount > this.loads.GetCount())
        return true;
    }
    return false;
  }

  /// <summary>
  /// Records the bin count, the emptiest and fullest bin loads, and a copy of every item's
  /// assignment.
  /// </summary>
  public void SaveSnapshot()
  {
    this.savedBinCount = this.GetWeightCount();
    int first = this.FirstAvailable();
    int last = this.GetLastValue();
    if (last != -1)
      this.savedLastLoad = this.loads.Get(last);
    else
      this.savedLastLoad = -1;
    if (first != -1)
      this.savedFirstLoad = this.loads.Get(first);
    else
      this.savedFirstLoad = -1;
    this.savedAssigned.SetCount(this.assigned.GetCount());
    for (int index = 0; index < this.assigned.GetCount(); ++index)
      this.savedAssigned.Set(index, this.assigned.Get(index));
  }

  /// <summary>
  /// Reopens the saved number of bins before reassigning items, since Assign needs the bins, and
  /// disables -2 items again. Loads come back through Assign from the current scores, and every
  /// stamp becomes 0.
  /// </summary>
  public void RestoreSnapshot()
  {
    if (this.savedBinCount == 0)
      return;
    this.ResetAll();
    for (int index = 0; index < this.savedBinCount; ++index)
      this.TakeFirst();
    for (int index = 0; index < this.savedAssigned.GetCount(); ++index)
    {
      int bin = this.savedAssigned.Get(index);
      if (bin >= 0)
        this.Assign(index, bin);
      else if (bin == -2)
        this.Disable(index);
    }
  }

  /// <summary>
  /// Counts free items below index, excluding index itself, down to the chain's first index.
  /// </summary>
  public int CountChain(int index)
  {
    int count = 0;
    for (index = this.FindPrevFree(index); index != -1; index = this.FindPrevFree(index))
      ++count;
    return count;
  }

  public IntList GetScores()
  {
    return this.scores;
  }

  public int GetWeightCount()
  {
    return this.loads.GetCount();
  }

  public int GetCapacity()
  {
    return this.capacity;
  }

  /// <summary>
  /// Each entry is a bin's summed item scores, as kept by Assign and Release.
  /// </summary>
  public IntList GetCumulativeWeights()
  {
    return this.loads;
  }

  public IntList GetAssigned()
  {
    return this.assigned;
  }

  public int GetAssignedAt(int index)
  {
    return this.assigned.Get(index);
  }

  public int GetSlotCount()
  {
    return this.assigned.GetCount();
  }

  public SortedIntTree GetTracker()
  {
    return this.tracker;
  }

  public int GetStamp()
  {
    return this.stamp;
  }
}
