/*
 * Holds one task entry's name, width, height, quantity, active flag and fixed-orientation flag.
 * The serializer's ReadHeader and WriteHeader hooks pass to LoadFields and SaveFields, which store
 * each value as an attribute of the item's element. CopyFrom copies all six values from another
 * item through its getters.
 */
using System.Runtime.InteropServices;

/// <summary>
/// One part or stock entry of a task: name, size, quantity, active and fixed-orientation flags,
/// stored as attributes of its element.
/// </summary>
[ComVisible(false)]
public class ItemBase : XmlDocumentSerializer
{
	private double width;

	private double height;

	private string name = string.Empty;

	private int quantity;

	private bool active;

	private bool fixedOrientation;

	public ItemBase()
	{
	}

	protected override void ReadHeader()
	{
		LoadFields();
	}

	protected override void WriteHeader()
	{
		SaveFields();
	}

	/// <summary>
	/// Attribute names here must match those SaveFields writes, or a saved item does not load back.
	/// </summary>
	protected virtual void LoadFields()
	{
		name = GetAttributeValue("Name");
		width = ReadDouble("Width");
		height = ReadDouble("Height");
		quantity = ReadInt("Quantity");
		active = ReadBool("Active");
		fixedOrientation = ReadBool("Fixed");
	}

	protected virtual void SaveFields()
	{
		WriteAttribute("Name", name);
		WriteDouble("Width", width);
		WriteDouble("Height", height);
		WriteInt("Quantity", quantity);
		WriteBool("Active", active);
		WriteBool("Fixed", fixedOrientation);
	}

	/// <summary>
	/// Only these six values are copied; a subclass must override this to copy any fields it adds.
	/// </summary>
	public virtual void CopyFrom(ItemBase source)
	{
		width = source.GetWidth();
		height = source.GetHeight();
		name = source.GetName();
		quantity = source.GetQuantity();
		active = source.GetActive();
		fixedOrientation = source.GetFixedOrientation();
	}

	public double GetWidth()
	{
		return width;
	}

	public void SetWidth(double value)
	{
		width = value;
	}

	public double GetHeight()
	{
		return height;
	}

	public void SetHeight(double value)
	{
		height = value;
	}

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public int GetQuantity()
	{
		return quantity;
	}

	public void SetQuantity(int value)
	{
		quantity = value;
	}

	public bool GetActive()
	{
		return active;
	}

	public void SetActive(bool value)
	{
		active = value;
	}

	public bool GetFixedOrientation()
	{
		return fixedOrientation;
	}

	public void SetFixedOrientation(bool value)
	{
		fixedOrientation = value;
	}
}
