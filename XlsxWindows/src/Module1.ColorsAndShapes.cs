/*
 * Converts DrawingML colours into one packed 32-bit value and builds 3x3 transform matrices for
 * shape rotation and flipping. It also applies picture luminance, grayscale and bi-level effects
 * to a bitmap, and sends a worksheet chart to the renderer for its chart type. Every colour
 * produced here uses the same layout: alpha 0xFF in the top byte, then blue, then green, with red
 * in the low byte. ArgbToHsl reads that layout back. The matrix helpers share one row-major layout
 * of nine doubles, with the translation in the third column.
 */
using System;
using System.IO.Compression;
using System.Drawing;

using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Drawing.Charts;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Windows = System.Windows;


using System.Drawing.Drawing2D;
using System.Numerics;

using XlsxWindows;

internal partial class Module1
{
    /// <summary>
    /// Follows the classic two-value HSL scheme, with H, S and L each expected in 0..1. dS is the
    /// largest channel and dL the smallest, and the fraction of the hue inside its 60-degree sector
    /// interpolates between them. A is not read, so the result always has alpha 0xFF.
    /// </summary>
    internal static uint HslToArgb(double H, double S, double L, double A)
    {
        double dS, dL, t1, t2;

        double h, r, g, b;

        int nI;

        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

        b = g = r = L;

        // Computes the maximum channel value: below mid lightness it grows with L as (S+1)*L, and
        // above it, it is S+L-S*L. For S=0 this is just L, so the colour stays the gray preset
        // above.
        if (L > 0.5)
            dS = S + L - S * L;
        else
            dS = (S + 1.0) * L;

        // if saturation is not 0, determine rgb of each color
        if (dS > 0)
        {

            // The minimum channel mirrors the maximum around L, so (dS+dL)/2 == L.
            dL = L + L - dS;

            // convert hue to working range
            H *= 6.0;
            // determine what kind of color is represented by angle
            nI = (int)H;

            // Reduces to (dS-dL) times the fractional part of H, so h rises from dL toward dS
            // across the sector and t2 falls from dS toward dL.
            t1 = ((dS - dL) / dS) * dS * (H - nI);

            h = t1 + dL;
            t2 = dS - t1;

            // Each case 0..5 is one 60-degree hue sector. A hue of 1.0 or more gives nI of 6 or
            // higher, which falls to default and leaves r, g and b at L.
            switch (nI)
            {
                case 0:
                    {
                        r = dS;
                        g = h;
                        b = dL;
                        break;
                    }
                case 1:
                    {
                        r = t2;
                        g = dS;
                        b = dL;
                        break;
                    }
                case 2:
                    {
                        r = dL;
                        g = dS;
                        b = h;
                        break;
                    }
                case 3:
                    {
                        r = dL;
                        g = t2;
                        b = dS;
                        break;
                    }
                case 4:
                    {
                        r = h;
                        g = dL;
                        b = dS;
                        break;
                    }
                case 5:
                    {
                        r = dS;
                        g = dL;
                        b = t2;
                        break;
                    }
                default:
                    break;
            }
        }

        // The double-to-uint casts below truncate, so a channel of 0.5 becomes 127, not 128.
        r = r * 255;
        g = g * 255;
        b = b * 255;

        // Packs as 0xFF, blue, green, red from high byte to low. Example: H=0, S=1, L=0.5 gives
        // dS=1, dL=0 and sector 0, so r=255, g=0, b=0 and the result is 0xFF0000FF.
        uint A4 = (uint)(Convert.ToByte((byte)((uint)b & 0xFF), ci));
        uint A3 = 0xFFFFFF00 | A4;
        uint A2 = A3 << 8 | (byte)((uint)g & 0xFF);
        uint A1 = A2 << 8 | (byte)((uint)r & 0xFF);

        return A1;
    }

