using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using RasterDrawing;
using XlsxWindows;
using Alignment = RasterDrawing.Alignment;
using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

partial class Module1
{
    /// <summary>
    /// Renders page uPageNumber into the output bitmap, which is sized as GetInformation reports
    /// the page. The workbook comes from the filter data that GetInformation handed back, or, when
    /// pfltData is null, from the file, which is closed again afterwards. With bUseDispathEngine
    /// set and an engine in the load dispatch, that engine is drawn into and left to the host;
    /// otherwise an engine is made on the bitmap and destroyed afterwards. Returns 1, or -9 when
    /// the workbook cannot be read, the page does not exist or a drawing call fails.
    /// </summary>
    internal static unsafe int LoadFile(_LOADDISPATCH* pDispatch, char* pszFileName, _XLSXOPTIONS* pLoadOptions, _BITMAPHANDLE* pOutBitmap, int bUseDispathEngine, NativeFilterData* pfltData)
    {
        XlsxReader Xlsx = new XlsxReader();
        Engine* engineDispatch = null;
        int nWidth, nHeight, nRet;

        Xlsx.bFromInfo = 0;
        Xlsx.pLoadDispatch = pDispatch;
        CopyLoadOptions(Xlsx.Options, pLoadOptions);

        if (null != pfltData)
        {
            if (LoadFromFilterData(Xlsx, pLoadOptions, pfltData) != 1)
            {
                return -9;
            }
            // LoadFromFilterData clamps the page number to the page count in the caller's block.
            Xlsx.Options.uPageNumber = pLoadOptions->uPageNumber;
        }
        else
        {
            try
            {
                Xlsx.XlsxDoc = SpreadsheetDocument.Open(new string(pszFileName), false);
            }
            catch (Exception)
            {
                return -9;
            }
        }

        try
        {
            if (null == pfltData && LoadWorkbook(Xlsx) != 1)
            {
                throw new InvalidDataException();
            }

            // With load flags 2 the page number counts every printed page of every sheet;
            // otherwise it names a sheet, which shows its first printed page.
            MyWorksheet MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
            MySheet.nCurrPage = (2 == Xlsx.Options.uFlags) ? (int)Xlsx.Options.uPageNumber - GetPagesBeforeSheet(Xlsx, Xlsx.nCurrWorksheet + 1) - 1 : 0;
            if (MySheet.nCurrPage < 0 || MySheet.nCurrPage >= MySheet.nNumPages)
            {
                throw new InvalidDataException();
            }

            GetPageSize(Xlsx, MySheet, &nWidth, &nHeight);
            if (L_SizeBitmap(pOutBitmap, nWidth, nHeight, 0) < 0)
            {
                throw new InvalidDataException();
            }

            if (0 != bUseDispathEngine && null != pDispatch && null != pDispatch->pEngine)
            {
                engineDispatch = pDispatch->pEngine;
            }
            else
            {
                bUseDispathEngine = 0;
                if (L_Drw_FromBitmap(L_Drw_GetDefaultEngine(), &engineDispatch, pOutBitmap) < 0)
                {
                    throw new InvalidDataException();
                }
            }

            InitEngine(engineDispatch);
            try
            {
                nRet = RenderSheetPage(Xlsx, MySheet, engineDispatch, nWidth, nHeight);
            }
            finally
            {
                EndEngine(engineDispatch);
                if (0 == bUseDispathEngine)
                {
                    L_Drw_Destroy(engineDispatch);
                }
            }
        }
        catch (Exception)
        {
            nRet = -9;
        }
        finally
        {
            if (null == pfltData)
            {
                FreeSheetPages(Xlsx.MySheets);
                Xlsx.XlsxDoc.Close();
            }
        }

        return (1 == nRet) ? 1 : -9;
    }

