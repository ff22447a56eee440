/*
 * Puts one LayoutSolver and one PostProcessor behind calls that configure and run a layout for a
 * given sheet size, then hand out or release its segments. The solver keeps its state between
 * calls, so segments read after a run belong to that run until the next RunLayout resets the score
 * and settings. ApplyParts passes the solver's parts to the post processor, so a layout should
 * have run first.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class NestingFacade
{
    private LayoutSolver layoutSolver = new LayoutSolver();
    private PostProcessor postProcessor = new PostProcessor();

    /// <summary>
    /// The mode integer is cast straight to SearchMode. A run counts as successful only when
    /// Execute succeeds and at least one segment was produced.
    /// </summary>
    private bool RunLayout(int width, int height, int mode, bool allowRotation, bool strictOrder, bool useFinalStep, bool useSubsets)
    {
        this.layoutSolver.ResetScore();
        this.layoutSolver.sheetHeight = height;
        this.layoutSolver.sheetWidth = width;
        this.layoutSolver.SetSearchMode((SearchMode) mode);
        this.layoutSolver.SetAllowRotation(allowRotation);
        this.layoutSolver.SetStrictOrder(strictOrder);
        this.layoutSolver.SetUseFinalStep(useFinalStep);
        this.layoutSolver.SetUseSubsets(useSubsets);
        return this.layoutSolver.Execute() && this.layoutSolver.GetSegments().Count() > 0;
    }

    public bool CanFit(int width, int height, int mode, bool allowRotation, bool strictOrder, bool useFinalStep)
    {
        // CanFit runs without subsets. FindFirstPlacement runs with subsets and returns the first
        // segment, or null when the run fails.
        return this.RunLayout(width, height, mode, allowRotation, strictOrder, useFinalStep, false);
    }

    public ChainNode FindFirstPlacement(int width, int height, int mode, bool allowRotation, bool strictOrder, bool useFinalStep)
    {
        if (this.RunLayout(width, height, mode, allowRotation, strictOrder, useFinalStep, true))
            return this.layoutSolver.SegmentCount() > 0 ? this.layoutSolver.GetSegments().GetItem(0) : null;
        return null;
    }

    public void ApplyParts(SegmentList segments)
    {
        this.postProcessor.Segments = segments;
        this.postProcessor.Parts = this.layoutSolver.parts;
        // Prepare, Optimize and Apply run in this order, only after Segments and Parts are set.
        this.postProcessor.Prepare();
        this.postProcessor.Optimize();
        this.postProcessor.Apply();
    }

    public void AddPlacement(ChainNode node, bool release)
    {
        this.layoutSolver.ReleaseTree(node, release);
    }

    public void AddSegment(TreeNode node, bool release)
    {
        this.layoutSolver.ReleaseEdge(node, release);
    }

    public void AddAllPlacements(SegmentList segments, bool release)
    {
        for (int index = 0; index < segments.Count(); ++index)
            this.layoutSolver.ReleaseTree(segments.GetItem(index), release);
    }

    /// <summary>
    /// Segments from keepCount onward are released with release false, then the list is cut. For
    /// example, 5 segments with keepCount 2 release items 2, 3 and 4 and keep two. When keepCount
    /// is at or above the count, nothing changes.
    /// </summary>
    public void TrimPlacements(SegmentList segments, int keepCount)
    {
        if (keepCount >= segments.Count())
            return;
        for (int index = keepCount; index < segments.Count(); ++index)
            this.layoutSolver.ReleaseTree(segments.GetItem(index), false);
        segments.Truncate(keepCount);
    }

    public LayoutSolver GetNester()
    {
        return this.layoutSolver;
    }

    public PostProcessor GetPostProcessor()
    {
        return this.postProcessor;
    }
}
