using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Adds the layouts of a group of sheets to a list: one (first sheet, sheet count) entry for each
/// run of consecutive sheets laid out alike.
/// </summary>
[ComVisible(false)]
public sealed class PlacementJob : CostModel
{
	private List<Coordinate> layouts;

	public PlacementJob()
	{
	}

	public List<Coordinate> GetLayouts()
	{
		return this.layouts;
	}

	public void SetLayouts(List<Coordinate> value)
	{
		this.layouts = value;
	}

	/// <summary>
	/// The group's first sheet is stock start, the next one start + 1, and so on.
	/// </summary>
	public void Execute(int start)
	{
		string previous = null;
		int runStart = start;
		for (int i = 0; i < this.Segments.Count(); i++)
		{
			StringBuilder key = new StringBuilder();
			this.AppendChain(this.Segments.GetItem(i), key);
			string text = key.ToString();
			if (previous != null && text != previous)
			{
				this.layouts.Add(new Coordinate(runStart, start + i - runStart));
				runStart = start + i;
			}
			previous = text;
		}
		if (previous != null)
		{
			this.layouts.Add(new Coordinate(runStart, start + this.Segments.Count() - runStart));
		}
	}

	/// <summary>
	/// A text that is equal for two sheets exactly when their strips and trees hold the same sizes
	/// in the same places.
	/// </summary>
	private void AppendChain(ChainNode chain, StringBuilder key)
	{
		for (; chain != null; chain = chain.Next)
		{
			key.Append(chain.IsVertical ? 'V' : 'H');
			this.AppendTree(chain.Tree, key);
			if (chain.Branch != null)
			{
				key.Append('{');
				this.AppendChain(chain.Branch, key);
				key.Append('}');
			}
		}
	}

	private void AppendTree(TreeNode node, StringBuilder key)
	{
		for (; node != null; node = node.GetChild())
		{
			key.Append(node.CheckFlag() ? 'f' : 'p');
			key.Append(this.GetWidth(node));
			key.Append('x');
			key.Append(this.GetHeight(node));
			if (node.GetSibling() != null)
			{
				key.Append('[');
				this.AppendTree(node.GetSibling(), key);
				key.Append(']');
			}
			key.Append(';');
		}
	}
}
