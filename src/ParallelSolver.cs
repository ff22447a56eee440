using System.Runtime.InteropServices;

/// <summary>
/// The row-by-row strip layout of NestingSolver, one strip per sheet, used when a repeat count or
/// a sheet limit is set: no strip starts past the sheet limit.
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
}
