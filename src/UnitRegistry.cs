/*
 * Provides one shared registry of unit categories and converts values between units of a category.
 * The constructor fills five categories, each stored at index code / 4096, so length, area,
 * volume, mass and temperature occupy indices 1 to 5 and index 0 stays null. Conversions find the
 * category from a code, then the unit from its slot, and pass the value through the source unit's
 * Scale and the target unit's Unscale.
 */
using System.Collections.Generic;

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class UnitRegistry
{
	/// <summary>
	/// The holder's static constructor creates the instance; the runtime runs it once, on first
	/// access through Instance, so every caller shares one registry.
	/// </summary>
	private sealed class InstanceHolder
	{
		internal static readonly UnitRegistry instance;

		static InstanceHolder()
		{
			UnitRegistry.InstanceHolder.instance = new UnitRegistry();
		}
	}

	/// <summary>
	/// Indexed by code / 4096; entries without a category are null.
	/// </summary>
	private List<UnitCategory> categories;

	private UnitRegistry()
	{
		this.categories = new List<UnitCategory>();
		this.Initialize();
	}

	private void EnsureSize(int size)
	{
		for (int i = this.categories.Count; i < size; i++)
		{
			this.categories.Add(null);
		}
	}

	public static UnitRegistry Instance()
	{
		return UnitRegistry.InstanceHolder.instance;
	}

	/// <summary>
	/// Integer division maps each block of 4096 codes to one category. Example: 8199 / 4096 = 2,
	/// the area category, and 8199 - 8192 = 7 is its slot there.
	/// </summary>
	private int GetCategoryIndex(ushort code)
	{
		return code / 4096;
	}

	/// <summary>
	/// Each factor states a unit in terms of the category's factor-1.0 unit, here meters, so
	/// centimeters carry 0.01. Calls are not in code order, which is harmless because AddUnit
	/// places each unit by its slot.
	/// </summary>
	private void AddLengthUnits(UnitCategory category)
	{
		// The category is registered before its units are added; the registry holds the same
		// object, so units added afterwards are visible through it.
		this.AddCategory(category);
		category.AddUnit(4096, "m", "Meters", 1.0);
		category.AddUnit(4097, "cm", "Centimeters", 0.01);
		category.AddUnit(4098, "km", "Kilometers", 1000.0);
		category.AddUnit(4099, "in", "Inches", 0.0254);
		category.AddUnit(4100, "ft", "Feet", 0.30479999999999996);
		category.AddUnit(4102, "yd", "Yards", 0.9143999999999999);
		category.AddUnit(4101, "mi", "Miles", 1609.3439999999998);
		category.AddUnit(4103, "mm", "Millimeters", 0.001);
		category.AddUnit(4104, "dm", "Decimeters", 0.1);
		category.AddUnit(4105, "dam", "Decameters", 10.0);
		category.AddUnit(4106, "hm", "Hectometers", 100.0);
		category.AddUnit(4107, "Mm", "Megameters", 1000000.0);
		category.AddUnit(4112, "Gm", "Gigameters", 1000000000.0);
		category.AddUnit(4113, "nmi", "Nautical Miles", 1852.0);
		category.AddUnit(4108, "µµ", "Micromicrons", 1E-12);
		category.AddUnit(4109, "Å", "Angstroms", 1E-10);
		category.AddUnit(4110, "mµ", "Millimicrons", 1E-09);
		category.AddUnit(4111, "µ", "Microns", 1E-06);
		category.AddUnit(4114, "AU", "Astronomical Units", 149598000000.0);
		category.AddUnit(4115, "ly", "Light Years", 9.460528404879358E+15);
		category.AddUnit(4116, "pc", "Parsecs", 30856802484953068.0);
		category.AddUnit(4117, "cubit", "Cubits", 0.4572);
		category.AddUnit(4118, "fath", "Fathoms", 1.8287999999999998);
		category.AddUnit(4119, "fur", "Furlongs", 201.16799999999998);
		category.AddUnit(4120, "hand", "Hands", 0.1016);
		category.AddUnit(4121, "pace", "Paces", 0.762);
		category.AddUnit(4122, "rod", "Rods", 5.0291999999999994);
		category.AddUnit(4123, "chain", "Chains", 20.116799999999998);
		category.AddUnit(4124, "link", "Links", 0.20116799999999999);
		// The symbol "pc" is also used by parsecs at 4116; lookups here go by code, so the repeat
		// does not clash in this registry.
		category.AddUnit(4125, "pc", "Picas", 0.0042175176);
		category.AddUnit(4126, "pt", "Points", 0.0003514598);
	}

	/// <summary>
	/// Area factors are the squares of the length ones, for example 0.0001 for square centimeters.
	/// </summary>
	private void AddAreaUnits(UnitCategory category)
	{
		this.AddCategory(category);
		category.AddUnit(8192, "m²", "Square Meters", 1.0);
		category.AddUnit(8193, "cm²", "Square Centimeters", 0.0001);
		category.AddUnit(8195, "in²", "Square Inches", 0.00064516);
		category.AddUnit(8196, "ft²", "Square Feet", 0.09290303999999998);
		category.AddUnit(8198, "yd²", "Square Yards", 0.8361273599999998);
		category.AddUnit(8199, "mm²", "Square Millimeters", 1E-06);
		category.AddUnit(8194, "km²", "Square Kilometers", 1000000.0);
		category.AddUnit(8200, "dm²", "Square Decimeters", 0.01);
		category.AddUnit(8201, "dam²", "Square Decameters", 100.0);
		category.AddUnit(8202, "hm²", "Square Hectometers", 10000.0);
		category.AddUnit(8197, "mi²", "Square Miles", 2.5899881103359996E+06);
		category.AddUnit(8203, "acre", "Acres", 4046.856422399999);
		category.AddUnit(8204, "ca", "Centares", 1.0);
		category.AddUnit(8205, "a", "Ares", 100.0);
		category.AddUnit(8206, "ha", "Hectares", 10000.0);
		category.AddUnit(8207, "rod", "Square Rods", 25.292852639999996);
	}

	/// <summary>
	/// Liter units share the cubic scale: liters carry 0.001 like cubic decimeters, and kiloliters
	/// 1.0 like cubic meters.
	/// </summary>
	private void AddVolumeUnits(UnitCategory category)
	{
		this.AddCategory(category);
		category.AddUnit(12288, "m³", "Cubic Meters", 1.0);
		category.AddUnit(12289, "cm³", "Cubic Centimeters", 1E-06);
		category.AddUnit(12292, "in³", "Cubic Inches", 1.6387064E-05);
		category.AddUnit(12293, "ft³", "Cubic Feet", 0.02831684659199999);
		category.AddUnit(12296, "mm³", "Cubic Millimeters", 1E-09);
		category.AddUnit(12297, "dm³", "Cubic Decimeters", 0.001);
		category.AddUnit(12298, "dam³", "Cubic Decameters", 1000.0);
		category.AddUnit(12299, "hm³", "Cubic Hectometers", 1000000.0);
		category.AddUnit(12290, "km³", "Cubic Kilometers", 1000000000.0);
		category.AddUnit(12294, "yd³", "Cubic Yards", 0.7645548579839997);
		category.AddUnit(12295, "mi³", "Cubic Miles", 4.1681818254405785E+09);
		category.AddUnit(12300, "ml", "MilliLiters", 1E-06);
		category.AddUnit(12301, "cl", "CentiLiters", 1E-05);
		category.AddUnit(12302, "dl", "DeciLiters", 0.0001);
		category.AddUnit(12291, "l", "Liters", 0.001);
		category.AddUnit(12303, "dal", "DecaLiters", 0.01);
		category.AddUnit(12304, "hl", "HectoLiters", 0.1);
		category.AddUnit(12305, "kl", "KiloLiters", 1.0);
		category.AddUnit(12306, "ac ft", "Acre Feet", 1233.4818375475195);
		category.AddUnit(12307, "ac in", "Acre Inches", 102.79015312895997);
		category.AddUnit(12308, "cd", "Cords", 3.6245563637759988);
		category.AddUnit(12309, "cd ft", "Cord Feet", 0.45306954547199985);
		category.AddUnit(12310, "dst", "Decisteres", 0.1);
		category.AddUnit(12311, "st", "Steres", 1.0);
		category.AddUnit(12312, "dast", "Decasteres", 10.0);
		category.AddUnit(12313, "fl gal", "Fluid Gallons", 0.0037854117839999997);
		category.AddUnit(12314, "fl qt", "Fluid Quarts", 0.0009463529459999999);
		category.AddUnit(12315, "fl pt", "Fluid Pints", 0.00047317647299999996);
		category.AddUnit(12316, "c", "Fluid Cups", 0.00023658823649999998);
		category.AddUnit(12317, "gi", "Fluid Gills", 0.00011829411824999999);
		category.AddUnit(12318, "oz", "Fluid Ounces", 2.9573529562499998E-05);
		category.AddUnit(12319, "tbsp", "Fluid Tablespoons", 1.4786764781249999E-05);
		category.AddUnit(12320, "tsp", "Fluid Teaspoons", 4.92892159375E-06);
		category.AddUnit(12321, "gal", "Dry Gallons", 0.00440488377086);
		category.AddUnit(12322, "qt", "Dry Quarts", 0.001101220942715);
		category.AddUnit(12323, "pt", "Dry Pints", 0.0005506104713575);
		category.AddUnit(12324, "pk", "Dry Pecks", 0.00880976754172);
		category.AddUnit(12325, "bk", "Dry Buckets", 0.01761953508344);
		category.AddUnit(12326, "bu", "Dry Bushels", 0.03523907016688);
		category.AddUnit(12327, "UK gal", "UK Gallons", 0.00454609);
		category.AddUnit(12328, "ptl", "UK Pottles", 0.002273045);
		category.AddUnit(12329, "UK qt", "UK Quarts", 0.0011365225);
		category.AddUnit(12330, "UK pt", "UK Pints", 0.00056826125);
		category.AddUnit(12331, "UK gi", "UK Gills", 0.0001420653125);
		category.AddUnit(12332, "UK oz", "UK Ounces", 2.84130625E-05);
		category.AddUnit(12333, "UK pk", "UK Pecks", 0.00909218);
		category.AddUnit(12334, "UK bk", "UK Buckets", 0.01818436);
		category.AddUnit(12335, "UK bu", "UK Bushels", 0.03636872);
	}

	/// <summary>
	/// Grams are the factor-1.0 unit, so kilograms carry 1000.
	/// </summary>
	private void AddMassUnits(UnitCategory category)
	{
		this.AddCategory(category);
		category.AddUnit(16384, "g", "Grams", 1.0);
		category.AddUnit(16385, "ng", "Nanograms", 1E-09);
		category.AddUnit(16386, "зg", "Micrograms", 1E-06);
		category.AddUnit(16387, "mg", "Milligrams", 0.001);
		category.AddUnit(16388, "cg", "Centigrams", 0.01);
		category.AddUnit(16389, "dg", "Decigrams", 0.1);
		category.AddUnit(16390, "dag", "Decagrams", 10.0);
		category.AddUnit(16391, "hg", "Hectograms", 100.0);
		category.AddUnit(16392, "kg", "Kilograms", 1000.0);
		category.AddUnit(16393, "t", "Metric Tons", 1000000.0);
		category.AddUnit(16394, "dr", "Drams", 1.7718451953125);
		category.AddUnit(16395, "gr", "Grains", 0.06479891);
		category.AddUnit(16396, "UK tn", "Long Tons", 1016046.9088000001);
		category.AddUnit(16397, "US tn", "Tons", 907184.74);
		category.AddUnit(16398, "oz", "Ounces", 28.349523125);
		category.AddUnit(16399, "lb", "Pounds", 453.59237);
	}

	/// <summary>
	/// Only Celsius uses a plain factor; the other temperature units are stored as converter
	/// objects through AddConverter, so their Scale and Unscale come from those classes.
	/// </summary>
	private void AddTemperatureUnits(UnitCategory category)
	{
		this.AddCategory(category);
		category.AddUnit(20480, "°C", "Celsius", 1.0);
		category.AddConverter(20481, new FahrenheitConverter());
		category.AddConverter(20482, new KelvinConverter());
		category.AddConverter(20483, new RankineConverter());
		category.AddConverter(20484, new ReaumurConverter());
	}

	/// <summary>
	/// Each base code is a multiple of 4096, so each category's slots start at 0 and its list index
	/// matches its block of codes.
	/// </summary>
	private void Initialize()
	{
		this.AddLengthUnits(new UnitCategory(4096));
		this.AddAreaUnits(new UnitCategory(8192));
		this.AddVolumeUnits(new UnitCategory(12288));
		this.AddMassUnits(new UnitCategory(16384));
		this.AddTemperatureUnits(new UnitCategory(20480));
	}

	/// <summary>
	/// Both codes are resolved in the category of toCode, so they must share a category; a code
	/// from another category lands on an unrelated or out-of-range slot. For codes of one category
	/// this equals FromBaseUnit(ToBaseUnit(value, fromCode), toCode). A code with no unit
	/// registered yields null and a NullReferenceException.
	/// </summary>
	public double Convert(double value, ushort fromCode, ushort toCode)
	{
		this.GetCategoryIndex(fromCode);
		int i = this.GetCategoryIndex(toCode);
		UnitCategory category = this.categories[i];
		NamedUnit source = category.GetUnit(fromCode);
		NamedUnit target = category.GetUnit(toCode);
		return target.Unscale(source.Scale(value));
	}

	/// <summary>
	/// Codes below 4096 map to the empty index 0 and fail with a NullReferenceException; codes past
	/// the last category make the list indexer throw.
	/// </summary>
	public double ToBaseUnit(double value, ushort code)
	{
		int i = this.GetCategoryIndex(code);
		UnitCategory category = this.categories[i];
		NamedUnit unit = category.GetUnit(code);
		return unit.Scale(value);
	}

	/// <summary>
	/// Applies the unit's Unscale, the second half of Convert.
	/// </summary>
	public double FromBaseUnit(double value, ushort code)
	{
		int i = this.GetCategoryIndex(code);
		UnitCategory category = this.categories[i];
		NamedUnit unit = category.GetUnit(code);
		return unit.Unscale(value);
	}

	/// <summary>
	/// Callers can add or replace a category: one already at the same index is overwritten, and the
	/// list is padded with nulls up to it.
	/// </summary>
	public void AddCategory(UnitCategory category)
	{
		int index = this.GetCategoryIndex(category.GetBaseCode());
		if (this.categories.Count <= index)
		{
			this.EnsureSize(index + 1);
		}
		this.categories[index] = category;
	}

	/// <summary>
	/// Returns null for an empty index below the list's count and throws beyond it.
	/// </summary>
	public UnitCategory GetCategory(ushort code)
	{
		int i = this.GetCategoryIndex(code);
		return this.categories[i];
	}
}
