/*
 * Reads cell values, text, fonts, fills and colors from an OpenXML spreadsheet and turns them into
 * numbers, strings and native structures for drawing. Numeric results are cached on the
 * worksheet's SortedCells entry through dResFormulaVal and bFormulaValSet, so once a value is
 * stored, GetCellDoubleValue returns it without evaluating again. Fonts flow from GetCellFont,
 * which merges stylesheet and table styles, into FillLogFont, then MarshalLogFont and
 * CopyFontFaceName, which fill a native LOGFONTW. Many methods index
 * Xlsx.MySheets[Xlsx.nCurrWorksheet], so the current worksheet must be set before they are called,
 * and its clBackColor serves as the fallback color.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

partial class Module1
{
    /// <summary>
    /// Computes and caches the value of a cell whose formula belongs to a shared group. It finds
    /// the group's master formula and evaluates that text with the offset between this cell and the
    /// master's range. The result is stored only when the master reference is a range or is
    /// accepted by LooksLikeReference.
    /// </summary>
    internal static void ResolveSharedFormula(
        XlsxWindows.XlsxReader Xlsx, 
        int index
        ) 
    {
        int i;
        string bSharedFormula = null;
        Cell TempCell;
        XlsxWindows.MyWorksheet MySheet;
        // The cell at index must carry a SharedIndex, because it is cast straight to uint to
        // identify the group.
        var Cell = (Cell)Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells[index].Element;
        uint sharedIndex = (uint)Cell.CellFormula.SharedIndex;
        //find shared master
        string strFormula = null;
        string strReference = null;
        MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        // Scans backwards from this cell to find the master of the shared group. The master is the
        // cell with the same SharedIndex that carries a non-empty formula text.
        for (i = index; i >= 0; i--)
        {
            TempCell = MySheet.SortedCells[i].Element as Cell;            
            if ((null != (object)TempCell.CellFormula) &&
		        ((null != (object)TempCell.CellFormula.SharedIndex) &&
           ((uint)TempCell.CellFormula.SharedIndex == sharedIndex) &&
           (null != TempCell.CellFormula.InnerText) &&
           (TempCell.CellFormula.InnerText != "")))
            {
                strFormula = TempCell.CellFormula.InnerText;
                strReference = TempCell.CellFormula.Reference;
                break;
            }
        }
        // strReference is the master's ref attribute, so a colon means the group covers a range of
        // cells.
        if (strReference.Contains(":"))
        {
            int nSplit = strReference.IndexOf(":");
            string strFirst = strReference.Substring(0, nSplit);
            string strSecond = strReference.Substring(nSplit + 1, strReference.Length - nSplit - 1);

            // The offsets are measured from the top-left cell of the master range to this cell.
            // For master range "B2:B10" and this cell B5, the column offset is 0 and the row
            // offset is 3.
            int firstRow = GetRowFromReference(strFirst);
            int firstCol = GetColumnFromReference(strFirst);
            int secondRow = GetRowFromReference(Cell.CellReference);
            int secondCol = GetColumnFromReference(Cell.CellReference);
            MySheet.SortedCells[index].dResFormulaVal = EvaluateFormula(Xlsx,
				   strFormula,
				   (secondCol - firstCol),
				   (secondRow - firstRow),
				   ref bSharedFormula,
                   index
				   );
            // Setting the flag makes later GetCellDoubleValue calls return the stored value
            // instead of evaluating again.
            MySheet.SortedCells[index].bFormulaValSet = 1;
        }
        else if (LooksLikeReference(strReference) != 0)
        {
            MySheet.SortedCells[index].dResFormulaVal =
                      EvaluateFormula(Xlsx,
                          strFormula, 0, 0, ref bSharedFormula, index);
            MySheet.SortedCells[index].bFormulaValSet = 1;
        }
    }

    /// <summary>
    /// Returns a cell's numeric value. It uses the cached result if one is stored, then evaluates
    /// the formula when the file asks for recalculation, and otherwise reads the value stored in
    /// the file. resString is passed to EvaluateFormula only for non-shared formulas.
    /// </summary>
    internal static double GetCellDoubleValue(
        XlsxWindows.XlsxReader Xlsx,
        Cell TempCell,
        int index,
        ref string resString,
        XlsxWindows.MyWorksheet MySheet
        )
    {
        // A nonzero flag means an earlier call already stored the result, so formulas are not
        // evaluated twice.
        if (MySheet.SortedCells[index].bFormulaValSet != 0)
        {
            return MySheet.SortedCells[index].dResFormulaVal;
        }
        if (null != TempCell.CellFormula)
        {
            CellFormula TempCellFormula = TempCell.CellFormula;
            // A formula is evaluated here only when the CalculateCell attribute is present and
            // true. Otherwise control falls through to the value saved in the file.
            if (null != TempCellFormula.CalculateCell)
            {
                if (TempCellFormula.CalculateCell)
                {
                    var strFormula = TempCell.CellFormula.InnerText;
                    // For shared formulas the dependent cell's own text may be empty.
                    // ResolveSharedFormula looks up the master's text and writes the result, which
                    // is then read back from the cache.
                    if ((null != TempCell.CellFormula.FormulaType) &&
                        (TempCell.CellFormula.FormulaType == CellFormulaValues.Shared))
                    {
                        //find formula stored in root of shared formulas
                        ResolveSharedFormula(Xlsx,index);
                        return MySheet.SortedCells[index].dResFormulaVal;
                    }
                    else
                    {
                        MySheet.SortedCells[index].dResFormulaVal = EvaluateFormula(Xlsx,
                                                      strFormula,
                                                      0,
                                                      0,
                                                      ref resString,
                                                      index
                                                      );
                        MySheet.SortedCells[index].bFormulaValSet = 1;                            
                        return MySheet.SortedCells[index].dResFormulaVal;

                    }
                }
            }
        }


        // The saved value is parsed with the reader's culture, for example "3.5" gives 3.5.
        if (null != (object)TempCell.CellValue)
        {
            if (null != (object)TempCell.CellValue.Text)
            {
                return Convert.ToDouble(TempCell.CellValue.Text, Xlsx.culture);
            }
        }        
        // A cell with no usable formula and no saved value counts as 0.
        return 0;
    }


    /// <summary>
    /// Returns the current local date and time as an OLE Automation date, moved by whole numbers
    /// that follow the first '+' and the first '-' in the text. For "TODAY()+7" the result is now
    /// plus 7 days. For "NOW()+2-1" it is now plus 1 day.
    /// </summary>
    internal static double EvaluateAddSubtractFormula(string strFormula)
    {
        // The culture is fixed to en-US here, not taken from the reader, so the number is parsed
        // the same way whatever the workbook's culture.
        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");

        DateTime dtCurrent = DateTime.Now;
        // The value is a count of days, and its fractional part is the time of day. Adding or
        // subtracting whole numbers therefore moves the result by whole days.
        double dtOleTime = dtCurrent.ToOADate();

        // Only the first '+' is used. Any later plus signs are ignored.
        int nFormulaIndex = strFormula.IndexOf("+");
        int nStart = nFormulaIndex + 1;

        // A '+' as the last character is skipped, because no digits can follow it.
        if ((nFormulaIndex != -1) && (nFormulaIndex < strFormula.Length - 1))
        {
            if (nStart < strFormula.Length)
            {
                // Collects the run of digits right after the sign. The bound check stops the scan
                // at the end of the text.
                while (Char.IsDigit(strFormula[nStart]))
                {
                    nStart += 1;
                    if (nStart >= strFormula.Length)
                        break;
                }

            }

            // The substring runs from just after the sign up to the first non-digit. For
            // "TODAY()+14)" it is "14".
            dtOleTime += Convert.ToDouble(strFormula.Substring(nFormulaIndex + 1, nStart - nFormulaIndex - 1), culture);
        }

        // The minus sign is searched independently of the plus sign, so both adjustments can apply
        // to the same text.
        nFormulaIndex = strFormula.IndexOf("-");
        nStart = nFormulaIndex + 1;

        if ((nFormulaIndex != -1) && (nFormulaIndex < strFormula.Length - 1))
        {
            if (nStart < strFormula.Length)
            {
                while (Char.IsDigit(strFormula[nStart]))
                {
                    nStart += 1;
                    if (nStart >= strFormula.Length)
                        break;
                }
            }
            dtOleTime -= Convert.ToDouble(strFormula.Substring(nFormulaIndex + 1, nStart - nFormulaIndex - 1), culture);
        }

        return dtOleTime;

    }
    /// <summary>
    /// Returns the text shown for a cell. Shared-string cells are resolved through the workbook's
    /// shared string table, and other cells return their stored value text.
    /// </summary>
    internal static string GetCellText(XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet,
        XlsxWindows.XlsxObject CellObject
        )
    {
        var TempCell = (Cell)CellObject.Element;
	
        GetCellFormat(Xlsx,MySheet,TempCell);
        if (null != TempCell.CellValue)
        {
            // For shared-string cells the stored value is an index into the workbook's shared
            // string table, not the text itself.
            if ((null != TempCell.DataType) && (TempCell.DataType == CellValues.SharedString))
            {
                int id = Convert.ToInt32(TempCell.CellValue.Text, Xlsx.culture);
                var shared = Xlsx.XlsxDoc.WorkbookPart.SharedStringTablePart.SharedStringTable;
                // An index outside the table gives an empty string instead of an exception. For
                // example, index 5 in a table of 5 items returns "".
                if ((id < 0) || (id >= shared.ChildElements.Count))
                {
                    return "";
                }
                var item = (SharedStringItem)shared.ChildElements[id];
                return item.InnerText;
            }
            else
            {
                // Numbers and other non-shared types return the stored text as written in the
                // file, with no formatting applied.
                return TempCell.CellValue.InnerText;
            }
        }
        else
        {
            // Cells without a CellValue element produce an empty string.
            return "";
        }
    }

    /// <summary>
    /// Builds the effective font for a cell. It starts from the stylesheet font selected by the
    /// cell's format and fills missing parts from the first font. When the cell lies inside a
    /// table, it then overlays font settings from that table's style. The caller always gets a
    /// detached copy.
    /// </summary>
    internal static Font GetCellFont(
        XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet,
        XlsxWindows.XlsxObject CellObject
        )
    {
        Font TempFont;
        DifferentialFormat dxf = null;
        TempFont = null;

        var Stylesheet = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
        var pTempCellFormat = GetCellFormat(Xlsx, MySheet, (Cell)CellObject.Element);

        // The font id is used only if it is present and within the Fonts list. Any other case goes
        // to the else branch, which uses the first font.
        if ((pTempCellFormat.FontId != null) &&
            ((UInt32)pTempCellFormat.FontId < (uint)Stylesheet.Fonts.ChildElements.Count))
        {
            // The font is deep-cloned so that filling gaps and applying table overrides never
            // change the workbook's stylesheet.
            var Font = (Font)((Font)Stylesheet.Fonts.ChildElements[(int)(UInt32)pTempCellFormat.FontId]).CloneNode(true);
            // A missing size is taken from font 0. This guarantees that FillLogFont can read
            // FontSize whenever font 0 has one.
            if (Font.FontSize == null)
            {
                Font TempFont1 = (Font)((Font)Stylesheet.Fonts.ChildElements[0]).CloneNode(true);
                if (TempFont1.FontSize != null)
                {
                    Font.FontSize = (FontSize)TempFont1.FontSize.CloneNode(true);
                }
            }
            if (Font.FontName == null)
            {
                Font TempFont1 = (Font)((Font)Stylesheet.Fonts.ChildElements[0]).CloneNode(true);
                if (TempFont1.FontName != null)
                {
                    Font.FontName = (FontName)TempFont1.FontName.CloneNode(true);
                }
            }
            // Table style fonts are applied only when the cell uses font 0. A cell with an
            // explicitly chosen font keeps its own font.
            if (((UInt32)pTempCellFormat.FontId == 0) && (MySheet.SortedTables.Count > 0))
            {
                for (int i = 0; i < MySheet.SortedTables.Count; i++)
                {
                    var TableObject = MySheet.SortedTables[i];
                    var cellBound = TableObject.CellBounds;
                    var uCol = CellObject.uCol;
                    // Bounds are inclusive on both ends. A table spanning columns 2 to 4 contains
                    // a cell in column 4.
                    if ((uCol >= cellBound.ColFirst) && (uCol <= cellBound.ColLast))
                    {
                        var uRow = CellObject.uRow;
                        if ((uRow >= cellBound.RowFirst) && (uRow <= cellBound.RowLast))
                        {
                            var Table = (Table)TableObject.Element;
                            //Table Found
                            if (CellObject.uRow == TableObject.CellBounds.RowFirst)
                            {
                                //header row
                                dxf = FindTableStyleFormat(Xlsx, Table, TableStyleValues.HeaderRow);
                                if (dxf != null)
                                {
                                    TempFont = dxf.GetFirstChild<Font>();
                                }
                            }
                            //data row
                            if ((dxf == null) || (TempFont == null))
                            {
                                dxf = FindTableStyleFormat(Xlsx, Table, TableStyleValues.WholeTable);
                                if (dxf != null)
                                {
                                    TempFont = dxf.GetFirstChild<Font>();
                                }
                            }
                            // Only properties the table font sets are copied. Size and name always
                            // stay those of the stylesheet font.
                            if ((dxf != null) && (TempFont != null))
                            {
                                if (TempFont.Color != null)
                                {
                                    Font.Color = (DocumentFormat.OpenXml.Spreadsheet.Color)TempFont.Color.CloneNode(true);
                                }
                                if (TempFont.Bold != null)
                                {
                                    Font.Bold = (Bold)TempFont.Bold.CloneNode(true);
                                }
                                if (TempFont.Italic != null)
                                {
                                    Font.Italic = (Italic)TempFont.Italic.CloneNode(true);
                                }
                                if (TempFont.Strike != null)
                                {
                                    Font.Strike = (Strike)TempFont.Strike.CloneNode(true);
                                }
                                if (TempFont.Underline != null)
                                {
                                    Font.Underline = (Underline)TempFont.Underline.CloneNode(true);
                                }
                            }
                            // Only the first table that contains the cell is used, so the search
                            // stops at that table.
                            break;
                        }
                    }
                }
            }

            // A second clone is returned, so the caller gets its own copy.
            return (Font)Font.CloneNode(true);
        }
        else
        {
            // With no usable font id, the first stylesheet font is the base, and only the table's
            // color is applied on top of it.
            var Font = (Font)((Font)Stylesheet.Fonts.FirstChild).CloneNode(true);
            if ((MySheet.SortedTables.Count > 0) && (MySheet.SortedTables.Count > 0))
            {
                for (int i = 0; i < MySheet.SortedTables.Count; i++)
                {
                    var TableObject = MySheet.SortedTables[i];
                    var cellBound = TableObject.CellBounds;
                    var uCol = CellObject.uCol;
                    if ((uCol >= cellBound.ColFirst) && (uCol <= cellBound.ColLast))
                    {
                        var uRow = CellObject.uRow;
                        if ((uRow >= cellBound.RowFirst) && (uRow <= cellBound.RowLast))
                        {
                            var Table = (Table)TableObject.Element;
                            //Table Found
                            if (CellObject.uRow == TableObject.CellBounds.RowFirst)
                            {
                                //header row
                                dxf = FindTableStyleFormat(Xlsx, Table, TableStyleValues.HeaderRow);
                                if (dxf != null)
                                {
                                    TempFont = dxf.GetFirstChild<Font>();
                                }
                            }
                            //data row
                            if ((dxf == null) || (TempFont == null))
                            {
                                dxf = FindTableStyleFormat(Xlsx, Table, TableStyleValues.WholeTable);
                                if (dxf != null)
                                {
                                    TempFont = dxf.GetFirstChild<Font>();
                                }
                            }
                            if ((dxf != null) && (TempFont != null))
                            {
                                if (TempFont.Color != null)
                                {
                                    Font.Color = (DocumentFormat.OpenXml.Spreadsheet.Color)TempFont.Color.CloneNode(true);
                                }
                            }
                            break;
                        }
                    }
                }
            }
            // A fresh clone is returned here as well, leaving the stylesheet font untouched.
            return (Font)Font.CloneNode(true);
        }

    }


    /// <summary>
    /// Converts an OpenXML font into MyLogFont fields that mirror a LOGFONTW. The font must have
    /// FontSize and FontName set, since both are read without null checks. dScale multiplies the
    /// height, for example to allow zooming.
    /// </summary>
    internal static void FillLogFont(
        XlsxWindows.XlsxReader Xlsx,
        Font TempFont,
        double dScale,
        XlsxWindows.MyLogFont pMyLogFont
        )
    {        
        // FontSize is in points and the resolution is in dots per inch, so one point is 1/72 inch.
        // With size 11, a resolution of 96 and a scale of 1, the height is 15. Adding 0.5 rounds
        // to the nearest whole value.
        int fHeight = (int)(((double)TempFont.FontSize.Val * Xlsx.Options.uYResolution * dScale) / (double)72 + 0.5);
        // A negative height asks GDI to match the character height rather than the cell height.
        // lfWidth 0 lets GDI choose a width that fits the height.
        pMyLogFont.lfHeight = -fHeight;
        pMyLogFont.lfWidth = 0;
        if (null != TempFont.Bold)
        {
            // A bold element with no val attribute counts as bold, because only an explicit false
            // gives normal weight 400. Bold gives weight 700.
            if ((null == TempFont.Bold.Val) || TempFont.Bold.Val)
            {
                pMyLogFont.lfWeight = 700;
            }
            else
            {
                pMyLogFont.lfWeight = 400;
            }
        }
        else
        {
            pMyLogFont.lfWeight = 400;
        }

        if (null != TempFont.FontCharSet)
        {
            // The charset value is narrowed to a byte.
            pMyLogFont.lfCharSet = (byte)TempFont.FontCharSet.Val;
        }
        else
        {
            // if font charset is not specified then assume DEFAULT_CHARSET
            pMyLogFont.lfCharSet = 1;
        }
        if (null != TempFont.Italic)
        {
            // An italic element with no val attribute counts as italic.
            if ((null == TempFont.Italic.Val) || TempFont.Italic.Val)
            {
                pMyLogFont.lfItalic = 1;
            }
            else
            {
                pMyLogFont.lfItalic = 0;
            }
        }
        else
        {
            pMyLogFont.lfItalic = 0;
        }
        if (null != TempFont.Strike)
        {
            // A strike element with no val attribute counts as struck out.
            if ((null == TempFont.Strike.Val) || TempFont.Strike.Val)
            {
                pMyLogFont.lfStrikeOut = 1;
            }
            else
            {
                pMyLogFont.lfStrikeOut = 0;
            }
        }
        else
        {
            pMyLogFont.lfStrikeOut = 0;
        }
        if (null != TempFont.Underline)
        {
            // Every underline style other than None, such as Double, maps to 1.
            if ((null == TempFont.Underline.Val) ||
                ((UnderlineValues)TempFont.Underline.Val != UnderlineValues.None))
            {
                //only single line supported
                pMyLogFont.lfUnderline = 1;
            }
            else
            {
                pMyLogFont.lfUnderline = 0;
            }
        }
        else
        {
            pMyLogFont.lfUnderline = 0;
        }

        // set font family
        if (null != TempFont.FontFamilyNumbering)
        {
            // The family number from the file is copied as-is into the pitch-and-family byte. A
            // missing family gives 0.
            pMyLogFont.lfPitchAndFamily = (byte)TempFont.FontFamilyNumbering.Val;
        }
        else
        {
            pMyLogFont.lfPitchAndFamily = (byte)0;
        }
        // set font name
        pMyLogFont.lfFaceName = TempFont.FontName.Val.Value;
        return;
    }

    /// <summary>
    /// Copies a MyLogFont into a native LOGFONTW. The structure is zeroed first, so fields
    /// MyLogFont does not carry, such as escapement and quality, stay 0.
    /// </summary>
    internal unsafe static void MarshalLogFont(
        XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyLogFont pMyLogFont,
        tagLOGFONTW* pLogFont
        )
    {
        // 92 bytes is the size of LOGFONTW. Zeroing it also ensures the face name buffer ends with
        // zeros if the name is shorter.
        L_MemorySet(pLogFont, 0, 92);
        pLogFont->lfHeight = pMyLogFont.lfHeight;
        pLogFont->lfWidth = pMyLogFont.lfWidth;
        pLogFont->lfWeight = pMyLogFont.lfWeight;
        // Byte values are reinterpreted as sbyte while keeping the same bits. For example, charset
        // 204 is stored as -52.
        pLogFont->lfCharSet = (sbyte)pMyLogFont.lfCharSet;
        pLogFont->lfItalic = (sbyte)pMyLogFont.lfItalic;
        pLogFont->lfStrikeOut = (sbyte)pMyLogFont.lfStrikeOut;
        pLogFont->lfUnderline = (sbyte)pMyLogFont.lfUnderline;
        pLogFont->lfPitchAndFamily = (sbyte)pMyLogFont.lfPitchAndFamily;
        // The face name buffer holds 32 wide characters. That capacity is passed on so the copy
        // knows the buffer size.
        Module1.CopyFontFaceName(pLogFont->lfFaceName, 32, pMyLogFont.lfFaceName);

    }

    /// <summary>
    /// Copies a managed string into a fixed wide-character buffer through a temporary unmanaged
    /// Unicode copy. A null or empty source writes nothing, so the destination keeps its previous
    /// contents, which are zeros after MarshalLogFont's clearing.
    /// </summary>
    internal unsafe static void CopyFontFaceName(char* pwszDest, int nDstLen, string StrSource)
    {
        if (!string.IsNullOrEmpty(StrSource))
        {
            // The unmanaged copy is freed right after use. It must not be referenced once
            // CopyWideText returns.
            IntPtr intPtr = Marshal.StringToHGlobalUni(StrSource);
            char* pvSource = (char*)intPtr;
            CopyWideText(pwszDest, (uint)nDstLen, pvSource);
            Marshal.FreeHGlobal(intPtr);
        }
    }

    /// <summary>
    /// Works the same way as CopyFontFaceName, for any wide-character buffer. A null or empty
    /// source leaves the buffer untouched.
    /// </summary>
    internal unsafe static void CopyWideString(char* pszDest, int nDstLen, string StrSource)
    {
        if (!string.IsNullOrEmpty(StrSource))
        {
            // The unmanaged copy is released right after CopyWideText and must not be used
            // afterwards.
            IntPtr intPtr = Marshal.StringToHGlobalUni(StrSource);
            char* pvSource = (char*)intPtr;
            CopyWideText(pszDest, (uint)nDstLen, pvSource);
            Marshal.FreeHGlobal(intPtr);
        }
    }

    /// <summary>
    /// Sets up a native brush from a cell fill. A gradient is reduced to a solid fill, and a
    /// pattern fill is handed to ConvertPatternFill. A fill with neither element leaves the brush
    /// unchanged.
    /// </summary>
    internal unsafe static void ApplyFillToBrush(
        XlsxWindows.XlsxReader Xlsx,
        Fill Filling,
        XlsxWindows.NativeBrush* pMyXlsxBrush
        )
    {
        if (null != Filling.GradientFill)
        {
            //  solid color              
            pMyXlsxBrush->dwFillType = (int)XlsxWindows._MYXLSXBRUSHTYPE.FILL_SOLID;
            // Only the color of the first gradient stop is used. Any other stops are ignored.
            pMyXlsxBrush->dwColourOrHatchStyle = (Int32)Module1.GetSpreadsheetColorValue(Xlsx,
               Filling.GradientFill.GetFirstChild<GradientStop>().Color);

        }
        else if (null != Filling.PatternFill)
        {
            ConvertPatternFill(Xlsx, Filling.PatternFill, pMyXlsxBrush);
        }
    }

    /// <summary>
    /// Converts a DrawingML color choice to a 32-bit value by checking the alternatives in a fixed
    /// order: HSL, preset, hex RGB, percentage RGB, scheme and system. The first one present wins.
    /// </summary>
    internal static uint GetColorValue(
        XlsxWindows.XlsxReader Xlsx,
        DocumentFormat.OpenXml.Drawing.ColorType ClrType
        )
    {
        // Hue is scaled to a fraction of a full turn, and saturation and luminance to fractions of
        // 1. For example, hue 10800000 gives 0.5, and lum 50000 gives 0.5.
        if (ClrType.HslColor != null)
        {
            return HslToArgb(
                Int32Value.ToInt32(ClrType.HslColor.HueValue) / 21600000.0,
                Int32Value.ToInt32(ClrType.HslColor.SatValue) / 100000.0,
                Int32Value.ToInt32(ClrType.HslColor.LumValue) / 100000.0,
                1.0);
        }
        else if (ClrType.PresetColor != null)
        {
            return PresetColorToArgb(ClrType.PresetColor);
        }
        else if (ClrType.RgbColorModelHex != null)
        {
            uint uColor;
            // The hex text becomes 0xRRGGBB and is then reordered with 0xFF in the top byte. For
            // example, "112233" gives 0xFF332211: blue, green and red swap places under full
            // alpha.
            uColor = (uint)int.Parse(ClrType.RgbColorModelHex.Val, System.Globalization.NumberStyles.AllowHexSpecifier);
            uColor =
            ((((0xFFFFFF00u | (byte)uColor) << 8 | (byte)(uColor >> 8)) << 8) |
            (byte)(uColor >> 16));
            return uColor;
        }
        else if (ClrType.RgbColorModelPercentage != null)
        {
            return PercentageRgbToArgb(ClrType.RgbColorModelPercentage);
        }
        else if (ClrType.SchemeColor != null)
        {
            return SchemeColorToArgb(Xlsx, ClrType.SchemeColor);
        }
        else if (ClrType.SystemColor != null)
        {
            // The system color value is parsed as an integer with the reader's culture and then
            // looked up with GetSysColor.
            return GetSysColor(
                Convert.ToInt32(ClrType.SystemColor.Val, Xlsx.culture));
        }
        else
        {
            // in normal case we will never have to call below statement.
            // it is just to return some value.
            return Xlsx.MySheets[Xlsx.nCurrWorksheet].clBackColor;
        }


    }


    /// <summary>
    /// Returns the color for a theme index from the workbook theme's color scheme. If the theme has
    /// no color scheme or the index is out of range, it falls back to the current sheet's
    /// background color.
    /// </summary>
    internal static uint GetThemeColor(XlsxWindows.XlsxReader Xlsx, int nThemeIndex)
    {
        int nIndex;
        DocumentFormat.OpenXml.Drawing.Theme Theme = Xlsx.XlsxDoc.WorkbookPart.ThemePart.Theme;
        if (null != (object)Theme.ThemeElements.ColorScheme)
        {
            // Indices 0 and 1 swap places, as do 2 and 3. Higher indices map to themselves: index
            // 0 reads child 1, and index 5 reads child 5.
            switch (nThemeIndex)
            {
                case 0:
                    nIndex = 1;
                    break;
                case 1:
                    nIndex = 0;
                    break;
                case 2:
                    nIndex = 3;
                    break;
                case 3:
                    nIndex = 2;
                    break;
                default:
                    nIndex = nThemeIndex;
                    break;
            }
            // Negative or too-large indices do not throw. They return the sheet background color
            // instead.
            if ((nIndex < 0) || (nIndex >= Theme.ThemeElements.ColorScheme.ChildElements.Count))
            {
                return Xlsx.MySheets[Xlsx.nCurrWorksheet].clBackColor;
            }
            var childElement = Theme.ThemeElements.ColorScheme.ChildElements[nIndex];
            return ColorTypeToArgb(
                Xlsx, ((DocumentFormat.OpenXml.Drawing.Color2Type)childElement));
        }
        else
        {
            return Xlsx.MySheets[Xlsx.nCurrWorksheet].clBackColor;
        }

    }


    /// <summary>
    /// Finds a fallback style index for a cell. A row style is used first, and only when the row
    /// marks it as a custom format. A column style covering the column comes next. It returns -1
    /// when neither exists.
    /// </summary>
    internal static int GetRowStyleIndex(XlsxWindows.MyWorksheet MySheet, int rowIndex, int colIndex)
    {
        int nCellFormatIndex = -1;

        var firstRow = MySheet.WrkSheet.GetFirstChild<SheetData>().GetFirstChild<Row>();
        if (null != (object)firstRow)
        {
            //look for row-index 
            while (true)
            {
                // Rows are searched one by one from the first row in SheetData until RowIndex
                // matches. If no row matches, firstRow ends as null.
                if (rowIndex == (int)firstRow.RowIndex.Value)
                    break;

                //next row
                firstRow = (Row)((DocumentFormat.OpenXml.OpenXmlElement)firstRow).NextSibling();
                if (null == (object)firstRow)
                    break;
            }
            // A row's StyleIndex counts only when customFormat is present and true. Otherwise the
            // column style is tried next.
            if ((null != (object)firstRow) &&
                (null != (object)firstRow.StyleIndex) &&
                (null != (object)firstRow.CustomFormat) &&
                (firstRow.CustomFormat.Value)
                )
            {
                nCellFormatIndex = (int)(UInt32)firstRow.StyleIndex;

                //index found return index         
                if (nCellFormatIndex != -1)
                    return nCellFormatIndex;
            }
        }

        var Cols = MySheet.WrkSheet.GetFirstChild<Columns>();
        Column firstCol = null;
        if (null != (object)Cols)
        {
            firstCol = Cols.GetFirstChild<Column>();
        }
        if (null != firstCol)
        {
            //look for col-index between first and second
            while (true)
            {
                // Column entries cover an inclusive Min..Max range. For Min 2 and Max 5, colIndex
                // 4 matches and that entry's Style is returned.
                if ((colIndex >= ((int)firstCol.Min.Value)) &&
                     (colIndex <= ((int)firstCol.Max.Value)))
                    break;

                //next column
                firstCol = (Column)((DocumentFormat.OpenXml.OpenXmlElement)firstCol).NextSibling();
                if (null == (object)firstCol)
                    break;
            }
            if ((null != (object)firstCol) &&
                (null != (object)firstCol.Style))
            {
                nCellFormatIndex = (int)(UInt32)firstCol.Style;
                //index found return index         
                if (nCellFormatIndex != -1)
                    return nCellFormatIndex;
            }
        }
        // Still -1 here means neither the row nor any column supplied a style.
        return nCellFormatIndex;
    }
    /// <summary>
    /// Looks for a table that shows row or column stripes and whose top-left cell is the given
    /// cell. For the first such table, it sets pDxf to that table's FirstColumn style format. If no
    /// table matches, pDxf keeps its incoming value. It always returns 1.
    /// </summary>
    internal static int GetTableStripeFormat(XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet,
        Cell currentCell, ref DifferentialFormat pDxf)
    {

        uint rowIndex = GetRowFromReference(currentCell.CellReference);
        uint colIndex = GetColumnFromReference(currentCell.CellReference);
        if (MySheet.SortedTables.Count > 0)
        {
            for (int i = 0; i < MySheet.SortedTables.Count; i++)
            {
                var TableObject = MySheet.SortedTables[i];
                if (TableObject != null)
                {
                    var Table = (Table)TableObject.Element;
                    if ((null != (object)Table) && (null != Table.TableStyleInfo))
                    {
                        if ((Table.TableStyleInfo.ShowColumnStripes) ||
                            (Table.TableStyleInfo.ShowRowStripes))
                        {
                            var cellBound = TableObject.CellBounds;
                            // Only the exact top-left cell of the table bounds matches. Any other
                            // cell inside the table leaves pDxf alone.
                            if ((rowIndex == cellBound.RowFirst) && (colIndex == cellBound.ColFirst))
                            {
                                //Table Found
                                pDxf = FindTableStyleFormat(Xlsx, Table, TableStyleValues.FirstColumn);
                                break;
                            }
                        }
                    }
                }
            }
        }
        return 1;

    }

    /// <summary>
    /// Draws the outline pieces of every table on the sheet by calling 14 line and corner helpers
    /// in a fixed order for each table. The first result other than 1 stops all drawing and is
    /// returned. It returns 1 when every call succeeds or when the sheet has no tables.
    /// </summary>
    internal static unsafe int DrawTableOutlines(
        XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet,
        RasterDrawing.Engine* engineDispatch        
        )
    {
        if (MySheet.SortedTables.Count > 0)
        {
            int i;
            for (i = 0; i < MySheet.SortedTables.Count; i++)
            {
                var TableObject = MySheet.SortedTables[i];
                //look for Tables here
                var Table = (Table)TableObject.Element;
                // The four straight edges are drawn first, followed by the corner pieces.
                int hr = DrawRacetrackAxisBottomLine(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;

                hr = DrawRacetrackAxisLeftLine(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackAxisTopLine(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackAxisRightLine(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackBottomRightCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackBottomLeftCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackTopRightCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackTopLeftCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;

                hr = DrawRacetrackBottomRightTopCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackBottomLeftTopCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackBottomRightBottomCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackBottomLeftBottomCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackTopRightBottomCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
                hr = DrawRacetrackTopLeftBottomCorner(Xlsx, MySheet, engineDispatch, TableObject);
                if (1 != hr)
                    return hr;
            }
        }
        return 1;
    }

    /// <summary>
    /// Fills a rectangle for a cell. rTop and rLeft are the summed heights of the rows and widths
    /// of the columns before the cell, counted from the sheet's first row and column. rBottom and
    /// rRight hold the cell's own height and width.
    /// </summary>
    internal static unsafe void GetCellRectangle(
        XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet,
        int nRowIndex,
        short nColIndex,
        XlsxWindows.NativeRect* prcDimensions
        )
    {        
        // The rectangle is cleared first so that rTop and rLeft start from 0 before the sums are
        // added.
        L_MemorySet((void*)prcDimensions, 0, 32);
        int i;
        int nVertFirst = (int)MySheet.MySheetBounds.TotalSheetBounds.RowFirst;
        // The sum runs from the sheet's first row up to, but not including, nRowIndex. For first
        // row 1, nRowIndex 3 and row heights 15 and 20, rTop becomes 35.
        for (i = nVertFirst; i < nRowIndex; i++)
        {
            prcDimensions->rTop += Module1.GetRowHeightPoints(
        Xlsx,
        MySheet,
              (UInt32)i);
        }
        int nHorizFirst = (int)MySheet.MySheetBounds.TotalSheetBounds.ColFirst;

        for (i = nHorizFirst; i < nColIndex; i++)
        {
            prcDimensions->rLeft += Module1.GetColumnWidthPoints(
              Xlsx,
              MySheet,
              (UInt32)i);
        }
        // rBottom holds the height of the cell's own row as it comes back from GetRowHeightPoints,
        // not the top plus that height.
        prcDimensions->rBottom = Module1.GetRowHeightPoints(
          Xlsx,
          MySheet,
          (UInt32)nRowIndex);
        // rRight likewise holds only the width of the cell's own column.
        prcDimensions->rRight = Module1.GetColumnWidthPoints(
          Xlsx,
          MySheet,
          (UInt32)nColIndex);


    }

}