    /// <summary>
    /// Draws the sheet's current page: the background over the whole bitmap, then, clipped to the
    /// page, the grid lines, the cells' fills, their borders and the tables' outlines, the cells'
    /// text, and last the pictures, charts and shapes anchored on the sheet. What lies wholly off
    /// the page is skipped. Returns 1 or the first failing engine result.
    /// </summary>
    internal static unsafe int RenderSheetPage(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, int nWidth, int nHeight)
    {
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;
        NativeBrush CellBrush = default(NativeBrush);
        int i;

        CellBrush.dwColourOrHatchStyle = (int)MySheet.clBackColor;
        int hr = DrawBrushRectangle(engineDispatch, &CellBrush, 0, 0, nWidth, nHeight);
        if (1 == hr)
        {
            hr = SetDrawClipRgn(engineDispatch, 0, 0, pPage->fWidth, pPage->fHeight);
        }
        if (1 != hr)
        {
            return hr;
        }

        LayoutCells(Xlsx, MySheet);
        hr = DrawGridLines(Xlsx, MySheet, engineDispatch);

        for (i = 0; i < MySheet.SortedCells.Count && 1 == hr; i++)
        {
            XlsxObject CellObject = MySheet.SortedCells[i];
            if (!IsCellOnPage(Xlsx, CellObject))
            {
                continue;
            }
            // A merged range hides the grid lines inside it, filled or not.
            if (GetCellBrush(Xlsx, MySheet, i, &CellBrush) == 0 && 0 != CellObject.bMerged)
            {
                CellBrush.dwFillType = 0;
                CellBrush.dwColourOrHatchStyle = (int)MySheet.clBackColor;
            }
            if (1 != CellBrush.dwFillType)
            {
                hr = DrawBrushRectangle(engineDispatch, &CellBrush, pPage->fHdr + CellObject.xPos, pPage->fVer + CellObject.yPos,
                    pPage->fHdr + CellObject.xPos + CellObject.fWidth, pPage->fVer + CellObject.yPos + CellObject.fHeight);
            }
        }

        for (i = 0; i < MySheet.SortedCells.Count && 1 == hr; i++)
        {
            if (IsCellOnPage(Xlsx, MySheet.SortedCells[i]))
            {
                hr = DrawCellBorders(Xlsx, MySheet, engineDispatch, MySheet.SortedCells[i]);
            }
        }

        if (1 == hr)
        {
            hr = DrawTableOutlines(Xlsx, MySheet, engineDispatch);
        }

        for (i = 0; i < MySheet.SortedCells.Count && 1 == hr; i++)
        {
            if (IsCellOnPage(Xlsx, MySheet.SortedCells[i]))
            {
                hr = DrawCellText(Xlsx, MySheet, engineDispatch, i);
            }
        }

        if (1 == hr)
        {
            hr = DrawSheetDrawings(Xlsx, MySheet, engineDispatch);
        }

        FreeDrawClipRgn(engineDispatch, 0);
        return hr;
    }

    /// <summary>
    /// Places every cell: its rectangle from the sheet's first row and column, grown across its
    /// merged range (by the range's top-left cell, ApplyMergedCellInfo growing the first cell of a
    /// range it meets) or across the blank cells that continue its centring. The cell's stored
    /// text is kept for the formulas that refer to it. The merged ranges are reset first, since the
    /// same filter data may render several pages.
    /// </summary>
    internal static unsafe void LayoutCells(XlsxReader Xlsx, MyWorksheet MySheet)
    {
        NativeRect rcCell;

        foreach (MyMergedCell MergedCell in MySheet.MyMergedCells)
        {
            MergedCell.bAllEmpty = 1;
        }

        foreach (XlsxObject CellObject in MySheet.SortedCells)
        {
            GetCellRectangle(Xlsx, MySheet, (int)CellObject.uRow, (short)CellObject.uCol, &rcCell);
            CellObject.xPos = (float)rcCell.rLeft;
            CellObject.yPos = (float)rcCell.rTop;
            CellObject.fWidth = (float)rcCell.rRight;
            CellObject.fHeight = (float)rcCell.rBottom;
            ApplyMergedCellInfo(Xlsx, MySheet, CellObject);

            CellFormat CellXf = GetCellFormat(Xlsx, MySheet, (Cell)CellObject.Element);
            if (0 == CellObject.bMerged && HorizontalAlignmentValues.CenterContinuous == CellXf?.Alignment?.Horizontal?.Value)
            {
                AddCenteredContinuationWidths(Xlsx, MySheet, CellObject);
            }

            if (0 == CellObject.CellText.Strings.Count)
            {
                CellObject.CellText.Strings.Add(GetCellText(Xlsx, MySheet, CellObject));
            }
        }
    }

    /// <summary>
    /// A cell is drawn when it has a size, lies on the page and is not covered by a merged range
    /// that another cell draws.
    /// </summary>
    internal static bool IsCellOnPage(XlsxReader Xlsx, XlsxObject CellObject)
    {
        if (0 != CellObject.bMerged && (CellObject.uRow != CellObject.MyMergeCell.MergeCellsRef.RowFirst || CellObject.uCol != CellObject.MyMergeCell.MergeCellsRef.ColFirst))
        {
            return false;
        }

        return CellObject.fWidth > 0 && CellObject.fHeight > 0 && IsSheetRectOnPage(Xlsx, CellObject.xPos, CellObject.yPos, CellObject.fWidth, CellObject.fHeight);
    }

    /// <summary>
    /// IsRectOnPage for a rectangle in sheet pixels given by its corner and size.
    /// </summary>
    internal static unsafe bool IsSheetRectOnPage(XlsxReader Xlsx, double dLeft, double dTop, double dWidth, double dHeight)
    {
        tagPOINT TopLeft, BottomRight;

        TopLeft.x = (int)dLeft;
        TopLeft.y = (int)dTop;
        BottomRight.x = (int)Math.Ceiling(dLeft + dWidth);
        BottomRight.y = (int)Math.Ceiling(dTop + dHeight);
        return IsRectOnPage(Xlsx, &TopLeft, &BottomRight) != 0;
    }

