/*
 * Builds and configures an optimizer from a numeric algorithm code: a line solver, a sheet packer,
 * one of three nesting solvers, or a schedule builder for any unlisted code. Every result gets the
 * waste settings, segments and sheet limit, and nesting solvers also get the motion settings,
 * routes, capacity rule and digits.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LordeMex;


[ComVisible(false)]
public sealed class OptimizerFactory
{
	public OptimizerFactory()
	{
	}

	public static CuttingOptimizerBase Create(int algorithm, int repeatCount, double leadInLength, double leadOutLength, double pierceLength, double retractLength, RouteSet routes, CapacityRule capacityRule, List<Coordinate> segments, int sheetLimit, double rampLength, double overtravelLength, double kerfOffset, double dwellTime, ObjectiveKind wasteMode, double minimalWaste, double maximalWaste, double toolSpacing, double groupingThreshold, int reserved, int decimalDigits)
	{
		CuttingOptimizerBase optimizer = null;
		NestingSolver nestingSolver = null;
		// A positive repeat count or sheet limit forces ParallelSolver for every nesting code,
		// ahead of the grouping threshold.
		bool useParallel = repeatCount > 0 || sheetLimit > 0;
		switch (algorithm)
		{
		case 1:
			optimizer = new SheetPacker();
			break;
		// Codes 2, 4, 6, 9 and 10 all build a LineSolver with the same routes and capacity rule.
		// Search mode is Thorough for 2, Fast for 4 and 6, and Balanced for 9 and 10, and codes 6
		// and 9 add placement option 1.
		case 2:
			optimizer = new LineSolver();
			((LineSolver)optimizer).SetCutTree(routes);
			((LineSolver)optimizer).SetWastePieces(capacityRule);
			((LineSolver)optimizer).SetSearchMode(SearchMode.Thorough);
			break;
		case 4:
			optimizer = new LineSolver();
			((LineSolver)optimizer).SetCutTree(routes);
			((LineSolver)optimizer).SetWastePieces(capacityRule);
			((LineSolver)optimizer).SetSearchMode(SearchMode.Fast);
			break;
		// Codes 3, 5, 7, 11 and 12 choose ParallelSolver, else GroupedSolver when
		// groupingThreshold is above 0, else NestingOptimizer; e.g. repeat 0, limit 0, threshold
		// 0.5 give GroupedSolver. Modes: Thorough for 3, Fast for 5 and 7, Balanced for 11 and 12,
		// with placement option 1 on 7 and 11.
		case 3:
			if (useParallel)
			{
				nestingSolver = new ParallelSolver();
			}
			else if (groupingThreshold > 0)
			{
				nestingSolver = new GroupedSolver();
			}
			else
			{
				nestingSolver = new NestingOptimizer();
			}
			nestingSolver.SetSearchMode(SearchMode.Thorough);
			break;
		case 5:
			if (useParallel)
			{
				nestingSolver = new ParallelSolver();
			}
			else if (groupingThreshold > 0)
			{
				nestingSolver = new GroupedSolver();
			}
			else
			{
				nestingSolver = new NestingOptimizer();
			}
			nestingSolver.SetSearchMode(SearchMode.Fast);
			break;
		case 6:
			optimizer = new LineSolver();
			((LineSolver)optimizer).SetCutTree(routes);
			((LineSolver)optimizer).SetWastePieces(capacityRule);
			((LineSolver)optimizer).SetSearchMode(SearchMode.Fast);
			((LineSolver)optimizer).SetPlacementOption(1);
			break;
		case 7:
			if (useParallel)
			{
				nestingSolver = new ParallelSolver();
			}
			else if (groupingThreshold > 0)
			{
				nestingSolver = new GroupedSolver();
			}
			else
			{
				nestingSolver = new NestingOptimizer();
			}
			nestingSolver.SetSearchMode(SearchMode.Fast);
			nestingSolver.SetPlacementOption(1);
			break;
		case 9:
			optimizer = new LineSolver();
			((LineSolver)optimizer).SetCutTree(routes);
			((LineSolver)optimizer).SetWastePieces(capacityRule);
			((LineSolver)optimizer).SetSearchMode(SearchMode.Balanced);
			((LineSolver)optimizer).SetPlacementOption(1);
			break;
		case 11:
			if (useParallel)
			{
				nestingSolver = new ParallelSolver();
			}
			else if (groupingThreshold > 0)
			{
				nestingSolver = new GroupedSolver();
			}
			else
			{
				nestingSolver = new NestingOptimizer();
			}
			nestingSolver.SetSearchMode(SearchMode.Balanced);
			nestingSolver.SetPlacementOption(1);
			break;
		case 10:
			optimizer = new LineSolver();
			((LineSolver)optimizer).SetCutTree(routes);
			((LineSolver)optimizer).SetWastePieces(capacityRule);
			((LineSolver)optimizer).SetSearchMode(SearchMode.Balanced);
			break;
		case 12:
			if (useParallel)
			{
				nestingSolver = new ParallelSolver();
			}
			else if (groupingThreshold > 0)
			{
				nestingSolver = new GroupedSolver();
			}
			else
			{
				nestingSolver = new NestingOptimizer();
			}
			nestingSolver.SetSearchMode(SearchMode.Balanced);
			break;
		// Every other code, 0 and 8 included, yields a ScheduleBuilder.
		default:
			optimizer = new ScheduleBuilder();
			break;
		}
		// The nesting solver becomes the returned optimizer, so it also receives the shared
		// settings below.
		if (nestingSolver != null)
		{
			optimizer = nestingSolver;
		}
		optimizer.SetWasteMode(wasteMode);
		optimizer.SetMinimalWaste(minimalWaste);
		optimizer.SetMaximalWaste(maximalWaste);
		optimizer.SetSegments(segments);
		optimizer.SetSheetLimit(sheetLimit);
		if (nestingSolver != null)
		{
			nestingSolver.SetSegments(segments);
			nestingSolver.SetSheetLimit(sheetLimit);
			nestingSolver.SetRampLength(rampLength);
			nestingSolver.SetOvertravelLength(overtravelLength);
			nestingSolver.SetKerfOffset(kerfOffset);
			nestingSolver.SetDwellTime(dwellTime);
			nestingSolver.SetLeadInLength(leadInLength);
			nestingSolver.SetLeadOutLength(leadOutLength);
			nestingSolver.SetPierceLength(pierceLength);
			nestingSolver.SetRepeatCount(repeatCount);
			nestingSolver.SetRetractLength(retractLength);
			nestingSolver.SetCutTree(routes);
			nestingSolver.SetWastePieces(capacityRule);
			nestingSolver.SetToolSpacing(toolSpacing);
			nestingSolver.decimalDigits = decimalDigits;
		}
		return optimizer;
	}
}
