/*
 * Lays parts out on stock sheets by running several passes. Each pass splits the stocks at strip
 * breaks into sections. For each section, one or two LayoutWorker objects, each with its own
 * NestingFacade, propose groups of segments; the best group is weighted, trimmed and recorded in a
 * PlacementCandidate. Every facade must hold the same placements: a group that is kept is applied
 * to all of them, and one that is dropped is released from all of them. CreateWorkers must run
 * before InitPlacementContext and before any pass. PlaceParts ends by choosing one candidate and
 * committing its groups through the shared placement context.
 */
using System;
using System.Collections.Generic;
using System.Threading;

[System.Runtime.InteropServices.ComVisible(false)]
public class NestingOptimizer : NestingSolver
{
    /// <summary>
    /// One facade per worker, at the same index as its worker in workers; each holds its own record
    /// of the placed parts.
    /// </summary>
    protected NestingFacade[] facades;
    /// <summary>
    /// Cost-model queries for weighting, sorting and group comparison all go through this facade.
    /// </summary>
    protected NestingFacade activeFacade;

    private NestingOptimizer.LayoutWorker[] workers;

    private double bestWeight;

    /// <summary>
    /// After SolverNumberOfThreads this is 1 or 2, and it sizes both facades and workers.
    /// </summary>
    private int threadCount = 1;

    private PlacementContext placementContext = new PlacementContext();

    /// <summary>
    /// Groups gathered from the workers for the range being solved; PlaceRange and SolveGroup clear
    /// it before each solve.
    /// </summary>
    private List<SegmentList> candidateGroups = new List<SegmentList>();

    /// <summary>
    /// Fraction of a group's first weight below which trailing segments are trimmed; RunPass sets
    /// it per pass, and FillRemaining lowers it for a while.
    /// </summary>
    private double weightRatio = 0.97;

    /// <summary>
    /// Collects one candidate per recorded pass plus any improved copies; ChooseBestCandidate picks
    /// from this list.
    /// </summary>
    private List<NestingOptimizer.PlacementCandidate> candidates = new List<NestingOptimizer.PlacementCandidate>();

    private void SolverNumberOfThreads()
    {
        // At most two threads are used, one per worker role (unmirrored at index 0, mirrored at
        // index 1); for example, 8 processors give 2 and 1 processor gives 1.
        threadCount = System.Environment.ProcessorCount;
        if (threadCount > 1) threadCount = 2;
    }

    private void ConfigureFacade(NestingFacade target)
    {
        target.GetNester().SetSearchMode(GetSearchMode());
        // Every facade gets the same nestParts array reference.
        target.GetNester().parts = nestParts;
        // A nonzero kerf passes the minWasteSteps limit to the nester only under a restricted objective;
        // zero means no limit.
        if (GetWasteMode() != ObjectiveKind.Any)
        {
            target.GetNester().kerf = minWasteSteps;
        }
        else
        {
            target.GetNester().kerf = 0;
        }

        target.GetNester().SetStrictOrder(IsCuttingEnabled());
        target.GetNester().SetAllowRotation(IsNestingEnabled());
        // Initialize runs last so that it sees the mode, parts, kerf and flags set above.
        target.GetNester().Initialize();
    }

    private void BindWorker(NestingOptimizer.LayoutWorker worker, NestingFacade facade)
    {
        worker.facade = facade;
        // The search mode is stored as an int; RunWorkerPair overwrites it before each run.
        worker.sheetIndex = (int)GetSearchMode();
    }

    /// <summary>
    /// Replaces any earlier arrays with threadCount new facade and worker pairs, binding each
    /// worker to the facade at the same index.
    /// </summary>
    private void CreateWorkers()
    {
        SolverNumberOfThreads();

        facades = new NestingFacade[threadCount];
        workers = new NestingOptimizer.LayoutWorker[threadCount];

        int a;
        for (a = 0; a < threadCount; a++)
        {
            facades[a] = new NestingFacade();
            ConfigureFacade(facades[a]);

            workers[a] = new NestingOptimizer.LayoutWorker();
            BindWorker(workers[a], facades[a]);
        }
    }

    private void InitPlacementContext()
    {
        placementContext.CutTree = cutTree;
        placementContext.Parts = nestParts;
        placementContext.Lines = GetParts();
        placementContext.InitialStates = initialStates;
        placementContext.Scale = precisionScale;
        placementContext.WastePieces = GetWastePieces();
        // RunWorker sets the facade here again whenever activeFacade changes.
        placementContext.SetFacade(activeFacade);
    }

    /// <summary>
    /// Removes segments from the end of the group while the last weight is below ToolSpacing or
    /// below the threshold, and stops at the first one from the end that passes both. Removed items
    /// are released from every facade's tree. The return value is false when the group ends up
    /// empty.
    /// </summary>
    private bool TrimWeakSegments(int first, int last, int section, SegmentList group)
    {
        int count = group.Count();
        double threshold = group.GetWeights().Get(0);
        if (count > 1)
        {
            // Example: first weight 0.9 and ratio 0.97 give a threshold of 0.873, so with weights
            // 0.9, 0.88 and 0.8 only 0.8 is removed. With a single segment the threshold is that
            // segment's own weight, so only ToolSpacing can remove it.
            threshold = group.GetWeights().Get(0) * weightRatio;
        }
        for (int i = group.Count() - 1; i >= 0; i--)
        {
            if (!(group.GetWeights().Get(i) < ToolSpacing) && !(group.GetWeights().Get(i) < threshold))
            {
                break;
            }
            // Each facade releases the tree, so none keeps a placement for a segment the group no
            // longer holds.
            for (int t = 0; t < threadCount; t++)
            {
                facades[t].GetNester().ReleaseTree(group.GetItem(i), false);
            }
            group.RemoveItemAt(i);
        }
        return group.Count() > 0;
    }

