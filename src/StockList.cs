using System.Runtime.InteropServices;

/// <summary>
/// The stock sheets of a task; its items are PriorityItem.
/// </summary>
[ComVisible(false)]
public sealed class StockList : ItemList
{
	public StockList()
	{
	}

	protected override ItemBase CreateItem()
	{
		return new PriorityItem();
	}
}
