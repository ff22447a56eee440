using System.Runtime.InteropServices;

/// <summary>
/// Which coordinate StructList compares and scores its points by.
/// </summary>
[ComVisible(false)]
public enum SortKey
{
    ByX,
    ByY,
    ByArea
}