    /// <summary>
    /// Fills a rectangle with a brush as ApplyFillToBrush leaves it: solid, or hatched over its
    /// background colour. A brush of no fill draws nothing.
    /// </summary>
    internal static unsafe int DrawBrushRectangle(Engine* engineDispatch, NativeBrush* pBrush, double dLeft, double dTop, double dRight, double dBottom)
    {
        int hr = 1;
        Brush* pDrawBrush;

        if (2 == pBrush->dwFillType)
        {
            pDrawBrush = SetDrawBrush(engineDispatch, (uint)pBrush->dwColour, 0, 0, null);
            hr = AddDrawRectangle(engineDispatch, null, pDrawBrush, dLeft, dTop, dRight, dBottom);
            FreeDrawBrush(engineDispatch, pDrawBrush, null);
        }
        if (1 == hr && 1 != pBrush->dwFillType)
        {
            pDrawBrush = SetDrawBrush(engineDispatch, (uint)pBrush->dwColourOrHatchStyle, (uint)pBrush->dwFillType, (uint)pBrush->dwExtraInfo, null);
            hr = AddDrawRectangle(engineDispatch, null, pDrawBrush, dLeft, dTop, dRight, dBottom);
            FreeDrawBrush(engineDispatch, pDrawBrush, null);
        }

        return hr;
    }

    /// <summary>
    /// The cell's fill as a brush: the fill of a conditional format whose rule holds, else the
    /// cell's own fill, else the fill of the table part the cell lies in. Returns 0 when the cell
    /// has none.
    /// </summary>
    internal static unsafe int GetCellBrush(XlsxReader Xlsx, MyWorksheet MySheet, int nIndex, NativeBrush* pBrush)
    {
        Cell TempCell = (Cell)MySheet.SortedCells[nIndex].Element;
        CellFormat CellXf = GetCellFormat(Xlsx, MySheet, TempCell);
        Fill CellFill = GetCellFill(Xlsx, TempCell, nIndex);

        *pBrush = default(NativeBrush);
        pBrush->dwFillType = 1;
        if (null == CellFill && null != CellXf?.FillId && (null == CellXf.ApplyFill || CellXf.ApplyFill.Value))
        {
            CellFill = (Fill)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.ChildElements[(int)CellXf.FillId.Value];
        }
        if (null != CellFill)
        {
            ApplyFillToBrush(Xlsx, CellFill, pBrush);
        }
        if (1 == pBrush->dwFillType && null != (CellFill = GetTableCellFill(Xlsx, MySheet, MySheet.SortedCells[nIndex])))
        {
            ApplyFillToBrush(Xlsx, CellFill, pBrush);
        }

        return (1 != pBrush->dwFillType) ? 1 : 0;
    }

    /// <summary>
    /// The fill that the style of the table holding the cell gives it: the header row's, the
    /// totals row's, a first row or column stripe's when the table shows stripes, else the whole
    /// table's. Null outside tables or when the style part has no fill.
    /// </summary>
    internal static Fill GetTableCellFill(XlsxReader Xlsx, MyWorksheet MySheet, XlsxObject CellObject)
    {
        foreach (XlsxObject TableObject in MySheet.SortedTables)
        {
            MyCellBounds Bounds = TableObject.CellBounds;
            if (CellObject.uRow < Bounds.RowFirst || CellObject.uRow > Bounds.RowLast || CellObject.uCol < Bounds.ColFirst || CellObject.uCol > Bounds.ColLast)
            {
                continue;
            }

            Table SheetTable = (Table)TableObject.Element;
            bool bHeader = null == SheetTable.HeaderRowCount || 0 != SheetTable.HeaderRowCount.Value;
            bool bStriped = IsInStripedTable(Xlsx, MySheet, (Cell)CellObject.Element) != 0;
            uint uDataRow = CellObject.uRow - Bounds.RowFirst - (bHeader ? 1u : 0u);
            TableStyleValues Part = TableStyleValues.WholeTable;
            if (bHeader && CellObject.uRow == Bounds.RowFirst)
            {
                Part = TableStyleValues.HeaderRow;
            }
            else if (null != SheetTable.TotalsRowCount && 0 != SheetTable.TotalsRowCount.Value && CellObject.uRow == Bounds.RowLast)
            {
                Part = TableStyleValues.TotalRow;
            }
            else if (bStriped && true == SheetTable.TableStyleInfo.ShowRowStripes?.Value && 0 == uDataRow % 2)
            {
                Part = TableStyleValues.FirstRowStripe;
            }
            else if (bStriped && true == SheetTable.TableStyleInfo.ShowColumnStripes?.Value && 0 == (CellObject.uCol - Bounds.ColFirst) % 2)
            {
                Part = TableStyleValues.FirstColumnStripe;
            }

            return FindTableStyleFormat(Xlsx, SheetTable, Part)?.Fill ?? FindTableStyleFormat(Xlsx, SheetTable, TableStyleValues.WholeTable)?.Fill;
        }

        return null;
    }

