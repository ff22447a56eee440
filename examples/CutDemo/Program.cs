/*
 * Runs two cutting jobs on CutEngine and prints the results. The sheet job sets the saw width and
 * trims, adds parts and sheets, then calls GuillotineSheet. It prints each part GetResultPart
 * reports, then the cuts of each used sheet. The bar job adds linear pieces and stock, calls
 * LinearStock, and lists the pieces on each used bar. Each job treats an empty message as success.
 */
using System;
using RalviLor;

/// <summary>
/// Does a caller's part: cuts parts from sheets, then pieces from bars, and prints the results.
/// </summary>
public static class Program
{
    public static void Main()
    {
        CutEngine engine = new CutEngine();
        engine.SawWidth = 4;
        engine.TrimLeft = 10;
        engine.TrimTop = 10;
        engine.AddPart(700, 400, 4, true);
        engine.AddPart(300, 250, 6, true);
        engine.AddPart(1200, 150, 2, false);
        engine.AddSheet(2000, 1000, 3);
        string message = engine.GuillotineSheet();
        // Any message other than the empty string is printed as the reason for failure.
        Console.WriteLine(message == string.Empty ? "Guillotine cutting:" : "Guillotine cutting failed: " + message);
        for (int i = 0; i < engine.PartCount; i++)
        {
            int sheet;
            double width, height, x, y;
            bool rotated;
            // A part for which GetResultPart returns false prints nothing, so the list can be
            // shorter than PartCount.
            if (engine.GetResultPart(i, out sheet, out width, out height, out x, out y, out rotated))
            {
                Console.WriteLine("  part {0}: sheet {1} at ({2}, {3}), {4} x {5}{6}", i, sheet, x, y, width, height, rotated ? ", turned" : string.Empty);
            }
        }
        for (int sheet = 0; sheet < engine.SheetCount; sheet++)
        {
            double sheetWidth, sheetHeight;
            bool used;
            // Cuts are listed only for a sheet whose lookup succeeds and that is marked used.
            if (!engine.GetSheetInfo(sheet, out sheetWidth, out sheetHeight, out used) || !used)
            {
                continue;
            }
            Console.WriteLine("  sheet {0}: {1} cuts", sheet, engine.GetSheetCutCount(sheet));
            for (int c = 0; c < engine.GetSheetCutCount(sheet); c++)
            {
                double x1, y1, x2, y2;
                engine.GetSheetCut(sheet, c, out x1, out y1, out x2, out y2);
                Console.WriteLine("    ({0}, {1}) - ({2}, {3})", x1, y1, x2, y2);
            }
        }

        // A separate engine, so none of the sheet job's parts or sheets are in the bar job.
        CutEngine bars = new CutEngine();
        bars.SawWidth = 2;
        bars.AddLinearPart(1200, 3);
        bars.AddLinearPart(700, 4);
        bars.AddLinearStock(3000, 4);
        message = bars.LinearStock();
        Console.WriteLine(message == string.Empty ? "Linear cutting:" : "Linear cutting failed: " + message);
        for (int stock = 0; stock < bars.LinearStockCount; stock++)
        {
            double length;
            bool used;
            if (bars.GetLinearStockInfo(stock, out length, out used) && used)
            {
                Console.Write("  bar {0} ({1}):", stock, length);
                // Every result piece is scanned for each used bar, and only those whose onStock
                // equals this bar print, so the work grows with bars times pieces.
                for (int i = 0; i < bars.PartCount; i++)
                {
                    int onStock;
                    double pieceLength, x;
                    if (bars.GetResultLinearPart(i, out onStock, out pieceLength, out x) && onStock == stock)
                    {
                        Console.Write(" {0} at {1};", pieceLength, x);
                    }
                }
                Console.WriteLine();
            }
        }
        Console.WriteLine("  {0} bars used, {1} offcuts", bars.UsedLinearStockCount, bars.RemainingPartCount);
    }
}
