/*
 * Inspects cell styles from an OpenXML workbook stylesheet and resolves cell values for the
 * worksheet renderer. A cell's CellFormat comes from its StyleIndex into the stylesheet's cellXfs,
 * or from the sheet's DefaultCellXf when StyleIndex is absent. Borders, fills, alignment and
 * number formats are read from that format. Merge and center-continuous helpers grow an
 * XlsxObject's fWidth and fHeight by adding column widths and row heights. Page tests compare
 * points and rectangles with the current page of the current worksheet. Formula helpers decide
 * whether a formula needs evaluation and find referenced cells by scanning the current worksheet's
 * SortedCells.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using XlsxWindows;

internal partial class Module1
{
    /// <summary>
    /// Returns 1 when nStyle is negative, or when the format at that cellXfs index draws no visible
    /// border and no fill, and 0 otherwise. It runs the same border and fill tests as
    /// IsUnstyledCell but takes a raw style index and does not look at cell content.
    /// </summary>
    internal static byte IsUnstyledFormat(XlsxReader Xlsx, int nStyle)
    {
        if (nStyle < 0)
        {
            return 1;
        }
        // nStyle indexes the children of the stylesheet's CellFormats directly, so it must be a
        // valid position in that list.
        CellFormat cellFormat = (CellFormat)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements[nStyle];
        if (cellFormat == null)
        {
            return 1;
        }
        // A border is only considered when BorderId is set and ApplyBorder is absent or true. An
        // explicit ApplyBorder of false skips the border test entirely.
        if (cellFormat.BorderId != null && (cellFormat.ApplyBorder == null || cellFormat.ApplyBorder))
        {
            Border border = (Border)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Borders.ChildElements[(int)cellFormat.BorderId.Value];
            // Any single side with a style other than None makes the format styled. Diagonal
            // borders are not examined.
            if (border.TopBorder != null && border.TopBorder.Style != null && border.TopBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.LeftBorder != null && border.LeftBorder.Style != null && border.LeftBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.RightBorder != null && border.RightBorder.Style != null && border.RightBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.BottomBorder != null && border.BottomBorder.Style != null && border.BottomBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
        }
        if (cellFormat.FillId != null && (cellFormat.ApplyFill == null || cellFormat.ApplyFill))
        {
            Fill fill = (Fill)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.ChildElements[(int)cellFormat.FillId.Value];
            // Any gradient fill counts as visible.
            if (fill.GradientFill != null)
            {
                return 0;
            }
            if (fill.PatternFill != null)
            {
                // A pattern type other than None counts as visible, for example Gray125. So does
                // any foreground or background colour, even when the pattern type is None or
                // absent.
                if (fill.PatternFill.PatternType != null && fill.PatternFill.PatternType != PatternValues.None)
                {
                    return 0;
                }
                if (fill.PatternFill.ForegroundColor != null || fill.PatternFill.BackgroundColor != null)
                {
                    return 0;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// A cell with content is reported as styled (0) at once. For a blank cell, the format from
    /// GetCellFormat is tested for visible borders and fills as in IsUnstyledFormat, and a null
    /// format counts as unstyled.
    /// </summary>
    internal static byte IsUnstyledCell(XlsxReader Xlsx, MyWorksheet MySheet, Cell TempCell)
    {
        if (IsCellBlank(TempCell) == 0)
        {
            return 0;
        }
        // Falls back to the sheet's DefaultCellXf when the cell has no StyleIndex.
        CellFormat cellFormat = GetCellFormat(Xlsx, MySheet, TempCell);
        if (cellFormat == null)
        {
            return 1;
        }
        if (cellFormat.BorderId != null && (cellFormat.ApplyBorder == null || cellFormat.ApplyBorder))
        {
            Border border = (Border)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Borders.ChildElements[(int)cellFormat.BorderId.Value];
            if (border.TopBorder != null && border.TopBorder.Style != null && border.TopBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.LeftBorder != null && border.LeftBorder.Style != null && border.LeftBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.RightBorder != null && border.RightBorder.Style != null && border.RightBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
            if (border.BottomBorder != null && border.BottomBorder.Style != null && border.BottomBorder.Style != BorderStyleValues.None)
            {
                return 0;
            }
        }
        if (cellFormat.FillId != null && (cellFormat.ApplyFill == null || cellFormat.ApplyFill))
        {
            Fill fill = (Fill)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.ChildElements[(int)cellFormat.FillId.Value];
            if (fill.GradientFill != null)
            {
                return 0;
            }
            if (fill.PatternFill != null)
            {
                if (fill.PatternFill.PatternType != null && fill.PatternFill.PatternType != PatternValues.None)
                {
                    return 0;
                }
                if (fill.PatternFill.ForegroundColor != null || fill.PatternFill.BackgroundColor != null)
                {
                    return 0;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Links CellObject to the first merged range in MySheet.MyMergedCells that contains its row
    /// and column, then returns. Range edges are inclusive. When no range matches, bMerged is set
    /// to 0.
    /// </summary>
    internal static void ApplyMergedCellInfo(XlsxReader Xlsx, MyWorksheet MySheet, XlsxObject CellObject)
    {
        for (int nMerge = 0; nMerge < MySheet.MyMergedCells.Count; nMerge++)
        {
            MyMergedCell myMergedCell = MySheet.MyMergedCells[nMerge];
            MyCellBounds mergeCellsRef = myMergedCell.MergeCellsRef;
            if (CellObject.uRow < mergeCellsRef.RowFirst || CellObject.uRow > mergeCellsRef.RowLast)
            {
                continue;
            }
            ushort uCol = CellObject.uCol;
            if ((uint)uCol < (uint)mergeCellsRef.ColFirst || (uint)uCol > (uint)mergeCellsRef.ColLast)
            {
                continue;
            }
            // The cell in the range's last column supplies nRightStyleIndex.
            if (CellObject.uCol == myMergedCell.MergeCellsRef.ColLast)
            {
                myMergedCell.nRightStyleIndex = (int)(uint)((Cell)CellObject.Element).StyleIndex;
            }
            // Sizes only grow while bAllEmpty is still 1. The cell's fHeight gains the height of
            // every other row in the range, and fWidth gains the width of every other column.
            // Example: for a merge over rows 2–4 and a cell in row 2, the heights of rows 3 and 4
            // are added.
            if (myMergedCell.bAllEmpty == 1)
            {
                MyCellBounds mergeCellsRef2 = myMergedCell.MergeCellsRef;
                for (int i = (int)mergeCellsRef2.RowFirst; i <= (int)mergeCellsRef2.RowLast; i++)
                {
                    if ((int)CellObject.uRow != i)
                    {
                        float num2 = (float)GetRowHeightPoints(Xlsx, MySheet, (uint)i);
                        CellObject.fHeight += num2;
                    }
                }
                MyCellBounds mergeCellsRef3 = myMergedCell.MergeCellsRef;
                for (int col = mergeCellsRef3.ColFirst; col <= mergeCellsRef3.ColLast; col++)
                {
                    if (CellObject.uCol != col)
                    {
                        float num3 = (float)GetColumnWidthPoints(Xlsx, MySheet, (uint)col);
                        CellObject.fWidth += num3;
                    }
                }
                // The first non-blank cell seen clears bAllEmpty after its own size has already
                // been extended. Later cells of the same range only get the merge link.
                if (IsCellBlank((Cell)CellObject.Element) == 0)
                {
                    myMergedCell.bAllEmpty = 0;
                }
                CellObject.bMerged = 1;
                CellObject.MyMergeCell = myMergedCell;
            }
            else
            {
                CellObject.bMerged = 1;
                CellObject.MyMergeCell = myMergedCell;
            }
            return;
        }
        CellObject.bMerged = 0;
    }

    /// <summary>
    /// Walks the following Cell siblings in the row's XML. Each blank sibling whose format is
    /// CenterContinuous adds its own column's width to CellObject.fWidth, and the walk stops at the
    /// first sibling that has content or different alignment.
    /// </summary>
    internal static void AddCenteredContinuationWidths(XlsxReader Xlsx, MyWorksheet MySheet, XlsxObject CellObject)
    {
        Cell cell = (Cell)CellObject.Element;
        cell = cell.NextSibling<Cell>();
        if (cell != null)
        {
            do
            {
                CellFormat cellFormat = GetCellFormat(Xlsx, MySheet, cell);
                if (IsCellBlank(cell) == 0 || cellFormat.Alignment == null || cellFormat.Alignment.Horizontal == null || cellFormat.Alignment.Horizontal != HorizontalAlignmentValues.CenterContinuous)
                {
                    break;
                }
                // The width comes from the sibling's own cell reference, so a column with no Cell
                // element in the row adds nothing.
                double num = (float)GetColumnWidthPoints(Xlsx, MySheet, GetColumnFromReference(cell.CellReference));
                CellObject.fWidth = (float)(CellObject.fWidth + num);
                cell = cell.NextSibling<Cell>();
            }
            while (cell != null);
        }
    }

    /// <summary>
    /// StyleIndex is a position in the stylesheet's CellFormats. When it is absent, the sheet's
    /// DefaultCellXf is returned instead.
    /// </summary>
    internal static CellFormat GetCellFormat(XlsxReader Xlsx, MyWorksheet MySheet, Cell TempCell)
    {
        Stylesheet stylesheet = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
        if (TempCell.StyleIndex != null)
        {
            return (CellFormat)stylesheet.CellFormats.ChildElements[(int)TempCell.StyleIndex.Value];
        }
        return MySheet.DefaultCellXf;
    }

    /// <summary>
    /// The indent only counts when ApplyAlignment is explicitly true; unlike the border and fill
    /// checks, an absent flag means 0. A missing Alignment or Indent also yields 0 (uint.MinValue).
    /// </summary>
    internal static uint GetIndentLevel(XlsxReader Xlsx, CellFormat CellXf)
    {
        if (CellXf.ApplyAlignment != null && CellXf.ApplyAlignment)
        {
            return CellXf.Alignment?.Indent ?? uint.MinValue;
        }
        return 0u;
    }

    /// <summary>
    /// Same ApplyAlignment rule as GetIndentLevel: wrapping is true only when ApplyAlignment and
    /// WrapText are both explicitly true.
    /// </summary>
    internal static bool GetWrapText(XlsxReader Xlsx, CellFormat CellXf)
    {
        if (CellXf.ApplyAlignment != null && CellXf.ApplyAlignment)
        {
            if (CellXf.Alignment != null)
            {
                return CellXf.Alignment.WrapText != null && CellXf.Alignment.WrapText;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Resolves a format code in a fixed order, and the first match wins. First comes the per-cell
    /// code from GetCellNumberFormatCode. Next come the stylesheet's custom numFmts, but only if
    /// ApplyNumberFormat is absent or true. Then the sheet's DefaultCellFormats id table is
    /// searched whatever that flag says. The last fallback is "General".
    /// </summary>
    internal static string GetNumberFormatCode(XlsxReader Xlsx, MyWorksheet MySheet, int nIndex)
    {
        Cell cell = (Cell)MySheet.SortedCells[nIndex].Element;
        string strFormat = GetCellNumberFormatCode(Xlsx, MySheet, nIndex, cell);
        if (strFormat != null)
        {
            return strFormat;
        }
        Stylesheet stylesheet = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
        CellFormat cellFormat = GetCellFormat(Xlsx, MySheet, cell);
        if (cellFormat.ApplyNumberFormat == null || cellFormat.ApplyNumberFormat)
        {
            if (stylesheet.NumberingFormats != null)
            {
                // Linear walk of the numFmt siblings, matching on NumberFormatId.
                NumberingFormat numberingFormat = (NumberingFormat)stylesheet.NumberingFormats.FirstChild;
                while (numberingFormat != null)
                {
                    if ((uint)cellFormat.NumberFormatId == (uint)numberingFormat.NumberFormatId)
                    {
                        return numberingFormat.FormatCode.Value;
                    }
                    numberingFormat = (NumberingFormat)numberingFormat.NextSibling();
                }
            }
        }
        // Example: a format with NumberFormatId 14 and no custom numFmt 14 returns the string
        // stored for id 14 in DefaultCellFormats, if present.
        for (int i = 0; i < MySheet.DefaultCellFormats.Count; i++)
        {
            if ((int)(uint)cellFormat.NumberFormatId == MySheet.DefaultCellFormats[i].FormatIndex)
            {
                return MySheet.DefaultCellFormats[i].FormatString;
            }
        }
        return "General";
    }

    /// <summary>
    /// Builds a new list of id and format-code pairs on each call. Ids 23 to 36 are not in it, so
    /// lookups for those ids fall through to "General" in GetNumberFormatCode.
    /// </summary>
    internal static List<MyCellFormat> CreateBuiltInCellFormats()
    {
        return new List<MyCellFormat>
            {
                new MyCellFormat(0, "General"),
                new MyCellFormat(1, "0"),
                new MyCellFormat(2, "0.00"),
                new MyCellFormat(3, "#,##0"),
                new MyCellFormat(4, "#,##0.00"),
                new MyCellFormat(5, "($#,##0_);($#,##0)"),
                new MyCellFormat(6, "($#,##0_);[Red]($#,##0)"),
                new MyCellFormat(7, "($#,##0.00);($#,##0.00)"),
                new MyCellFormat(8, "($#,##0.00_);[Red]($#,##0.00)"),
                new MyCellFormat(9, "0%"),
                new MyCellFormat(10, "0.00%"),
                new MyCellFormat(11, "0.00E+00"),
                new MyCellFormat(12, "# ?/?"),
                new MyCellFormat(13, "# ??/??"),
                new MyCellFormat(14, "M/d/yyyy"),
                new MyCellFormat(15, "d-mmm-yy"),
                new MyCellFormat(16, "d-mmm"),
                new MyCellFormat(17, "mmm-yy"),
                new MyCellFormat(18, "h:mm AM/PM"),
                new MyCellFormat(19, "h:mm:ss AM/PM"),
                new MyCellFormat(20, "H:mm"),
                new MyCellFormat(21, "H:mm:ss"),
                new MyCellFormat(22, "M/d/yyyy H:mm"),
                new MyCellFormat(37, "#,##0_);(#,##0)"),
                new MyCellFormat(38, "#,##0_);[Red](#,##0)"),
                new MyCellFormat(39, "#,##0.00_);(#,##0.00)"),
                new MyCellFormat(40, "#,##0.00_);[Red](#,##0.00)"),
                new MyCellFormat(41, "_(*#,##0_);_(*(#,##0);_(* \"-\"_);_(@_)"),
                new MyCellFormat(42, "_($*#,##0_);_($*(#,##0);_($* \"-\"_);_(@_)"),
                new MyCellFormat(43, "_(*#,##0.00_);_(*(#,##0.00);_(*\"-\"??_);_(@_)"),
                new MyCellFormat(44, "_($*#,##0.00_);_($*(#,##0.00);_($*\"-\"??_);_(@_)"),
                new MyCellFormat(45, "mm:ss"),
                new MyCellFormat(46, "[h]:mm:ss"),
                new MyCellFormat(47, "mm:ss.0"),
                new MyCellFormat(48, "##0.0E+0"),
                new MyCellFormat(49, "@")
            };
    }

    /// <summary>
    /// Returns 1 when the point lies on the current page. The page's left and top edges are at
    /// -fHdr and -fVer, and both edges are inclusive. Example: with fHdr 100 and fWidth 600, x from
    /// -100 to 500 is accepted.
    /// </summary>
    internal unsafe static int IsPointInPage(XlsxReader Xlsx, tagPOINT* pPoint)
    {
        MyWorksheet myWorksheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        // Pointer arithmetic picks the current page's _PAGEINFO, so nCurrPage must lie within the
        // pPages array.
        _PAGEINFO* ptr = myWorksheet.pPages + myWorksheet.nCurrPage;
        int nLeft = -ptr->fHdr;
        int nTop = -ptr->fVer;
        int x = pPoint->x;
        if (x >= nLeft && x <= nLeft + ptr->fWidth)
        {
            int y = pPoint->y;
            if (y >= nTop && y <= ptr->fHeight + nTop)
            {
                return 1;
            }
        }
        return 0;
    }

    internal unsafe static int IsRectOnPage(XlsxReader Xlsx, tagPOINT* pTopLeft, tagPOINT* pBottomRight)
    {
        // The page test only runs when uFlags is exactly 2 or the size mode is fixed. In every
        // other case, every rectangle counts as on the page.
        if (Xlsx.Options.uFlags != 2u && Xlsx.Options.uSizeMode != RASTERIZEDOC_SIZEMODE.SIZEMODE_FIXED)
        {
            return 1;
        }
        MyWorksheet myWorksheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        _PAGEINFO* ptr = myWorksheet.pPages + myWorksheet.nCurrPage;
        int nLeft = -ptr->fHdr;
        int nTop = -ptr->fVer;
        // Strict overlap test: a rectangle that only touches a page edge fails here.
        if (pTopLeft->x < ptr->fWidth + nLeft && pBottomRight->x > nLeft && pTopLeft->y < ptr->fHeight + nTop && pBottomRight->y > nTop)
        {
            return 1;
        }
        // Catches rectangles that only touch the page. Example: with fHdr 0 and fWidth 600, a
        // top-left x of 600 fails the strict test, but IsPointInPage still accepts that corner
        // when its y is within the page.
        if (IsPointInPage(Xlsx, pTopLeft) == 0 && IsPointInPage(Xlsx, pBottomRight) == 0)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Returns 1 when the cell lies inside the inclusive bounds of any table whose TableStyleInfo
    /// shows row or column stripes. Tables without TableStyleInfo are skipped.
    /// </summary>
    internal static int IsInStripedTable(XlsxReader Xlsx, MyWorksheet MySheet, Cell currentCell)
    {
        ushort nRow = GetRowFromReference(currentCell.CellReference);
        ushort nCol = GetColumnFromReference(currentCell.CellReference);
        if (MySheet.SortedTables.Count > 0)
        {
            for (int i = 0; i < MySheet.SortedTables.Count; i++)
            {
                XlsxObject myXlsxObject = MySheet.SortedTables[i];
                Table table = (Table)myXlsxObject.Element;
                if (table.TableStyleInfo != null && (table.TableStyleInfo.ShowColumnStripes || table.TableStyleInfo.ShowRowStripes))
                {
                    MyCellBounds cellBounds = myXlsxObject.CellBounds;
                    if (nRow >= cellBounds.RowFirst && nRow <= cellBounds.RowLast && nCol >= cellBounds.ColFirst && nCol <= cellBounds.ColLast)
                    {
                        return 1;
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 when the text contains "$", or contains an uppercase letter together with a digit
    /// 1–9 whose first occurrence is not at index 0. The text must also contain none of the
    /// operator characters. Example: "A1" gives 1, "A1+B1" gives 0 because of '+', and "10" gives 0
    /// because it has no letter.
    /// </summary>
    internal static int LooksLikeReference(string str)
    {
        int num = 0;
        string strDigits = "123456789";
        string strLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        string strOperators = "/*-+_<>=\"\"()";
        if (str.Contains("$") || (str.IndexOfAny(strLetters.ToCharArray()) >= 0 && str.IndexOfAny(strDigits.ToCharArray()) > 0))
        {
            int obj;
            if (str.IndexOfAny(strOperators.ToCharArray()) != -1)
            {
                obj = num;
            }
            else
            {
                obj = 1;
            }
            num = obj;
        }
        return num;
    }

    /// <summary>
    /// Each pass removes the first '(' and the last ')', so "(Total)" is looked up as "Total". If
    /// the definedNames lookup throws, the result stays 0. With a '(' but no ')', Remove(-1, 1)
    /// throws and is also caught, giving 0.
    /// </summary>
    internal static int IsDefinedName(XlsxReader Xlsx, string str)
    {
        int num = 0;
        try
        {
            while (str.Contains("("))
            {
                str = str.Remove(str.IndexOf('('), 1);
                str = str.Remove(str.LastIndexOf(')'), 1);
            }
            _ = Xlsx.definedNames[str];
            num = 1;
        }
        catch
        {
        }
        return num;
    }

    internal static int IsFormulaComplex(string cellFormula)
    {
        // Any formula starting with one of these function names is complex. The match is by
        // prefix, so "SUMIF(" also matches SUM.
        if (!cellFormula.StartsWith("TODAY") && !cellFormula.StartsWith("NOW") && !cellFormula.StartsWith("MIN") && !cellFormula.StartsWith("MAX") && !cellFormula.StartsWith("SUM") && !cellFormula.StartsWith("OR") && !cellFormula.StartsWith("AND") && !cellFormula.StartsWith("COLUMN") && !cellFormula.StartsWith("MOD") && !cellFormula.StartsWith("INT") && !cellFormula.StartsWith("MEDIAN") && !cellFormula.StartsWith("DATEDIF") && !cellFormula.StartsWith("CONCATENATE"))
        {
            // Other formulas are complex if they look like a reference or contain an arithmetic or
            // comparison character. Examples: "2*3" gives 1 and "5" gives 0.
            if (!cellFormula.StartsWith("IF(") && !cellFormula.StartsWith("IFERROR("))
            {
                if (LooksLikeReference(cellFormula) != 0)
                {
                    return 1;
                }
                if (cellFormula.Contains("+") || cellFormula.Contains("-") || cellFormula.Contains("*") || cellFormula.Contains("/") || cellFormula.Contains("="))
                {
                    return 1;
                }
            }
            else
            {
                // An IF or IFERROR counts as complex only with at least two commas. Example:
                // "IF(A1>0,1,2)" gives 1 and "IF(A1>0,1)" gives 0. When there is no first comma,
                // the second search starts at 0 and also returns -1.
                int nFirstComma = cellFormula.IndexOf(',');
                int nSecondComma = cellFormula.IndexOf(',', nFirstComma + 1);
                if (nFirstComma != -1 && nSecondComma != -1)
                {
                    return 1;
                }
            }
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Only formulas with CalculateCell explicitly true are considered. A complex formula or a
    /// shared formula (FormulaType Shared) returns 1.
    /// </summary>
    internal static int ShouldEvaluateFormula(XlsxReader Xlsx, CellFormula cellFormula)
    {
        if (cellFormula.CalculateCell != null && cellFormula.CalculateCell)
        {
            if (IsFormulaComplex(cellFormula.InnerText) != 0)
            {
                return 1;
            }
            if (IsDefinedName(Xlsx, cellFormula.InnerText) != 0)
            {
                // Reaching this line means IsFormulaComplex already returned 0 for the same text.
                // So a defined name yields 0 here and skips the shared-formula test.
                return IsFormulaComplex(cellFormula.InnerText);
            }
            if (cellFormula.FormulaType != null && cellFormula.FormulaType == CellFormulaValues.Shared)
            {
                return 1;
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Uses the row and column of the cell at nIndex in the current sheet as the origin for
    /// EvaluateFormula; both are 0 when the cell has no reference. A quoted sheet prefix is cut up
    /// to '!', so "'Data'!$B$2" becomes "$B$2". A "#REF" result after that gives 0.0.
    /// </summary>
    internal static double EvaluateDefinedName(XlsxReader Xlsx, string definedNameVal, ref string resStr, int nIndex)
    {
        Cell cell = (Cell)Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells[nIndex].Element;
        ushort sRow = 0;
        ushort sCol = 0;
        if (null != cell.CellReference)
        {
            sRow = GetRowFromReference(cell.CellReference);
            sCol = GetColumnFromReference(cell.CellReference);
        }
        if (definedNameVal.StartsWith("'"))
        {
            definedNameVal = definedNameVal.Substring(definedNameVal.IndexOf('!') + 1);
            if (definedNameVal.StartsWith("#REF"))
            {
                return 0.0;
            }
        }
        return EvaluateFormula(Xlsx, definedNameVal, sCol, sRow, ref resStr, nIndex);
    }

    internal static double EvaluateCellReference(XlsxReader Xlsx, string cellRef, int colOff, int rowOff, ref string resStr)
    {
        if (cellRef.StartsWith("'"))
        {
            cellRef = cellRef.Substring(cellRef.IndexOf('!') + 1);
            if (cellRef.StartsWith("#REF"))
            {
                return 0.0;
            }
        }
        // Each '$' marks an absolute part. A '$' at position 0 clears colOff, and any other '$'
        // clears rowOff. Example: "$B$2" with colOff 3 and rowOff 1 becomes "B2" with both offsets
        // 0.
        while (cellRef.Contains("$"))
        {
            if (cellRef.Contains("!") || cellRef.Contains("'"))
            {
                int num;
                int nameLength;
                int num2;
                // With an unquoted sheet name such as "Sheet1!$A$1", the name before '!' is
                // checked in sheetNames. If the lookup succeeds, the name and '!' are removed.
                if (cellRef.Contains("!"))
                {
                    num = 0;
                    nameLength = cellRef.IndexOf('!');
                    num2 = nameLength + 1;
                }
                else
                {
                    num = cellRef.IndexOf('\'');
                    nameLength = cellRef.IndexOf('$');
                    num2 = nameLength - num;
                }
                string text = cellRef.Substring(num, nameLength);
                try
                {
                    _ = Xlsx.sheetNames[text];
                    cellRef = cellRef.Remove(0, num2);
                }
                catch
                {
                }
            }
            int nDollar = cellRef.IndexOf('$');
            if (nDollar == 0)
            {
                colOff = 0;
            }
            else
            {
                rowOff = 0;
            }
            cellRef = cellRef.Remove(nDollar, 1);
        }
        MyWorksheet myWorksheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        // Offsets are cast to ushort and the sum wraps modulo 65536, so negative offsets subtract.
        // Example: row 5 with rowOff -2 gives 5 + 65534 = 65539, which wraps to 3.
        ushort uRow = (ushort)((uint)GetRowFromReference(cellRef) + (uint)(ushort)rowOff);
        ushort uCol = (ushort)((uint)GetColumnFromReference(cellRef) + (uint)(ushort)colOff);
        // resStr stays "CellNotExist" and 0.0 is returned when the row or column is 0 or no cell
        // matches.
        resStr = "CellNotExist";
        if (uRow > 0 && uCol > 0)
        {
            int i = 0;
            if (0 < myWorksheet.SortedCells.Count)
            {
                // Linear scan of SortedCells for an exact row and column match.
                while (uRow != myWorksheet.SortedCells[i].uRow || uCol != myWorksheet.SortedCells[i].uCol)
                {
                    i++;
                    if (i >= myWorksheet.SortedCells.Count)
                    {
                        return 0.0;
                    }
                }
                Cell cell = (Cell)myWorksheet.SortedCells[i].Element;
                // A cell with a non-number data type returns 1.0 and puts its text in resStr. A
                // set formula value comes first, then the first CellText string. If neither
                // exists, resStr keeps "CellNotExist".
                if (cell.DataType != null && cell.DataType != CellValues.Number)
                {
                    if (myWorksheet.SortedCells[i].bFormulaValSet != 0)
                    {
                        resStr = myWorksheet.SortedCells[i].strFormulaValue;
                    }
                    else if (myWorksheet.SortedCells[i].CellText.Strings.Count > 0)
                    {
                        resStr = string.Copy(myWorksheet.SortedCells[i].CellText.Strings[0]);
                    }
                    return 1.0;
                }
                double dValue = GetCellDoubleValue(Xlsx, cell, i, ref resStr, myWorksheet);
                // For numeric cells, resStr is overwritten with the value formatted using
                // Xlsx.culture.
                resStr = System.Convert.ToString(dValue, Xlsx.culture);
                return dValue;
            }
            return 0.0;
        }
        return 0.0;
    }

    /// <summary>
    /// Looks up the cell at index in the current sheet and evaluates its own CellReference with the
    /// given offsets.
    /// </summary>
    internal static double EvaluateCellByIndex(XlsxReader Xlsx, int index, int colOff, int rowOff, ref string resStr)
    {
        Cell cell = (Cell)Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells[index].Element;
        return EvaluateCellReference(Xlsx, cell.CellReference, colOff, rowOff, ref resStr);
    }
}
