/*
 * Converts values by one constant factor: Scale multiplies and Unscale divides, so factor 1000
 * maps 2 to 2000 and back.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Unit converted by a constant factor
/// </summary>
[ComVisible(false)]
public sealed class ScaleUnit : NamedUnit
{
    private double factor;

    public ScaleUnit(string name, string abbreviation, double factor) : base(name, abbreviation)
    {
        this.factor = factor;
    }

    public override double Scale(double value)
    {
        return value * this.factor;
    }

    public override double Unscale(double value)
    {
        return value / this.factor;
    }
}