    /// <summary>
    /// Reverses HslToArgb: red comes from the low byte and blue from bits 16-23, and the alpha byte
    /// is ignored. All three outputs are in 0..1 and are first zeroed so the early returns leave
    /// defined values.
    /// </summary>
    internal static unsafe void ArgbToHsl(uint rgb, double* pH, double* pS, double* pL)
    {
        double t1, t2, dR, dG, dB, fMax,
             fMin, fSum, fDif;
        double r = ((byte)rgb) / 255.0;
        double g = ((byte)(rgb >> 8)) / 255.0;
        double b = ((byte)(rgb >> 16)) / 255.0;

        *pH = 0;
        *pS = 0;
        *pL = 0;

        fMax = (r > g ? r : g);
        if (fMax < b)
            fMax = b;
        fMin = (r < g ? r : g);
        if (fMin > b)
            fMin = b;

        fSum = fMin + fMax;
        *pL = fSum * 0.5;

        // Black ends here with H=0 and S=0. A gray, where max equals min, ends at the next check
        // with S=0 and H=0.
        if (*pL <= 0.0)
            return;

        fDif = fMax - fMin;
        *pS = fDif;

        if (fDif <= 0.0)
            return;

        // Saturation divides the channel spread by max+min at or below mid lightness, and by
        // 2-max-min above it, so the result stays within 0..1.
        if (*pL <= 0.5)
            t2 = fSum;
        else
            t2 = 2.0 - fMax - fMin;

        *pS = fDif / t2;

        dR = (fMax - r) / fDif;
        dG = (fMax - g) / fDif;
        dB = (fMax - b) / fDif;

        // Hue is found in sixths from the largest channel and the second-largest. Example: r=1,
        // g=0.5, b=0 has red as max, green not min, so t1 = 1-dG = 1-0.5 = 0.5 and H = 0.5/6,
        // about 30 degrees.
        if (r == fMax)
        {
            if (g == fMin)
                t1 = dB + 5.0;
            else
                t1 = 1.0 - dG;
        }
        else if (g == fMax)
        {
            if (b == fMin)
                t1 = dR + 1.0;
            else
                t1 = 3.0 - dB;
        }
        else
        {
            if (r == fMin)
                t1 = dG + 3.0;
            else
                t1 = 5.0 - dR;
        }
        *pH = t1;

        *pH /= 6.0;    // normalize
    }

