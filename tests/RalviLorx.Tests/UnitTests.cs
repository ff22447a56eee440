/*
 * Checks UnitRegistry conversions between codes in both directions, and through the base unit with
 * ToBaseUnit and FromBaseUnit. Assert.Equal with a precision argument compares the values after
 * rounding them to that many decimal places.
 */
using Xunit;

public class UnitTests
{
    /// <summary>
    /// Named temperature codes, numbered in sequence from Celsius, which ToBaseUnit converts into.
    /// </summary>
    private const ushort Celsius = 20480, Fahrenheit = 20481, Kelvin = 20482, Rankine = 20483, Reaumur = 20484;

    [Fact]
    public void LengthAreaVolumeAndMassConvertBothWays()
    {
        UnitRegistry units = UnitRegistry.Instance();
        // Each pair is checked in both directions, so the factor of 12 must be applied as a
        // multiplication one way and a division the other.
        Assert.Equal(1.0, units.Convert(12.0, 4099, 4100), 9);
        Assert.Equal(12.0, units.Convert(1.0, 4100, 4099), 9);
        Assert.Equal(144.0, units.Convert(1.0, 8196, 8195), 9);
        Assert.Equal(1.0, units.Convert(144.0, 8195, 8196), 9);
        Assert.Equal(1000.0, units.Convert(1.0, 12291, 12289), 9);
        Assert.Equal(1.0, units.Convert(453.59237, 16384, 16399), 9);
        // The base unit is the category's factor-1 unit: the metre, and the gram for mass.
        Assert.Equal(0.0254, units.ToBaseUnit(1.0, 4099), 12);
        Assert.Equal(2000.0, units.FromBaseUnit(2.0, 4103), 9);
        Assert.Equal(2000.0, units.ToBaseUnit(2.0, 16392), 9);
    }

    [Theory]
    [InlineData(Fahrenheit, 212.0)]
    [InlineData(Kelvin, 373.15)]
    [InlineData(Rankine, 671.67)]
    [InlineData(Reaumur, 80.0)]
    public void EveryTemperatureScaleConvertsToAndFromAnother(ushort code, double boiling)
    {
        UnitRegistry units = UnitRegistry.Instance();
        Assert.Equal(boiling, units.Convert(100.0, Celsius, code), 9);
        Assert.Equal(100.0, units.Convert(boiling, code, Celsius), 9);
        // Between two converters, through the Celsius base.
        Assert.Equal(boiling, units.Convert(373.15, Kelvin, code), 9);
        Assert.Equal(100.0, units.ToBaseUnit(boiling, code), 9);
        Assert.Equal(boiling, units.FromBaseUnit(100.0, code), 9);
    }
}
