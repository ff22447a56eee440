/*
 * Base for knapsack solvers over weights, values and a capacity: Run resets the counters, sizes a
 * fresh selection bitset to the weight count, calls the subclass Solve and records whole seconds
 * elapsed. Results come through the accessors, and IsValid checks the selection.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

[DefaultMember("Item")]
[ComVisible(false)]
public abstract class WeightedKnapsackSolverBase
{
    public void Run()
    {
        this.elapsedSeconds = 0;
        this.selectedSum = 0;
        this.itemCount = this.weights.GetCount();
        DateTime now = DateTime.Now;
        long ticks = now.Ticks;
        this.selection = new BitArray(this.itemCount);
        this.Solve();
        ticks = DateTime.Now.Ticks - ticks;
        // Integer division truncates, so any run under one second reports 0.
        this.elapsedSeconds = (int)(ticks / TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// Valid when the selected weights sum to selectedSum and no unselected item fits the capacity
    /// left; e.g. capacity 10, selected weight 6 and an unselected 4 fails because 4 fits.
    /// </summary>
    public bool IsValid()
    {
        int sum = 0;
        for (int i = 0; i < this.itemCount; i++)
        {
            if (this.selection[i])
            {
                sum += this.weights.Get(i);
            }
        }
        if (this.GetSelectedSum() != sum)
        {
            return false;
        }
        sum = this.capacity - sum;
        for (int i = 0; i < this.itemCount; i++)
        {
            if (!this.selection[i] && this.weights.Get(i) <= sum)
            {
                return false;
            }
        }
        return true;
    }

    public IntList GetWeights()
    {
        return this.weights;
    }

    public void SetWeights(IntList weights)
    {
        this.weights = weights;
    }

    public IntList GetValues()
    {
        return this.values;
    }

    public void SetValues(IntList values)
    {
        this.values = values;
    }

    public int GetCapacity()
    {
        return this.capacity;
    }

    public void SetCapacity(int capacity)
    {
        this.capacity = capacity;
    }

    public int GetBestValue()
    {
        return this.bestValue;
    }

    public int GetSelectedSum()
    {
        return this.selectedSum;
    }

    public int GetItemCount()
    {
        return this.itemCount;
    }

    public bool IsSelected(int index)
    {
        return this.selection[index];
    }

    public int GetElapsedSeconds()
    {
        return this.elapsedSeconds;
    }

    protected abstract void Solve();

    protected IntList weights;

    protected IntList values;

    private int elapsedSeconds;

    protected int capacity;

    protected int selectedSum;

    protected int bestValue;

    protected BitArray selection;

    protected int itemCount;
}
