using System.Runtime.InteropServices;

/// <summary>
/// Fahrenheit degrees, converted to and from Celsius, the temperature base unit.
/// </summary>
[ComVisible(false)]
public sealed class FahrenheitConverter : NamedUnit
{
    public FahrenheitConverter() : base("°F", "Fahrenheit")
    {
    }

    public override double Scale(double value)
    {
        return (value - 32.0) * 5.0 / 9.0;
    }

    public override double Unscale(double value)
    {
        return value * 9.0 / 5.0 + 32.0;
    }
}