    /// <summary>
    /// The grid lines of the columns and rows on the page, in light grey, unless the sheet's view
    /// hides them. Filled cells are drawn over them.
    /// </summary>
    internal static unsafe int DrawGridLines(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch)
    {
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;
        SheetView View = MySheet.WrkSheet.GetFirstChild<SheetViews>()?.GetFirstChild<SheetView>();
        List<double> Columns = GetGridEdges(Xlsx, MySheet, true);
        List<double> Rows = GetGridEdges(Xlsx, MySheet, false);
        int hr = 1;

        if ((null != View?.ShowGridLines && !View.ShowGridLines.Value) || 0 == Columns.Count || 0 == Rows.Count)
        {
            return 1;
        }

        Pen* pPen = SetDrawPen(engineDispatch, 0xFFD4D4D4, (uint)Math.Max(1, (int)Xlsx.Options.uXResolution / 96), 0, null);
        foreach (double x in Columns)
        {
            if (1 == hr)
                hr = AddDrawLine(engineDispatch, pPen, pPage->fHdr + x, pPage->fVer + Rows[0], pPage->fHdr + x, pPage->fVer + Rows[Rows.Count - 1]);
        }
        foreach (double y in Rows)
        {
            if (1 == hr)
                hr = AddDrawLine(engineDispatch, pPen, pPage->fHdr + Columns[0], pPage->fVer + y, pPage->fHdr + Columns[Columns.Count - 1], pPage->fVer + y);
        }
        FreeDrawPen(engineDispatch, pPen, null);
        return hr;
    }

    /// <summary>
    /// The edges, in sheet pixels, of the columns (or rows) that lie on the page: the first edge
    /// of each, then the last edge of the last.
    /// </summary>
    internal static List<double> GetGridEdges(XlsxReader Xlsx, MyWorksheet MySheet, bool bColumns)
    {
        MyCellBounds Bounds = MySheet.MySheetBounds.TotalSheetBounds;
        List<double> Edges = new List<double>();
        double dPos = 0, dSize;

        for (uint u = bColumns ? Bounds.ColFirst : Bounds.RowFirst; u <= (bColumns ? Bounds.ColLast : Bounds.RowLast); u++, dPos += dSize)
        {
            dSize = bColumns ? GetColumnWidthPoints(Xlsx, MySheet, u) : GetRowHeightPoints(Xlsx, MySheet, u);
            bool bOnPage = bColumns ? IsSheetRectOnPage(Xlsx, dPos, 0, dSize, MySheet.rcSheetSize.Height) : IsSheetRectOnPage(Xlsx, 0, dPos, MySheet.rcSheetSize.Width, dSize);
            if (dSize > 0 && bOnPage)
            {
                if (0 == Edges.Count || Edges[Edges.Count - 1] != dPos)
                {
                    Edges.Add(dPos);
                }
                Edges.Add(dPos + dSize);
            }
        }

        return Edges;
    }

    /// <summary>
    /// The cell's borders from its format; a merged range takes its right edge from the cell in
    /// its last column.
    /// </summary>
    internal static unsafe int DrawCellBorders(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject CellObject)
    {
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;
        Border CellBorder = GetFormatBorder(Xlsx, GetCellFormat(Xlsx, MySheet, (Cell)CellObject.Element));
        Border RightBorder = (0 != CellObject.bMerged)
            ? GetFormatBorder(Xlsx, (CellFormat)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ChildElements[CellObject.MyMergeCell.nRightStyleIndex])
            : CellBorder;
        double x1 = pPage->fHdr + CellObject.xPos, y1 = pPage->fVer + CellObject.yPos;
        double x2 = x1 + CellObject.fWidth, y2 = y1 + CellObject.fHeight;

        int hr = DrawBorderLine(Xlsx, engineDispatch, CellBorder?.TopBorder, x1, y1, x2, y1);
        if (1 == hr)
            hr = DrawBorderLine(Xlsx, engineDispatch, CellBorder?.LeftBorder, x1, y1, x1, y2);
        if (1 == hr)
            hr = DrawBorderLine(Xlsx, engineDispatch, CellBorder?.BottomBorder, x1, y2, x2, y2);
        if (1 == hr)
            hr = DrawBorderLine(Xlsx, engineDispatch, RightBorder?.RightBorder, x2, y1, x2, y2);
        return hr;
    }

    /// <summary>
    /// The border of a cell format, unless it has none or does not apply it.
    /// </summary>
    internal static Border GetFormatBorder(XlsxReader Xlsx, CellFormat CellXf)
    {
        if (null == CellXf?.BorderId || (null != CellXf.ApplyBorder && !CellXf.ApplyBorder.Value))
        {
            return null;
        }

        return (Border)Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.Borders.ChildElements[(int)CellXf.BorderId.Value];
    }

    /// <summary>
    /// One border line, in its colour (window text when it has none); nothing when the border has
    /// no style.
    /// </summary>
    internal static unsafe int DrawBorderLine(XlsxReader Xlsx, Engine* engineDispatch, BorderPropertiesType BorderProp, double x1, double y1, double x2, double y2)
    {
        uint uWidth;
        int nStyle;

        if (GetBorderPen(Xlsx, BorderProp, &uWidth, &nStyle) == 0)
        {
            return 1;
        }

        uint uColor = (null != BorderProp.Color) ? GetSpreadsheetColorValue(Xlsx, BorderProp.Color) : 0xFF000000 | GetSysColor(8);
        Pen* pPen = SetDrawPen(engineDispatch, uColor, uWidth, nStyle, null);
        int hr = AddDrawLine(engineDispatch, pPen, x1, y1, x2, y2);
        FreeDrawPen(engineDispatch, pPen, null);
        return hr;
    }

