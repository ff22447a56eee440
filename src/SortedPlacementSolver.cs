/*
 * Solves a weighted knapsack by first comparing the value-to-weight ratios of the items. When
 * every ratio approximately equals the largest, only weights matter, and a solver from
 * SolverFactory picks weights up to capacity. Otherwise GeneralKnapsackSolver handles weights and
 * values together. Either way, selection, selectedSum and bestValue are copied back from the inner
 * solver.
 */
using System.Collections;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class SortedPlacementSolver : WeightedKnapsackSolverBase
{
    private double maxRatio;
    private int maxRatioCount;
    private bool allRatiosEqual;
    private KnapsackSolverBase knapsackSolver;
    private DoubleList ratios = new DoubleList();
    private BitArray maxRatioFlags = new BitArray(1);
    private WeightedKnapsackSolverBase generalSolver = new GeneralKnapsackSolver();

    private void ComputeRatios()
    {
        this.maxRatio = 0.0;
        this.ratios.Resize(this.GetItemCount());
        this.ratios.SetCount(0);
        for (int index = 0; index < this.GetItemCount(); ++index)
        {
            double ratio;
            // An item with zero weight gets ratio int.MaxValue, so it counts as having the best
            // ratio. For example, values 6 and 9 with weights 2 and 3 both give 3.0.
            if (this.weights.Get(index) != 0)
                ratio = this.values.Get(index) / (double) this.weights.Get(index);
            else
                ratio = int.MaxValue;
            this.ratios.Set(index, ratio);
            if (ratio > this.maxRatio)
                this.maxRatio = ratio;
        }
    }

    private void MarkMaxRatios()
    {
        this.maxRatioCount = 0;
        this.maxRatioFlags.Length = this.GetItemCount();
        for (int index = 0; index < this.GetItemCount(); ++index)
        {
            this.maxRatioFlags[index] = MathUtils.ApproximatelyEquals(this.ratios.Get(index), this.maxRatio);
            if (this.maxRatioFlags[index])
                ++this.maxRatioCount;
        }
        // This is also true when there are no items, since both counts are 0.
        this.allRatiosEqual = this.maxRatioCount == this.GetItemCount();
    }

    protected override void Solve()
    {
        this.ComputeRatios();
        this.MarkMaxRatios();
        if (this.allRatiosEqual)
        {
            this.knapsackSolver = SolverFactory.CreateSolver(this.weights, this.GetCapacity());
            this.knapsackSolver.Run();
            this.selectedSum = this.knapsackSolver.GetTotalValue();
            // The inner solver sees only weights, so bestValue is rebuilt by summing the values of
            // the items it selected.
            this.bestValue = 0;
            for (int index = 0; index < this.GetItemCount(); ++index)
            {
                this.selection[index] = this.knapsackSolver.IsSelected(index);
                if (this.selection[index])
                    this.bestValue += this.values.Get(index);
            }
            this.knapsackSolver = null;
        }
        else
        {
            this.generalSolver.SetWeights(this.weights);
            this.generalSolver.SetValues(this.values);
            this.generalSolver.SetCapacity(this.capacity);
            this.generalSolver.Run();
            this.selectedSum = this.generalSolver.GetSelectedSum();
            this.bestValue = this.generalSolver.GetBestValue();
            for (int index = 0; index < this.GetItemCount(); ++index)
                this.selection[index] = this.generalSolver.IsSelected(index);
        }
    }
}
