/// <summary>
/// Holds the free area, kerf and part data for a sheet selector; SelectSheet runs the subclass's
/// Select, and GetSelectedIndex and IsRotated report its choice.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public abstract class SheetSelectorBase
{
	public NestPart[] Parts;

	public int PositionX;

	public int PositionY;

	public int Kerf;

	public IntList Quantities;

	public IntList RemainingQuantities;

	public IntList Widths;

	public IntList Heights;

	public IntList Priorities;

	public IntList UsedCounts;

	protected int SelectedIndex;

	protected bool Rotated;

	protected abstract bool Select();

	protected SheetSelectorBase()
	{
	}

	protected bool IsUsable(int index)
	{
		if (this.Parts[index].Placed)
		{
			return false;
		}
		return this.UsedCounts.Get(index) <= 0;
	}

	/// <summary>
	/// Leftover space on each axis must be zero or at least one kerf wide. Example: kerf 3 and
	/// PositionX 100: width 100 or 97 passes, 98 fails.
	/// </summary>
	protected bool FitsWithKerf(int width, int height)
	{
		if (this.Kerf > 0)
		{
			int spareX = this.PositionX - width;
			int spareY = this.PositionY - height;
			return (spareX == 0 || spareX >= this.Kerf) && (spareY == 0 || spareY >= this.Kerf);
		}
		return true;
	}

	public bool SelectSheet()
	{
		return this.Select();
	}

	public int GetSelectedIndex()
	{
		return this.SelectedIndex;
	}

	public bool IsRotated()
	{
		return this.Rotated;
	}
}
