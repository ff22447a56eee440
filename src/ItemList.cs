using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A list of items saved as one element. The reader is positional, so the element carries the
/// item count and exactly that many child elements are read back.
/// </summary>
[ComVisible(false)]
public class ItemList : XmlDocumentSerializer
{
	private List<ItemBase> items = new List<ItemBase>();

	private bool unlimited;

	private int readCount;

	public ItemList()
	{
	}

	/// <summary>
	/// Makes an empty item of the kind this list holds.
	/// </summary>
	protected virtual ItemBase CreateItem()
	{
		return new ItemBase();
	}

	protected override void ReadHeader()
	{
		readCount = ReadInt("Count");
		unlimited = ReadBool("Unlimited");
	}

	protected override void ReadBody()
	{
		items.Clear();
		for (int i = 0; i < readCount; i++)
		{
			ItemBase item = CreateItem();
			item.ReadFrom(reader, "Item");
			items.Add(item);
		}
	}

	protected override void WriteHeader()
	{
		WriteInt("Count", items.Count);
		WriteBool("Unlimited", unlimited);
	}

	protected override void WriteBody()
	{
		for (int i = 0; i < items.Count; i++)
		{
			items[i].WriteTo(writer, "Item");
		}
	}

	public ItemBase GetItem(int index)
	{
		return items[index];
	}

	public int GetCount()
	{
		return items.Count;
	}

	public void Add(ItemBase item)
	{
		items.Add(item);
	}

	/// <summary>
	/// Empties the list and clears its unlimited flag.
	/// </summary>
	public void Clear()
	{
		items.Clear();
		unlimited = false;
	}

	public bool GetUnlimited()
	{
		return unlimited;
	}

	public void SetUnlimited(bool value)
	{
		unlimited = value;
	}
}
