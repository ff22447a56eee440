/*
 * Models an axis-aligned rectangle with a position, a size, cached area and perimeter, and an
 * integer copy of its bounds for scaled overlap tests. Width and height go through setters that
 * refresh the cache. Clone relies on the virtual CreateInstance so that subclasses copy into their
 * own type.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class Piece
{
	private bool selected;

	private double left;

	private double top;

	private int id;

	private double area;

	private double perimeter;

	private bool excluded;

	private object tag;

	/// <summary>
	/// Incremented by every constructor call, so ids start at 1 and rise in creation order.
	/// </summary>
	protected static int InstanceCount;

	protected double Width;

	protected double Height;

	/// <summary>
	/// After UpdateBounds, X2 and Y2 hold the scaled width and height rather than the right and
	/// bottom edges.
	/// </summary>
	protected IntRect Bounds = new IntRect(0, 0, 0, 0);

	protected bool CanRotate = true;

	protected bool IsValid = true;

	public Piece(double x, double y, double width, double height)
	{
		left = x;
		top = y;
		Width = width;
		Height = height;
		Piece.InstanceCount++;
		id = Piece.InstanceCount;
		RecalculateMetrics();
	}

	public Piece(double x, double y) : this(x, y, 0.0, 0.0)
	{
	}

	public Piece() : this(0.0, 0.0, 0.0, 0.0)
	{
	}

	/// <summary>
	/// Scales each side by 10^digits and rounds it, e.g. height 1.2345 with 2 digits gives 123.
	/// </summary>
	public void RoundDimensions(int digits, ref int roundedHeight, ref int roundedWidth)
	{
		double factor = Math.Pow(10.0, digits);
		roundedHeight = (int)Math.Round(GetHeight() * factor);
		roundedWidth = (int)Math.Round(GetWidth() * factor);
	}

	/// <summary>
	/// Copies position, size and tag; id, selection, exclusion and CanRotate keep this object's
	/// values.
	/// </summary>
	public virtual void CopyFrom(Piece source)
	{
		left = source.left;
		top = source.top;
		Width = source.Width;
		Height = source.Height;
		tag = source.GetTag();
		RecalculateMetrics();
	}

	public virtual Piece CreateInstance()
	{
		return new Piece();
	}

	public Piece Clone()
	{
		Piece copy = CreateInstance();
		copy.CopyFrom(this);
		return copy;
	}

	/// <summary>
	/// For example, x 1.5, width 2 and scale 10 give X1 15 and X2 20.
	/// </summary>
	public virtual void UpdateBounds(double scale)
	{
		Bounds.X1 = (int)Math.Round(GetX() * scale);
		Bounds.Y1 = (int)Math.Round(GetY() * scale);
		Bounds.X2 = (int)Math.Round(GetWidth() * scale);
		Bounds.Y2 = (int)Math.Round(GetHeight() * scale);
		IsValid = true;
	}

	/// <summary>
	/// Uses strict comparisons, so rectangles that only touch along an edge are marked invalid.
	/// </summary>
	public virtual void CheckIntersection(int x, int y, int width, int height)
	{
		int right = Bounds.X1 + Bounds.X2;
		int bottom = Bounds.Y1 + Bounds.Y2;
		IsValid = Bounds.X1 < x + width && right > x && Bounds.Y1 < y + height && bottom > y;
	}

	public virtual void RecalculateMetrics()
	{
		area = Width * Height;
		perimeter = (Width + Height) * 2.0;
	}

	/// <summary>
	/// Edges count as inside, unlike the strict test in CheckIntersection.
	/// </summary>
	public virtual bool ContainsPoint(double x, double y)
	{
		return x >= GetX() && x <= GetX() + Width && y >= GetY() && y <= GetY() + Height;
	}

	public virtual void SwapDimensions()
	{
		double height = GetHeight();
		SetHeight(GetWidth());
		SetWidth(height);
	}

	public bool GetSelected()
	{
		return selected;
	}

	public void SetSelected(bool value)
	{
		selected = value;
	}

	public double GetX()
	{
		return left;
	}

	public void SetX(double value)
	{
		left = value;
	}

	public double GetY()
	{
		return top;
	}

	public void SetY(double value)
	{
		top = value;
	}

	public int GetId()
	{
		return id;
	}

	public void SetId(int value)
	{
		id = value;
	}

	public double GetHeight()
	{
		return Height;
	}

	public void SetHeight(double value)
	{
		Height = value;
		RecalculateMetrics();
	}

	public double GetWidth()
	{
		return Width;
	}

	public void SetWidth(double value)
	{
		Width = value;
		RecalculateMetrics();
	}

	public double GetRight()
	{
		return left + Width;
	}

	protected virtual double ComputeBottom()
	{
		return top + Height;
	}

	public double GetBottom()
	{
		return ComputeBottom();
	}

	public double GetArea()
	{
		return area;
	}

	public double GetPerimeter()
	{
		return perimeter;
	}

	public IntRect GetBounds()
	{
		return Bounds;
	}

	public bool GetCanRotate()
	{
		return CanRotate;
	}

	public void SetCanRotate(bool value)
	{
		CanRotate = value;
	}

	/// <summary>
	/// False after a failed CheckIntersection or while the piece is excluded.
	/// </summary>
	public bool IsPlaceable()
	{
		return IsValid & (!GetIsExcluded());
	}

	public bool GetIsExcluded()
	{
		return excluded;
	}

	public void SetIsExcluded(bool value)
	{
		excluded = value;
	}

	public object GetTag()
	{
		return tag;
	}

	public void SetTag(object value)
	{
		tag = value;
	}
}
