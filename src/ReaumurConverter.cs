using System.Runtime.InteropServices;

/// <summary>
/// Réaumur degrees, converted to and from Celsius, the temperature base unit.
/// </summary>
[ComVisible(false)]
public sealed class ReaumurConverter : NamedUnit
{
    public ReaumurConverter() : base("°Ré", "Réaumur")
    {
    }

    public override double Scale(double value)
    {
        return value * 5.0 / 4.0;
    }

    public override double Unscale(double value)
    {
        return value * 4.0 / 5.0;
    }
}