    /// <summary>
    /// Each portion is in 1000ths of a percent, so 100000 maps to 255. Integer division truncates,
    /// so 50000 gives 127. The byte casts keep only the low eight bits of any result above 255.
    /// </summary>
    internal static uint PercentageRgbToArgb(DocumentFormat.OpenXml.Drawing.RgbColorModelPercentage pSCRGB)
    {
        // Convert color 0-100000 scale
        int R, G, B;
        R = DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.RedPortion) * 255 / 100000;
        G = DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.GreenPortion) * 255 / 100000;
        B = DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.BluePortion) * 255 / 100000;
        return 0xFF000000 | (((uint)(byte)B << 8 | (byte)G) << 8) | (byte)R;
    }

    /// <summary>
    /// Checks the colour forms in a fixed order and converts the first one present. Every branch
    /// yields the same low-red layout with alpha 0xFF.
    /// </summary>
    internal static uint ColorTypeToArgb(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.Color2Type Clr2Type)
    {
        if (Clr2Type.HslColor != null)
        {
            int HueVal, SatVal, LumVal;

            // The attributes are in 60000ths of a degree and 1000ths of a percent, while HslToArgb
            // works on values from 0 to 1.
            HueVal = DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.HueValue);
            SatVal = DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.SatValue);
            LumVal = DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.LumValue);
            return HslToArgb(HueVal / 21600000.0, SatVal / 100000.0, LumVal / 100000.0, 1.0);
        }
        else if (Clr2Type.PresetColor != null)
        {
            return PresetColorToArgb(Clr2Type.PresetColor);
        }

        else if (Clr2Type.RgbColorModelHex != null)
        {

            uint B, G, R, Res, Value;

            // The hex text is RRGGBB, so its low byte is blue. Example: "FF8000" splits into
            // R=0xFF, G=0x80, B=0x00 and is repacked as 0xFF0080FF.
            Value = (uint)(int.Parse(Clr2Type.RgbColorModelHex.Val.InnerText, System.Globalization.NumberStyles.AllowHexSpecifier));
            B = (byte)(Value);
            G = (byte)(((UInt16)(Value) >> 8));
            R = (byte)(Value >> 16);

            Res = 0xFF000000 | (((B << 8 | G) << 8) | R);
            return Res;

        }
        else if (Clr2Type.RgbColorModelPercentage != null)
        {
            return (PercentageRgbToArgb(Clr2Type.RgbColorModelPercentage));
        }
        else if (Clr2Type.SystemColor != null)
        {
            // Uses the system colour's last-known hex value and builds the same layout in three
            // shifts: 0xFFFFFF00|B shifted gives 0xFFFFBB00, adding G and shifting gives
            // 0xFFBBGG00, then red fills the low byte.
            uint G, B, Res1, Res2, Res3, Value, Value2;

            Value = (uint)(int.Parse(Clr2Type.SystemColor.LastColor.InnerText, System.Globalization.NumberStyles.AllowHexSpecifier));
            B = (byte)(Value);
            Res1 = (0xFFFFFF00 | B) << 8;

            Value2 = (uint)(int.Parse(Clr2Type.SystemColor.LastColor.InnerText, System.Globalization.NumberStyles.AllowHexSpecifier));
            G = (byte)((UInt16)(Value2) >> 8);
            Res2 = (G | Res1) << 8;

            Res3 = Res2 | (byte)(Value2 >> 16);

            return Res3;
        }


        // Any other colour form reaches here and is returned as opaque black.
        return 0xFF000000;

    }

    /// <summary>
    /// Overwrites Matrix with a rotation about the shape's centre, so any earlier content is
    /// discarded rather than composed. The resulting rows are [cos, -sin, tx] and [sin, cos, ty].
    /// With angle zero it stays identity.
    /// </summary>
    internal static unsafe void ApplyShapeRotation(_MYSHAPE* pMyShape, double* Matrix)
    {
        double dCenterX, dCenterY;
        double dSinTh, dCosTh, dTh, dOneMinusCos;
        float fRotation;

        SetIdentityMatrix(Matrix);

        dCenterX = 0.5 * pMyShape->dWidth + pMyShape->dOffsetX;
        dCenterY = 0.5 * pMyShape->dHeight + pMyShape->dOffsetY;

        fRotation = pMyShape->fRotation;
        if (fRotation != 0)
        {
            
            // fRotation is in degrees. Casting to float drops precision before the sine and cosine
            // are taken.
            dTh = (float)(fRotation * Math.PI / 180);
            dCosTh = Math.Cos(dTh);
            *Matrix = dCosTh * (*Matrix);
            
            dSinTh = Math.Sin(dTh);
            *(double*)((sbyte*)Matrix + 8) = *(double*)((sbyte*)Matrix + 8) - dSinTh;
            dOneMinusCos = 1 - dCosTh;
            *(double*)((sbyte*)Matrix + 16) = dOneMinusCos * dCenterX + dSinTh * dCenterY + *(double*)((sbyte*)Matrix + 16);
            *(double*)((sbyte*)Matrix + 24) = *(double*)((sbyte*)Matrix + 24) + dSinTh;
            *(double*)((sbyte*)Matrix + 32) = *(double*)((sbyte*)Matrix + 32) * dCosTh;
            *(double*)((sbyte*)Matrix+40) = dOneMinusCos * dCenterY - dSinTh * dCenterX + *(double*)((sbyte*)Matrix + 40);
        }
    }

    /// <summary>
    /// Resets Matrix to identity, then adds mirror terms about the shape's centre. When both flags
    /// are set, the two mirrors together give a 180-degree turn about that centre.
    /// </summary>
    internal static unsafe void ApplyShapeFlip(_MYSHAPE* pMyShape, double* Matrix)
    {
        double hRes, dCenterX, dCenterY;

        SetIdentityMatrix(Matrix);

        dCenterX = 0.5 * pMyShape->dWidth + pMyShape->dOffsetX;

        // A vertical flip maps y to 2*cy - y, by negating element 4 and adding 2*cy to element 5.
        // The horizontal branch does the same for x with elements 0 and 2.
        if (pMyShape->bFlipV != 0)
        {
            dCenterY = 0.5 * pMyShape->dHeight + pMyShape->dOffsetY;
            hRes = 2 * dCenterY;
            *(double*)((sbyte*)Matrix + 32) = (*(double*)((sbyte*)Matrix + 32)) * -1;
            *(double*)((sbyte*)Matrix + 40) = *(double*)((sbyte*)Matrix + 40) + hRes;
        }
        if (pMyShape->bFlipH != 0)
        {
            *Matrix = *Matrix * -1;
            *(double*)((sbyte*)Matrix + 16) = dCenterX * 2 + *(double*)((sbyte*)Matrix + 16);
        }
    }

    /// <summary>
    /// Writes nine doubles, 72 bytes, so every matrix pointer passed to these helpers must point at
    /// room for nine values.
    /// </summary>
    internal static unsafe void SetIdentityMatrix(double* matrix)
    {
        *matrix = 1.0;
        *(double*)((sbyte*)matrix + 8) = 0.0;
        *(double*)((sbyte*)matrix + 16) = 0.0;
        *(double*)((sbyte*)matrix + 24) = 0.0;
        *(double*)((sbyte*)matrix + 32) = 1.0;
        *(double*)((sbyte*)matrix + 40) = 0.0;
        *(double*)((sbyte*)matrix + 48) = 0.0;
        *(double*)((sbyte*)matrix + 56) = 0.0;
        *(double*)((sbyte*)matrix + 64) = 1.0;
    }

    /// <summary>
    /// Effects are applied in a fixed order: brightness and contrast, then grayscale, then
    /// bi-level. A negative result from the first two stops processing and is returned. If no
    /// effect is present the result is 1. Pict.BlipFill.Blip must be non-null.
    /// </summary>
    internal static unsafe int ApplyPictureEffects(DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture Pict, _BITMAPHANDLE* pBitmap)
    {
        LuminanceEffect Lum;
        DocumentFormat.OpenXml.Drawing.Grayscale GrayScale;
        DocumentFormat.OpenXml.Drawing.BiLevel BiLevel;

        int nRes = 1;
        Lum = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.LuminanceEffect>();
        GrayScale = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.Grayscale>();
        BiLevel = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.BiLevel>();
        int nBrightVal = 0, nContrastVal = 0;
        int nBl = 0;
        if (Lum != null)
        {
            if (Lum.Brightness != null)
            {
                // Maps the DrawingML range -100000..100000 onto -1000..1000. Example: 40000 gives
                // 140000*2000/200000 - 1000 = 400.
                nBrightVal = ((DocumentFormat.OpenXml.Int32Value.ToInt32(Lum.Brightness) + 100000) * 2000 / 200000 - 1000);
                nBl = 1;
            }
            if (Lum.Contrast != null)
            {
                nContrastVal = ((DocumentFormat.OpenXml.Int32Value.ToInt32(Lum.Contrast) + 100000) * 2000 / 200000 - 1000);
                nBl = 1;
            }
            if (nBl != 0)
            {
                // Brightness and contrast go in one call. The value that is absent is passed as 0.
                nRes = L_ContBrightIntBitmap(pBitmap, nContrastVal, nBrightVal, 0, 0);
                if (nRes < 0)
                {
                    return nRes;
                }
            }
        }

        if (GrayScale != null)
        {
            nRes = L_GrayScaleBitmap(pBitmap, 8);
            if (nRes < 0)
            {
                return nRes;
            }
        }

        // The bi-level effect runs only when L_IsSupportLocked(0) returns 0. Its result is
        // returned without a separate check.
        if (BiLevel != null && (L_IsSupportLocked(0) == 0))
        {
            nRes = L_AutoBinaryBitmap(pBitmap, 0);
        }

        return nRes;
    }

    /// <summary>
    /// Handles only guides of the form "val N", returning N parsed with the reader's culture.
    /// Example: "val 50000" gives 50000. Any other first token gives -1.
    /// </summary>
    internal static unsafe int ParseFormulaValue(XlsxReader Xlsx, _MYSHAPE* pMyShape, string FormulaString)
    {
        string[] SplitedString = FormulaString.Split(' ');
        if (SplitedString[0]=="val")
        {
            return Convert.ToInt32(SplitedString[1], Xlsx.culture);
        }
        return -1;
    }


    /// <summary>
    /// Changes an angle so that its tangent is scaled by xRadius/yRadius, which for x = a*cos t, y
    /// = b*sin t turns the angle from the centre into the parametric angle. The quadrant and any
    /// whole turns in the input are kept.
    /// </summary>
    internal static double AdjustEllipseAngle(double xRadius, double yRadius, double dAngle)
    {
        double newAngle;
        double wRes;

        newAngle = dAngle;
        wRes = 0.0;
        // newAngle is brought into 0..360, and wRes records the turns taken off so they can be
        // added back at the end. Example: -30 becomes 330 with wRes = -360.
        if (dAngle < 0.0)
        {
            do
            {
                newAngle = newAngle + 360.0;
                wRes = wRes - 360.0;
            } while (newAngle < 0.0);
        }

        if (newAngle >= 360.0)
        {
            do
            {
                newAngle = newAngle - 360.0;
                wRes = wRes + 360.0;
            } while (newAngle >= 360.0);
        }

        // Angles within 0.0001 of an axis are returned as given, where the tangent would be zero
        // or unbounded. Radians use the constant 3.142857 both ways, so equal radii return the
        // input.
        if (Math.Abs(newAngle) > 0.0001 && Math.Abs(newAngle - 90.0) > 0.0001 && Math.Abs(newAngle - 180.0) > 0.0001 && Math.Abs(newAngle - 270.0) > 0.0001)
        {
            double origAngle = newAngle;
            newAngle = (float)(Math.Atan(Math.Tan((float)(newAngle * 3.142857 / 180)) * (xRadius / (yRadius))) * 180.0 / 3.142857);
            // Atan only returns -90..90. Adding 90 to a negative result, plus the sector offset
            // below, puts the angle back in the input's quadrant. Example: 120 gives tan of -60,
            // then 30, then 120.
            if (newAngle < 0.0)
            {
                newAngle = newAngle + 90.0;
            }

            if (origAngle > 270.0)
            {
                newAngle += 270.0;
            }
            else if (origAngle > 180.0)
            {
                newAngle += 180.0;
            }
            else if (origAngle > 90.0)
            {
                newAngle += 90.0;
            }

            // Restores the turns removed earlier, so with equal radii 390 comes back as 390 and
            // -30 as -30.
            newAngle = wRes + newAngle;
        }
        else
        {
            newAngle = dAngle;
        }
        return newAngle;
    }

    /// <summary>
    /// A solid fill is used in preference to a gradient fill. The return is 1 when either was
    /// converted into the brush, else 0, with the brush not touched here.
    /// </summary>
    internal static unsafe int ApplyChartShapeFill(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.Charts.ChartShapeProperties chartSpProp, NativeBrush* pMyXlsxBrush)
    {

        DocumentFormat.OpenXml.Drawing.SolidFill SolidFil = chartSpProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();
        DocumentFormat.OpenXml.Drawing.GradientFill GradFill = chartSpProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>();
        if (SolidFil != null)
        {

            ConvertSolidFill(Xlsx, SolidFil, pMyXlsxBrush);
            return 1;

        }
        else if (GradFill != null)
        {

            ConvertGradientFill(Xlsx, GradFill, pMyXlsxBrush);
            return 1;

        }
        return 0;
    }

    /// <summary>
    /// Finds the chart part through the reference's relationship id and renders its first known
    /// chart type. It returns 1 when the part, its chart or a supported chart type is missing.
    /// </summary>
    internal static unsafe int RenderChart(XlsxReader Xlsx, MyWorksheet MySheet, RasterDrawing.Engine* engineDispatch, ChartReference ChartReference, NativeRect rcChartDimensions)
    {
        ChartPart ChartPart;
        int rtn = 1;

        ChartPart = (ChartPart)MySheet.WrkSheet.WorksheetPart.DrawingsPart.GetPartById(ChartReference.Id);
        if (ChartPart != null && ChartPart.ChartSpace != null)
        {
            DocumentFormat.OpenXml.Drawing.Charts.PlotArea plotArea;
            DocumentFormat.OpenXml.Drawing.Charts.Chart chart;

            chart = ChartPart.ChartSpace.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.Chart>();


            if (chart != null)
            {
                plotArea = chart.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.PlotArea>();
                DocumentFormat.OpenXml.Drawing.Charts.Pie3DChart Pie3DChart;
                DocumentFormat.OpenXml.Drawing.Charts.BarChart BarChart;
                DocumentFormat.OpenXml.Drawing.Charts.LineChart LineChart;

                Pie3DChart = plotArea.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.Pie3DChart>();
                BarChart = plotArea.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.BarChart>();
                LineChart = plotArea.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.LineChart>();

                // Only one type is drawn, checked in order pie 3D, bar, line, even if the plot
                // area holds several.
                if (Pie3DChart != null)
                {
                    rtn = RenderPie3DChart(Xlsx, engineDispatch, ChartPart.ChartSpace, rcChartDimensions);
                }
                else if (BarChart != null)
                {
                    rtn = RenderBarChart(Xlsx, engineDispatch, ChartPart.ChartSpace, rcChartDimensions);
                }
                else if(LineChart != null)
                {
                    rtn = RenderLineChart(Xlsx, engineDispatch, ChartPart.ChartSpace, rcChartDimensions);
                }
            }
        }
        return rtn;
    }
}