    /// <summary>
    /// The cell's text as its number format shows it, in its font and colour, aligned in the
    /// cell (text left, numbers right, truth values and errors centred unless the format says
    /// otherwise; at the bottom unless it says otherwise), indented, and wrapped at the cell's
    /// width when the format wraps.
    /// </summary>
    internal static unsafe int DrawCellText(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, int nIndex)
    {
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;
        XlsxObject CellObject = MySheet.SortedCells[nIndex];
        NativeBrush CellBrush;
        MyLogFont CellLogFont = new MyLogFont();
        tagLOGFONTW LogFont;
        tagSIZE Extent;
        int nKind, hr = 1;
        uint uFormatColor;

        string strText = GetCellDisplayText(Xlsx, MySheet, nIndex, &nKind, &uFormatColor);
        if (string.IsNullOrEmpty(strText))
        {
            return 1;
        }

        CellFormat CellXf = GetCellFormat(Xlsx, MySheet, (Cell)CellObject.Element);
        Font CellFont = GetCellFont(Xlsx, MySheet, CellObject);
        FillLogFont(Xlsx, CellFont, MySheet.dPrintScale, CellLogFont);
        MarshalLogFont(Xlsx, CellLogFont, &LogFont);
        uint uColor = (0 != uFormatColor) ? uFormatColor : (null != CellFont.Color) ? GetSpreadsheetColorValue(Xlsx, CellFont.Color) : 0xFF000000 | GetSysColor(8);
        uint uBackColor = (GetCellBrush(Xlsx, MySheet, nIndex, &CellBrush) != 0 && 0 == CellBrush.dwFillType) ? (uint)CellBrush.dwColourOrHatchStyle : MySheet.clBackColor;

        Alignment Align = (1 == nKind) ? Alignment.Right : (2 == nKind) ? Alignment.Center : Alignment.Left;
        switch (CellXf?.Alignment?.Horizontal?.Value)
        {
            case HorizontalAlignmentValues.Left:
            case HorizontalAlignmentValues.Fill:
                Align = Alignment.Left;
                break;
            case HorizontalAlignmentValues.Right:
                Align = Alignment.Right;
                break;
            case HorizontalAlignmentValues.Center:
            case HorizontalAlignmentValues.CenterContinuous:
            case HorizontalAlignmentValues.Distributed:
                Align = Alignment.Center;
                break;
            case HorizontalAlignmentValues.Justify:
                Align = Alignment.Justify;
                break;
        }

        // Two pixels of padding at 96 dpi on each side; an indent level is nine more.
        double dUnit = Xlsx.Options.uXResolution / 96.0 * MySheet.dPrintScale;
        double dIndent = (null != CellXf) ? GetIndentLevel(Xlsx, CellXf) * 9 * dUnit : 0;
        double dLeft = pPage->fHdr + CellObject.xPos + 2 * dUnit + (Alignment.Left == Align ? dIndent : 0);
        double dRight = pPage->fHdr + CellObject.xPos + CellObject.fWidth - 2 * dUnit - (Alignment.Right == Align ? dIndent : 0);
        List<string> Lines = (null != CellXf && GetWrapText(Xlsx, CellXf)) ? WrapCellText(engineDispatch, strText, &LogFont, dRight - dLeft) : new List<string> { strText };

        fixed (char* pText = strText)
        {
            GetDrawTextExtent(engineDispatch, pText, strText.Length, &LogFont, &Extent);
        }
        double dTop = pPage->fVer + CellObject.yPos;
        VerticalAlignmentValues? Vertical = CellXf?.Alignment?.Vertical?.Value;
        if (VerticalAlignmentValues.Center == Vertical)
        {
            dTop += (CellObject.fHeight - Lines.Count * Extent.cy) / 2;
        }
        else if (VerticalAlignmentValues.Top != Vertical && VerticalAlignmentValues.Justify != Vertical && VerticalAlignmentValues.Distributed != Vertical)
        {
            dTop += CellObject.fHeight - Lines.Count * Extent.cy;
        }

        for (int i = 0; i < Lines.Count && 1 == hr; i++)
        {
            fixed (char* pLine = Lines[i])
            {
                hr = AddDrawText(engineDispatch, pLine, Lines[i].Length, &LogFont, dLeft, dTop + i * Extent.cy, dRight, dTop + (i + 1) * Extent.cy, uColor, uBackColor, Align);
            }
        }

        return hr;
    }

