/*
 * Represents a segment as a node in a binary tree: each node holds a start point, an end point, a
 * SegmentKind and a depth, and may own a first and a second child subtree. Scale, Offset and
 * Transpose change the node's own points and then recurse into both children. They leave alone the
 * points of any node whose Start.X is negative, which is how a node is marked as removed. Offset
 * also reads static state shared by every instance: SeriesAValues and SeriesBValues hold one limit
 * per index, and CurrentIndex picks the entry that applies, so callers set CurrentIndex before
 * offsetting a tree. Clone makes a deep copy, whereas CopyFrom shares the source's children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class RouteNode
{
    /// <summary>
    /// Shared by every RouteNode; CurrentSeriesAValue and CurrentSeriesBValue read the entry at
    /// CurrentIndex.
    /// </summary>
    public static DoubleList SeriesAValues = new DoubleList();
    public static DoubleList SeriesBValues = new DoubleList();
    public static double TotalSpan = 0;
    public static double OffsetX = 0;
    public static double OffsetY = 0;
    /// <summary>
    /// -1 means no index is selected, so both current-value methods return 0.0.
    /// </summary>
    public static int CurrentIndex = -1;
    public static bool HasPendingUpdate = false;

    public DoublePoint Start = new DoublePoint(0.0, 0.0);
    public DoublePoint End = new DoublePoint(0.0, 0.0);
    public SegmentKind Kind = SegmentKind.Line;
    /// <summary>
    /// Copied by CopyFrom and Clone; Scale, Offset and Transpose never change it.
    /// </summary>
    public int depth;

    /// <summary>
    /// Static, so every node that overflows during any Offset call since the last
    /// SortAndClearOverflow collects here.
    /// </summary>
    private static List<RouteNode> overflowByY = new List<RouteNode>();
    private static List<RouteNode> overflowByX = new List<RouteNode>();

    private RouteNode firstChild;
    private RouteNode secondChild;

    public RouteNode(double startX, double startY, double endX, double endY, SegmentKind kind)
    {
        this.Start.X = startX;
        this.Start.Y = startY;
        this.End.X = endX;
        this.End.Y = endY;
        this.Kind = kind;
        this.depth = 0;
    }

    public RouteNode() : this(0.0, 0.0, 0.0, 0.0, SegmentKind.Line) { }

    public static double CurrentSeriesAValue()
    {
        // An unset or out-of-range CurrentIndex yields 0.0 instead of throwing; for example,
        // CurrentIndex 5 with three values returns 0.0.
        if (RouteNode.CurrentIndex >= 0 && RouteNode.CurrentIndex < RouteNode.SeriesAValues.GetCount())
        {
            return RouteNode.SeriesAValues.Get(RouteNode.CurrentIndex);
        }
        return 0.0;
    }

    public static double CurrentSeriesBValue()
    {
        if (RouteNode.CurrentIndex >= 0 && RouteNode.CurrentIndex < RouteNode.SeriesBValues.GetCount())
        {
            return RouteNode.SeriesBValues.Get(RouteNode.CurrentIndex);
        }
        return 0.0;
    }

    public RouteNode Clone()
    {
        // CopyFrom copies child references, which are then replaced with recursive clones so the
        // copy shares no node with the original.
        RouteNode copy = new RouteNode();
        copy.CopyFrom(this);
        if (this.secondChild != null)
        {
            copy.secondChild = this.secondChild.Clone();
        }
        else
        {
            copy.secondChild = null;
        }
        if (this.firstChild != null)
        {
            copy.firstChild = this.firstChild.Clone();
        }
        else
        {
            copy.firstChild = null;
        }
        return copy;
    }

    public void Reset()
    {
        this.firstChild = null;
        this.secondChild = null;
        this.Start.X = 0.0;
        this.Start.Y = 0.0;
        this.End.X = 0.0;
        this.End.Y = 0.0;
        this.Kind = SegmentKind.Line;
        this.depth = 0;
    }

    public void Scale(double factor)
    {
        // A negative Start.X marks a removed node, so its points are left as they are, but its
        // children are still scaled.
        if (this.Start.X >= 0.0)
        {
            this.Start.X *= factor;
            this.Start.Y *= factor;
            this.End.X *= factor;
            this.End.Y *= factor;
        }
        if (this.firstChild != null)
        {
            this.firstChild.Scale(factor);
        }
        if (this.secondChild != null)
        {
            this.secondChild.Scale(factor);
        }
    }

    public void Offset(double offsetX, double offsetY, double margin)
    {
        if (this.Start.X >= 0.0)
        {
            // The margin is added on top of the offset; with margin -2 and offsetX 10, each X
            // moves by 8.
            this.Start.X += margin + offsetX;
            this.End.X += margin + offsetX;
            this.Start.Y += margin + offsetY;
            this.End.Y += margin + offsetY;

            // Coordinates pushed below zero are clamped to 0, so a shift alone can never make a
            // node read as removed.
            if (this.Start.X < 0.0) this.Start.X = 0.0;
            if (this.Start.Y < 0.0) this.Start.Y = 0.0;
            if (this.End.X < 0.0) this.End.X = 0.0;
            if (this.End.Y < 0.0) this.End.Y = 0.0;

            // A segment whose two X ends match is treated as vertical and checked against the
            // series A value; any other segment is checked by Y against the series B value.
            bool vertical = MathUtils.ApproximatelyEquals(this.Start.X, this.End.X);
            if (vertical)
            {
                // The margin is added back before comparing: with margin -2 and a series A value
                // of 100, a shifted Start.X of 102 gives 100 and the node is marked removed, while
                // a Start.X above the value instead queues the node in overflowByX.
                if (MathUtils.WithinTolerance(this.Start.X + margin, RouteNode.CurrentSeriesAValue(), 1E-08))
                {
                    this.Start.X = -1.0;
                }
                else if (this.Start.X > RouteNode.CurrentSeriesAValue())
                {
                    RouteNode.overflowByX.Add(this);
                }
            }
            else if (MathUtils.WithinTolerance(this.Start.Y + margin, RouteNode.CurrentSeriesBValue(), 1E-08))
            {
                this.Start.X = -1.0;
            }
            else if (this.Start.Y > RouteNode.CurrentSeriesBValue())
            {
                RouteNode.overflowByY.Add(this);
            }
        }
        if (this.firstChild != null)
        {
            this.firstChild.Offset(offsetX, offsetY, margin);
        }
        if (this.secondChild != null)
        {
            this.secondChild.Offset(offsetX, offsetY, margin);
        }
    }

    /// <summary>
    /// Both static lists are sorted and then emptied, so nothing collected for one tree remains
    /// when the next tree is offset.
    /// </summary>
    public void SortAndClearOverflow()
    {
        if (RouteNode.overflowByY.Count >= 1)
        {
            RouteNode.overflowByY.Sort(new OverflowComparer(false));
        }
        RouteNode.overflowByY.Clear();
        if (RouteNode.overflowByX.Count >= 1)
        {
            RouteNode.overflowByX.Sort(new OverflowComparer(true));
        }
        RouteNode.overflowByX.Clear();
    }

    public void CopyFrom(RouteNode source)
    {
        this.Start.X = source.Start.X;
        this.Start.Y = source.Start.Y;
        this.End.X = source.End.X;
        this.End.Y = source.End.Y;
        // Child references are shared, not copied; Clone replaces them afterwards to get a deep
        // copy.
        this.firstChild = source.GetFirstChild();
        this.secondChild = source.GetSecondChild();
        this.Kind = source.Kind;
        this.depth = source.depth;
    }

    public void Transpose()
    {
        // Removed nodes are not swapped, since swapping would move the -1.0 marker out of Start.X.
        double temp = this.Start.X;
        if (temp >= 0.0)
        {
            this.Start.X = this.Start.Y;
            this.Start.Y = temp;
            temp = this.End.X;
            this.End.X = this.End.Y;
            this.End.Y = temp;
        }
        if (this.firstChild != null)
        {
            this.firstChild.Transpose();
        }
        if (this.secondChild != null)
        {
            this.secondChild.Transpose();
        }
    }

    public bool IsLeaf()
    {
        return this.firstChild == null && this.secondChild == null;
    }

    public RouteNode GetFirstChild()
    {
        return this.firstChild;
    }

    public void SetFirstChild(RouteNode node)
    {
        this.firstChild = node;
    }

    /// <summary>
    /// Follows only first children, so the result may still have a second child; IsLeaf needs both
    /// children to be null.
    /// </summary>
    public RouteNode GetFirstLeaf()
    {
        if (this.firstChild == null)
        {
            return this;
        }
        return this.firstChild.GetFirstLeaf();
    }

    public RouteNode GetSecondChild()
    {
        return this.secondChild;
    }

    public void SetSecondChild(RouteNode node)
    {
        this.secondChild = node;
    }

    /// <summary>
    /// Follows only second children, so the result may still have a first child.
    /// </summary>
    public RouteNode GetLastLeaf()
    {
        if (this.secondChild == null)
        {
            return this;
        }
        return this.secondChild.GetLastLeaf();
    }

    private sealed class OverflowComparer : IComparer<RouteNode>
    {
        private bool byX;

        public OverflowComparer(bool byX)
        {
            this.byX = byX;
        }

        public int Compare(RouteNode x, RouteNode y)
        {
            RouteNode first = x, second = y;
            if (this.byX)
            {
                // Differences are rounded to int, so starts closer than 0.5 compare equal; 10.3
                // against 10.0 rounds to 0.
                return (int)Math.Round(first.Start.X - second.Start.X);
            }
            return (int)Math.Round(first.Start.Y - second.Start.Y);
        }
    }
}
