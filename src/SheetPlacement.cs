using System.Runtime.InteropServices;


/// <summary>
/// An item carrying a sheet number and an X/Y position, stored under "SheetNo", "X" and "Y".
/// </summary>
[ComVisible(false)]
public sealed class SheetPlacement : ItemBase
{
	private int sheetNumber;

	private double positionX;

	private double positionY;

	public SheetPlacement()
	{
	}

	protected override void LoadFields()
	{
		base.LoadFields();
		sheetNumber = method_3("SheetNo");
		positionX = method_9("X");
		positionY = method_9("Y");
	}

	protected override void SaveFields()
	{
		base.SaveFields();
		method_5("SheetNo", sheetNumber);
		method_11("X", positionX);
		method_11("Y", positionY);
	}

	/// <summary>
	/// Sheet fields are copied only when the source is also a placement; otherwise only the base
	/// fields change.
	/// </summary>
	public override void CopyFrom(ItemBase source)
	{
		base.CopyFrom(source);
		if (source is SheetPlacement)
		{
			SheetPlacement placement = (SheetPlacement)source;
			sheetNumber = placement.GetSheetNumber();
			positionX = placement.GetPositionX();
			positionY = placement.GetPositionY();
		}
	}

	public int GetSheetNumber()
	{
		return sheetNumber;
	}

	public void SetSheetNumber(int value)
	{
		sheetNumber = value;
	}

	public double GetPositionX()
	{
		return positionX;
	}

	public void SetPositionX(double value)
	{
		positionX = value;
	}

	public double GetPositionY()
	{
		return positionY;
	}

	public void SetPositionY(double value)
	{
		positionY = value;
	}
}
