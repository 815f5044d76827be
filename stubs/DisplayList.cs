// Stand-in for the host's display-list engine, the module the XPS reader (XpsReader) loads and calls
// through its CDLImport class. The engine is not rebuilt: every call it receives writes one line (its
// name and arguments, text included) to DisplayListEngine.Output, the console unless a caller sets
// another writer. LoadLibrary and FreeLibrary stand in for the kernel's loading of this module: only
// the engine's module name loads, and the module counts its loads.
using System;
using System.Globalization;
using System.IO;
using System.Text;

public static unsafe class DisplayListEngine
{
    /// <summary>Where the call lines go; Console.Out when null.</summary>
    public static TextWriter Output;

    private const string ModuleName = "CDL.dll";
    /// <summary>
    /// Every successful load in this stub hands back the same fixed handle, whereas Windows
    /// LoadLibrary returns the loaded module's base address.
    /// </summary>
    private static readonly IntPtr Module = (IntPtr)0xCD1;
    private static int loads;

    private static readonly string[] ElementTypes = { "geometry", "clip", "glyph" };
    private static readonly string[] BrushTypes = { "solid", "image", "visual", "lineargradient", "radialgradient" };

    public static IntPtr LoadLibrary(string fileName)
    {
        // Only the file-name part is compared and no file is opened, so any directory before
        // CDL.dll loads here, unlike Windows LoadLibrary, which searches for the file and fails
        // when it is missing.
        if (!string.Equals(Path.GetFileName(fileName), ModuleName, StringComparison.OrdinalIgnoreCase))
        {
            Write("LoadLibrary " + fileName + ": not found");
            return IntPtr.Zero;
        }
        loads++;
        Write("LoadLibrary " + fileName + " module=" + Module + " loads=" + loads);
        return Module;
    }

    public static bool FreeLibrary(IntPtr module)
    {
        if (module != Module || loads == 0)
        {
            Write("FreeLibrary module=" + module + ": not loaded");
            return false;
        }
        loads--;
        Write("FreeLibrary module=" + module + " loads=" + loads);
        return true;
    }

    public static int CDL_SetHeader(IntPtr handler, double width, double height, double* bleedBox, ushort* language, int languageLength)
    {
        Write("CDL_SetHeader dl=" + handler + " size=" + Num(width) + "x" + Num(height) + " bleedbox=" + Numbers(bleedBox, 4)
              + " lang=" + Text(language, languageLength));
        return handler != IntPtr.Zero ? 1 : 0;
    }

    public static void CDL_SetProperty(IntPtr handler, ushort* name, int nameLength, ushort* value, int valueLength)
    {
        Write("CDL_SetProperty dl=" + handler + " " + Text(name, nameLength) + "=" + Quote(Text(value, valueLength)));
    }

    public static void CDL_BeginPath(IntPtr handler, int elementType, int fillRule)
    {
        Write("CDL_BeginPath dl=" + handler + " " + Name(ElementTypes, elementType) + (fillRule == 0 ? " evenodd" : " nonzero"));
    }

    public static void CDL_MoveTo(IntPtr handler, double x, double y)
    {
        Write("CDL_MoveTo dl=" + handler + " " + Points(new[] { x, y }, 1));
    }

    public static void CDL_PolyLine(IntPtr handler, double* points, int count)
    {
        Write("CDL_PolyLine dl=" + handler + " " + Points(points, count));
    }

    public static void CDL_PolyBezier(IntPtr handler, double* points, int count)
    {
        Write("CDL_PolyBezier dl=" + handler + " " + Points(points, count));
    }

    public static void CDL_ClosePath(IntPtr handler)
    {
        Write("CDL_ClosePath dl=" + handler);
    }

    public static void CDL_EndPath(IntPtr handler, int fill, int stroke)
    {
        Write("CDL_EndPath dl=" + handler + " fill=" + fill + " stroke=" + stroke);
    }

    public static void CDL_PopClip(IntPtr handler)
    {
        Write("CDL_PopClip dl=" + handler);
    }

