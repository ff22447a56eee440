using System.Runtime.InteropServices;

/// <summary>
/// Carries out a plan on its sheets: each sheet's chain ends in one free strip that makes the
/// strips add up to the sheet again, or in none when they fill it.
/// </summary>
[ComVisible(false)]
public sealed class PlanExecutor : CostModel
{
	public PlanExecutor()
	{
	}

	public void Execute()
	{
		for (int i = 0; i < this.Segments.Count(); i++)
		{
			ChainNode head = this.Segments.GetItem(i);
			ChainNode last = null;
			int used = 0;
			int length = 0;
			for (ChainNode node = head; node != null; node = node.Next)
			{
				length += this.GetLength(node);
				if (!node.Tree.CheckFlag())
				{
					used = length;
					last = node;
				}
			}
			if (last == null)
			{
				continue;
			}
			last.Next = null;
			int rest = (head.IsVertical ? this.GetSheetWidth() : this.GetSheetHeight()) - used;
			if (rest > 0)
			{
				last.Next = new ChainNode();
				last.Next.IsVertical = head.IsVertical;
				if (head.IsVertical)
				{
					last.Next.Tree = new SwappableTreeNode(rest, this.GetSheetHeight());
				}
				else
				{
					last.Next.Tree = new SwappableTreeNode(this.GetSheetWidth(), rest);
				}
			}
		}
	}
}
