/*
 * Routes every display-list call CXPSReader makes through one static unsafe class to
 * DisplayListEngine, handing arguments and results through unchanged. The reader loads the module
 * only while its handle is IntPtr.Zero and keeps the handle. The drawing calls take the
 * display-list handle and pointers that the caller has pinned or stack-allocated for the length of
 * the call.
 */
using System;

/// <summary>
/// Imports of the host's display-list engine: the kernel's loading and freeing of the engine's module,
/// and the engine's entry points that CXPSReader calls. Each forwards to the function of the same
/// name in the engine, here its stand-in in stubs/ (DisplayListEngine).
/// </summary>
unsafe static class CDLImport
{
    /// <summary>
    /// LoadCDLModule passes this name to LoadLibrary on every call while no module handle is held
    /// yet.
    /// </summary>
    internal const string CDLModuleName = "CDL.dll";

    /// <summary>
    /// LoadCDLModule treats a return of IntPtr.Zero as a failed load, and ReadPage then writes an
    /// error message.
    /// </summary>
    internal static IntPtr LoadLibrary(string lpFileName)
    {
        return DisplayListEngine.LoadLibrary(lpFileName);
    }

    internal static bool FreeLibrary(IntPtr hModule)
    {
        return DisplayListEngine.FreeLibrary(hModule);
    }

    /// <summary>
    /// SetDLHeader treats any non-zero return as success. bleedBox holds left, top, right and
    /// bottom as CopyRect writes them. languageLength counts UTF-16 units and leaves out the
    /// terminator that the caller also writes.
    /// </summary>
    internal static int CDL_SetHeader(IntPtr handler, double width, double height, double* bleedBox, ushort* language, int languageLength)
    {
        return DisplayListEngine.CDL_SetHeader(handler, width, height, bleedBox, language, languageLength);
    }

    internal static void CDL_SetProperty(IntPtr handler, ushort* name, int nameLength, ushort* value, int valueLength)
    {
        DisplayListEngine.CDL_SetProperty(handler, name, nameLength, value, valueLength);
    }

    /// <summary>
    /// elementType is the reader's ElementType on top of its stack, and fillRule is WPF's FillRule.
    /// CDL_EndPath ends the path this call begins.
    /// </summary>
    internal static void CDL_BeginPath(IntPtr handler, int elementType, int fillRule)
    {
        DisplayListEngine.CDL_BeginPath(handler, elementType, fillRule);
    }

    internal static void CDL_MoveTo(IntPtr handler, double x, double y)
    {
        DisplayListEngine.CDL_MoveTo(handler, x, y);
    }

    /// <summary>
    /// count is in points, not doubles, and the first pair is the current point. One LineSegment
    /// gives a count of 2 and four doubles.
    /// </summary>
    internal static void CDL_PolyLine(IntPtr handler, double* points, int count)
    {
        DisplayListEngine.CDL_PolyLine(handler, points, count);
    }

    internal static void CDL_PolyBezier(IntPtr handler, double* points, int count)
    {
        DisplayListEngine.CDL_PolyBezier(handler, points, count);
    }

    internal static void CDL_ClosePath(IntPtr handler)
    {
        DisplayListEngine.CDL_ClosePath(handler);
    }

    /// <summary>
    /// fill and stroke are each 1 or 0. A clip passes 0 for both.
    /// </summary>
    internal static void CDL_EndPath(IntPtr handler, int fill, int stroke)
    {
        DisplayListEngine.CDL_EndPath(handler, fill, stroke);
    }

    /// <summary>
    /// Called after an element whose clip was pushed, once its content is sent.
    /// </summary>
    internal static void CDL_PopClip(IntPtr handler)
    {
        DisplayListEngine.CDL_PopClip(handler);
    }

    /// <summary>
    /// isPen is 1 or 0, and color is packed as ARGB by ColorToArgb. matrix holds M11, M12, M21,
    /// M22, OffsetX and OffsetY.
    /// </summary>
    internal static void CDL_SetBrush(IntPtr handler, int isPen, int brushType, uint color, double opacity, double* viewBox, double* viewPort, int tileMode, double* matrix)
    {
        DisplayListEngine.CDL_SetBrush(handler, isPen, brushType, color, opacity, viewBox, viewPort, tileMode, matrix);
    }

    /// <summary>
    /// bitsPerPixel comes from SetBitmapBits as 24 or 32. bits holds stride times height bytes.
    /// </summary>
    internal static void CDL_SetBitmap(IntPtr handler, int isPen, int width, int height, int bitsPerPixel, int stride, byte* bits)
    {
        DisplayListEngine.CDL_SetBitmap(handler, isPen, width, height, bitsPerPixel, stride, bits);
    }

    internal static void CDL_SetPen(IntPtr handler, double width, int startCap, int endCap, int dashCap, int lineJoin, double miterLimit, double* dashes, int dashCount, double dashOffset)
    {
        DisplayListEngine.CDL_SetPen(handler, width, startCap, endCap, dashCap, lineJoin, miterLimit, dashes, dashCount, dashOffset);
    }

    internal static void CDL_SetFont(IntPtr handler, ushort* fontName, int fontNameLength, ushort* fontUri, int fontUriLength, double emSize, int styleSimulations)
    {
        DisplayListEngine.CDL_SetFont(handler, fontName, fontNameLength, fontUri, fontUriLength, emSize, styleSimulations);
    }

    /// <summary>
    /// glyphOffsets is null when the offsets are linear, and matrix is null when the glyphs are not
    /// transformed.
    /// </summary>
    internal static void CDL_DrawText(IntPtr handler, double x, double y, ushort* text, ushort* glyphIndices, int count, double* advances, double* glyphOffsets, double* matrix, int bidiLevel, int isSideways)
    {
        DisplayListEngine.CDL_DrawText(handler, x, y, text, glyphIndices, count, advances, glyphOffsets, matrix, bidiLevel, isSideways);
    }

    /// <summary>
    /// After a linked element, this is called with null, 0, -1 and null to end the link. targetPage
    /// is -1 for a target outside the document.
    /// </summary>
    internal static void CDL_SetLink(IntPtr handler, ushort* uri, int uriLength, int targetPage, double* targetRect)
    {
        DisplayListEngine.CDL_SetLink(handler, uri, uriLength, targetPage, targetRect);
    }
}
