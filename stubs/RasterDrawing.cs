// Stand-in for the native drawing engine. The renderer is not rebuilt: every drawing call
// writes one line (its name and arguments) to a TextWriter and text is measured with one
// fixed metric, so output is deterministic and readable. No pixels are drawn.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RasterDrawing
{
    public unsafe struct Engine
    {
        public int Id;
        public _BITMAPHANDLE* Bitmap;
        public int ClipDepth;
    }

    /// <summary>Style: 0 solid, 1 dash, 2 dot, 3 dashdot, 4 dashdotdot, 5 null.</summary>
    public struct Pen
    {
        public uint Color;
        public uint Width;
        public int Style;
    }

    /// <summary>
    /// Style: 0 solid, 1 null, 2 hatched. Hatch: 0 horizontal, 1 vertical, 2 up-diagonal,
    /// 3 down-diagonal, 4 cross, 5 diagonal cross.
    /// </summary>
    public struct Brush
    {
        public uint Color;
        public uint Style;
        public uint Hatch;
    }

    /// <summary>
    /// A font's vertical metrics in pixels: Height = Ascent + Descent; ExternalLeading is the gap
    /// the font adds between lines.
    /// </summary>
    public struct FontMetrics
    {
        public int Height;
        public int Ascent;
        public int Descent;
        public int ExternalLeading;
    }

    /// <summary>A table's drawing properties; the filter writes them as raw bytes at fixed offsets.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    public struct TableProperties
    {
    }

    /// <summary>The engine's row and cell drawing records; the filter only keeps pointers to them.</summary>
    public struct RowProperties
    {
    }

    /// <summary>
    /// GraphicsCell, and GraphicsRow and GraphicsTable below, have no fields in this stub, so
    /// sizeof gives 1 for each and they only serve as pointer targets; the engine's own cell, row
    /// and table records carry drawing data.
    /// </summary>
    public struct GraphicsCell
    {
    }

    public struct GraphicsRow
    {
    }

    public struct GraphicsTable
    {
    }

    public enum EngineType
    {
        Raster = 0
    }

    public enum Alignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3
    }

    public static unsafe class DrawingEngine
    {
        /// <summary>Where the call lines go; Console.Out when null.</summary>
        public static TextWriter Output;

        private static int lastEngineId;

        private static readonly string[] PenStyles = { "solid", "dash", "dot", "dashdot", "dashdotdot" };
        private static readonly string[] HatchStyles = { "horizontal", "vertical", "fdiagonal", "bdiagonal", "cross", "diagcross" };

        public static EngineType L_Drw_GetDefaultEngine()
        {
            return EngineType.Raster;
        }

        public static int L_Drw_Create(EngineType type, Engine** engine)
        {
            if (engine == null)
            {
                return -1;
            }
            Engine* created = NewEngine(null);
            *engine = created;
            Write("L_Drw_Create engine=" + created->Id);
            return 1;
        }

        public static int L_Drw_FromBitmap(EngineType type, Engine** engine, _BITMAPHANDLE* bitmap)
        {
            if (engine == null || bitmap == null || bitmap->Data == null)
            {
                return -1;
            }
            Engine* created = NewEngine(bitmap);
            *engine = created;
            Write("L_Drw_FromBitmap engine=" + created->Id + " bitmap=" + BitmapText(bitmap));
            return 1;
        }

        public static int L_Drw_Destroy(Engine* engine)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("L_Drw_Destroy engine=" + engine->Id);
            Marshal.FreeHGlobal((nint)engine);
            return 1;
        }

        public static void InitEngine(Engine* engine)
        {
            if (engine != null)
            {
                Write("InitEngine engine=" + engine->Id);
            }
        }

        public static void EndEngine(Engine* engine)
        {
            if (engine != null)
            {
                Write("EndEngine engine=" + engine->Id);
            }
        }

        public static Pen* SetDrawPen(Engine* engine, uint color, uint width, int style, Pen** pen)
        {
            Pen* p = (Pen*)Marshal.AllocHGlobal(sizeof(Pen));
            p->Color = color;
            p->Width = width;
            p->Style = style;
            if (pen != null)
            {
                *pen = p;
            }
            return p;
        }

        public static void FreeDrawPen(Engine* engine, Pen* p, Pen** pp)
        {
            if (p != null)
            {
                Marshal.FreeHGlobal((nint)p);
            }
            if (pp != null)
            {
                *pp = null;
            }
        }

        public static Brush* SetDrawBrush(Engine* engine, uint color, uint style, uint hatch, Brush** brush)
        {
            Brush* b = (Brush*)Marshal.AllocHGlobal(sizeof(Brush));
            b->Color = color;
            b->Style = style;
            b->Hatch = hatch;
            if (brush != null)
            {
                *brush = b;
            }
            return b;
        }

        public static void FreeDrawBrush(Engine* engine, Brush* b, Brush** bb)
        {
            if (b != null)
            {
                Marshal.FreeHGlobal((nint)b);
            }
            if (bb != null)
            {
                *bb = null;
            }
        }

        public static int AddDrawLine(Engine* engine, Pen* pen, double x1, double y1, double x2, double y2)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawLine " + PenText(pen) + " from=" + PointText(x1, y1) + " to=" + PointText(x2, y2));
            return 1;
        }

        public static int AddDrawRectangle(Engine* engine, Pen* pen, Brush* brush, double left, double top, double right, double bottom)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawRectangle " + PenText(pen) + " " + BrushText(brush) + " rect=" + RectText(left, top, right, bottom));
            return 1;
        }

        /// <summary>width and height are the size of the corner ellipse.</summary>
        public static int AddDrawRoundRect(Engine* engine, Pen* pen, Brush* brush, double left, double top, double right, double bottom, double width, double height)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawRoundRect " + PenText(pen) + " " + BrushText(brush) + " rect=" + RectText(left, top, right, bottom)
                + " corner=" + PointText(width, height));
            return 1;
        }

        public static int AddDrawEllipse(Engine* engine, Pen* pen, Brush* brush, double left, double top, double right, double bottom)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawEllipse " + PenText(pen) + " " + BrushText(brush) + " rect=" + RectText(left, top, right, bottom));
            return 1;
        }

        public static int AddDrawPolygon(Engine* engine, Pen* pen, Brush* brush, L_POINTD* points, int count, int fillMode)
        {
            if (engine == null || !PointsValid(points, count))
            {
                return -1;
            }
            Write("AddDrawPolygon " + PenText(pen) + " " + BrushText(brush) + " fill=" + FillModeText(fillMode)
                + " points=" + PointsText(points, count));
            return 1;
        }

        public static int AddDrawPolyLine(Engine* engine, Pen* pen, L_POINTD* points, int count)
        {
            if (engine == null || !PointsValid(points, count))
            {
                return -1;
            }
            Write("AddDrawPolyLine " + PenText(pen) + " points=" + PointsText(points, count));
            return 1;
        }

        /// <summary>
        /// types hold path codes: 6 move-to, 2 line-to, 4 bezier-to, optionally OR 1 to close the
        /// figure. Points print as M/L/B followed by a Z after a closing point.
        /// </summary>
        public static int AddDrawPolyDraw(Engine* engine, Pen* pen, Brush* brush, L_POINTD* points, byte* types, int count, int fillMode)
        {
            if (engine == null || !PointsValid(points, count) || (count > 0 && types == null))
            {
                return -1;
            }
            StringBuilder sb = new StringBuilder("AddDrawPolyDraw ");
            sb.Append(PenText(pen)).Append(' ').Append(BrushText(brush));
            sb.Append(" fill=").Append(FillModeText(fillMode)).Append(" points=");
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                switch (types[i] & ~1)
                {
                    case 6: sb.Append('M'); break;
                    case 2: sb.Append('L'); break;
                    case 4: sb.Append('B'); break;
                    default: sb.Append('?'); break;
                }
                sb.Append(PointText(points[i].x, points[i].y));
                if ((types[i] & 1) != 0)
                {
                    sb.Append(" Z");
                }
            }
            Write(sb.ToString());
            return 1;
        }

        /// <summary>Arc inside the bounding box, from the start radial point to the end one.</summary>
        public static int AddDrawArc(Engine* engine, Pen* pen, double left, double top, double right, double bottom, double xStartArc, double yStartArc, double xEndArc, double yEndArc)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawArc " + PenText(pen) + " rect=" + RectText(left, top, right, bottom)
                + " start=" + PointText(xStartArc, yStartArc) + " end=" + PointText(xEndArc, yEndArc));
            return 1;
        }

        /// <summary>
        /// Pie wedge of the ellipse inside the bounding box, swept counterclockwise on screen from
        /// the start radial point to the end one, filled with the brush.
        /// </summary>
        public static int AddDrawPie(Engine* engine, Pen* pen, Brush* brush, double left, double top, double right, double bottom, double xStart, double yStart, double xEnd, double yEnd)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawPie " + PenText(pen) + " " + BrushText(brush) + " rect=" + RectText(left, top, right, bottom)
                + " start=" + PointText(xStart, yStart) + " end=" + PointText(xEnd, yEnd));
            return 1;
        }

        /// <summary>color1 is the text colour, color2 the background.</summary>
        public static int AddDrawText(Engine* engine, char* text, int length, tagLOGFONTW* lf, double left, double top, double right, double bottom, uint color1, uint color2, Alignment alignment)
        {
            if (engine == null)
            {
                return -1;
            }
            Write("AddDrawText \"" + Escape(TextOf(text, length)) + "\" font=" + FontText(lf) + " rect=" + RectText(left, top, right, bottom)
                + " color=" + ColorText(color1) + " back=" + ColorText(color2) + " align=" + alignment);
            return 1;
        }

        public static int AddDrawImage(Engine* engine, _BITMAPHANDLE* bitmap, int dstX, int dstY, int dstWidth, int dstHeight, int srcX, int srcY, int srcWidth, int srcHeight)
        {
            if (engine == null || bitmap == null)
            {
                return -1;
            }
            Write("AddDrawImage bitmap=" + BitmapText(bitmap) + " dst=" + IntRect(dstX, dstY, dstWidth, dstHeight)
                + " src=" + IntRect(srcX, srcY, srcWidth, srcHeight));
            return 1;
        }

        public static int SetDrawClipRgn(Engine* engine, double left, double top, double right, double bottom)
        {
            if (engine == null)
            {
                return -1;
            }
            engine->ClipDepth++;
            Write("SetDrawClipRgn rect=" + RectText(left, top, right, bottom) + " depth=" + engine->ClipDepth);
            return 1;
        }

        public static void FreeDrawClipRgn(Engine* engine, int reserved)
        {
            if (engine == null)
            {
                return;
            }
            if (engine->ClipDepth > 0)
            {
                engine->ClipDepth--;
            }
            Write("FreeDrawClipRgn depth=" + engine->ClipDepth);
        }

        /// <summary>
        /// Fixed metric: h = |lfHeight| (16 when 0 or no font); cy = h; cx = round(length * h * 0.5).
        /// </summary>
        public static int GetDrawTextExtent(Engine* engine, char* text, int length, tagLOGFONTW* lf, tagSIZE* extent)
        {
            if (extent == null)
            {
                return -1;
            }
            int h = lf == null || lf->lfHeight == 0 ? 16 : Math.Abs(lf->lfHeight);
            int n = TextOf(text, length).Length;
            extent->cx = (int)Math.Round(n * h * 0.5);
            extent->cy = h;
            return 1;
        }

        /// <summary>
        /// The same fixed metric: Height = h, Ascent = round(h * 0.8), Descent = h - Ascent, no
        /// leading.
        /// </summary>
        public static int GetDrawTextMetrics(Engine* engine, tagLOGFONTW* lf, FontMetrics* metrics)
        {
            if (metrics == null)
            {
                return -1;
            }
            int h = lf == null || lf->lfHeight == 0 ? 16 : Math.Abs(lf->lfHeight);
            *metrics = default(FontMetrics);
            metrics->Height = h;
            metrics->Ascent = (int)Math.Round(h * 0.8);
            metrics->Descent = h - metrics->Ascent;
            return 1;
        }

        private static Engine* NewEngine(_BITMAPHANDLE* bitmap)
        {
            Engine* engine = (Engine*)Marshal.AllocHGlobal(sizeof(Engine));
            Unsafe.InitBlockUnaligned(engine, 0, (uint)sizeof(Engine));
            engine->Id = Interlocked.Increment(ref lastEngineId);
            engine->Bitmap = bitmap;
            return engine;
        }

        private static void Write(string line)
        {
            (Output ?? Console.Out).WriteLine(line);
        }

        private static string Num(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Int(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string IntRect(int x, int y, int width, int height)
        {
            return "(" + Int(x) + "," + Int(y) + "," + Int(width) + "," + Int(height) + ")";
        }

        private static string PointText(double x, double y)
        {
            return "(" + Num(x) + "," + Num(y) + ")";
        }

        private static string RectText(double left, double top, double right, double bottom)
        {
            return "(" + Num(left) + "," + Num(top) + "," + Num(right) + "," + Num(bottom) + ")";
        }

        private static string ColorText(uint color)
        {
            return "0x" + color.ToString("X8", CultureInfo.InvariantCulture);
        }

        private static string BitmapText(_BITMAPHANDLE* bitmap)
        {
            return Int(bitmap->Width) + "x" + Int(bitmap->Height) + "x" + Int(bitmap->BitsPerPixel);
        }

        /// <summary>A missing pen and a pen of the null style both print as pen=null.</summary>
        private static string PenText(Pen* pen)
        {
            if (pen == null || pen->Style == 5)
            {
                return "pen=null";
            }
            string style = pen->Style >= 0 && pen->Style < PenStyles.Length ? PenStyles[pen->Style] : pen->Style.ToString(CultureInfo.InvariantCulture);
            return "pen=(" + ColorText(pen->Color) + ",w=" + pen->Width + "," + style + ")";
        }

        private static string BrushText(Brush* brush)
        {
            if (brush == null || brush->Style == 1)
            {
                return "brush=null";
            }
            if (brush->Style == 2)
            {
                string hatch = brush->Hatch < HatchStyles.Length ? HatchStyles[brush->Hatch] : brush->Hatch.ToString(CultureInfo.InvariantCulture);
                return "brush=hatch(" + ColorText(brush->Color) + "," + hatch + ")";
            }
            return "brush=solid(" + ColorText(brush->Color) + ")";
        }

        private static string FillModeText(int fillMode)
        {
            switch (fillMode)
            {
                case 1: return "alternate";
                case 2: return "winding";
                default: return fillMode.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static bool PointsValid(L_POINTD* points, int count)
        {
            return count >= 0 && (count == 0 || points != null);
        }

        private static string PointsText(L_POINTD* points, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(PointText(points[i].x, points[i].y));
            }
            return sb.ToString();
        }

        /// <summary>A negative length means the text is NUL-terminated.</summary>
        private static string TextOf(char* text, int length)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return length < 0 ? new string(text) : new string(text, 0, length);
        }

        /// <summary>Keeps one line per call: quotes, backslashes and line breaks are escaped.</summary>
        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        private static string FontText(tagLOGFONTW* lf)
        {
            if (lf == null)
            {
                return "null";
            }
            int n = 0;
            while (n < 32 && lf->lfFaceName[n] != '\0')
            {
                n++;
            }
            string face = new string(lf->lfFaceName, 0, n);
            string flags = (lf->lfItalic != 0 ? "i" : "") + (lf->lfUnderline != 0 ? "u" : "") + (lf->lfStrikeOut != 0 ? "s" : "");
            return face + "/" + Int(lf->lfHeight) + "/" + Int(lf->lfWeight) + (flags.Length > 0 ? "/" + flags : "");
        }
    }
}
