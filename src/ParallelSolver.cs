using System;
using System.Runtime.InteropServices;

/// <summary>
/// The row-by-row strip layout of NestingSolver, one strip per sheet, used when a repeat count or
/// a sheet limit is set: no strip starts past the sheet limit, and with a repeat count each sheet
/// is first cut into panels. A panel is at most the lead-out length long and at least the lead-in
/// length; at most repeat-count precuts cross a sheet, each followed by a gap of the pierce length
/// whose trim cut starts the next panel, and a precut is made only when at least the retract
/// length of sheet stays behind it. Where no part fits a panel, the rest of the sheet stays whole.
/// </summary>
[ComVisible(false)]
public class ParallelSolver : NestingSolver
{
    public ParallelSolver()
    {
    }

    protected override bool TryNextStock()
    {
        if (this.GetSheetLimit() > 0 && this.GetSelectedIndex() >= this.GetSheetLimit())
        {
            return false;
        }
        return base.TryNextStock();
    }

    /// <summary>
    /// Lays out each panel as a strip of its own. The cut tree gets a precut (Arc) after each
    /// panel, then the trim cut (Text, depth = precut index) that ends the gap.
    /// </summary>
    protected override void LayoutStrip(int remaining)
    {
        if (this.RepeatCount <= 0 || this.LeadOutSteps <= 0)
        {
            base.LayoutStrip(remaining);
            return;
        }
        RouteNode stripRoot = this.RootNode;
        RouteNode node = stripRoot;
        int limit = this.stripLimit;
        int panelStart = this.stripOffset;
        int partsBefore = this.RemainingCount;
        int precuts = 0;
        while (true)
        {
            bool precut = precuts < this.RepeatCount && panelStart + this.LeadOutSteps < limit;
            this.stripLimit = precut ? panelStart + this.LeadOutSteps : limit;
            this.RootNode = new RouteNode();
            this.FillProfile(panelStart);
            this.CurrentLevel = panelStart;
            int partsInPanel = this.RemainingCount;
            base.LayoutStrip(this.stripLimit - panelStart);
            if (precut && this.RemainingCount == partsInPanel && this.RemainingCount > 0)
            {
                // No part fits a panel, so the rest of the sheet stays whole.
                precuts = this.RepeatCount;
                continue;
            }
            // The precut follows the panel's last row, but leaves the panel its minimum length.
            int end = Math.Max(this.CurrentLevel, panelStart + this.LeadInSteps);
            int next = end + this.PierceSteps;
            if (!precut || this.RemainingCount == 0 || limit - next < Math.Max(this.RetractSteps, 1))
            {
                node.CopyFrom(this.RootNode);
                break;
            }
            // A row cut on the precut's level gives way to the precut.
            for (RouteNode row = this.RootNode; row != null; row = row.GetSecondChild())
            {
                if (row.Kind == SegmentKind.Line && row.Start.Y == end && row.End.Y == end)
                {
                    row.Start.X = -1.0;
                }
            }
            this.SetSegment(node, SegmentKind.Arc, end, 0);
            node.SetFirstChild(this.RootNode);
            node = node.GetSecondChild();
            if (this.PierceSteps > 0)
            {
                this.SetSegment(node, SegmentKind.Text, next, precuts);
                node.SetFirstChild(new RouteNode());
                node = node.GetSecondChild();
            }
            panelStart = next;
            precuts++;
        }
        this.stripLimit = limit;
        this.RootNode = stripRoot;
        this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingCount);
    }

    /// <summary>
    /// Makes the node a cut across the strip at the level, with a fresh second child.
    /// </summary>
    private void SetSegment(RouteNode node, SegmentKind kind, int level, int depth)
    {
        node.Start.X = this.GetStartBound();
        node.Start.Y = level;
        node.End.X = this.GetEndBound();
        node.End.Y = level;
        node.Kind = kind;
        node.depth = depth;
        node.SetSecondChild(new RouteNode());
    }
}