    /// <summary>
    /// Walks the child chain from root until the first flagged node, which becomes the tail and
    /// stays in place. It orders the earlier nodes by cost-model width (byFirstCost) or height
    /// using SortByIndexCount, relinks them in that order and hangs the tail back on. The root must
    /// not be flagged, because at least one node has to be gathered.
    /// </summary>
    private TreeNode SortTreeChain(TreeNode root, bool byFirstCost)
    {
        List<TreeNode> nodes = new List<TreeNode>(root.CountNodes());
        IntList costs = new IntList();
        IntList order = new IntList();
        costs.Resize(nodes.Capacity);
        order.Resize(nodes.Capacity);
        TreeNode tail = null;
        TreeNode node = root;
        for (; node != null; node = node.GetChild())
        {
            if (node.CheckFlag())
            {
                tail = node;
                break;
            }
            nodes.Add(node);
            // order starts as the identity 0..n-1; sorting permutes it so that each entry indexes
            // into nodes.
            order.Add(order.GetCount());
            if (byFirstCost)
            {
                costs.Add(activeFacade.GetNester().GetCostModel().GetWidth(node));
            }
            else
            {
                costs.Add(activeFacade.GetNester().GetCostModel().GetHeight(node));
            }
        }
        costs.SortByIndexCount(order, false);
        root = nodes[order.Get(0)];
        node = root;
        for (int i = 1; i < order.GetCount(); i++)
        {
            node.AttachChild(nodes[order.Get(i)]);
            node = node.GetChild();
        }
        // When no node was flagged, tail is null and the rebuilt chain simply ends.
        node.AttachChild(tail);
        return root;
    }

    /// <summary>
    /// Same reordering as SortTreeChain, done on the Next links. The cut point is the first
    /// node whose Tree is flagged.
    /// </summary>
    private ChainNode SortNodeChain(ChainNode root)
    {
        List<ChainNode> nodes = new List<ChainNode>(root.CountNodes());
        IntList costs = new IntList();
        IntList order = new IntList();
        costs.Resize(nodes.Capacity);
        order.Resize(nodes.Capacity);
        ChainNode tail = null;
        ChainNode node = root;
        for (; node != null; node = node.Next)
        {
            if (node.Tree.CheckFlag())
            {
                tail = node;
                break;
            }
            nodes.Add(node);
            order.Add(order.GetCount());
            // Lengths from the cost model are the sort keys here, where SortTreeChain uses width
            // or height.
            costs.Add(activeFacade.GetNester().GetCostModel().GetLength(node));
        }
        costs.SortByIndexCount(order, false);
        root = nodes[order.Get(0)];
        node = root;
        for (int i = 1; i < order.GetCount(); i++)
        {
            node.Next = nodes[order.Get(i)];
            node = node.Next;
        }
        node.Next = tail;
        return root;
    }

    /// <summary>
    /// Chains linked by Next are reordered as a whole. A single node instead has its Tree child
    /// chain reordered, with IsVertical choosing width or height as the key. The head is written
    /// back because the sort may change it.
    /// </summary>
    private void SortChains(SegmentList group)
    {
        ChainNode node;
        for (int i = 0; i < group.Count(); i++)
        {
            node = group.GetItem(i);
            if (node.Next != null)
            {
                node = SortNodeChain(node);
            }
            else
            {
                node.Tree = SortTreeChain(node.Tree, node.IsVertical);
            }
            group.SetItem(i, node);
        }
    }

    /// <summary>
    /// Order matters here: the placement job runs on the group first, then the context commits it,
    /// then counters are updated, the stocks in the range are marked rotatable, and finally the
    /// group is applied to every facade.
    /// </summary>
    private void CommitGroup(SegmentList group, int start)
    {
        if (group.Count() == 0)
        {
            return;
        }
        if (uniformWidth)
        {
            SortChains(group);
        }
        placementContext.Segments = group;
        StartPlacementJob(placementContext.Segments, start);
        placementContext.StartIndex = start;
        placementContext.Commit();
        // SelectedIndex counts sheets that have been committed.
        RemainingCount -= placementContext.GetPlacedCount();
        SelectedIndex += placementContext.Segments.Count();
        // Example: start 3 with two segments marks stocks 3 and 4.
        for (int i = start; i < start + placementContext.Segments.Count(); i++)
        {
            GetStocks().GetItem(i).SetCanRotate(true);
        }
        ApplyGroupToWorkers(placementContext.Segments, true);
    }

    private void ApplyToActive(SegmentList group)
    {
        activeFacade.ApplyParts(group);
    }

