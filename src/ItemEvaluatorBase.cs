/*
 * Base for evaluators over a CapacityRule: the count comes from the rule, values format with
 * ToString and offsets default to 0, while subclasses supply configuration, values and combining.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public abstract class ItemEvaluatorBase
{
    protected CapacityRule rule;

    public abstract void Configure(double first, double second, double third);

    public ItemEvaluatorBase(CapacityRule rule)
    {
        this.rule = rule;
    }

    public int GetCount()
    {
        return this.rule.GetCount();
    }

    public virtual string Format(int value)
    {
        return value.ToString();
    }

    public virtual int GetOffset(int index)
    {
        return 0;
    }

    public abstract int GetValue(int index);

    public abstract void Combine(int first, int second, ref DoublePoint start, ref DoublePoint end);
}
