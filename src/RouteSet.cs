/*
 * Keeps an ordered list of RouteNode trees, one per index, and turns them on demand into line
 * collections for drawing. seriesA, seriesB and profiles are caches: each getter rebuilds all
 * three when its own cache is empty. ScaleAll, Layout and ResetAllNodes change geometry and then
 * clear the caches, so the next read reflects the change. Layout loads per-index limits from a
 * SeriesList into RouteNode's static lists and offsets each tree with CurrentIndex set to that
 * tree's index; Rebuild relies on the same static state when it decides what to draw.
 * RemoveDuplicates marks Line segments lying on x or y zero, and repeated Line segments, as
 * removed by setting Start.X to -1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

[ComVisible(false)]
[DefaultMember("Item")]
public sealed class RouteSet
{
    private int currentIndex;
    private List<RouteNode> nodes = new List<RouteNode>();
    private GuideLines seriesA = new GuideLines();
    private GuideLines seriesB = new GuideLines();
    private SeriesCollection profiles = new SeriesCollection();
    /// <summary>
    /// Holds the keys of Line segments already seen in the current tree; it is cleared before each
    /// tree in RemoveDuplicates.
    /// </summary>
    private Dictionary<decimal, decimal> seenKeys = new Dictionary<decimal, decimal>();
    /// <summary>
    /// Starts true and is set true again by ClearAll; while it is true, Collect skips leaf nodes.
    /// </summary>
    private bool needsRebuild = true;

    public RouteSet()
    {
    }

    private bool IsDrawable(RouteNode node)
    {
        // Nodes marked removed by a negative Start.X are never drawn, and neither are segments
        // shorter than 1E-05.
        if (node.Start.X >= 0.0)
        {
            double length = Math.Sqrt(Math.Pow(node.Start.X - node.End.X, 2.0) + Math.Pow(node.Start.Y - node.End.Y, 2.0));
            if (length < 1E-05)
            {
                return false;
            }
            if (node.Kind == SegmentKind.Line)
            {
                // Line segments lying wholly on x = 0 or wholly on y = 0 are dropped.
                if ((MathUtils.IsNearZero(node.Start.X) && MathUtils.IsNearZero(node.End.X)) || (MathUtils.IsNearZero(node.Start.Y) && MathUtils.IsNearZero(node.End.Y)))
                {
                    return false;
                }
                // Lines that run along the current index's limits, shifted by the offsets Layout
                // stored, are also dropped; with a series B value of 500 and OffsetX 7, a
                // horizontal line at y = 493 is skipped.
                double limitY = RouteNode.CurrentSeriesBValue() - RouteNode.OffsetX;
                double limitX = RouteNode.CurrentSeriesAValue() - RouteNode.OffsetY;
                if ((MathUtils.ApproximatelyEquals(node.Start.Y, limitY) && MathUtils.ApproximatelyEquals(node.End.Y, limitY)) || (MathUtils.ApproximatelyEquals(node.Start.X, limitX) && MathUtils.ApproximatelyEquals(node.End.X, limitX)))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    private void Collect(RouteNode node)
    {
        // A null node ends the walk, and leaf nodes are skipped only while needsRebuild is set.
        if (node == null || (node.IsLeaf() && this.NeedsRebuild()))
        {
            return;
        }
        if (this.IsDrawable(node))
        {
            // Each kind goes to its own collection under currentIndex; Text goes to this index's
            // profile entry, with the node's depth as its sheet.
            switch (node.Kind)
            {
                case SegmentKind.Line:
                    this.seriesA.AddLine(this.currentIndex, node.Start.X, node.Start.Y, node.End.X, node.End.Y);
                    break;
                case SegmentKind.Arc:
                    this.seriesB.AddLine(this.currentIndex, node.Start.X, node.Start.Y, node.End.X, node.End.Y);
                    break;
                case SegmentKind.Text:
                    {
                        GuideLines lines = this.profiles.GetItem(this.currentIndex);
                        // The profile grows to depth + 1 sheets, so depth 3 on a profile with two
                        // sheets raises its count to 4.
                        if (lines.GetSheetCount() <= node.depth)
                        {
                            lines.SetSheetCount(node.depth + 1);
                        }
                        lines.AddLine(node.depth, node.Start.X, node.Start.Y, node.End.X, node.End.Y);
                        break;
                    }
            }
        }
        // The second child is visited before the first.
        if (node.GetSecondChild() != null)
        {
            this.Collect(node.GetSecondChild());
        }
        if (node.GetFirstChild() != null)
        {
            this.Collect(node.GetFirstChild());
        }
    }

    private void Rebuild()
    {
        this.seriesA.Clear();
        this.seriesB.Clear();
        this.profiles.Clear();
        // Each cache gets one sheet per node, so AddLine can write at any currentIndex.
        this.seriesA.SetSheetCount(this.GetNodeCount());
        this.seriesB.SetSheetCount(this.GetNodeCount());
        this.profiles.SetCount(this.GetNodeCount());
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            this.currentIndex = i;
            // RouteNode.CurrentIndex is set as well, because IsDrawable reads the current series
            // limits through it.
            RouteNode.CurrentIndex = i;
            this.Collect(this.GetNode(i));
            // Sheet info is recorded only when both static value lists hold exactly one entry per
            // node, as Layout leaves them.
            if (RouteNode.SeriesAValues.GetCount() == this.GetNodeCount() && RouteNode.SeriesBValues.GetCount() == this.GetNodeCount())
            {
                this.seriesA.SetSheetInfo(i, RouteNode.SeriesAValues.Get(i), RouteNode.SeriesBValues.Get(i), RouteNode.TotalSpan);
            }
        }
    }

    private void ClearCaches()
    {
        // Emptied caches report zero sheets or items, which makes the next getter call Rebuild.
        this.seriesA.Clear();
        this.seriesB.Clear();
        this.profiles.Clear();
    }

    public int AddNode(RouteNode node)
    {
        this.nodes.Add(node);
        return this.nodes.Count - 1;
    }

    public void SetNodeCount(int count)
    {
        this.nodes.Clear();
        while (count > 0)
        {
            this.nodes.Add(new RouteNode());
            count--;
        }
    }

    public void ClearAll()
    {
        this.nodes.Clear();
        this.ClearCaches();
        this.currentIndex = 0;
        this.needsRebuild = true;
        // This static RouteNode state is shared by every RouteSet, so resetting it here affects
        // all of them.
        RouteNode.SeriesAValues.Clear();
        RouteNode.SeriesBValues.Clear();
        RouteNode.TotalSpan = 0.0;
        RouteNode.CurrentIndex = -1;
    }

    public void CopyFrom(RouteSet source)
    {
        // ClearAll runs first, so the static series values are reset too; each node is then
        // deep-cloned.
        this.ClearAll();
        for (int i = 0; i < source.nodes.Count; i++)
        {
            this.AddNode(source.GetNode(i).Clone());
        }
    }

    public void ScaleAll(double factor)
    {
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            this.GetNode(i).Scale(factor);
        }
        this.ClearCaches();
    }

    private void LoadSeries(SeriesList series, double offset, double spacing)
    {
        // One width and one height are read per node, after that item is selected in series.
        RouteNode.SeriesAValues.SetCount(0);
        RouteNode.SeriesBValues.SetCount(0);
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            series.SelectItem(i);
            RouteNode.SeriesAValues.Add(series.GetWidth());
            RouteNode.SeriesBValues.Add(series.GetHeight());
        }
        RouteNode.TotalSpan = offset + spacing;
    }

    public void Layout(double offsetX, double spacing, double offsetY, double edge, double toolWidth, SeriesList series)
    {
        this.LoadSeries(series, offsetX, spacing);
        // The margin is minus half the tool width; a tool width of 6 gives -3, so with edge 10
        // OffsetX becomes 7.
        double margin = -toolWidth / 2.0;
        RouteNode.OffsetX = edge + margin;
        RouteNode.OffsetY = spacing + margin;
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            series.SelectItem(i);
            // CurrentIndex must name tree i before Offset runs, so that tree i is compared against
            // its own limits.
            RouteNode.CurrentIndex = i;
            this.GetNode(i).Offset(offsetX, offsetY, margin);
            this.GetNode(i).SortAndClearOverflow();
        }
        this.ClearCaches();
    }

    public RouteNode GetNode(int index)
    {
        return this.nodes[index];
    }

    public void SetNode(int index, RouteNode node)
    {
        this.nodes[index] = node;
    }

    public void ReplaceNodeWithLeaf(RouteNode node, SegmentKind kind, double x, double y)
    {
        // Builds a horizontal segment from (0, y) to (x, y) at depth 0.
        this.ReplaceNode(node, kind, 0.0, y, x, y, 0);
    }

    public void ReplaceNodeWithSegment(RouteNode node, SegmentKind kind, double startX, double startY, double endX, double endY)
    {
        this.ReplaceNode(node, kind, startX, startY, endX, endY, 0);
    }

    public void ReplaceNode(RouteNode node, SegmentKind kind, double startX, double startY, double endX, double endY, int depth)
    {
        // The node's current content moves into a new first child, and its old second child stays
        // reachable under that copy; the node itself stays in place for any caller holding it and
        // takes the new segment.
        RouteNode copy = new RouteNode();
        copy.CopyFrom(node);
        node.SetFirstChild(copy);
        node.SetSecondChild(null);
        node.Start.X = startX;
        node.Start.Y = startY;
        node.End.X = endX;
        node.End.Y = endY;
        node.Kind = kind;
        node.depth = depth;
    }

    private void MarkDegenerate(RouteNode node)
    {
        // Leaves are not checked, matching what Collect skips, and nodes already marked removed
        // are left alone.
        if (node == null || node.IsLeaf())
        {
            return;
        }
        if (node.Kind == SegmentKind.Line && node.Start.X >= 0.0)
        {
            if ((MathUtils.IsNearZero(node.Start.X) && MathUtils.IsNearZero(node.End.X)) || (MathUtils.IsNearZero(node.Start.Y) && MathUtils.IsNearZero(node.End.Y)))
            {
                node.Start.X = -1.0;
            }
        }
        this.MarkDegenerate(node.GetSecondChild());
        this.MarkDegenerate(node.GetFirstChild());
    }

    private void MarkDuplicates(RouteNode node)
    {
        if (node == null || node.IsLeaf())
        {
            return;
        }
        if (node.Kind == SegmentKind.Line && node.Start.X >= 0.0)
        {
            // Coordinates are packed at scales of 1, 10^6, 10^12 and 10^18; the segment (1, 2) to
            // (3, 4) gives 1 + 2e6 + 3e12 + 4e18.
            decimal key = (decimal)node.Start.X + (decimal)(node.Start.Y * 1000000.0) + (decimal)(node.End.X * 1000000.0 * 1000000.0) + (decimal)(node.End.Y * 1000000.0 * 1000000.0 * 1000000.0);
            // The first occurrence is kept, and any later match in the same tree is marked
            // removed.
            if (this.seenKeys.ContainsValue(key))
            {
                node.Start.X = -1.0;
            }
            else
            {
                this.seenKeys.Add(key, key);
            }
        }
        this.MarkDuplicates(node.GetSecondChild());
        this.MarkDuplicates(node.GetFirstChild());
    }

    public void RemoveDuplicates()
    {
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            // Degenerate lines are marked first so they never enter seenKeys; the keys are then
            // cleared so duplicates are found only within one tree.
            this.MarkDegenerate(this.GetNode(i));
            this.seenKeys.Clear();
            this.currentIndex = i;
            this.MarkDuplicates(this.GetNode(i));
        }
    }

    public void MoveNode(int fromIndex, int toIndex)
    {
        // toIndex counts positions after the removal: for [a, b, c], MoveNode(0, 2) yields [b, c,
        // a].
        RouteNode item = this.nodes[fromIndex];
        this.nodes.RemoveAt(fromIndex);
        this.nodes.Insert(toIndex, item);
    }

    public void ResetAllNodes()
    {
        for (int i = 0; i < this.GetNodeCount(); i++)
        {
            // Each tree is transposed, swapping X and Y, before the caches are cleared.
            this.GetNode(i).Transpose();
        }
        this.ClearCaches();
    }

    public int GetNodeCount()
    {
        return this.nodes.Count;
    }

    public GuideLines GetSeriesA()
    {
        // Rebuild refills all three caches here, not only seriesA.
        if (this.seriesA.GetSheetCount() == 0)
        {
            this.Rebuild();
        }
        return this.seriesA;
    }

    public GuideLines GetSeriesB()
    {
        if (this.seriesB.GetSheetCount() == 0)
        {
            this.Rebuild();
        }
        return this.seriesB;
    }

    public SeriesCollection GetProfiles()
    {
        if (this.profiles.GetCount() == 0)
        {
            this.Rebuild();
        }
        return this.profiles;
    }

    public bool NeedsRebuild()
    {
        return this.needsRebuild;
    }

    public void SetNeedsRebuild(bool value)
    {
        this.needsRebuild = value;
    }
}
