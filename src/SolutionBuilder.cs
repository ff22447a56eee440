/*
 * Runs four packing heuristics in turn on the shared indexSet and saves the assignments and loads
 * of the best result, then writes that result back. A result wins when it uses fewer weights than
 * the saved one, or the same number with a smaller minimum load.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class SolutionBuilder : BinPackingSolverBase
{
    private IntList bestAssignments = new IntList();

    private IntList bestLoads = new IntList();

    public SolutionBuilder()
    {
    }

    /// <summary>
    /// With nothing saved yet (count 0) the current result always wins. On a tie, saved loads [7,5]
    /// and current loads [8,4] compare 5 with 4, so the current result wins. Both minimums start at
    /// the capacity.
    /// </summary>
    private bool IsBetter()
    {
        if (this.bestLoads.GetCount() == 0 || this.bestLoads.GetCount() > this.indexSet.GetWeightCount())
        {
            return true;
        }
        if (this.bestLoads.GetCount() < this.indexSet.GetWeightCount())
        {
            return false;
        }
        int bestMinimum = this.indexSet.GetCapacity();
        int currentMinimum = this.indexSet.GetCapacity();
        for (int i = 0; i < this.indexSet.GetWeightCount(); i++)
        {
            if (this.bestLoads.Get(i) < bestMinimum)
            {
                bestMinimum = this.bestLoads.Get(i);
            }
            if (this.indexSet.GetCumulativeWeights().Get(i) < currentMinimum)
            {
                currentMinimum = this.indexSet.GetCumulativeWeights().Get(i);
            }
        }
        return currentMinimum < bestMinimum;
    }

    private void SaveBest()
    {
        for (int i = 0; i < this.indexSet.GetSlotCount(); i++)
        {
            this.bestAssignments.Set(i, this.indexSet.GetAssigned().Get(i));
        }
        this.bestLoads.SetCount(this.indexSet.GetWeightCount());
        for (int j = 0; j < this.indexSet.GetWeightCount(); j++)
        {
            this.bestLoads.Set(j, this.indexSet.GetCumulativeWeights().Get(j));
        }
    }

    private void TryHeuristic(BinPackingSolverBase solver)
    {
        this.indexSet.ResetAll();
        solver.indexSet = this.indexSet;
        solver.Run();
        if (this.IsBetter())
        {
            this.SaveBest();
        }
    }

    private void RestoreBest()
    {
        for (int i = 0; i < this.indexSet.GetSlotCount(); i++)
        {
            this.indexSet.GetAssigned().Set(i, this.bestAssignments.Get(i));
        }
        this.indexSet.GetCumulativeWeights().SetCount(this.bestLoads.GetCount());
        for (int j = 0; j < this.indexSet.GetWeightCount(); j++)
        {
            this.indexSet.GetCumulativeWeights().Set(j, this.bestLoads.Get(j));
        }
    }

    protected override void Solve()
    {
        this.bestAssignments.Resize(this.indexSet.GetSlotCount());
        // A count of 0 marks that nothing has been saved yet. Set writes straight into Values, so
        // the resized arrays accept entries whatever their count.
        this.bestAssignments.SetCount(0);
        this.bestLoads.Resize(this.indexSet.GetSlotCount());
        this.bestLoads.SetCount(0);
        // Later heuristics replace the saved result only when strictly better, so a tie keeps the
        // earlier one.
        this.TryHeuristic(new BoundaryAdjuster());
        this.TryHeuristic(new ValueHeuristic());
        this.TryHeuristic(new WeightHeuristic());
        this.TryHeuristic(new ReassignmentStep());
        // Writes the best saved result back, so indexSet holds it when Solve returns.
        this.RestoreBest();
    }
}
