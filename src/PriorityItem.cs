/*
 * Adds an integer priority to ItemBase, loaded and saved under "Priority" after the base fields.
 */
using System.Runtime.InteropServices;


[ComVisible(false)]
public sealed class PriorityItem : ItemBase
{
	private int priority;

	public PriorityItem()
	{
	}

	protected override void LoadFields()
	{
		base.LoadFields();
		priority = ReadInt("Priority");
	}

	protected override void SaveFields()
	{
		base.SaveFields();
		WriteInt("Priority", priority);
	}

	public int GetPriority()
	{
		return priority;
	}

	public void SetPriority(int value)
	{
		priority = value;
	}
}