    /// <summary>
    /// Breaks the text at its line breaks and between words so that each line fits the width; a
    /// word wider than the width keeps a line of its own.
    /// </summary>
    internal static unsafe List<string> WrapCellText(Engine* engineDispatch, string strText, tagLOGFONTW* pLogFont, double dWidth)
    {
        List<string> Lines = new List<string>();
        tagSIZE Extent;

        foreach (string strParagraph in strText.Split('\n'))
        {
            string strLine = "";
            foreach (string strWord in strParagraph.Split(' '))
            {
                string strTry = (0 == strLine.Length) ? strWord : strLine + " " + strWord;
                fixed (char* pTry = strTry)
                {
                    GetDrawTextExtent(engineDispatch, pTry, strTry.Length, pLogFont, &Extent);
                }
                if (strLine.Length > 0 && Extent.cx > dWidth)
                {
                    Lines.Add(strLine);
                    strTry = strWord;
                }
                strLine = strTry;
            }
            Lines.Add(strLine);
        }

        return Lines;
    }

    /// <summary>
    /// The text a cell shows. A formula that ShouldEvaluateFormula picks is worked out again (its
    /// text result kept for the cells that refer to it); one it cannot work out keeps its stored
    /// result. Numbers go through the cell's number format, text through the format's text
    /// section; truth values show TRUE or FALSE. *pnKind is 1 for a number, 2 for a truth value or
    /// an error and 0 for text; *puColor is the format's colour, or 0.
    /// </summary>
    internal static unsafe string GetCellDisplayText(XlsxReader Xlsx, MyWorksheet MySheet, int nIndex, int* pnKind, uint* puColor)
    {
        XlsxObject CellObject = MySheet.SortedCells[nIndex];
        Cell TempCell = (Cell)CellObject.Element;
        CellValues? Type = TempCell.DataType?.Value;
        string strText = CellObject.CellText.Strings[0];
        double dValue;

        *pnKind = 0;
        *puColor = 0;
        if (null != TempCell.CellFormula && ShouldEvaluateFormula(Xlsx, TempCell.CellFormula) != 0)
        {
            try
            {
                string strResult = null;
                dValue = GetCellDoubleValue(Xlsx, TempCell, nIndex, ref strResult, MySheet);
                if ("Error" != strResult)
                {
                    CellObject.strFormulaValue = strResult;
                    strText = (CellValues.String == Type) ? strResult : Convert.ToString(dValue, Xlsx.culture);
                }
            }
            catch (Exception)
            {
            }
        }

        if (CellValues.Boolean == Type || CellValues.Error == Type)
        {
            *pnKind = 2;
            return (CellValues.Error == Type) ? strText : ("0" == strText) ? "FALSE" : "TRUE";
        }

        string strFormat = GetNumberFormatCode(Xlsx, MySheet, nIndex);
        if ((null != Type && CellValues.Number != Type) || !double.TryParse(strText, NumberStyles.Float, Xlsx.culture, out dValue))
        {
            return FormatCellValue(Xlsx, 0, strText ?? "", strFormat, puColor);
        }
        if (0 == dValue && 0 == MySheet.bShowZeros)
        {
            return "";
        }

        *pnKind = 1;
        return FormatCellValue(Xlsx, dValue, null, strFormat, puColor);
    }

    /// <summary>
    /// The pictures, charts and shapes anchored on the sheet, each in its anchor's rectangle moved
    /// onto the page; those off the page are skipped.
    /// </summary>
    internal static unsafe int DrawSheetDrawings(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch)
    {
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;
        int hr = 1;

        foreach (XlsxObject ShapeObject in MySheet.SortedShapes)
        {
            NativeRect rcShape = default(NativeRect);
            if (ShapeObject.Element is Xdr.TwoCellAnchor TwoCell)
            {
                GetTwoCellAnchorRect(Xlsx, MySheet, TwoCell, &rcShape);
            }
            else
            {
                Xdr.OneCellAnchor OneCell = (Xdr.OneCellAnchor)ShapeObject.Element;
                GetOneCellAnchorRect(Xlsx, MySheet, OneCell, &rcShape);
                rcShape.rRight = (int)(MySheet.dPrintScale * OneCell.Extent.Cx.Value * Xlsx.Options.uXResolution / 914400.0 + .5);
                rcShape.rBottom = (int)(MySheet.dPrintScale * OneCell.Extent.Cy.Value * Xlsx.Options.uYResolution / 914400.0 + .5);
            }
            if (!IsSheetRectOnPage(Xlsx, rcShape.rLeft, rcShape.rTop, rcShape.rRight, rcShape.rBottom))
            {
                continue;
            }
            rcShape.rLeft += pPage->fHdr;
            rcShape.rTop += pPage->fVer;

            foreach (OpenXmlElement Content in ShapeObject.Element.ChildElements)
            {
                if (Content is Xdr.Picture Pict)
                {
                    hr = DrawSheetPicture(Xlsx, MySheet, engineDispatch, Pict, rcShape);
                }
                else if (Content is Xdr.GraphicFrame Frame && null != Frame.Graphic?.GraphicData?.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>())
                {
                    hr = RenderChart(Xlsx, MySheet, engineDispatch, Frame.Graphic.GraphicData.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>(), rcShape);
                }
                else if (Content is Xdr.Shape Sp)
                {
                    hr = DrawSheetShape(Xlsx, MySheet, engineDispatch, Sp.ShapeProperties, Sp.ShapeStyle, rcShape);
                }
                else if (Content is Xdr.ConnectionShape CxnSp)
                {
                    hr = DrawSheetShape(Xlsx, MySheet, engineDispatch, CxnSp.ShapeProperties, CxnSp.ShapeStyle, rcShape);
                }
                if (1 != hr)
                {
                    return hr;
                }
            }
        }

        return hr;
    }

