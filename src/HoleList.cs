using System.Runtime.InteropServices;

/// <summary>
/// The holes on the stock sheets of a task; its items are SheetPlacement.
/// </summary>
[ComVisible(false)]
public sealed class HoleList : ItemList
{
	public HoleList()
	{
	}

	protected override ItemBase CreateItem()
	{
		return new SheetPlacement();
	}

	public SheetPlacement GetHole(int index)
	{
		return (SheetPlacement)GetItem(index);
	}
}
