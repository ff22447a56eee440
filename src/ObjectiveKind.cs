using System.Runtime.InteropServices;

/// <summary>
/// How waste parts are controlled: Any checks nothing, MinimalWaste (the default) rejects waste
/// below the minimal size, WasteRange keeps waste inside the minimal and maximal sizes.
/// </summary>
[ComVisible(false)]
public enum ObjectiveKind
{
	Any = 0,
	Unrestricted = 0,
	MinimizeSheets = 0,
	MinimalWaste = 1,
	Default = 1,
	WasteRange = 2
}
