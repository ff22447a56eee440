using System.Collections.Generic;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class LoadDispatcher : SolverBase
{
    private IntList rowWaste = new IntList();

    private IntList rowCounts = new IntList();

    public LoadDispatcher()
    {
    }

    private void PlanRows()
    {
        // rowWaste and rowCounts are rebuilt so their index i always matches priorities index i;
        // later code reads them by the same index.
        this.rowWaste.Resize(this.priorities.GetCount());
        this.rowWaste.SetCount(0);
        this.rowCounts.Resize(this.priorities.GetCount());
        this.rowCounts.SetCount(0);
        for (int item = 0; item < this.priorities.GetCount(); item++)
        {
            int quantity = this.quantities.Get(item);
            // Integer division gives how many parts fit across sheetWidth; with sheetWidth = 1000 and width
            // 300 that is 3, leaving a remainder of 100.
            int perRow = this.sheetWidth / this.widths.Get(item);
            int remainder = this.sheetWidth - this.widths.Get(item) * perRow;
            // A nonzero remainder narrower than kerf is too thin to keep, so one part is dropped
            // to widen the strip; a remainder of exactly zero is kept.
            if (remainder > 0 && remainder < this.kerf)
            {
                perRow--;
            }
            // A row is only planned when at least one part fits and the quantity fills a whole
            // row; otherwise the item gets full-width waste and zero rows.
            if (perRow > 0 && perRow <= quantity)
            {
                this.rowWaste.Add(this.sheetWidth - this.widths.Get(item) * perRow);
                int rows = quantity / perRow;
                // Rows are capped by how many part heights fit in sheetHeight, and the quantity is then
                // cut down to whole rows only.
                int maxRows = this.sheetHeight / this.heights.Get(item);
                if (maxRows < rows)
                {
                    rows = maxRows;
                }
                this.rowCounts.Add(rows);
                quantity = perRow * rows;
                this.quantities.Set(item, quantity);
            }
            else
            {
                this.rowWaste.Add(this.sheetWidth);
                this.rowCounts.Add(0);
                this.quantities.Set(item, 0);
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
        // Per-row counts as PlanRows left them, with a too-thin remainder already dropped.
        int firstPerRow = (this.sheetWidth - this.rowWaste.Get(index)) / this.widths.Get(index);
        int secondPerRow = (this.sheetWidth - this.rowWaste.Get(index + 1)) / this.widths.Get(index + 1);
        int bestSecondRows = 0;
        int bestFirstRows = 0;
        // Starts from the whole sheetHeight by sheetWidth area, so any real split scores lower than it.
        int bestWaste = this.sheetHeight * this.sheetWidth;
        int pairTotal = this.remainingQuantities.Get(index / 2);
        int secondHeight = this.heights.Get(index + 1);
        int firstHeight = this.heights.Get(index);
        for (int secondRows = 0; secondRows <= maxSecondRows && secondRows * secondPerRow <= pairTotal; secondRows++)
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
                waste += (this.sheetWidth - this.widths.Get(index) * leftover) * firstHeight;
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
        this.quantities.Set(index, bestFirstRows * firstPerRow);
        this.rowCounts.Set(index + 1, bestSecondRows);
        this.quantities.Set(index + 1, bestSecondRows * secondPerRow);
    }

    /// <summary>
    /// A pair is an item with a non-negative id directly followed by one with a negative id; the
    /// shared total is read from remainingQuantities at index / 2.
    /// </summary>
    private void CheckPair(int index)
    {
        // Adjacent-strip pair handling
        if (index == this.priorities.GetCount() - 1)
        {
            return;
        }
        if (this.priorities.Get(index) < 0)
        {
            return;
        }
        if (this.priorities.Get(index + 1) >= 0)
        {
            return;
        }
        if (this.quantities.Get(index) == 0 || this.quantities.Get(index + 1) == 0)
        {
            return;
        }
        int pairIndex = index / 2;
        // Balancing only runs when the two planned quantities together exceed the pair's shared
        // total.
        if (this.quantities.Get(index) + this.quantities.Get(index + 1) > this.remainingQuantities.Get(pairIndex))
        {
            this.BalancePair(index);
        }
    }

    private void CheckAllPairs()
    {
        for (int index = 0; index < this.priorities.GetCount(); index++)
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
        // width times height) as its value, against the sheetHeight capacity.
        solver.SetCapacity(this.sheetHeight);
        IntList rowItems = new IntList();
        for (int i = 0; i < this.priorities.GetCount(); i++)
        {
            int rows = this.rowCounts.Get(i);
            if (rows != 0)
            {
                int itemId = this.priorities.Get(i);
                int height = this.heights.Get(i);
                int usedLength = (this.sheetWidth - this.rowWaste.Get(i)) * height;
                for (int j = 0; j < rows; j++)
                {
                    solver.GetWeights().Add(height);
                    solver.GetValues().Add(usedLength);
                    rowItems.Add(itemId);
                }
            }
        }
        solver.Run();
        // If the gap left after selection is nonzero but narrower than kerf, the capacity is
        // lowered by kerf and the solver runs again.
        if (this.kerf > 0 && solver.GetCapacity() > solver.GetSelectedSum() && solver.GetCapacity() - solver.GetSelectedSum() < this.kerf)
        {
            solver.SetCapacity(this.sheetHeight - this.kerf);
            solver.Run();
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
        this.plannedRows.Clear();
        this.plannedRows.Capacity = count;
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
            this.plannedRows.Add(group);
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
        NestPart part = this.parts[partIndex];
        int size = part.Width;
        if (rotated)
        {
            size = part.Height;
        }
        int perRow = this.sheetWidth / size;
        int remainder = this.sheetWidth - size * perRow;
        if (remainder > 0 && remainder < this.kerf)
        {
            perRow--;
        }
        // Fills the group from partIndex onward with parts IsAvailable accepts, stopping once the row
        // holds perRow parts; each taken part is flagged through ReleasePart.
        for (int i = partIndex; i < this.parts.Length; i++)
        {
            part = this.parts[i];
            if (this.IsAvailable(i))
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
                    this.ReleasePart(i, true);
                }
            }
        }
    }

    protected override bool Run()
    {
        this.plannedRows = new List<IntList>();
        // Returns false when no rows are planned, so SelectRows never runs on an empty plan.
        int totalRows = 0;
        for (int i = 0; i < this.rowCounts.GetCount(); i++)
        {
            totalRows += this.rowCounts.Get(i);
        }
        this.plannedRows.Clear();
        if (totalRows > 0)
        {
            this.SelectRows();
            return true;
        }
        return false;
    }
}
