/*
 * Tests bin packing against a brute-force optimum. Pack loads sizes into an OrderedIndexSet, runs
 * CombinationSolver and checks each item's assigned bin and each bin's load, while Optimum
 * enumerates assignments. A seeded random test compares both with each other and with
 * KnapsackLowerBound's bound. SortedPlacementSolver is tested on hand-worked weight and value
 * sets.
 */
using System;
using Xunit;

public class PackingSolverTests
{
    /// <summary>
    /// Packs the sizes as LayoutSolver does and returns the bin of each size, checking the loads.
    /// </summary>
    private static int Pack(int capacity, int[] sizes)
    {
        bool optimal;
        return Pack(capacity, sizes, out optimal);
    }

    private static int Pack(int capacity, int[] sizes, out bool optimal)
    {
        OrderedIndexSet set = new OrderedIndexSet(capacity);
        foreach (int size in sizes)
        {
            set.Append(size);
        }
        CombinationSolver solver = new CombinationSolver();
        solver.indexSet = set;
        // SyncWeights runs after all appends and before Run, and CommitPending runs before any
        // assignment is read.
        set.SyncWeights();
        solver.Run();
        optimal = solver.IsOptimal();
        set.CommitPending();
        int[] loads = new int[set.GetWeightCount()];
        for (int i = 0; i < sizes.Length; i++)
        {
            int bin = set.GetAssignedAt(i);
            Assert.InRange(bin, 0, loads.Length - 1);
            loads[bin] += sizes[i];
        }
        foreach (int load in loads)
        {
            // Each bin must hold at least one unit and no more than capacity, so an empty bin
            // fails.
            Assert.InRange(load, 1, capacity);
        }
        return set.GetWeightCount();
    }

    private static int Optimum(int capacity, int[] sizes)
    {
        // Exhaustive: each item in turn goes into one of the bins so far or a new one.
        int best = sizes.Length;
        // best begins at one bin per item, which holds when each size is at most capacity; loads
        // has one slot per possible bin.
        int[] loads = new int[sizes.Length];
        void Place(int item, int used)
        {
            // Prunes any branch that cannot beat the best bin count found so far.
            if (used >= best)
            {
                return;
            }
            if (item == sizes.Length)
            {
                best = used;
                return;
            }
            // Only bins up to used are tried, so a new bin is always the next index and relabelled
            // duplicates are skipped. For example, sizes 60, 50 and 40 with capacity 100 end at 2
            // bins.
            for (int bin = 0; bin <= used && bin < sizes.Length; bin++)
            {
                if (loads[bin] + sizes[item] <= capacity)
                {
                    loads[bin] += sizes[item];
                    Place(item + 1, Math.Max(used, bin + 1));
                    loads[bin] -= sizes[item];
                }
            }
        }
        Place(0, 0);
        return best;
    }

    [Fact]
    public void LowerBoundNeverExceedsTheOptimum()
    {
        // The fixed seed makes the 300 rounds repeatable; each round has 2 to 7 sizes from 1 to
        // 100, all of which fit alone.
        Random random = new Random(3);
        for (int round = 0; round < 300; round++)
        {
            int[] sizes = new int[random.Next(2, 8)];
            for (int i = 0; i < sizes.Length; i++)
            {
                sizes[i] = random.Next(1, 101);
            }
            OrderedIndexSet set = new OrderedIndexSet(100);
            foreach (int size in sizes)
            {
                set.Append(size);
            }
            set.SyncWeights();
            KnapsackLowerBound bound = new KnapsackLowerBound();
            bound.indexSet = set;
            bound.Run();
            int optimum = Optimum(100, sizes);
            Assert.True(bound.GetBound() <= optimum, $"bound {bound.GetBound()} over optimum {optimum} for {string.Join(",", sizes)}");
            Assert.Equal(optimum, Pack(100, sizes));
        }

        // The branch search gives up on these before it reaches the optimum of 5 bins, and says so.
        int[] hard = { 50, 23, 48, 25, 50, 56, 19, 16, 49, 28, 20, 32, 59, 22 };
        bool optimal;
        int bins = Pack(100, hard, out optimal);
        Assert.True(bins == Optimum(100, hard) || !optimal, $"{bins} bins reported optimal");
    }

    private static IntList List(params int[] values)
    {
        IntList list = new IntList();
        foreach (int value in values)
        {
            list.Add(value);
        }
        return list;
    }

    [Fact]
    public void SortedPlacementSolverPicksTheBestValueWithinCapacity()
    {
        SortedPlacementSolver solver = new SortedPlacementSolver();
        solver.SetWeights(List(5, 4, 6, 3));
        solver.SetValues(List(10, 40, 30, 50));
        solver.SetCapacity(10);
        solver.Run();
        // Items 1 and 3 weigh 7 and give 90; the next best, items 2 and 3, give 80 at weight 9.
        Assert.Equal(90, solver.GetBestValue());
        Assert.Equal(7, solver.GetSelectedSum());
        Assert.True(solver.IsSelected(1) && solver.IsSelected(3) && !solver.IsSelected(0) && !solver.IsSelected(2));

        // Equal value per weight: the weight-only subset sum fills the capacity exactly.
        solver.SetWeights(List(7, 5, 4, 3));
        solver.SetValues(List(14, 10, 8, 6));
        solver.SetCapacity(12);
        solver.Run();
        // Values are twice the weights, so 7 + 5 reaching 12 gives 24.
        Assert.Equal(12, solver.GetSelectedSum());
        Assert.Equal(24, solver.GetBestValue());
    }
}
