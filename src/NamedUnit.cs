using System.Runtime.InteropServices;

/// <summary>
/// A unit of one category, converted to and from that category's base unit.
/// </summary>
[ComVisible(false)]
public abstract class NamedUnit
{
    private string symbol;

    private string name;

    protected NamedUnit(string symbol, string name)
    {
        this.symbol = symbol;
        this.name = name;
    }

    /// <summary>
    /// From this unit to the category's base unit.
    /// </summary>
    public abstract double Scale(double value);

    /// <summary>
    /// From the category's base unit to this unit.
    /// </summary>
    public abstract double Unscale(double value);
}
