using System;
using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
/// 0/1 knapsack: the set of items with the largest total value whose total weight stays within
/// capacity. A depth-first branch and bound over the items in decreasing value per weight, pruned
/// by the fractional (greedy) bound.
/// </summary>
[ComVisible(false)]
public sealed class GeneralKnapsackSolver : WeightedKnapsackSolverBase
{
    private int[] order;

    private BitArray current;

    public GeneralKnapsackSolver()
    {
    }

    protected override void Solve()
    {
        // This instance is reused for every call, so the best value starts again here.
        this.bestValue = 0;
        this.order = new int[this.itemCount];
        double[] ratios = new double[this.itemCount];
        for (int i = 0; i < this.itemCount; i++)
        {
            this.order[i] = i;
            ratios[i] = this.weights.Get(i) > 0 ? (double)this.values.Get(i) / this.weights.Get(i) : double.MaxValue;
        }
        Array.Sort(ratios, this.order);
        Array.Reverse(this.order);
        this.current = new BitArray(this.itemCount, false);
        this.Search(0, 0, 0);
        this.selectedSum = 0;
        for (int i = 0; i < this.itemCount; i++)
        {
            if (this.selection[i])
            {
                this.selectedSum += this.weights.Get(i);
            }
        }
    }

    /// <summary>
    /// The value the items from position on can add at most, when the last one may be split.
    /// </summary>
    private double Bound(int position, int room)
    {
        double bound = 0.0;
        for (; position < this.itemCount; position++)
        {
            int item = this.order[position];
            if (this.weights.Get(item) <= room)
            {
                room -= this.weights.Get(item);
                bound += this.values.Get(item);
            }
            else
            {
                return bound + (double)this.values.Get(item) * room / this.weights.Get(item);
            }
        }
        return bound;
    }

    private void Search(int position, int weight, int value)
    {
        if (value > this.bestValue)
        {
            this.bestValue = value;
            this.selection = (BitArray)this.current.Clone();
        }
        if (position == this.itemCount || value + this.Bound(position, this.capacity - weight) <= this.bestValue)
        {
            return;
        }
        int item = this.order[position];
        if (weight + this.weights.Get(item) <= this.capacity)
        {
            this.current[item] = true;
            this.Search(position + 1, weight + this.weights.Get(item), value + this.values.Get(item));
            this.current[item] = false;
        }
        this.Search(position + 1, weight, value);
    }
}
