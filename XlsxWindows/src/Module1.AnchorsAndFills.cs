/*
 * Converts parts of an XLSX workbook read through the Open XML SDK into structures written through
 * pointers. Drawing anchors become a NativeRect laid out from the sheet's row heights and column
 * widths, and fills become a NativeBrush. Anchor offsets go from EMU (914400 per inch) to the
 * reader's X or Y resolution, are scaled by the sheet's print scale and are rounded. The brush
 * methods set dwFillType to 0 for a single colour, to 1 where no colour is found, or to 2 for a
 * hatch whose style index goes in dwExtraInfo. FindTableStyleFormat resolves a table's style
 * element to a DifferentialFormat from the workbook or from a predefined set.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using XlsxWindows;
using PresetPatternValues = DocumentFormat.OpenXml.Drawing.PresetPatternValues;

partial class Module1
{
    /// <summary>
    /// Computes the rectangle for a two-cell anchor. rLeft and rTop become the From marker's
    /// position, measured from the first row and column of the sheet bounds. rRight and rBottom end
    /// up holding the width and height, not the far edges. Cell sizes come from GetRowHeightPoints
    /// and GetColumnWidthPoints, and the marker offsets are added after their conversion from EMU.
    /// </summary>
    internal static unsafe void GetTwoCellAnchorRect(XlsxReader Xlsx, MyWorksheet MySheet, DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor TwoCell, NativeRect* prcDimensions)
    {
        // The caller's rectangle is copied to a local, and the 32-byte L_MemorySet call with value
        // 0 acts on that copy before the += sums below. The caller sees the result only at the
        // final write-back.
        var rcDimensions = *prcDimensions;
        L_MemorySet(&rcDimensions, 0, 32);
        double dLeftEdge, dTopEdge;
        Int32 YRowShim, XColShim, YRowShim1, XColShim1;
        //Convert 0-BASED indices passed in (e.g. cell A1 has indices (0,0) to 1 - BASED indices
        YRowShim = Convert.ToInt32(TwoCell.FromMarker.RowId.Text, Xlsx.culture) + 1;
        XColShim = Convert.ToInt32(TwoCell.FromMarker.ColumnId.Text, Xlsx.culture) + 1;
        YRowShim1 = Convert.ToInt32(TwoCell.ToMarker.RowId.Text, Xlsx.culture) + 1;
        XColShim1 = Convert.ToInt32(TwoCell.ToMarker.ColumnId.Text, Xlsx.culture) + 1;
        int iStoreInt;
        double dToRowOffset;
        double dToRowEmu, dFromRowOffset, dFromRowEmu, dToColOffset, dFromColEmu, dToColEmu, dFromColOffset;
        // Each offset is EMU times resolution, then times dPrintScale, divided by 914400 and
        // rounded half up by adding .5 before the int cast. For example, 457200 EMU at resolution
        // 96 and scale 1.0 gives 457200*96/914400 = 48.
        dFromColEmu = (uint)(Convert.ToInt32(TwoCell.FromMarker.ColumnOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uXResolution); //Convert EMU to pixels at #x resolution
        dFromColOffset = (int)((MySheet.dPrintScale * dFromColEmu) / 914400.0 + .5);
        dToColEmu = (uint)(Convert.ToInt32(TwoCell.ToMarker.ColumnOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uXResolution);
        dToColOffset = (int)((MySheet.dPrintScale * dToColEmu) / 914400.0 + .5);
        dFromRowEmu = (uint)(Convert.ToInt32(TwoCell.FromMarker.RowOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uYResolution);
        dFromRowOffset = (int)((MySheet.dPrintScale * dFromRowEmu) / 914400.0 + .5);
        dToRowEmu = (uint)(Convert.ToInt32(TwoCell.ToMarker.RowOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uYResolution);
        dToRowOffset = (int)((MySheet.dPrintScale * dToRowEmu) / 914400.0 + .5);
        // The rows from the bounds' first row up to, but not including, the From row add up to the
        // top edge. With RowFirst 1 and RowId 2 (From row 3), rows 1 and 2 are summed.
        for (iStoreInt = (int)MySheet.MySheetBounds.TotalSheetBounds.RowFirst; iStoreInt < YRowShim; iStoreInt++)
            rcDimensions.rTop += GetRowHeightPoints(Xlsx, MySheet, (uint)iStoreInt);
        // Columns use ColFirst in the same way, excluding the From column, to give rLeft.
        for (iStoreInt = MySheet.MySheetBounds.TotalSheetBounds.ColFirst; iStoreInt < XColShim; iStoreInt++)
            rcDimensions.rLeft += GetColumnWidthPoints(Xlsx, MySheet, (uint)iStoreInt);
        // These loops include both the From and To rows and columns. After these loops,
        // rBottom and rRight therefore hold the picture's height and width, not edge coordinates.
        for (iStoreInt = YRowShim; iStoreInt <= YRowShim1; iStoreInt++)
            rcDimensions.rBottom += GetRowHeightPoints(Xlsx, MySheet, (uint)iStoreInt);
        for (iStoreInt = XColShim; iStoreInt <= XColShim1; iStoreInt++)
            rcDimensions.rRight += GetColumnWidthPoints(Xlsx, MySheet, (uint)iStoreInt);
        // Removing the To row's full height and the From offset, then adding back the To offset,
        // leaves the distance from the From point to the To point. For rows 2 to 4 at 20 each, a
        // From offset of 5 and a To offset of 8, rBottom goes 60 - (20 + 5 - 8) = 43, which equals
        // 40 + 8 - 5.
        dTopEdge = GetRowHeightPoints(Xlsx, MySheet, (uint)YRowShim1) + dFromRowOffset - dToRowOffset;
        rcDimensions.rBottom -= dTopEdge;
        // The same correction applies to columns, so rRight becomes the width between the From and
        // To column offsets.
        dLeftEdge = GetColumnWidthPoints(Xlsx, MySheet, (uint)XColShim1) + dFromColOffset - dToColOffset;
        rcDimensions.rRight -= dLeftEdge;
        // The From offsets are added only after the size corrections, so rLeft and rTop mark the
        // anchor's top-left point inside the From cell.
        rcDimensions.rLeft += dFromColOffset;
        rcDimensions.rTop += dFromRowOffset;
        *prcDimensions = rcDimensions;
    }

    /// <summary>
    /// Places a one-cell anchor with the same top-left arithmetic as GetTwoCellAnchorRect. No
    /// extent is read here, so rRight and rBottom stay as the local copy holds them after the
    /// L_MemorySet call.
    /// </summary>
    internal static unsafe void GetOneCellAnchorRect(XlsxReader Xlsx, MyWorksheet MySheet, DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor OneCell, NativeRect* prcDimensions)
    {
        var rcDimensions = *prcDimensions;
        L_MemorySet(&rcDimensions, 0, 32);
        Int32 YRowShim, XColShim;
        //Convert 0-BASED indices passed in (e.g. cell A1 has indices (0,0) to 1 - BASED indices
        YRowShim = Convert.ToInt32(OneCell.FromMarker.RowId.Text, Xlsx.culture) + 1;
        XColShim = Convert.ToInt32(OneCell.FromMarker.ColumnId.Text, Xlsx.culture) + 1;
        int iStoreInt;
        double dFromColOffset, dFromRowOffset, dFromColEmu, dFromRowEmu;
        dFromColEmu = (uint)(Convert.ToInt32(OneCell.FromMarker.ColumnOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uXResolution);
        dFromColOffset = (int)((MySheet.dPrintScale * dFromColEmu) / 914400.0 + .5);
        dFromRowEmu = (uint)(Convert.ToInt32(OneCell.FromMarker.RowOffset.InnerText, Xlsx.culture) * (int)Xlsx.Options.uYResolution);
        dFromRowOffset = (int)((MySheet.dPrintScale * dFromRowEmu) / 914400.0 + .5);
        for (iStoreInt = (int)MySheet.MySheetBounds.TotalSheetBounds.RowFirst; iStoreInt < YRowShim; iStoreInt++)
            rcDimensions.rTop += GetRowHeightPoints(Xlsx, MySheet, (uint)iStoreInt);
        for (iStoreInt = MySheet.MySheetBounds.TotalSheetBounds.ColFirst; iStoreInt < XColShim; iStoreInt++)
            rcDimensions.rLeft += GetColumnWidthPoints(Xlsx, MySheet, (uint)iStoreInt);
        // Adding the From offsets after the row and column sums moves the point from the From
        // cell's corner into the cell.
        rcDimensions.rLeft += dFromColOffset;
        rcDimensions.rTop += dFromRowOffset;
        *prcDimensions = rcDimensions;
    }

    //Find the relevant DifferentialFormat given the type given.
    //First, go through all defined custom table styles, looking for the one with the right name.
    //Second, use the list of predefined styles to get the desired DifferentialFormat
    internal static DifferentialFormat FindTableStyleFormat(XlsxReader Xlsx, Table SheetTable, TableStyleValues tableStyleValue)
    {
        DifferentialFormat returnFormat;
        //Find the appropriate DifferentialFormat
        Stylesheet currentStylesheet = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
        returnFormat = null;
        // With no TableStyleInfo or no style name, the method returns null without searching.
        if (SheetTable.TableStyleInfo != null && SheetTable.TableStyleInfo.Name != null)
        {
            // Custom styles are walked as siblings of the first child of TableStyles and matched
            // by exact name text. NextSibling gives null after the last one, which ends the walk.
            TableStyle ts = (TableStyle)currentStylesheet.TableStyles.FirstChild;
            while (ts != null && SheetTable.TableStyleInfo.Name.InnerText != ts.Name.InnerText)
                ts = (TableStyle)ts.NextSibling();
            if (ts != null)
            {
                TableStyleElement tableElement = ts.GetFirstChild<TableStyleElement>();
                while (tableElement != null)
                {
                    if (tableElement.Type == tableStyleValue)
                    {
                        // FormatId is a zero-based index into the stylesheet's DifferentialFormats
                        // children. The as cast yields null if that child is not a
                        // DifferentialFormat.
                        returnFormat = currentStylesheet.DifferentialFormats.ChildElements[(int)tableElement.FormatId.Value] as DifferentialFormat;
                        break;
                    }
                    tableElement = (TableStyleElement)tableElement.NextSibling();
                }
                // Once a custom style with the name exists, its result is returned even when it is
                // null, so the predefined styles are never consulted for that name.
                return returnFormat;
            }
            for (int iLoop = 0; iLoop < PredefinedTableStyles.predefinedStylesheet.Length; iLoop++)
            {
                //Go through all the predefined named styles
                TableStyle ts0 = (TableStyle)PredefinedTableStyles.predefinedStylesheet[iLoop].TableStyles.FirstChild;
                if (ts0 != null && SheetTable.TableStyleInfo.Name.InnerText == ts0.Name.InnerText)
                {
                    TableStyleElement tableElement0 = ts0.GetFirstChild<TableStyleElement>();
                    while (tableElement0 != null)
                    {
                        if (tableElement0.Type == tableStyleValue)
                        {
                            returnFormat = PredefinedTableStyles.predefinedStylesheet[iLoop].DifferentialFormats.ChildElements[(int)tableElement0.FormatId.Value] as DifferentialFormat;
                            break; //Found correct DifferentialFormat to return
                        }
                        tableElement0 = (TableStyleElement)tableElement0.NextSibling();
                    }
                    // The first name match ends the search whether or not an element of the wanted
                    // type was found.
                    break;
                }
            }
        }
        return returnFormat;
    }

    //dwExtraInfo holds a GDI hatch style: 0 horizontal, 1 vertical, 2 forward diagonal, 3 backward diagonal, 4 cross, 5 diagonal cross
    internal static unsafe void ConvertDrawingPatternFill(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.PatternFill PatFill, NativeBrush* pMyXlsxBrush)
    {
        // In every case below, dwColour takes the background colour and dwColourOrHatchStyle takes
        // the foreground colour; only dwExtraInfo varies.
        pMyXlsxBrush->dwColour = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.BackgroundColor>());
        // Presets are grouped by their main line direction. Trellis counts as horizontal, the
        // grids and dot grid count as cross, downward diagonals get style 3 and upward diagonals
        // get style 2.
        switch (PatFill.Preset.Value)
        {
            case PresetPatternValues.LightHorizontal:
            case PresetPatternValues.DarkHorizontal:
            case PresetPatternValues.Trellis:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 0;
                    break;
                }
            case PresetPatternValues.LightVertical:
            case PresetPatternValues.DarkVertical:
            case PresetPatternValues.DashedVertical:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 1;
                    break;
                }
            case PresetPatternValues.Cross:
            case PresetPatternValues.SmallGrid:
            case PresetPatternValues.LargeGrid:
            case PresetPatternValues.DotGrid:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 4;
                    break;
                }
            case PresetPatternValues.LightDownwardDiagonal:
            case PresetPatternValues.DarkDownwardDiagonal:
            case PresetPatternValues.DashedDownwardDiagonal:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 3;
                    break;
                }
            case PresetPatternValues.LightUpwardDiagonal:
            case PresetPatternValues.DarkUpwardDiagonal:
            case PresetPatternValues.DashedUpwardDiagonal:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 2;
                    break;
                }
            case PresetPatternValues.DiagonalCross:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 5;
                    break;
                }
            // Any preset not listed, such as the percentage presets, falls back to hatch style 0
            // (horizontal).
            default:
                {
                    pMyXlsxBrush->dwFillType = 2;
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetColorValue(Xlsx, PatFill.GetFirstChild<DocumentFormat.OpenXml.Drawing.ForegroundColor>());
                    pMyXlsxBrush->dwExtraInfo = 0;
                    break;
                }
        }
    }

    /// <summary>
    /// Maps a cell-style pattern fill to a brush. A missing pattern type is treated as a solid
    /// colour from whichever of foreground or background is present, foreground first. When neither
    /// is present it becomes fill type 1 and dwColourOrHatchStyle is left untouched.
    /// </summary>
    internal static unsafe void ConvertPatternFill(XlsxReader Xlsx, DocumentFormat.OpenXml.Spreadsheet.PatternFill PatFill, NativeBrush* pMyXlsxBrush)
    {
        if (PatFill.PatternType == null)
        {
            if (PatFill.ForegroundColor != null)
            {
                pMyXlsxBrush->dwFillType = 0;
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.ForegroundColor);
            }
            else if (PatFill.BackgroundColor != null)
            {
                pMyXlsxBrush->dwFillType = 0;
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.BackgroundColor);
            }
            else
                pMyXlsxBrush->dwFillType = 1;
        }
        else if (PatFill.PatternType == PatternValues.Solid)
        {
            pMyXlsxBrush->dwFillType = 0;
            ColorType foreColorType = PatFill.GetFirstChild<ForegroundColor>();
            ColorType backColorType = PatFill.GetFirstChild<BackgroundColor>();
            // The foreground colour is taken first; the checks below may replace it with the
            // background when both colours are present.
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, foreColorType);
            if (foreColorType != null && backColorType != null)
            {
                // The background wins when the foreground is automatic, or when the foreground is
                // indexed but the background is not. An indexed foreground over an RGB background
                // therefore yields the background.
                if (foreColorType.Auto != null && foreColorType.Auto.Value ||
                    foreColorType.Indexed != null && backColorType.Indexed == null)
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, backColorType);
                // The background also wins when neither colour is indexed and the background has
                // no auto attribute. The foreground is kept when, for instance, both are indexed,
                // or when only the background is indexed and the foreground is not automatic.
                if (foreColorType.Indexed == null && backColorType.Indexed == null && backColorType.Auto == null)
                    pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, backColorType);
            }
        }
        else if (PatFill.PatternType == PatternValues.None)
        {
            // PatternType none clears the colour as well as setting fill type 1.
            pMyXlsxBrush->dwFillType = 1;
            pMyXlsxBrush->dwColourOrHatchStyle = 0;
        }
        else //Pattern!=null and Pattern != none, is a pattern fill type
        {
            // As in the drawing case, dwColour holds the background, dwColourOrHatchStyle the
            // foreground colour and dwExtraInfo the hatch index.
            pMyXlsxBrush->dwColour = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<BackgroundColor>());
            // Gray shades map to hatches: medium gray to cross, dark gray, light gray and gray0625
            // to vertical, and gray125 to forward diagonal. A value outside the listed cases
            // leaves every field except dwColour as it was.
            switch (PatFill.PatternType.Value)
            {
                case PatternValues.MediumGray:
                case PatternValues.DarkGrid:
                case PatternValues.LightGrid:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 4;
                        break;
                    }
                case PatternValues.DarkGray:
                case PatternValues.LightGray:
                case PatternValues.DarkVertical:
                case PatternValues.LightVertical:
                case PatternValues.Gray0625:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 1;
                        break;
                    }
                case PatternValues.DarkHorizontal:
                case PatternValues.DarkTrellis:
                case PatternValues.LightHorizontal:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 0;
                        break;
                    }
                case PatternValues.DarkDown:
                case PatternValues.LightDown:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 3;
                        break;
                    }
                case PatternValues.DarkUp:
                case PatternValues.LightUp:
                case PatternValues.Gray125:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 2;
                        break;
                    }
                // Light trellis is the only pattern mapped to the diagonal-cross style 5, while
                // dark trellis maps to horizontal.
                case PatternValues.LightTrellis:
                    {
                        pMyXlsxBrush->dwFillType = 2;
                        pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSpreadsheetColorValue(Xlsx, PatFill.GetFirstChild<ForegroundColor>());
                        pMyXlsxBrush->dwExtraInfo = 5;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Sets a solid brush from the first colour child present, in the order HSL, preset, hex RGB,
    /// percentage RGB, scheme, system. If none is present, only dwFillType changes.
    /// </summary>
    internal static unsafe void ConvertSolidFill(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.SolidFill SolidFilling, NativeBrush* pMyXlsxBrush)
    {
        pMyXlsxBrush->dwFillType = 0;
        // Hue is in 60000ths of a degree, so dividing by 21600000 (360 × 60000) gives a fraction
        // of a full turn. Saturation and luminance are in thousandths of a percent and divide by
        // 100000 into 0 to 1; alpha is fixed at 1.
        if (SolidFilling.HslColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)HslToArgb((Int32)SolidFilling.HslColor.HueValue / 21600000.0,
                (Int32)SolidFilling.HslColor.SatValue / 100000.0, (Int32)SolidFilling.HslColor.LumValue / 100000.0, 1d);
        else if (SolidFilling.PresetColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PresetColorToArgb(SolidFilling.PresetColor);
        else if (SolidFilling.RgbColorModelHex != null)
        {
            UInt32 Colour = UInt32.Parse(SolidFilling.RgbColorModelHex.Val.InnerText, NumberStyles.AllowHexSpecifier); //Int32 colorref is weird, it's format is BGR, not RGB
            // For hex 112233, Colour is 0x112233, so red takes the low byte 0x33, green 0x22 and
            // blue 0x11. The result is 0xFF332211: the string's byte pairs in reverse order below
            // an opaque alpha.
            Int32 red = (byte)Colour;
            Int32 green = (byte)(Colour >> 8);
            Int32 blue = (byte)(Colour >> 16);
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)(0x00FF << 24 | red << 16 | green << 8 | blue);
        }
        else if (SolidFilling.RgbColorModelPercentage != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PercentageRgbToArgb(SolidFilling.RgbColorModelPercentage);
        else if (SolidFilling.SchemeColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)SchemeColorToArgb(Xlsx, SolidFilling.SchemeColor);
        else if (SolidFilling.SystemColor != null)
        {
            // A system colour value that cannot be converted falls back to index 0 instead of
            // throwing, unlike the other system-colour conversions in this file.
            Int32 iResult = 0;
            try
            {
                iResult = Convert.ToInt32(SolidFilling.SystemColor.Val.Value, Xlsx.culture);
            }
            catch (Exception)
            {
            }
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSysColor(iResult);
        }
    }

    /// <summary>
    /// Uses the same colour precedence as ConvertSolidFill, but for a fill reference, and here a
    /// system colour that fails to convert throws.
    /// </summary>
    internal static unsafe void ConvertFillReference(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.FillReference FillRef, NativeBrush* pMyXlsxBrush)
    {
        pMyXlsxBrush->dwFillType = 0;
        if (FillRef.HslColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)HslToArgb((Int32)FillRef.HslColor.HueValue / 21600000.0,
                (Int32)FillRef.HslColor.SatValue / 100000.0, (Int32)FillRef.HslColor.LumValue / 100000.0, 1d);
        else if (FillRef.PresetColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PresetColorToArgb(FillRef.PresetColor);
        else if (FillRef.RgbColorModelHex != null)
        {
            // The RRGGBB value becomes 0xFFBBGGRR, as for a solid fill.
            UInt32 Colour = UInt32.Parse(FillRef.RgbColorModelHex.Val.InnerText, NumberStyles.AllowHexSpecifier);
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)(0xFF000000 | (Colour & 0xFF) << 16 | (Colour & 0xFF00) | (Colour >> 16 & 0xFF));
        }
        else if (FillRef.RgbColorModelPercentage != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PercentageRgbToArgb(FillRef.RgbColorModelPercentage);
        else if (FillRef.SchemeColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)SchemeColorToArgb(Xlsx, FillRef.SchemeColor);
        else if (FillRef.SystemColor != null)
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSysColor(Convert.ToInt32(FillRef.SystemColor.Val.Value, Xlsx.culture));
    }

    /// <summary>
    /// Returns a line reference's colour using the same precedence as the fill converters, instead
    /// of writing it to a brush.
    /// </summary>
    internal static UInt32 GetLineReferenceColor(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.LineReference LineRef)
    {
        if (LineRef.HslColor != null)
            return HslToArgb((int)LineRef.HslColor.HueValue / 21600000.0, (int)LineRef.HslColor.SatValue / 100000.0, (int)LineRef.HslColor.LumValue / 100000.0, 1d);
        else if (LineRef.PresetColor != null)
            return PresetColorToArgb(LineRef.PresetColor);
        else if (LineRef.RgbColorModelHex != null)
        {
            UInt32 Colour = UInt32.Parse(LineRef.RgbColorModelHex.Val.InnerText, NumberStyles.AllowHexSpecifier);
            // For hex 0A0B0C this yields 0xFF0C0B0A.
            return 0xFF000000 | (Colour & 0xFF) << 16 | (Colour & 0xFF00) | (Colour >> 16 & 0xFF);
        }
        else if (LineRef.RgbColorModelPercentage != null)
            return PercentageRgbToArgb(LineRef.RgbColorModelPercentage);
        else if (LineRef.SchemeColor != null)
            return SchemeColorToArgb(Xlsx, LineRef.SchemeColor);
        else if (LineRef.SystemColor != null)
            return GetSysColor(Convert.ToInt32(LineRef.SystemColor.Val.Value, Xlsx.culture));
        // With no colour child present, system colour index 8 is returned as the default.
        return GetSysColor(8);
    }

    /// <summary>
    /// Reduces a gradient to a solid brush coloured by its first stop only, and reads nothing else
    /// from the gradient. A stop list with no stops gives fill type 1.
    /// </summary>
    internal static unsafe void ConvertGradientFill(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.GradientFill GradFilling, NativeBrush* pMyXlsxBrush)
    {
        // Only the first stop is fetched; its colour children follow the same precedence as a
        // solid fill.
        DocumentFormat.OpenXml.Drawing.GradientStop gradstop = GradFilling.GradientStopList.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientStop>();
        if (gradstop != null)
        {
            pMyXlsxBrush->dwFillType = 0;
            if (gradstop.HslColor != null)
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)HslToArgb((Int32)gradstop.HslColor.HueValue / 21600000.0,
                    (Int32)gradstop.HslColor.SatValue / 100000.0, (Int32)gradstop.HslColor.LumValue / 100000.0, 1d);
            else if (gradstop.PresetColor != null)
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PresetColorToArgb(gradstop.PresetColor);
            else if (gradstop.RgbColorModelHex != null)
            {
                // This becomes 0xFFBBGGRR in the same way as the fill-reference hex colour.
                UInt32 Colour = UInt32.Parse(gradstop.RgbColorModelHex.Val.InnerText, NumberStyles.AllowHexSpecifier);
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)(0xFF000000 | (Colour & 0xFF) << 16 | (Colour & 0xFF00) | (Colour >> 16 & 0xFF));
            }
            else if (gradstop.RgbColorModelPercentage != null)
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)PercentageRgbToArgb(gradstop.RgbColorModelPercentage);
            else if (gradstop.SchemeColor != null)
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)SchemeColorToArgb(Xlsx, gradstop.SchemeColor);
            else if (gradstop.SystemColor != null)
                pMyXlsxBrush->dwColourOrHatchStyle = (Int32)GetSysColor(Convert.ToInt32(gradstop.SystemColor.Val.Value, Xlsx.culture));
        }
        else
            pMyXlsxBrush->dwFillType = 1;
    }
}
