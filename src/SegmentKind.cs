using System.Runtime.InteropServices;

/// <summary>
/// What a RouteNode segment is: a guillotine cut (Line), a pre-cut (Arc), or a trim cut of a
/// pre-cut (Text). RouteSet.Collect sorts the segments into its series by this.
/// </summary>
[ComVisible(false)]
public enum SegmentKind
{
    Line,
    Arc,
    Text
}
