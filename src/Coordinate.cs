/*
 * Holds an integer point with a weight; the two-argument constructor sets the weight to 1.0.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public struct Coordinate
{
    public int X;
    public int Y;
    public double Weight;

    public Coordinate(int x, int y)
    {
        this.X = x;
        this.Y = y;
        this.Weight = 1.0;
    }

    public Coordinate(int x, int y, double weight)
    {
        this.X = x;
        this.Y = y;
        this.Weight = weight;
    }
}
