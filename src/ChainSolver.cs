/*
 * Estimates a cost bound by running the pair selector and the knapsack bound over a shared index
 * set in rounds, disabling the last index after each round, and then tries a reassignment step on
 * what remains. Both helpers must be assigned before Solve, which points them at this solver's
 * index set.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class ChainSolver : ChainSolverBase
{
    private int maxCost;

    private bool improved;

    public PairSelector pairSelector;

    public KnapsackLowerBound boundCalculator;

    private ReassignmentStep lookahead = new ReassignmentStep();

    /// <summary>
    /// Rolls back to the stamp taken before Advance when the reassignment step leaves more weights
    /// than before; an equal or smaller count is kept and flags an improvement.
    /// </summary>
    private void TryLookahead()
    {
        if (this.indexSet.GetActiveCount() == 0)
        {
            return;
        }
        int mark = this.indexSet.GetStamp();
        this.indexSet.Advance();
        int weightCount = this.indexSet.GetWeightCount();
        this.lookahead.indexSet = this.indexSet;
        this.lookahead.Run();
        if (weightCount < this.indexSet.GetWeightCount())
        {
            this.indexSet.RollBack(mark);
            return;
        }
        this.improved = true;
    }

    protected override void Solve()
    {
        this.pairSelector.indexSet = this.indexSet;
        this.boundCalculator.indexSet = this.indexSet;
        this.maxCost = 0;
        this.improved = false;
        int pairTotal = 0;
        while (this.indexSet.GetActiveCount() > 0)
        {
            this.pairSelector.Run();
            pairTotal += this.pairSelector.GetPairCount();
            int extra;
            if (this.indexSet.GetActiveCount() > 0)
            {
                this.boundCalculator.Run();
                extra = this.boundCalculator.GetBound() - this.indexSet.GetWeightCount();
                this.indexSet.Disable(this.indexSet.GetLastIndex());
            }
            else
            {
                extra = 0;
            }
            // A round's cost is the running pair total plus the gap between the bound and the
            // weight count, e.g. 3 pairs with bound 5 over 4 weights gives 4.
            this.maxCost = Math.Max(this.maxCost, pairTotal + extra);
        }
        this.indexSet.Invalidate();
        this.TryLookahead();
    }

    public int GetMaxCost()
    {
        return this.maxCost;
    }

    public bool HasImproved()
    {
        return this.improved;
    }
}
