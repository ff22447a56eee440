using System.Runtime.InteropServices;

/// <summary>
/// Kelvin temperatures, converted to and from Celsius, the temperature base unit.
/// </summary>
[ComVisible(false)]
public sealed class KelvinConverter : NamedUnit
{
    public KelvinConverter() : base("K", "Kelvin")
    {
    }

    public override double Scale(double value)
    {
        return value - 273.15;
    }

    public override double Unscale(double value)
    {
        return value + 273.15;
    }
}
