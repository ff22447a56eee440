/*
 * Extends ItemBase with a sheet number and an X/Y position, persisted after the base fields under
 * "SheetNo", "X" and "Y".
 */
using System.Runtime.InteropServices;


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
		sheetNumber = ReadInt("SheetNo");
		positionX = ReadDouble("X");
		positionY = ReadDouble("Y");
	}

	protected override void SaveFields()
	{
		base.SaveFields();
		WriteInt("SheetNo", sheetNumber);
		WriteDouble("X", positionX);
		WriteDouble("Y", positionY);
	}

	/// <summary>
	/// Base fields are always copied; the sheet number and position only when source is itself a
	/// SheetPlacement, otherwise they keep their values.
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