    public static void CDL_SetBrush(IntPtr handler, int isPen, int brushType, uint color, double opacity, double* viewBox, double* viewPort, int tileMode, double* matrix)
    {
        Write("CDL_SetBrush dl=" + handler + (isPen != 0 ? " pen " : " fill ") + Name(BrushTypes, brushType) + " color=#" + color.ToString("X8")
              + " opacity=" + Num(opacity) + (tileMode < 0 ? "" : " viewbox=" + Numbers(viewBox, 4) + " viewport=" + Numbers(viewPort, 4) + " tile=" + tileMode)
              + " matrix=" + Numbers(matrix, 6));
    }

    public static void CDL_SetBitmap(IntPtr handler, int isPen, int width, int height, int bitsPerPixel, int stride, byte* bits)
    {
        long sum = 0;
        for (long i = 0; i < (long)stride * height; i++)
        {
            sum += bits[i];
        }
        Write("CDL_SetBitmap dl=" + handler + (isPen != 0 ? " pen " : " fill ") + width + "x" + height + "x" + bitsPerPixel + " stride=" + stride + " bytesum=" + sum);
    }

    public static void CDL_SetPen(IntPtr handler, double width, int startCap, int endCap, int dashCap, int lineJoin, double miterLimit, double* dashes, int dashCount, double dashOffset)
    {
        Write("CDL_SetPen dl=" + handler + " width=" + Num(width) + " caps=" + startCap + "," + endCap + "," + dashCap + " join=" + lineJoin
              + " miter=" + Num(miterLimit) + " dashes=" + Numbers(dashes, dashCount) + " offset=" + Num(dashOffset));
    }

    public static void CDL_SetFont(IntPtr handler, ushort* fontName, int fontNameLength, ushort* fontUri, int fontUriLength, double emSize, int styleSimulations)
    {
        Write("CDL_SetFont dl=" + handler + " " + Text(fontName, fontNameLength) + " uri=" + Text(fontUri, fontUriLength) + " em=" + Num(emSize)
              + " simulations=" + styleSimulations);
    }

    public static void CDL_DrawText(IntPtr handler, double x, double y, ushort* text, ushort* glyphIndices, int count, double* advances, double* glyphOffsets, double* matrix, int bidiLevel, int isSideways)
    {
        StringBuilder glyphs = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            glyphs.Append(i == 0 ? "" : ",").Append(glyphIndices[i]);
        }
        Write("CDL_DrawText dl=" + handler + " at " + Points(new[] { x, y }, 1) + " " + Quote(Text(text, count)) + " glyphs=" + glyphs
              + " advances=" + Numbers(advances, count) + " offsets=" + Numbers(glyphOffsets, 2 * count) + " matrix=" + Numbers(matrix, 6)
              + " bidi=" + bidiLevel + " sideways=" + isSideways);
    }

    public static void CDL_SetLink(IntPtr handler, ushort* uri, int uriLength, int targetPage, double* targetRect)
    {
        Write("CDL_SetLink dl=" + handler + (uri == null ? " none" : " " + Text(uri, uriLength) + " page=" + targetPage + " rect=" + Numbers(targetRect, 4)));
    }

    private static void Write(string line)
    {
        (Output ?? Console.Out).WriteLine(line);
    }

    private static string Num(double value)
    {
        return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    private static string Name(string[] names, int index)
    {
        return index >= 0 && index < names.Length ? names[index] : index.ToString(CultureInfo.InvariantCulture);
    }

    private static string Numbers(double* values, int count)
    {
        if (values == null)
        {
            return "none";
        }
        StringBuilder text = new StringBuilder("[");
        for (int i = 0; i < count; i++)
        {
            text.Append(i == 0 ? "" : " ").Append(Num(values[i]));
        }
        return text.Append(']').ToString();
    }

    private static string Points(double[] values, int count)
    {
        fixed (double* p = values)
        {
            return Points(p, count);
        }
    }

    private static string Points(double* values, int count)
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            text.Append(i == 0 ? "(" : " (").Append(Num(values[2 * i])).Append(',').Append(Num(values[2 * i + 1])).Append(')');
        }
        return text.ToString();
    }

    private static string Text(ushort* text, int length)
    {
        return text == null ? "" : new string((char*)text, 0, length);
    }

    private static string Quote(string text)
    {
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