    /// <summary>
    /// A picture decoded by the host's codec, given its effects by ApplyPictureEffects, flipped as
    /// its transform says, cropped by its source rectangle and drawn into its anchor. A picture
    /// whose image cannot be decoded is skipped.
    /// </summary>
    internal static unsafe int DrawSheetPicture(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, Xdr.Picture Pict, NativeRect rcPicture)
    {
        if (null == Pict.BlipFill?.Blip?.Embed)
        {
            return 1;
        }
        ImagePart ImgPart = MySheet.WrkSheet.WorksheetPart.DrawingsPart.GetPartById(Pict.BlipFill.Blip.Embed.Value) as ImagePart;
        if (null == ImgPart)
        {
            return 1;
        }

        MemoryStream Mem = new MemoryStream();
        using (Stream Strm = ImgPart.GetStream())
        {
            Strm.CopyTo(Mem);
        }
        byte[] Bytes = Mem.ToArray();
        _BITMAPHANDLE Bitmap = default(_BITMAPHANDLE);
        int hr;
        fixed (byte* pBytes = Bytes)
        {
            // Decoding the image is the host codec's work.
            hr = HostKernel.L_LoadBitmapMemory(pBytes, Bytes.Length, &Bitmap);
        }
        if (hr < 0)
        {
            return 1;
        }

        hr = 1;
        if (ApplyPictureEffects(Pict, &Bitmap) >= 0)
        {
            A.Transform2D Xfrm = Pict.ShapeProperties?.Transform2D;
            if (true == Xfrm?.HorizontalFlip?.Value)
                L_ReverseBitmap(&Bitmap);
            if (true == Xfrm?.VerticalFlip?.Value)
                L_FlipBitmap(&Bitmap);

            // The source rectangle crops each edge by thousandths of a percent of the image.
            A.SourceRectangle SrcRect = Pict.BlipFill.SourceRectangle;
            int nSrcLeft = (int)((long)Bitmap.Width * (SrcRect?.Left?.Value ?? 0) / 100000);
            int nSrcTop = (int)((long)Bitmap.Height * (SrcRect?.Top?.Value ?? 0) / 100000);
            int nSrcRight = (int)((long)Bitmap.Width * (SrcRect?.Right?.Value ?? 0) / 100000);
            int nSrcBottom = (int)((long)Bitmap.Height * (SrcRect?.Bottom?.Value ?? 0) / 100000);
            hr = AddDrawImage(engineDispatch, &Bitmap, (int)Math.Round(rcPicture.rLeft), (int)Math.Round(rcPicture.rTop), (int)Math.Round(rcPicture.rRight), (int)Math.Round(rcPicture.rBottom),
                nSrcLeft, nSrcTop, Bitmap.Width - nSrcLeft - nSrcRight, Bitmap.Height - nSrcTop - nSrcBottom);
        }
        L_FreeBitmap(&Bitmap);
        return hr;
    }

