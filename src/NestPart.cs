/*
 * Holds a rectangle to be nested: its position, size, placed flag and rotation state. Rotate swaps
 * Width and Height and toggles the rotation flag, so Reset can return a turned part to its
 * starting orientation.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class NestPart
{
    public bool Placed;
    private bool rotated;
    private bool canRotate = true;
    public int X;
    public int Y;
    public int Width;
    public int Height;

    public NestPart(int width, int height)
    {
        this.Width = width;
        this.Height = height;
    }

    public NestPart(int x, int y, int width, int height)
    {
        this.X = x;
        this.Y = y;
        this.Width = width;
        this.Height = height;
    }

    /// <summary>
    /// Because Rotate toggles the flag, rotating once more undoes an earlier turn. On a part that
    /// was never turned, Reset leaves Width and Height as they are.
    /// </summary>
    public void Reset()
    {
        this.X = 0;
        this.Y = 0;
        this.Placed = false;
        if (!this.rotated)
            return;
        this.Rotate();
    }

    public void Rotate()
    {
        int width = this.Width;
        this.Width = this.Height;
        this.Height = width;
        this.rotated = !this.rotated;
    }

    /// <summary>
    /// Copies the private rotation flags as well, so a later Reset on the copy restores the same
    /// orientation as on the source.
    /// </summary>
    public void CopyFrom(NestPart other)
    {
        this.rotated = other.IsRotated();
        this.canRotate = other.CanRotate();
        this.X = other.X;
        this.Y = other.Y;
        this.Width = other.Width;
        this.Height = other.Height;
        this.Placed = other.Placed;
    }

    public bool IsRotated()
    {
        return this.rotated;
    }

    public long GetArea()
    {
        // Casting one factor to long makes the product 64-bit, so 50000 × 50000 gives
        // 2,500,000,000 without int overflow.
        return this.Width * (long) this.Height;
    }

    public bool CanRotate()
    {
        return this.canRotate;
    }

    public void SetCanRotate(bool value)
    {
        this.canRotate = value;
    }

    public int GetRight()
    {
        return this.X + this.Width;
    }

    public int GetBottom()
    {
        return this.Y + this.Height;
    }
}
