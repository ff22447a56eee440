/*
 * Declares a two-int callback that returns an int and is hidden from COM.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public delegate int IntPairDelegate(int left, int right);