    /// <summary>
    /// A shape or connector: the outline of its preset geometry in its anchor, flipped and then
    /// turned about its centre as its transform says (ApplyShapeFlip, ApplyShapeRotation), filled
    /// and stroked from its own properties, else from its style's references. Ellipses, triangles,
    /// right triangles, diamonds and lines have their own outlines; other presets are drawn as
    /// their frame.
    /// </summary>
    internal static unsafe int DrawSheetShape(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, OpenXmlCompositeElement SpPr, Xdr.ShapeStyle Style, NativeRect rcShape)
    {
        _MYSHAPE MyShape = default(_MYSHAPE);
        double* Rotation = stackalloc double[9];
        double* Flip = stackalloc double[9];
        NativeBrush ShapeBrush = default(NativeBrush), LineBrush = default(NativeBrush);
        A.Transform2D Xfrm = SpPr?.GetFirstChild<A.Transform2D>();
        A.PresetGeometry Geometry = SpPr?.GetFirstChild<A.PresetGeometry>();
        A.Outline Outline = SpPr?.GetFirstChild<A.Outline>();
        string strPreset = Geometry?.Preset?.InnerText ?? "rect";
        double[] Outlines;
        int hr;

        MyShape.dOffsetX = rcShape.rLeft;
        MyShape.dOffsetY = rcShape.rTop;
        MyShape.dWidth = rcShape.rRight;
        MyShape.dHeight = rcShape.rBottom;
        MyShape.fRotation = (Xfrm?.Rotation?.Value ?? 0) / 60000f;
        MyShape.bFlipH = (true == Xfrm?.HorizontalFlip?.Value) ? 1 : 0;
        MyShape.bFlipV = (true == Xfrm?.VerticalFlip?.Value) ? 1 : 0;
        ApplyShapeFlip(&MyShape, Flip);
        ApplyShapeRotation(&MyShape, Rotation);

        // The outline as fractions of the frame.
        switch (strPreset)
        {
            case "ellipse":
                Outlines = new double[72];
                for (int i = 0; i < 36; i++)
                {
                    Outlines[2 * i] = 0.5 + 0.5 * Math.Cos(i * Math.PI / 18);
                    Outlines[2 * i + 1] = 0.5 + 0.5 * Math.Sin(i * Math.PI / 18);
                }
                break;
            case "triangle":
                {
                    // The apex sits at the adjust value, in thousandths of a percent of the width.
                    A.ShapeGuide Adjust = Geometry.AdjustValueList?.GetFirstChild<A.ShapeGuide>();
                    int nAdjust = (null != Adjust) ? ParseFormulaValue(Xlsx, &MyShape, Adjust.Formula.Value) : -1;
                    Outlines = new double[] { (nAdjust >= 0) ? nAdjust / 100000.0 : 0.5, 0, 1, 1, 0, 1 };
                    break;
                }
            case "rtTriangle":
                Outlines = new double[] { 0, 0, 1, 1, 0, 1 };
                break;
            case "diamond":
                Outlines = new double[] { 0.5, 0, 1, 0.5, 0.5, 1, 0, 0.5 };
                break;
            case "line":
            case "straightConnector1":
                Outlines = new double[] { 0, 0, 1, 1 };
                break;
            default:
                Outlines = new double[] { 0, 0, 1, 0, 1, 1, 0, 1 };
                break;
        }

        L_POINTD[] Points = new L_POINTD[Outlines.Length / 2];
        for (int i = 0; i < Points.Length; i++)
        {
            double x = MyShape.dOffsetX + Outlines[2 * i] * MyShape.dWidth, y = MyShape.dOffsetY + Outlines[2 * i + 1] * MyShape.dHeight;
            double xFlipped = Flip[0] * x + Flip[1] * y + Flip[2], yFlipped = Flip[3] * x + Flip[4] * y + Flip[5];
            Points[i].x = Rotation[0] * xFlipped + Rotation[1] * yFlipped + Rotation[2];
            Points[i].y = Rotation[3] * xFlipped + Rotation[4] * yFlipped + Rotation[5];
        }

        ShapeBrush.dwFillType = 1;
        if (null != SpPr?.GetFirstChild<A.SolidFill>())
            ConvertSolidFill(Xlsx, SpPr.GetFirstChild<A.SolidFill>(), &ShapeBrush);
        else if (null != SpPr?.GetFirstChild<A.GradientFill>())
            ConvertGradientFill(Xlsx, SpPr.GetFirstChild<A.GradientFill>(), &ShapeBrush);
        else if (null != SpPr?.GetFirstChild<A.PatternFill>())
            ConvertDrawingPatternFill(Xlsx, SpPr.GetFirstChild<A.PatternFill>(), &ShapeBrush);
        else if (null == SpPr?.GetFirstChild<A.NoFill>() && null != Style?.FillReference && 0 != Style.FillReference.Index.Value)
            ConvertFillReference(Xlsx, Style.FillReference, &ShapeBrush);

        // The line: its own fill, else the style's line colour; 0.75 point wide when no width is
        // given.
        LineBrush.dwFillType = 1;
        if (null != Outline?.GetFirstChild<A.SolidFill>())
            ConvertSolidFill(Xlsx, Outline.GetFirstChild<A.SolidFill>(), &LineBrush);
        else if (null == Outline?.GetFirstChild<A.NoFill>() && null != Style?.LineReference && 0 != Style.LineReference.Index.Value)
        {
            LineBrush.dwFillType = 0;
            LineBrush.dwColourOrHatchStyle = (int)GetLineReferenceColor(Xlsx, Style.LineReference);
        }
        double dLineWidth = (Outline?.Width?.Value ?? 9525) * Xlsx.Options.uXResolution / 914400.0 * MySheet.dPrintScale;

        Pen* pPen = (0 == LineBrush.dwFillType) ? SetDrawPen(engineDispatch, (uint)LineBrush.dwColourOrHatchStyle, (uint)Math.Max(1, (int)(dLineWidth + .5)), 0, null) : null;
        Brush* pBrush = (1 != ShapeBrush.dwFillType) ? SetDrawBrush(engineDispatch, (uint)ShapeBrush.dwColourOrHatchStyle, (uint)ShapeBrush.dwFillType, (uint)ShapeBrush.dwExtraInfo, null) : null;
        fixed (L_POINTD* pPoints = Points)
        {
            if (2 == Points.Length)
                hr = (null != pPen) ? AddDrawPolyLine(engineDispatch, pPen, pPoints, 2) : 1;
            else
                hr = AddDrawPolygon(engineDispatch, pPen, pBrush, pPoints, Points.Length, 1);
        }
        FreeDrawBrush(engineDispatch, pBrush, null);
        FreeDrawPen(engineDispatch, pPen, null);
        return hr;
    }
}
