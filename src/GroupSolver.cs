/*
 * Packs bins one at a time: each pass collects the scores and positions of every remaining item,
 * has a knapsack solver from SolverFactory choose a subset within capacity, opens a bin with
 * TakeFirst and assigns the chosen items, repeating while any item is active.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class GroupSolver : BinPackingSolverBase
{
    private IntList weights = new IntList();

    private IntList indexes = new IntList();

    private void CollectRemaining()
    {
        this.weights.SetCount(0);
        this.indexes.SetCount(0);
        int index = this.indexSet.GetFirstIndex();
        while (index != -1)
        {
            this.weights.Add(this.indexSet.GetScores().Get(index));
            this.indexes.Add(index);
            index = this.indexSet.GetNext(index);
        }
    }

    private void PackNext()
    {
        this.CollectRemaining();
        KnapsackSolverBase solver = SolverFactory.CreateSolver(this.weights, this.indexSet.GetCapacity());
        solver.Run();
        int bin = this.indexSet.TakeFirst();
        for (int i = 0; i < solver.GetItemCount(); i++)
        {
            if (solver.IsSelected(i))
            {
                // Solver positions follow CollectRemaining's order, so indexes maps each back to
                // its entry.
                this.indexSet.Assign(this.indexes.Get(i), bin);
            }
        }
    }

    protected override void Solve()
    {
        this.exactMode = false;
        this.weights.Resize(this.indexSet.GetSlotCount());
        this.indexes.Resize(this.indexSet.GetSlotCount());
        while (this.indexSet.GetActiveCount() > 0)
        {
            this.PackNext();
        }
    }
}
