using System.Collections.Generic;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class LoadDispatcher : DispatchBase
{
    private IntList rowWaste = new IntList();

    private IntList rowCounts = new IntList();

    public LoadDispatcher()
    {
    }

    private void PlanRows()
    {
        // rowWaste and rowCounts are rebuilt so their index i always matches gclass2_3 index i;
        // later code reads them by the same index.
        this.rowWaste.Resize(this.gclass2_3.GetCount());
        this.rowWaste.SetCount(0);
        this.rowCounts.Resize(this.gclass2_3.GetCount());
        this.rowCounts.SetCount(0);
        for (int item = 0; item < this.gclass2_3.GetCount(); item++)
        {
            int quantity = this.gclass2_4.Get(item);
            // Integer division gives how many parts fit across int_0; with int_0 = 1000 and width
            // 300 that is 3, leaving a remainder of 100.
            int perRow = this.int_0 / this.gclass2_1.Get(item);
            int remainder = this.int_0 - this.gclass2_1.Get(item) * perRow;
            // A nonzero remainder narrower than int_2 is too thin to keep, so one part is dropped
            // to widen the strip; a remainder of exactly zero is kept.
            if (remainder > 0 && remainder < this.int_2)
            {
                perRow--;
            }
            // A row is only planned when at least one part fits and the quantity fills a whole
            // row; otherwise the item gets full-width waste and zero rows.
            if (perRow > 0 && perRow <= quantity)
            {
                this.rowWaste.Add(this.int_0 - this.gclass2_1.Get(item) * perRow);
                int rows = quantity / perRow;
                // Rows are capped by how many part heights fit in int_1, and the quantity is then
                // cut down to whole rows only.
                int maxRows = this.int_1 / this.gclass2_2.Get(item);
                if (maxRows < rows)
                {
                    rows = maxRows;
                }
                this.rowCounts.Add(rows);
                quantity = perRow * rows;
                this.gclass2_4.Set(item, quantity);
            }
            else
            {
                this.rowWaste.Add(this.int_0);
                this.rowCounts.Add(0);
                this.gclass2_4.Set(item, 0);
            }
        }
    }

    /// <summary>
    /// Tries every row count for the second item of a pair and gives the rest of the shared total
    /// to the first, keeping the split with least waste.
    /// </summary>
    private void BalancePair(int index)
    {
        int maxSecondRows = this.rowCounts.Get(index + 1);
        int firstPerRow = this.int_0 / this.gclass2_1.Get(index);
        int secondPerRow = this.int_0 / this.gclass2_1.Get(index + 1);
        int bestSecondRows = 0;
        int bestFirstRows = 0;
        // Starts from the whole int_1 by int_0 area, so any real split scores lower than it.
        int bestWaste = this.int_1 * this.int_0;
        int pairTotal = this.gclass2_5.Get(index / 2);
        int secondHeight = this.gclass2_2.Get(index + 1);
        int firstHeight = this.gclass2_2.Get(index);
        for (int secondRows = 0; secondRows <= maxSecondRows; secondRows++)
        {
            int waste = this.rowWaste.Get(index + 1) * secondHeight * secondRows;
            int remaining = pairTotal - secondRows * secondPerRow;
            int firstRows = remaining / firstPerRow;
            waste += this.rowWaste.Get(index) * firstHeight * firstRows;
            int leftover = remaining - firstRows * firstPerRow;
            // Parts that do not fill a whole first row are charged for the unused width of that
            // partial row, but they are not added to the first item's row count.
            if (leftover > 0)
            {
                waste += (this.int_0 - this.gclass2_1.Get(index) * leftover) * firstHeight;
            }
            // Strict less-than keeps the earliest (fewest second rows) split when two splits tie.
            if (waste < bestWaste)
            {
                bestSecondRows = secondRows;
                bestFirstRows = firstRows;
                bestWaste = waste;
            }
        }
        this.rowCounts.Set(index, bestFirstRows);
        this.gclass2_4.Set(index, bestFirstRows * firstPerRow);
        this.rowCounts.Set(index + 1, bestSecondRows);
        this.gclass2_4.Set(index + 1, bestSecondRows * secondPerRow);
    }

    /// <summary>
    /// A pair is an item with a non-negative id directly followed by one with a negative id; the
    /// shared total is read from gclass2_5 at index / 2.
    /// </summary>
    private void CheckPair(int index)
    {
        // Adjacent-strip pair handling
        if (index == this.gclass2_3.GetCount() - 1)
        {
            return;
        }
        if (this.gclass2_3.Get(index) < 0)
        {
            return;
        }
        if (this.gclass2_3.Get(index + 1) >= 0)
        {
            return;
        }
        if (this.gclass2_4.Get(index) == 0 || this.gclass2_4.Get(index + 1) == 0)
        {
            return;
        }
        int pairIndex = index / 2;
        // Balancing only runs when the two planned quantities together exceed the pair's shared
        // total.
        if (this.gclass2_4.Get(index) + this.gclass2_4.Get(index + 1) > this.gclass2_5.Get(pairIndex))
        {
            this.BalancePair(index);
        }
    }

    private void CheckAllPairs()
    {
        for (int index = 0; index < this.gclass2_3.GetCount(); index++)
        {
            this.CheckPair(index);
        }
    }

    /// <summary>
    /// Rows are planned before pairs are checked because CheckPair reads the quantities PlanRows
    /// writes.
    /// </summary>
    protected override void Optimize()
    {
        base.Optimize();
        this.PlanRows();
        this.CheckAllPairs();
    }

    private void SelectRows()
    {
        SortedPlacementSolver solver = new SortedPlacementSolver();
        solver.SetWeights(new IntList());
        solver.SetValues(new IntList());
        // Each row becomes one solver item weighted by its height, with its used length (filled
        // width times height) as its value, against the int_1 capacity.
        solver.SetCapacity(this.int_1);
        IntList rowItems = new IntList();
        for (int i = 0; i < this.gclass2_3.GetCount(); i++)
        {
            int rows = this.rowCounts.Get(i);
            if (rows != 0)
            {
                int itemId = this.gclass2_3.Get(i);
                int height = this.gclass2_2.Get(i);
                int usedLength = (this.int_0 - this.rowWaste.Get(i)) * height;
                for (int j = 0; j < rows; j++)
                {
                    solver.GetWeights().Add(height);
                    solver.GetValues().Add(usedLength);
                    rowItems.Add(itemId);
                }
            }
        }
        solver.Run();
        // If the gap left after selection is nonzero but narrower than int_2, the capacity is
        // lowered by int_2; the solver is not run again afterwards.
        if (this.int_2 > 0 && solver.GetCapacity() - solver.GetSelectedSum() < this.int_2)
        {
            solver.SetCapacity(this.int_1 - this.int_2);
        }
        IntList selected = new IntList();
        for (int k = 0; k < solver.GetItemCount(); k++)
        {
            if (solver.IsSelected(k))
            {
                selected.Add(rowItems.Get(k));
            }
        }
        this.BuildGroups(selected);
    }

    /// <summary>
    /// Splits the selected rows into runs of the same part, treating a negative id -p-1 as part p,
    /// and adds each run in reverse order.
    /// </summary>
    private void BuildGroups(IntList rows)
    {
        int count = rows.GetCount();
        this.list_0.Clear();
        this.list_0.Capacity = count;
        int groupStart = 0;
        int groupEnd = 0;
        int lastPart = -1;
        int part = 0;
        for (int i = 0; i < rows.GetCount(); i++)
        {
            part = rows.Get(i);
            if (part < 0)
            {
                part = -part - 1;
            }
            if (lastPart != part)
            {
                groupEnd = i - 1;
                if (groupEnd >= groupStart)
                {
                    this.AddGroupRange(rows, groupStart, groupEnd);
                }
                lastPart = part;
                groupStart = i;
            }
        }
        groupEnd = rows.GetCount() - 1;
        if (groupEnd >= groupStart)
        {
            this.AddGroupRange(rows, groupStart, groupEnd);
        }
    }

    private void AddGroupRange(IntList rows, int first, int last)
    {
        for (int i = last; i >= first; i--)
        {
            IntList group = new IntList();
            this.list_0.Add(group);
            this.FillGroup(group, rows.Get(i));
        }
    }

    private void FillGroup(IntList group, int partIndex)
    {
        // A negative index marks the rotated orientation and decodes as -index-1, so -1 is part 0;
        // rotated parts use Height as their across size.
        bool rotated = partIndex < 0;
        if (rotated)
        {
            partIndex = -partIndex - 1;
        }
        NestPart part = this.gclass41_0[partIndex];
        int size = part.Width;
        if (rotated)
        {
            size = part.Height;
        }
        int perRow = this.int_0 / size;
        int remainder = this.int_0 - size * perRow;
        if (remainder > 0 && remainder < this.int_2)
        {
            perRow--;
        }
        // Fills the group from partIndex onward with parts method_6 accepts, stopping once the row
        // holds perRow parts; each taken part is flagged through method_2.
        for (int i = partIndex; i < this.gclass41_0.Length; i++)
        {
            part = this.gclass41_0[i];
            if (this.method_6(i))
            {
                if (group.GetCount() == perRow)
                {
                    return;
                }
                if (!rotated || part.CanRotate())
                {
                    if (rotated)
                    {
                        group.Add(-i - 1);
                    }
                    else
                    {
                        group.Add(i);
                    }
                    this.method_2(i, true);
                }
            }
        }
    }

    protected override bool TryOptimize()
    {
        this.list_0 = new List<IntList>();
        // Returns false when no rows are planned, so SelectRows never runs on an empty plan.
        int totalRows = 0;
        for (int i = 0; i < this.rowCounts.GetCount(); i++)
        {
            totalRows += this.rowCounts.Get(i);
        }
        this.list_0.Clear();
        if (totalRows > 0)
        {
            this.SelectRows();
            return true;
        }
        return false;
    }
}
