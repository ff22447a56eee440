/// <summary>
/// Picks, among parts not placed and with no used count, the one that fits the free area PositionX
/// by PositionY under the kerf rule with the greatest height in its chosen orientation. The rotated
/// orientation is tried only when the part does not fit upright. On equal heights the earlier index
/// stays selected.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public sealed class BestFitSheetSelector : SheetSelectorBase
{
	protected override bool Select()
	{
		int bestHeight = 0;
		for (int i = 0; i < this.Parts.Length; i++)
		{
			NestPart part = this.Parts[i];
			if (this.IsUsable(i))
			{
				if (part.Width <= this.PositionX && part.Height <= this.PositionY)
				{
					if (this.FitsWithKerf(part.Width, part.Height) && bestHeight < part.Height)
					{
						this.SelectedIndex = i;
						this.Rotated = false;
						bestHeight = part.Height;
					}
				}
				else if (part.CanRotate() && part.Height <= this.PositionX && part.Width <= this.PositionY && this.FitsWithKerf(part.Height, part.Width) && bestHeight < part.Width)
				{
					this.SelectedIndex = i;
					this.Rotated = true;
					bestHeight = part.Width;
				}
			}
		}
		// If nothing fits, bestHeight stays 0 and SelectedIndex is left unchanged.
		return bestHeight > 0;
	}
}
