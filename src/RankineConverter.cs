using System.Runtime.InteropServices;

/// <summary>
/// Rankine degrees, converted to and from Celsius, the temperature base unit.
/// </summary>
[ComVisible(false)]
public sealed class RankineConverter : NamedUnit
{
    public RankineConverter() : base("°R", "Rankine")
    {
    }

    public override double Scale(double value)
    {
        return (value - 491.67) * 5.0 / 9.0;
    }

    public override double Unscale(double value)
    {
        return (value + 273.15) * 9.0 / 5.0;
    }
}
