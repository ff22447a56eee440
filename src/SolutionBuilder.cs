using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class SolutionBuilder : SolverBase3
{
    private IntList bestAssignments = new IntList();

    private IntList bestLoads = new IntList();

    public SolutionBuilder()
    {
    }

    /// <summary>
    /// Fewer used bins wins, and an empty record always loses. On a tie, the solution whose
    /// lightest bin is lighter wins, so loads {100,30} beat {70,60}.
    /// </summary>
    private bool IsBetter()
    {
        if (this.bestLoads.GetCount() == 0 || this.bestLoads.GetCount() > this.Problem.GetUsedBinCount())
        {
            return true;
        }
        if (this.bestLoads.GetCount() < this.Problem.GetUsedBinCount())
        {
            return false;
        }
        int bestMinimum = this.Problem.GetCapacity();
        int currentMinimum = this.Problem.GetCapacity();
        for (int i = 0; i < this.Problem.GetUsedBinCount(); i++)
        {
            if (this.bestLoads.Get(i) < bestMinimum)
            {
                bestMinimum = this.bestLoads.Get(i);
            }
            if (this.Problem.GetBinLoads().Get(i) < currentMinimum)
            {
                currentMinimum = this.Problem.GetBinLoads().Get(i);
            }
        }
        return currentMinimum < bestMinimum;
    }

    private void SaveBest()
    {
        for (int i = 0; i < this.Problem.GetItemCount(); i++)
        {
            this.bestAssignments.Set(i, this.Problem.GetAssignments().Get(i));
        }
        this.bestLoads.SetCount(this.Problem.GetUsedBinCount());
        for (int j = 0; j < this.Problem.GetUsedBinCount(); j++)
        {
            this.bestLoads.Set(j, this.Problem.GetBinLoads().Get(j));
        }
    }

    /// <summary>
    /// Reset first so each heuristic starts from the same unsolved state rather than the previous
    /// heuristic's result.
    /// </summary>
    private void TryHeuristic(SolverBase3 solver)
    {
        this.Problem.Reset();
        solver.Problem = this.Problem;
        solver.Run();
        if (this.IsBetter())
        {
            this.SaveBest();
        }
    }

    private void RestoreBest()
    {
        for (int i = 0; i < this.Problem.GetItemCount(); i++)
        {
            this.Problem.GetAssignments().Set(i, this.bestAssignments.Get(i));
        }
        this.Problem.GetBinLoads().SetCount(this.bestLoads.GetCount());
        for (int j = 0; j < this.Problem.GetUsedBinCount(); j++)
        {
            this.Problem.GetBinLoads().Set(j, this.bestLoads.Get(j));
        }
    }

    /// <summary>
    /// Both buffers are sized to the item count with count 0, so the first heuristic's result is
    /// always saved.
    /// </summary>
    protected override void Solve()
    {
        this.bestAssignments.Resize(this.Problem.GetItemCount());
        this.bestAssignments.SetCount(0);
        this.bestLoads.Resize(this.Problem.GetItemCount());
        this.bestLoads.SetCount(0);
        this.TryHeuristic(new BoundaryAdjuster());
        this.TryHeuristic(new ValueHeuristic());
        this.TryHeuristic(new WeightHeuristic());
        this.TryHeuristic(new LookaheadStep());
        // The last heuristic run need not be the best, so the saved result is written back.
        this.RestoreBest();
    }
}
