/*
 * Stores one category's units in a list indexed by code minus the base code, padding gaps with
 * null; AddUnit wraps a factor in a ScaleUnit, AddConverter stores any unit object.
 */
using System.Collections.Generic;

[System.Reflection.DefaultMember("Item")]
[System.Runtime.InteropServices.ComVisible(false)]
public sealed class UnitCategory
{
	private ushort baseCode;

	private List<NamedUnit> units;

	public UnitCategory(ushort code)
	{
		this.units = new List<NamedUnit>();
		this.baseCode = code;
	}

	/// <summary>
	/// Example: base 4096 and code 4103 give slot 7. A code below the base gives a negative slot,
	/// which makes the list indexer throw; an unfilled slot returns null.
	/// </summary>
	private int GetSlot(ushort code)
	{
		return code - this.GetBaseCode();
	}

	private void EnsureSize(int size)
	{
		for (int i = this.units.Count; i < size; i++)
		{
			this.units.Add(null);
		}
	}

	public void AddUnit(ushort code, string symbol, string name, double factor)
	{
		int i = this.GetSlot(code);
		if (this.units.Count <= i)
		{
			this.EnsureSize(i + 1);
		}
		this.units[i] = new ScaleUnit(symbol, name, factor);
	}

	public void AddConverter(ushort code, NamedUnit unit)
	{
		int i = this.GetSlot(code);
		if (this.units.Count <= i)
		{
			this.EnsureSize(i + 1);
		}
		this.units[i] = unit;
	}

	public ushort GetBaseCode()
	{
		return this.baseCode;
	}

	public NamedUnit GetUnit(ushort code)
	{
		int i = this.GetSlot(code);
		return this.units[i];
	}

	public int UnitCount()
	{
		return this.units.Count;
	}

	public NamedUnit GetUnitByIndex(int index)
	{
		return this.units[index];
	}
}