    protected void UpdateGroupWeights(SegmentList group)
    {
        // The weight list is resized to the group's count first, so each index used by Set below
        // exists.
        group.GetWeights().SetCount(group.Count());
        ChainNode node;
        double chainArea, freeArea;
        for (int i = 0; i < group.Count(); i++)
        {
            node = group.GetItem(i);
            chainArea = activeFacade.GetNester().GetCostModel().GetChainArea(node);
            freeArea = activeFacade.GetNester().GetCostModel().GetFreeArea(node);
            // Weight is the fraction chainArea / (chainArea + freeArea), between 0 and 1 when
            // both are nonnegative. For example, 3 / (3 + 1) = 0.75. Trimming and improvement
            // compare against it.
            group.GetWeights().Set(i, chainArea / (chainArea + freeArea));
        }
    }

    private void UpdateAllWeights()
    {
        for (int i = 0; i < candidateGroups.Count; i++)
        {
            UpdateGroupWeights(candidateGroups[i]);
        }
    }

    protected override void BuildSegments()
    {
    }

    /// <summary>
    /// A lone group is returned directly. Otherwise the groups are sorted with PartGroupComparer,
    /// every group's placements are released, and only the winner at index 0 is applied again to
    /// all facades.
    /// </summary>
    private SegmentList SelectBestGroup()
    {
        if (candidateGroups.Count == 1)
        {
            return candidateGroups[0];
        }
        candidateGroups.Sort(new NestingOptimizer.PartGroupComparer(activeFacade.GetNester().GetCostModel()));
        if (candidateGroups.Count > 1)
        {
            ReleaseAllGroups();
        }
        ApplyGroupToWorkers(candidateGroups[0], true);
        return candidateGroups[0];
    }

    private bool CanFitActive(int first, int last, int sheet, bool mirrored, bool notMirrored, bool split)
    {
        return activeFacade.CanFit(first, last, sheet, mirrored, notMirrored, split);
    }

    /// <summary>
    /// Adds the node's placement (add true) or removes it (add false) on every facade, so all of
    /// them stay in step.
    /// </summary>
    protected void ApplyNodeToWorkers(ChainNode node, bool add)
    {
        for (int i = 0; i < threadCount; i++)
        {
            facades[i].AddPlacement(node, add);
        }
    }

    protected void ApplyGroupToWorkers(SegmentList group, bool add)
    {
        for (int i = 0; i < threadCount; i++)
        {
            facades[i].AddAllPlacements(group, add);
        }
    }

    /// <summary>
    /// Removes each candidate group's placements from every facade.
    /// </summary>
    private void ReleaseAllGroups()
    {
        for (int i = 0; i < candidateGroups.Count; i++)
        {
            ApplyGroupToWorkers(candidateGroups[i], false);
        }
    }

    /// <summary>
    /// With a single thread the index is forced to 0, so both calls from RunWorkerPair reuse worker
    /// 0 and its facade one after the other. The range and the current strip values span and
    /// stripPartCount are copied into the worker. With two threads the call returns right after
    /// starting the thread, so callers must wait before reading groups.
    /// </summary>
    private void RunWorker(int first, int last, bool mirrored, int workerIndex)
    {
        if (threadCount <= 1)
        {
            workerIndex = 0;
        }
        workers[workerIndex].isMirrored = mirrored;
        workers[workerIndex].startIndex = first;
        workers[workerIndex].endIndex = last;
        workers[workerIndex].stockIndex = span;
        workers[workerIndex].pairIndex = stripPartCount;
        // CanRun reads these two flags: the unmirrored worker runs only when IsCuttingEnabled, and
        // the mirrored one only when IsNestingEnabled.
        workers[workerIndex].isPrimary = IsCuttingEnabled();
        workers[workerIndex].isSecondary = IsNestingEnabled();
        workers[workerIndex].skipSplit = uniformWidth;
        // activeFacade follows whichever worker last passed CanRun. With two threads this is the
        // mirrored worker when it is allowed to run. The placement context follows it.
        if (workers[workerIndex].CanRun())
        {
            activeFacade = workers[workerIndex].facade;
            placementContext.SetFacade(activeFacade);
        }
        if (threadCount > 1)
        {
            workers[workerIndex].StartThread();
            return;
        }
        workers[workerIndex].RunSynchronously();
    }

    /// <summary>
    /// Appends the current contents of each worker's group list in worker order; the lists are
    /// cleared in SolveGroup, not here.
    /// </summary>
    private void CollectWorkerGroups()
    {
        int a;
        List<SegmentList> groups;
        for (int i = 0; i < threadCount; i++)
        {
            groups = workers[i].GetGroups();
            for (a = 0; a < groups.Count; a++)
            {
                candidateGroups.Add(groups[a]);
            }
        }
    }

    /// <summary>
    /// Polls until every worker reports done. Workers whose thread was never started count as done
    /// at once, and IsDone sleeps 1 ms per running worker, so the loop does not spin without pause.
    /// </summary>
    private void WaitForWorkers()
    {
        int done = 0;
        while (done < threadCount)
        {
            done = 0;
            for (int i = 0; i < threadCount; i++)
            {
                if (workers[i].IsDone())
                {
                    done++;
                }
            }
        }
    }

    private void RunWorkerPair(int first, int last, int mode)
    {
        // sheetIndex carries the search mode (2, 5 or GetSearchMode()) into the worker, replacing the
        // value set by BindWorker.
        workers[0].sheetIndex = mode;
        if (threadCount > 1)
        {
            workers[1].sheetIndex = mode;
        }
        // The unmirrored run comes first on worker 0, then the mirrored run on worker 1, or on
        // worker 0 again when there is only one thread.
        RunWorker(first, last, false, 0);
        RunWorker(first, last, true, 1);
        WaitForWorkers();
        CollectWorkerGroups();
    }

