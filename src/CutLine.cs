using System.Runtime.InteropServices;

/// <summary>
/// One part or remnant rectangle with its name, rotation, sheet and placement.
/// </summary>
[ComVisible(false)]
public sealed class CutLine : Piece
{
	private string name = string.Empty;

	private bool rotated;

	private int sheetIndex;

	private bool fixedOrientation;

	private string region = string.Empty;

	private bool placed;

	private bool isWaste;

	public CutLine(double width, double height) : base(0.0, 0.0, width, height)
	{
	}

	public override Piece CreateInstance()
	{
		return new CutLine(0.0, 0.0);
	}

	public override void CopyFrom(Piece source)
	{
		base.CopyFrom(source);
		SetCanRotate(source.GetCanRotate());
		CutLine line = (CutLine)source;
		name = line.name;
		rotated = line.rotated;
		sheetIndex = line.sheetIndex;
		fixedOrientation = line.fixedOrientation;
		region = line.region;
		placed = line.placed;
		isWaste = line.isWaste;
	}

	/// <summary>
	/// Swaps width and height and flips the rotated flag.
	/// </summary>
	public void Rotate()
	{
		SwapDimensions();
		rotated = !rotated;
	}

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public bool IsRotated()
	{
		return rotated;
	}

	public int GetSheetIndex()
	{
		return sheetIndex;
	}

	public void SetSheetIndex(int value)
	{
		sheetIndex = value;
	}

	public bool IsRotatable()
	{
		return !fixedOrientation;
	}

	public void SetFixedOrientation(bool value)
	{
		fixedOrientation = value;
	}

	/// <summary>
	/// The placement key "x_y_w_h" that groups equal sheets into one layout.
	/// </summary>
	public string GetRegion()
	{
		return region;
	}

	public void SetRegion(string value)
	{
		region = value;
	}

	public bool IsPlaced()
	{
		return placed;
	}

	public void SetPlaced(bool value)
	{
		placed = value;
	}

	public void SetIsWaste(bool value)
	{
		isWaste = value;
	}
}
