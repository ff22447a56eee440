using System.Runtime.InteropServices;

/// <summary>
/// How deep the layout search goes: the value is LayoutSolver's recursion depth limit. Combined
/// runs a Fast and a Thorough search and keeps the better result.
/// </summary>
[ComVisible(false)]
public enum SearchMode
{
	Fast = 2,
	Balanced = 4,
	Combined = 4,
	Thorough = 5
}