    /// <summary>
    /// Clears earlier results and runs the search once, or twice under Combined with modes 2 then
    /// 5. It returns null when no group was found or when trimming empties the best one. On success
    /// every group, including the one returned, is released from the facades, so the caller must
    /// apply whatever it keeps.
    /// </summary>
    protected virtual SegmentList SolveGroup(int first, int last, int section, bool trim)
    {
        candidateGroups.Clear();
        workers[0].GetGroups().Clear();
        if (threadCount > 1)
        {
            workers[1].GetGroups().Clear();
        }
        if (GetSearchMode() == SearchMode.Combined)
        {
            RunWorkerPair(first, last, 2);
            RunWorkerPair(first, last, 5);
        }
        else
        {
            RunWorkerPair(first, last, (int)GetSearchMode());
        }
        if (candidateGroups.Count == 0)
        {
            return null;
        }
        UpdateAllWeights();
        SegmentList best = SelectBestGroup();
        if (trim && !TrimWeakSegments(first, last, section, best))
        {
            ReleaseAllGroups();
            return null;
        }
        ReleaseAllGroups();
        return best;
    }

    /// <summary>
    /// Gives up on an empty range or when nothing remains. Stock first is selected and the strip
    /// recalculated before solving, because RunWorker copies span and stripPartCount into the
    /// workers. A solved group is filed under section in the candidate, its parts are deducted from
    /// RemainingCount, and it is applied to all facades.
    /// </summary>
    private bool PlaceRange(int first, int last, int section, bool trim, NestingOptimizer.PlacementCandidate candidate)
    {
        candidateGroups.Clear();
        if (RemainingCount == 0)
        {
            return false;
        }
        if (first > last)
        {
            return false;
        }
        StepCount = first;
        SelectStock(StepCount);
        RecalculateStrip();
        SegmentList group = SolveGroup(first, last, section, trim);
        if (group != null)
        {
            candidate.AddGroup(first, section, group, GetStocks());
            RemainingCount -= group.SumCounts();
            ApplyGroupToWorkers(group, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs a placement job on the active facade for the group, starting at stock index start.
    /// </summary>
    protected void StartPlacementJob(SegmentList group, int start)
    {
        PlacementJob job = new PlacementJob();
        job.SetFacade(activeFacade);
        job.Segments = group;
        job.Parts = nestParts;
        job.SetLayouts(GetSegments());
        job.Execute(start);
    }

    /// <summary>
    /// When uniformWidth is set, this keeps only the last start index whose strip total span either
    /// equals the sum of Width over parts that cannot rotate, or is at least that sum plus minWasteSteps.
    /// With no match the list is left as it is.
    /// </summary>
    private void SelectStartIndex(IntList starts)
    {
        if (!uniformWidth || starts.GetCount() <= 1)
        {
            return;
        }
        int total = 0;
        int i;
        for (i = 0; i < nestParts.Length; i++)
        {
            if (!nestParts[i].CanRotate())
            {
                // Example: non-rotatable widths 40 and 60 give a total of 100; with minWasteSteps
                // 5, a span of 100 or at least 105 matches, while 102 does not.
                total += nestParts[i].Width;
            }
        }
        int start;
        int best = -1;
        for (int k = 0; k < starts.GetCount(); k++)
        {
            start = starts.Get(k);
            // Each check selects a different stock and changes span, so PlaceRange selects its own
            // stock again before solving.
            SelectStock(start);
            RecalculateStrip();
            if (span == total || span >= total + minWasteSteps)
            {
                best = start;
            }
        }
        if (best == -1)
        {
            return;
        }
        starts.SetCount(1);
        starts.Set(0, best);
    }

    protected override void OnBeforeLayout()
    {
    }

    /// <summary>
    /// Resets RemainingCount to the full part count, then commits each entry in order; CommitGroup
    /// deducts what each one places.
    /// </summary>
    private void CommitCandidate(NestingOptimizer.PlacementCandidate candidate)
    {
        RemainingCount = GetParts().GetCount();
        NestingOptimizer.WeightedGroup entry;
        for (int i = 0; i < candidate.entries.Count; i++)
        {
            entry = candidate.entries[i];
            CommitGroup(entry.group, entry.startIndex);
        }
    }

    /// <summary>
    /// Adds or removes every entry's group on all facades.
    /// </summary>
    private void ApplyCandidate(NestingOptimizer.PlacementCandidate candidate, bool add)
    {
        NestingOptimizer.WeightedGroup entry;
        for (int i = 0; i < candidate.entries.Count; i++)
        {
            entry = candidate.entries[i];
            ApplyGroupToWorkers(entry.group, add);
        }
    }

    /// <summary>
    /// First looks among complete candidates (remainingParts 0) for the lowest total weight; a
    /// lowest of -1 means none has been taken yet. When none is complete, the second loop replaces
    /// its choice whenever the next candidate has fewer remaining parts or a lower weight.
    /// </summary>
    private void ChooseBestCandidate()
    {
        NestingOptimizer.PlacementCandidate candidate;
        NestingOptimizer.PlacementCandidate best = null;
        int remaining;
        int fewest = GetParts().GetCount();
        double weight;
        double lowest = -1d;
        for (int i = 0; i < candidates.Count; i++)
        {
            candidate = candidates[i];
            weight = candidate.GetTotalWeight();
            if (candidate.remainingParts == 0)
            {
                if (weight < lowest || lowest < 0d)
                {
                    lowest = weight;
                    best = candidate;
                }
            }
        }
        if (best == null)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                candidate = candidates[i];
                weight = candidate.GetTotalWeight();
                remaining = candidate.remainingParts;
                // Example: after (3 remaining, weight 5), a candidate with (5 remaining, weight 4)
                // still replaces it because its weight is lower, so list order affects the result.
                if (remaining < fewest || weight < lowest || lowest < 0d)
                {
                    lowest = weight;
                    fewest = remaining;
                    best = candidate;
                }
            }
        }
        // The stocks are sorted again in the chosen candidate's pass order, because its start
        // indices refer to that order.
        GetStocks().SortByArea(!best.isMirrored);
        CommitCandidate(best);
    }

    /// <summary>
    /// Returns whether more than one strip start was found; PlaceParts uses this to decide whether
    /// to run further passes.
    /// </summary>
    private bool RunPass(bool mirrored, double ratio, double spacing)
    {
        ResetSegments();
        weightRatio = ratio;
        ToolSpacing = spacing;
        // A pass that is not mirrored takes the larger stocks first.
        GetStocks().SortByArea(!mirrored);
        NestingOptimizer.PlacementCandidate candidate = new NestingOptimizer.PlacementCandidate(mirrored);
        SelectedIndex = 0;
        IntList starts = CollectStripBreaks();
        SelectStartIndex(starts);
        int previous = -1;
        // Example: starts 0, 4 and 9 with 12 stocks place 0–3 as section 0 and 4–8 as section 1
        // inside the loop; the call after the loop places 9–11 as section 2.
        for (int i = 0; i < starts.GetCount(); i++)
        {
            if (previous > -1)
            {
                PlaceRange(previous, starts.Get(i) - 1, i - 1, true, candidate);
            }
            previous = starts.Get(i);
        }
        // The last section is trimmed only when there are several starts.
        PlaceRange(previous, GetStocks().GetCount() - 1, starts.GetCount() - 1, (starts.GetCount() > 1), candidate);
        if (RemainingCount > 0)
        {
            FillRemaining(0, 1, starts, candidate);
        }
        // The candidate is recorded when it is complete, or when IsMinWidthEnforced() is false, in which case
        // a partial result is also kept.
        if (RemainingCount == 0 || !IsMinWidthEnforced())
        {
            candidate.remainingParts = RemainingCount;
            candidates.Add(candidate);
            double weight = candidate.GetTotalWeight();
            if (IsMinWidthEnforced() && starts.GetCount() > 1)
            {
                // Improvement runs forward from the first section over 12 spacing levels, then
                // backward from the last entry over 11 levels; weight carries the best total found
                // so far.
                ImproveCandidate(0, 1, 12, starts, candidate, ref weight);
                ImproveCandidate(candidate.entries.Count - 1, -1, 11, starts, candidate, ref weight);
            }
            bestWeight = weight;
        }
        // The candidate's placements are released so the next pass starts from empty facades; its
        // data stays in candidates for a later commit.
        ApplyCandidate(candidate, false);
        return starts.GetCount() > 1;
    }

    /// <summary>
    /// Retries the unfilled space of each section up to 11 times, each time multiplying weightRatio
    /// by 0.96 (0.98 becomes 0.9408, then about 0.9032), and stops once everything is placed. A
    /// last round without trimming follows if parts still remain, and the saved ratio is restored
    /// at the end.
    /// </summary>
    private void FillRemaining(int index, int step, IntList starts, NestingOptimizer.PlacementCandidate candidate)
    {
        double savedRatio = weightRatio;
        for (int i = 0; i < 11; i++)
        {
            weightRatio *= 0.96;
            PlaceSections(index, step, starts, candidate, true);
            if (RemainingCount == 0)
            {
                break;
            }
        }
        if (RemainingCount > 0)
        {
            weightRatio = 0.01;
            PlaceSections(index, step, starts, candidate, false);
        }
        weightRatio = savedRatio;
    }

    /// <summary>
    /// Walks the sections from index by step, where 1 goes forward and -1 goes backward.
    /// </summary>
    private void PlaceSections(int index, int step, IntList starts, NestingOptimizer.PlacementCandidate candidate, bool trim)
    {
        for (; index >= 0 && index < starts.GetCount(); index += step)
        {
            int first = starts.Get(index);
            // Each section resumes after the groups it already holds; for example, start 4 with
            // two segments already filed gives first 6.
            first += candidate.GetGroupCount(index);
            int last;
            if (index < starts.GetCount() - 1)
            {
                last = starts.Get(index + 1) - 1;
            }
            else
            {
                last = GetStocks().GetCount() - 1;
            }
            if (first <= last)
            {
                PlaceRange(first, last, index, trim, candidate);
            }
        }
    }

    /// <summary>
    /// Works on a deep copy. It drops each entry's last item when that item weighs below
    /// ToolSpacing, then refills. The copy is kept only when it places everything at a lower total
    /// weight. Afterwards the copy's placements are released and the source's reapplied.
    /// </summary>
    private void TryImproveCandidate(int index, int step, IntList starts, NestingOptimizer.PlacementCandidate source, ref double bestTotal)
    {
        SegmentList group;
        ChainNode node;
        NestingOptimizer.PlacementCandidate copy = new NestingOptimizer.PlacementCandidate(source);
        // The copy constructor does not carry remainingParts, so this starts at zero and counts
        // only the parts freed below.
        RemainingCount = copy.remainingParts;
        for (int i = 0; i < copy.entries.Count; i++)
        {
            group = copy.entries[i].group;
            int last = group.Count() - 1;
            if (group.Count() > 0 && group.GetWeights().Get(last) < ToolSpacing)
            {
                node = group.GetItem(last);
                RemainingCount += node.CountParts();
                // The dropped node is released from every facade so the refill can use its space.
                ApplyNodeToWorkers(node, false);
                group.RemoveItemAt(last);
            }
        }
        PlaceSections(index, step, starts, copy, true);
        if (RemainingCount == 0 && copy.GetTotalWeight() < bestTotal)
        {
            copy.remainingParts = 0;
            candidates.Add(copy);
            bestTotal = copy.GetTotalWeight();
        }
        // The copy's placements are released and the source's are reapplied, leaving the facades
        // as they were before the call.
        ApplyCandidate(copy, false);
        ApplyCandidate(source, true);
    }

    /// <summary>
    /// Lowers ToolSpacing from 0.99 in steps of 0.99/divisions and tries one improvement at each
    /// level. With 12 divisions the levels are 0.99, 0.9075, 0.825 and so on toward 0;
    /// floating-point rounding decides whether the last level near 0 runs. bestTotal carries over,
    /// so a copy is kept only when it beats every copy kept before it.
    /// </summary>
    private void ImproveCandidate(int index, int step, int divisions, IntList starts, NestingOptimizer.PlacementCandidate candidate, ref double bestTotal)
    {
        double savedSpacing = ToolSpacing;
        double top = 0.99;
        double stepSize = top / divisions;
        double level = top;
        while (level >= 0d)
        {
            ToolSpacing = level;
            TryImproveCandidate(index, step, starts, candidate, ref bestTotal);
            level -= stepSize;
        }
        ToolSpacing = savedSpacing;
    }

    protected override bool PlaceParts()
    {
        bool result = true;
        if (!InitializeRun())
        {
            return false;
        }
        CreateWorkers();
        InitPlacementContext();
        if (GetWastePieces() != null)
        {
            GetWastePieces().Clear();
        }
        GetSegments().Clear();
        candidates.Clear();
        GetCutTree().ClearAll();
        // The cut tree gets one node per stock.
        GetCutTree().SetNodeCount(GetStocks().GetCount());
        // Without uniform width, the two looser passes run only when the first pass found several
        // strip starts. With uniform width, a successful first pass is followed by two mirrored
        // passes and one more unmirrored pass with lower spacing.
        if (!uniformWidth)
        {
            if (RunPass(false, 0.98, 0.91))
            {
                RunPass(false, 0.93, 0.85);
                RunPass(false, 0.83, 0.72);
            }
        }
        else if (RunPass(false, 0.98, 0.97))
        {
            RunPass(true, 0.98, 0.97);
            RunPass(true, 0.92, 0.95);
            RunPass(false, 0.98, 0.91);
        }
        if (candidates.Count == 0)
        {
            if (GetWasteMode() != ObjectiveKind.Any)
            {
                ErrorMessage = "Could not place all parts. Try to relax the waste part sizes restrictions and run agian.";
            }
            else
            {
                ErrorMessage = "Could not place all parts";
            }
            return false;
        }
        // Reached only when at least one candidate exists, so ChooseBestCandidate always has a
        // choice.
        ChooseBestCandidate();
        return result;
    }

    private sealed class PartGroupComparer : IComparer<SegmentList>
    {
        private CostModel costModel;

        public PartGroupComparer(CostModel model)
        {
            costModel = model;
        }

        /// <summary>
        /// Orders groups so that fewer segments come first. With equal counts it prefers a higher
        /// weight for single-segment groups and a lower last weight for longer ones. After that it
        /// prefers a larger free area on the last item, then a larger free block area on that
        /// item's last node, then a smaller total free length. Example: counts 2 and 3 give -1, so
        /// x sorts first.
        /// </summary>
        public int Compare(SegmentList x, SegmentList y)
        {
            int result = x.Count() - y.Count();
            if (result == 0)
            {
                if (x.Count() == 1)
                {
                    result = Math.Sign(y.GetWeights().Get(0) - x.GetWeights().Get(0));
                }
                else if (x.Count() > 1)
                {
                    double lastX = x.GetWeights().Get(x.Count() - 1);
                    double lastY = y.GetWeights().Get(y.Count() - 1);
                    result = Math.Sign(lastX - lastY);
                }
                if (result == 0)
                {
                    long valueX = x.GetItem(x.Count() - 1).GetFreeArea();
                    long valueY = y.GetItem(x.Count() - 1).GetFreeArea();
                    // The operands are swapped (y minus x), so the larger free area sorts first.
                    result = Math.Sign(valueY - valueX);
                    if (result == 0)
                    {
                        valueX = x.GetItem(x.Count() - 1).GetLast().GetFreeBlockArea();
                        valueY = y.GetItem(x.Count() - 1).GetLast().GetFreeBlockArea();
                        result = Math.Sign(valueY - valueX);
                        if (result == 0)
                        {
                            int costX = 0;
                            int costY = 0;
                            for (int j = 0; j < x.Count(); j++)
                            {
                                costX += costModel.GetFreeLength(x.GetItem(j));
                                costY += costModel.GetFreeLength(y.GetItem(j));
                            }
                            result = costX - costY;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one section's segments together with a base weight. AddGroup sets that weight to the
    /// area of the section's start stock, not to a segment weight.
    /// </summary>
    private sealed class WeightedGroup
    {
        public int startIndex;
        public int sheetIndex;
        public SegmentList group;
        private double weight;

        public WeightedGroup(int start, int sheet, SegmentList segments, double groupWeight)
        {
            this.startIndex = start;
            this.sheetIndex = sheet;
            this.group = segments;
            this.weight = groupWeight;
        }

        public NestingOptimizer.WeightedGroup CopyEntry()
        {
            // The copy holds group.Clone() instead of the source's list, so TryImproveCandidate
            // removes items from the clone.
            return new NestingOptimizer.WeightedGroup(this.startIndex, this.sheetIndex, this.group.Clone(), this.weight);
        }

        /// <summary>
        /// Example: a 2000 by 1000 start stock with three segments gives 6,000,000, so a lower
        /// candidate total means fewer or smaller sheets.
        /// </summary>
        public double GetWeight()
        {
            return this.weight * this.group.Count();
        }
    }

    /// <summary>
    /// One pass's result: one entry per section, plus the number of parts left unplaced when the
    /// candidate was recorded.
    /// </summary>
    private sealed class PlacementCandidate
    {
        public bool isMirrored;
        public int remainingParts;
        public List<NestingOptimizer.WeightedGroup> entries = new List<NestingOptimizer.WeightedGroup>();

        public PlacementCandidate(bool mirrored)
        {
            isMirrored = mirrored;
        }

        /// <summary>
        /// Copies isMirrored and each entry through CopyEntry; remainingParts keeps its default
        /// value.
        /// </summary>
        public PlacementCandidate(NestingOptimizer.PlacementCandidate source)
        {
            isMirrored = source.isMirrored;
            for (int i = 0; i < source.entries.Count; i++)
            {
                entries.Add(source.entries[i].CopyEntry());
            }
        }

        /// <summary>
        /// A group for a section that already has an entry is appended to that entry and re-sorted
        /// by weight, keeping the entry's original start and area. Otherwise a new entry is
        /// created, weighted by the start stock's width times height.
        /// </summary>
        public void AddGroup(int start, int sheet, SegmentList group, SeriesList pieces)
        {
            double area = pieces.GetItem(start).GetWidth() * pieces.GetItem(start).GetHeight();
            NestingOptimizer.WeightedGroup entry;
            for (int i = 0; i < entries.Count; i++)
            {
                entry = entries[i];
                if (entry.sheetIndex == sheet)
                {
                    entry.group.AppendFrom(group);
                    entry.group.SortByWeight();
                    return;
                }
            }
            entries.Add(new NestingOptimizer.WeightedGroup(start, sheet, group, area));
        }

        public double GetTotalWeight()
        {
            double total = 0d;
            for (int i = 0; i < entries.Count; i++)
            {
                total += entries[i].GetWeight();
            }
            return total;
        }

        /// <summary>
        /// Returns the number of segments already held for a section, or 0 when the section has no
        /// entry.
        /// </summary>
        public int GetGroupCount(int sheet)
        {
            NestingOptimizer.WeightedGroup entry;
            for (int i = 0; i < entries.Count; i++)
            {
                entry = entries[i];
                if (entry.sheetIndex == sheet)
                {
                    return entry.group.Count();
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Runs one search on its own facade, either on a thread or inline, and collects the resulting
    /// groups; the owner reads them only after IsDone is true.
    /// </summary>
    private sealed class LayoutWorker
    {
        private Thread thread;

        public NestingFacade facade;

        public bool isPrimary;
        public bool isSecondary;
        public bool isMirrored;
        public bool skipSplit;
        private List<SegmentList> groups = new List<SegmentList>();
        public int startIndex = -1;
        public int endIndex = -1;
        public int sheetIndex = -1;
        /// <summary>
        /// Receives span from RunWorker and passes it to CanFit and to the planner as the sheet
        /// width.
        /// </summary>
        public int stockIndex = -1;
        /// <summary>
        /// Receives stripPartCount from RunWorker and is used as the sheet height.
        /// </summary>
        public int pairIndex = -1;

        /// <summary>
        /// Uses chain areas as weights. The threshold is (first + second-to-last) / 1.85, and every
        /// item after the first whose weight falls below it reduces the kept count. Example: 10, 8
        /// and 4 give a threshold of about 9.73, so both 8 and 4 count and one item is kept.
        /// Callers pass groups of at least two items.
        /// </summary>
        private void TrimToAverage(SegmentList group)
        {
            DoubleList weights = new DoubleList();
            weights.SetCount(group.Count());
            int i = 0;
            for (; i < weights.GetCount(); i++)
            {
                weights.Set(i, this.facade.GetNester().GetCostModel().GetChainArea(group.GetItem(i)));
            }
            double firstWeight = weights.Get(0);
            double secondLastWeight = weights.Get(weights.GetCount() - 2);
            double threshold = (secondLastWeight + firstWeight) / 1.85;
            int keepCount = group.Count();
            i = 1;
            for (; i < weights.GetCount(); i++)
            {
                if (weights.Get(i) < threshold)
                {
                    keepCount--;
                }
            }
            this.facade.TrimPlacements(group, keepCount);
        }

        /// <summary>
        /// Removes this worker's earlier groups from its own facade before a new search.
        /// </summary>
        private void ReleaseGroups()
        {
            for (int i = 0; i < GetGroups().Count; i++)
            {
                this.facade.AddAllPlacements(GetGroups()[i], false);
            }
        }

        /// <summary>
        /// Fits segments with the given mirroring, applies them, and trims them to at most the
        /// range length. For example, range 4–6 with five segments keeps 3. It then adds a planned
        /// copy and a marked clone as groups. When split is set and there are at least two
        /// segments, it builds a second group: trimmed to average, extended by a fit with the
        /// mirroring flags swapped, capped and trimmed again, then planned.
        /// </summary>
        private void BuildLayouts(int first, int last, bool mirrored, bool split)
        {
            if (first > last)
            {
                return;
            }
            this.ReleaseGroups();

            this.facade.CanFit(this.stockIndex, this.pairIndex, this.sheetIndex, mirrored, !mirrored, false);
            SegmentList segments = this.facade.GetNester().GetSegments();
            this.facade.ApplyParts(segments);
            int count = Math.Min(segments.Count(), last - first + 1);
            if (count <= 0)
            {
                return;
            }
            int splitCount = 0;
            this.facade.TrimPlacements(segments, count);

            if (count > 0)
            {
                this.PlanSegments(segments);
                SegmentList group = segments.Clone();
                group.SetMarked(true);
                GetGroups().Add(group);

                SegmentList splitGroup = null;
                if (group.Count() >= 2)
                {
                    if (split)
                    {
                        splitGroup = group.Clone();
                        this.TrimToAverage(splitGroup);
                        this.facade.CanFit(this.stockIndex, this.pairIndex, this.sheetIndex, !mirrored, mirrored, false);
                        segments = this.facade.GetNester().GetSegments();
                        if (segments.Count() > 0)
                        {
                            this.facade.ApplyParts(segments);
                            for (int i = 0; i < segments.Count(); i++)
                            {
                                splitGroup.Append(segments.GetItem(i).Clone());
                            }
                            splitCount = Math.Min(splitGroup.Count(), last - first + 1);
                            this.facade.TrimPlacements(splitGroup, splitCount);
                            GetGroups().Add(splitGroup);
                            this.PlanSegments(splitGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The unmirrored role needs isPrimary and the mirrored role needs isSecondary.
        /// </summary>
        public bool CanRun()
        {
            if ((!this.isPrimary && !this.isMirrored) || (!this.isSecondary && this.isMirrored))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each role may split only when the other role's flag is set: the mirrored run passes
        /// isPrimary and the unmirrored run passes isSecondary.
        /// </summary>
        private void Run()
        {
            if (this.isMirrored)
            {
                this.BuildLayouts(this.startIndex, this.endIndex, this.isMirrored, this.isPrimary);
                return;
            }
            this.BuildLayouts(this.startIndex, this.endIndex, this.isMirrored, this.isSecondary);
        }

        /// <summary>
        /// Skipped when skipSplit is set, which RunWorker copies from uniformWidth. The planner
        /// works on an unmarked clone with this worker's strip values, parts, mode and kerf, and a
        /// non-empty result becomes an extra group.
        /// </summary>
        private void PlanSegments(SegmentList group)
        {
            if (this.skipSplit)
            {
                return;
            }
            SegmentList copy = group.Clone();
            copy.SetMarked(false);
            SegmentPlanner planner = new SegmentPlanner();
            planner.SetFacade(this.facade);
            planner.Segments = copy;
            planner.SetSheetWidth(this.stockIndex);
            planner.SetSheetHeight(this.pairIndex);
            planner.Parts = this.facade.GetNester().parts;
            planner.SetSearchMode(this.sheetIndex);
            planner.SetKerf(this.facade.GetNester().kerf);
            planner.OnCompleted();
            if (copy.Count() > 0)
            {
                GetGroups().Add(copy);
            }
        }

        public void RunSynchronously()
        {
            // With thread null, IsDone reports true right after the inline run.
            this.thread = null;
            if (this.CanRun())
            {
                this.Run();
            }
        }

        public void StartThread()
        {
            this.thread = null;
            // When CanRun is false the thread stays null, so IsDone is true at once.
            if (this.CanRun())
            {
                this.thread = new Thread(new ThreadStart(this.Run));
                this.thread.Start();
            }
        }

        public bool IsDone()
        {
            if (this.thread == null)
            {
                return true;
            }
            // Each check sleeps 1 ms, which paces the polling loop in WaitForWorkers.
            Thread.Sleep(1);
            return this.thread.ThreadState == ThreadState.Stopped;
        }

        /// <summary>
        /// Returns the live list, which callers clear and read directly.
        /// </summary>
        public List<SegmentList> GetGroups()
        {
            return groups;
        }
    }
}
