using System.Runtime.InteropServices;

/// <summary>
/// Which cut directions an optimizer tries. The values are flags; Auto tries both, as Both does.
/// </summary>
[ComVisible(false)]
public enum CutDirection
{
	Vertical = 1,
	Horizontal = 2,
	Both = 3,
	Auto = 3
}
