/*
 * Works out which rows and columns of one worksheet hold content, and collects the cells, drawings
 * and tables found there into the sheet's sorted lists. ComputeSheetBounds walks the sheet data
 * row by row and widens a cell bounding box from cells with values. It then adds cells named by
 * conditional-format ranges as empty placeholders. Finally it widens a second, total box with
 * drawing anchors and table ranges. The helpers convert between A1-style references and one-based
 * numbers, order objects by row and then column, and measure row heights in device units.
 * FillFontLogFont separately maps a spreadsheet font onto a Win32 LOGFONTW, and LoadMergedCells
 * fills the sheet's merged-range list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal partial class Module1
{
    // This function gets sheet bounds.
    internal static void ComputeSheetBounds
    (
        XlsxWindows.XlsxReader Xlsx,
        XlsxWindows.MyWorksheet MySheet
    )
    {
        // The nMin/nMax values hold the cell-only bounds and the uDraw values hold the total
        // bounds; all of them start at zero. bFirstGetMin records whether a real cell has seeded
        // the cell bounds, and that later decides whether drawings and tables widen the cell box
        // or start their own.
        uint nMinRow = 0, nMaxRow = 0;
        ushort nMinCol = 0, nMaxCol = 0;
        uint uDrawRowFirst = 0, uDrawRowLast = 0;
        ushort uDrawColFirst = 0, uDrawColLast = 0;
        bool bFirstGetMin = false;
        ushort nCol;

        DocumentFormat.OpenXml.Spreadsheet.Row TempRow;
        XlsxWindows.XlsxObject AdObj;
        DocumentFormat.OpenXml.Spreadsheet.Cell TempCell;
        
        // Without a SheetData element, the row walk and the conditional-format pass are both
        // skipped and CellsBounds is left untouched, so only drawings and tables can shape the
        // total bounds.
        DocumentFormat.OpenXml.Spreadsheet.SheetData SheetData = MySheet.WrkSheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>();
        if (null != SheetData)
        {
            TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)SheetData.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Row>();
            if (null != TempRow)
            {
                do
                {
                    // A hidden row is skipped entirely when bShowHidden is 0: its cells neither
                    // widen the bounds nor enter SortedCells. Any other bShowHidden value lets
                    // hidden rows through.
                    if ((null != TempRow.Hidden) &&
                       ((bool)TempRow.Hidden) &&
                       (Xlsx.bShowHidden == 0 ))
                    {
                        TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)TempRow.NextSibling();
                        continue;
                    }

                    TempCell = TempRow.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                    // The first row that passes the hidden check and has at least one cell seeds
                    // all four cell bounds from its first cell, even if that cell holds no value.
                    // Earlier rows with no cells are passed over, and later rows can only widen
                    // the box.
                    if (false == bFirstGetMin)
                    {
                        if (null == TempCell)
                        {
                            TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)TempRow.NextSibling();
                            continue;
                        }

                        nMinCol = GetColumnFromReference((string)TempCell.CellReference);
                        nMaxCol = nMinCol;

                        nMinRow = (uint)TempRow.RowIndex;
                        nMaxRow = nMinRow;

                        bFirstGetMin = true;
                    }

                    if (null != TempCell)
                    {
                        do
                        {
                            // Every cell gets a wrapper that carries its row and the column number
                            // decoded from its A1 reference, so sorting and lookup compare numbers
                            // instead of strings.
                            AdObj = new XlsxWindows.XlsxObject();
                            AdObj.Element = TempCell;
                            AdObj.ShapeType = XlsxWindows.XLSXSHAPETYPE.CELL;
                            AdObj.uRow = TempRow.RowIndex;
                            AdObj.uCol = GetColumnFromReference((string)TempCell.CellReference);
                            
                            // Only cells with a value widen the box. Example: after seeding at row
                            // 2, column 3, a valued cell at C10 raises nMaxRow to 10, while a
                            // blank cell at Z12 changes nothing.
                            if (IsCellBlank(TempCell) == 0)
                            {
                                if (nMaxRow < (uint)TempRow.RowIndex)
                                {
                                    nMaxRow = (uint)TempRow.RowIndex;
                                }

                                nCol = AdObj.uCol;
                                if (nMaxCol < nCol)
                                {
                                    nMaxCol = nCol;
                                }

                                if (nMinRow > (uint)TempRow.RowIndex)
                                {
                                    nMinRow = (uint)TempRow.RowIndex;
                                }

                                nCol = AdObj.uCol;
                                if (nMinCol > nCol)
                                {
                                    nMinCol = nCol;
                                }
                            }

                            // A cell that IsUnstyledCell does not flag (result 0) is always kept.
                            // A flagged cell is kept only through the checks below.
                            if (IsUnstyledCell(Xlsx, MySheet, TempCell) == 0)
                            {
                                MySheet.SortedCells.Add(AdObj);
                            }
                            else
                            {
                                // A flagged cell is kept with bIsInvisible set to 1 when four
                                // conditions all hold: the option is on, IsUnstyledFormat does not
                                // dismiss its row's style, the cell holds no value, and its own
                                // StyleIndex differs from the style index GetRowStyleIndex returns
                                // for the row.
                                if (Xlsx.bDrawNoneSavedCells != 0)    //绘制样式定义过而没有保存的表格
                                {
                                    int nRowStyleIndex = GetRowStyleIndex(MySheet, (int)AdObj.uRow, AdObj.uCol);
                                    if ((IsUnstyledFormat(Xlsx, nRowStyleIndex) == 0) && 
                                        (IsCellBlank(TempCell) != 0) && 
                                        (null != TempCell.StyleIndex) && 
                                        ((int)(uint)TempCell.StyleIndex != nRowStyleIndex))
                                    {
                                        AdObj.bIsInvisible = 1;
                                        MySheet.SortedCells.Add(AdObj);
                                    }
                                }

                                // This check is independent of the option above: a flagged cell is
                                // kept whenever IsCellMerged reports it as part of a merged range.
                                if (IsCellMerged(MySheet, AdObj) != 0)
                                {
                                    MySheet.SortedCells.Add(AdObj);
                                }
                            }

                            TempCell = (DocumentFormat.OpenXml.Spreadsheet.Cell)TempCell.NextSibling();
                        }
                        while (null != TempCell);
                    }
                    TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)TempRow.NextSibling();
                }
                while (null != TempRow);

            }
            // Sorting into row-major order here gives ContainsCell the ordering that its early
            // exit relies on during the conditional-format pass.
            MySheet.SortedCells.Sort(new Comparison<XlsxWindows.XlsxObject>(CompareCellObjects));

            DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatting TempConditionalFormat = 
                (DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatting)MySheet.WrkSheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatting>();

            // The sqref list of each conditional-format block can name single cells or ranges.
            // Every listed position with no wrapper yet is added as an empty placeholder and
            // widens the cell bounds. Placeholders go to the end of the list, outside sorted
            // order, until the sort after this loop.
            while (null != TempConditionalFormat)
            {
                TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)SheetData.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Row>();

                foreach (DocumentFormat.OpenXml.StringValue Item in TempConditionalFormat.SequenceOfReferences.Items) 
                {
                    String sItem = Item.ToString();
                    if (sItem.Contains(":"))
                    {
                        // The text before the first colon is the top-left corner and the rest is
                        // the bottom-right. Example: "B2:C3" gives top 2, left 2, bottom 3, right
                        // 3, and visits B2, C2, B3, C3 in row order.
                        int nPosSep = sItem.IndexOf(":");
                        String firstPart = sItem.Substring(0, nPosSep);                    // gets the first part
                        String secondPart = sItem.Substring(nPosSep + 1, sItem.Length - nPosSep - 1);                   // gets the second part

                        ushort nTop = GetRowFromReference(firstPart);
                        ushort nLeft = GetColumnFromReference(firstPart);
                        ushort nBottom = GetRowFromReference(secondPart);
                        ushort nRight = GetColumnFromReference(secondPart);
                        //从顶行到底行进行循环来查找
                        for (int i = nTop; i <= nBottom; i++)
                        {
                            //从左列到右列来找
                            for (int j = nLeft; j <= nRight; j++)
                            {
                                // The ushort copies are compared with the bounds, while the int
                                // values go to ContainsCell and AppendEmptyCell.
                                ushort nI = (ushort)i;
                                ushort nJ = (ushort)j;
                                if (ContainsCell(i, j, MySheet.SortedCells) == 0)
                                {
                                    if (nMinRow > nI) nMinRow = nI;
                                    if (nMaxRow < nI) nMaxRow = nI;
                                    if (nMinCol > nJ) nMinCol = nJ;
                                    if (nMaxCol < nJ) nMaxCol = nJ;
                                    AppendEmptyCell(i, j, MySheet.SortedCells);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single reference such as "D7" is handled like a one-cell range, giving
                        // row 7 and column 4.
                        ushort nRowIdx = GetRowFromReference(sItem);
                        ushort nColIdx = GetColumnFromReference(sItem);
                        if (ContainsCell((int)nRowIdx, (int)nColIdx, MySheet.SortedCells) == 0)
                        {
                            if (nMinRow > nRowIdx) nMinRow = nRowIdx;
                            if (nMaxRow < nRowIdx) nMaxRow = nRowIdx;
                            if (nMinCol > nColIdx) nMinCol = nColIdx;
                            if (nMaxCol < nColIdx) nMaxCol = nColIdx;
                            AppendEmptyCell(nRowIdx, nColIdx, MySheet.SortedCells);
                        }
                    }
                }
                TempConditionalFormat = TempConditionalFormat.NextSibling<DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatting>();
            }

            // The second sort puts the appended placeholders back into row-major order.
            MySheet.SortedCells.Sort(new Comparison<XlsxWindows.XlsxObject>(CompareCellObjects));

            MySheet.MySheetBounds.CellsBounds.RowFirst = nMinRow;
            MySheet.MySheetBounds.CellsBounds.RowLast = nMaxRow;

            MySheet.MySheetBounds.CellsBounds.ColFirst = nMinCol;
            MySheet.MySheetBounds.CellsBounds.ColLast = nMaxCol;

            // The cell bounds become the starting total bounds only when a real cell seeded them;
            // otherwise the total bounds stay at zero until a drawing or table sets them.
            if (bFirstGetMin == true)
            {
                uDrawRowLast = nMaxRow;
                uDrawRowFirst = nMinRow;
                uDrawColLast = nMaxCol;
                uDrawColFirst = nMinCol;
            }
        }

        XlsxWindows.MyCellBounds TempMyCellBounds;
        XlsxWindows.XlsxObject MyXlsxShape;
        XlsxWindows.MyCellBounds MyCellBounds;

        // Drawings widen only the total bounds, never the cell bounds. Two-cell and one-cell
        // anchors from the worksheet's DrawingsPart are both wrapped as IMAGE objects with a cell
        // range and added to SortedShapes.
        if ((null != MySheet.WrkSheet.WorksheetPart.DrawingsPart) && (null != MySheet.WrkSheet.WorksheetPart.DrawingsPart.WorksheetDrawing))
        {
            DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing TempWorksheetDrawing =
            MySheet.WrkSheet.WorksheetPart.DrawingsPart.WorksheetDrawing;

            //twocellanchor
            DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor TempTwoCellAnchor =
            (DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor)TempWorksheetDrawing.GetFirstChild<DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor>();

            // bFirst is shared by both anchor loops. When no cell seeded the bounds, the first
            // anchor of either kind replaces the zero starting values, and every later anchor only
            // widens them.
            bool bFirst = true;
            ushort uRowFirst;
            ushort uColFirst;
            ushort uRowLast;
            ushort uColLast;

            if (null != TempTwoCellAnchor)
            {
                do
                {
                    // Anchor markers are zero-based, so 1 is added to match the one-based rows and
                    // columns used elsewhere; a marker at row 0, column 0 becomes A1.
                    // Convert.ToUInt16 throws on text outside 0..65535.
                    uRowFirst = (ushort)(Convert.ToUInt16(TempTwoCellAnchor.FromMarker.RowId.InnerText, Xlsx.culture) + 1);
                    uColFirst = (ushort)(Convert.ToUInt16(TempTwoCellAnchor.FromMarker.ColumnId.InnerText, Xlsx.culture) + 1);

                    uRowLast = (ushort)(Convert.ToUInt16(TempTwoCellAnchor.ToMarker.RowId.InnerText, Xlsx.culture) + 1);
                    uColLast = (ushort)(Convert.ToUInt16(TempTwoCellAnchor.ToMarker.ColumnId.InnerText, Xlsx.culture) + 1);

                    MyXlsxShape = new XlsxWindows.XlsxObject();
                    MyXlsxShape.Element = TempTwoCellAnchor;
                    MyXlsxShape.ShapeType = XlsxWindows.XLSXSHAPETYPE.IMAGE;

                    MyCellBounds = new XlsxWindows.MyCellBounds();
                    MyXlsxShape.CellBounds = MyCellBounds;
                    MyXlsxShape.CellBounds.RowFirst = uRowFirst;
                    MyXlsxShape.CellBounds.ColFirst = uColFirst;
                    MyXlsxShape.CellBounds.RowLast = uRowLast;
                    MyXlsxShape.CellBounds.ColLast = uColLast;

                    MySheet.SortedShapes.Add(MyXlsxShape);

                    if ((bFirst == true) && (bFirstGetMin == false))
                    {
                        uDrawRowFirst = uRowFirst;
                        uDrawColFirst = uColFirst;
                        uDrawRowLast = uRowLast;
                        uDrawColLast = uColLast;

                        bFirst = false;
                    }
                    else
                    {
                        if (uRowFirst < uDrawRowFirst)
                        {
                            uDrawRowFirst = uRowFirst;
                        }

                        if (uColFirst < uDrawColFirst)
                        {
                            uDrawColFirst = uColFirst;
                        }

                        if (uRowLast > uDrawRowLast)
                        {
                            uDrawRowLast = uRowLast;
                        }

                        nCol = uColLast;
                        if (nCol > uDrawColLast)
                        {
                            uDrawColLast = nCol;
                        }
                    }

                    TempTwoCellAnchor = TempTwoCellAnchor.NextSibling<DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor>();

                }
                while (null != TempTwoCellAnchor);
            }

            //onecellanchor   
            DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor TempOneCellAnchor =
            (DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor)TempWorksheetDrawing.GetFirstChild<DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor>();

            if (null != TempOneCellAnchor)
            {
                do
                {
                    // A one-cell anchor stores only its start marker and a size in EMUs, so the
                    // end row and column are estimated from that size.
                    uRowFirst = (ushort)(Convert.ToUInt16(TempOneCellAnchor.FromMarker.RowId.InnerText, Xlsx.culture) + 1);
                    uColFirst = (ushort)(Convert.ToUInt16(TempOneCellAnchor.FromMarker.ColumnId.InnerText, Xlsx.culture) + 1);

                    // The height in EMUs is multiplied by the resolution and print scale, then
                    // divided by 914400 EMUs per inch, giving a rounded size in device units.
                    // Dividing that by the start row's height from GetRowHeightPoints, which uses
                    // the same units, counts rows as if every row matched the start row. Example:
                    // Cy 914400 at 96 dpi and scale 1 gives 96. A 15-point start row measures 20
                    // units, and 96 / 20 = 4.8, so a picture starting at row 3 ends at row 8 after
                    // rounding.
                    double dHeight = (long)TempOneCellAnchor.Extent.Cy * (long)Xlsx.Options.uYResolution;
                    double dPointHeight = (int)((MySheet.dPrintScale * (double)dHeight) / 914400.0 + 0.5);
                    uRowLast = (ushort)(int)((double)dPointHeight / GetRowHeightPoints(Xlsx, MySheet, uRowFirst) + uRowFirst + 0.5);

                    // The width follows the same steps, using Cx, the horizontal resolution and
                    // the start column's width from GetColumnWidthPoints.
                    double dWidth = (long)TempOneCellAnchor.Extent.Cx * (long)Xlsx.Options.uXResolution;
                    double dPointWidth = (int)((MySheet.dPrintScale * (double)dWidth) / 914400.0 + 0.5);
                    uColLast = (ushort)(int)((double)dPointWidth / GetColumnWidthPoints(Xlsx, MySheet, uColFirst) + uColFirst + 0.5);

                    MyXlsxShape = new XlsxWindows.XlsxObject();
                    MyXlsxShape.Element = TempOneCellAnchor;
                    MyXlsxShape.ShapeType = XlsxWindows.XLSXSHAPETYPE.IMAGE;

                    MyCellBounds = new XlsxWindows.MyCellBounds();
                    MyXlsxShape.CellBounds = MyCellBounds;
                    MyXlsxShape.CellBounds.RowFirst = uRowFirst;
                    MyXlsxShape.CellBounds.ColFirst = uColFirst;
                    MyXlsxShape.CellBounds.RowLast = uRowLast;
                    MyXlsxShape.CellBounds.ColLast = uColLast;

                    MySheet.SortedShapes.Add(MyXlsxShape);

                    if ((bFirst == true) && (bFirstGetMin == false))
                    {
                        uDrawRowFirst = uRowFirst;
                        uDrawColFirst = uColFirst;
                        uDrawRowLast = uRowLast;
                        uDrawColLast = uColLast;

                        bFirst = false;
                    }
                    else
                    {
                        if (uRowFirst < uDrawRowFirst)
                        {
                            uDrawRowFirst = uRowFirst;
                        }

                        if (uColFirst < uDrawColFirst)
                        {
                            uDrawColFirst = uColFirst;
                        }

                        if (uRowLast > uDrawRowLast)
                        {
                            uDrawRowLast = uRowLast;
                        }

                        nCol = uColLast;
                        if (nCol > uDrawColLast)
                        {
                            uDrawColLast = nCol;
                        }
                    }
                    TempOneCellAnchor = TempOneCellAnchor.NextSibling<DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor>();
                }
                while (null != TempOneCellAnchor);
            }
        }
        
        //获取Table的起始和终止行、列信息
        DocumentFormat.OpenXml.Spreadsheet.TableParts TableParts = MySheet.WrkSheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.TableParts>();
        // Tables widen the total bounds with no first-item case. If neither cells nor drawings set
        // the bounds, the minimums stay at zero while the maximums follow the table ranges.
        if (TableParts != null)
        {
            DocumentFormat.OpenXml.Spreadsheet.TablePart TempTablePart = TableParts.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.TablePart>();
            if (TempTablePart != null)
            {
                do
                {
                    // A TablePart holds only a relationship id. The Table element, with its range
                    // such as "A1:D20", lives in the linked TableDefinitionPart.
                    DocumentFormat.OpenXml.Spreadsheet.Table TempTableI = ((DocumentFormat.OpenXml.Packaging.TableDefinitionPart)MySheet.WrkSheet.WorksheetPart.GetPartById(TempTablePart.Id)).Table;
                    TempMyCellBounds = ParseRangeToBounds(TempTableI.Reference.Value);
                    MyXlsxShape = new XlsxWindows.XlsxObject();
                    MyXlsxShape.Element = TempTableI;
                    MyXlsxShape.ShapeType = XlsxWindows.XLSXSHAPETYPE.TABLE;
                    // The table's top-left corner becomes its row and column, and those are the
                    // values CompareCellObjects sorts on.
                    MyXlsxShape.uRow = TempMyCellBounds.RowFirst;
                    MyXlsxShape.uCol = TempMyCellBounds.ColFirst;
                    MyXlsxShape.CellBounds = TempMyCellBounds;
                    MySheet.SortedTables.Add(MyXlsxShape);
                    ushort uRowFirst = (ushort)TempMyCellBounds.RowFirst;
                    ushort uRowLast = (ushort)TempMyCellBounds.RowLast;
                    ushort uColFirst = TempMyCellBounds.ColFirst;
                    ushort uColLast = TempMyCellBounds.ColLast;
                    if (uRowFirst < uDrawRowFirst)
                    {
                        uDrawRowFirst = uRowFirst;
                    }

                    if (uColFirst < uDrawColFirst)
                    {
                        uDrawColFirst = uColFirst;
                    }

                    if (uRowLast > uDrawRowLast)
                    {
                        uDrawRowLast = uRowLast;
                    }

                    if (uColLast > uDrawColLast)
                    {
                        uDrawColLast = uColLast;
                    }

                    TempTablePart = (DocumentFormat.OpenXml.Spreadsheet.TablePart)TempTablePart.NextSibling();
                } while (TempTablePart != null);
            }
            MySheet.SortedTables.Sort(new Comparison<XlsxWindows.XlsxObject>(CompareCellObjects));
        }

        // The total bounds cover cells, drawings and tables together, while CellsBounds covers
        // cells only.
        MySheet.MySheetBounds.TotalSheetBounds.RowFirst = uDrawRowFirst;
        MySheet.MySheetBounds.TotalSheetBounds.RowLast = uDrawRowLast;

        MySheet.MySheetBounds.TotalSheetBounds.ColFirst = uDrawColFirst;
        MySheet.MySheetBounds.TotalSheetBounds.ColLast = uDrawColLast;
    }

    /// <summary>
    /// Builds a Cell element that has a reference but no CellValue, so IsCellBlank treats it as
    /// blank, and wraps it as a CELL object. The object is appended at the end of the list, so the
    /// list order is not kept. Example: row 5, column 3 gives the reference "C5".
    /// </summary>
    internal static void AppendEmptyCell(int nRow, int nCol, List<XlsxWindows.XlsxObject> SortedCells)
    {
        // 返回行 列地址   Exp: A1, AC15, AW235
        String CellReference = null;

        XlsxWindows.XlsxObject AdObj;
        DocumentFormat.OpenXml.Spreadsheet.Cell TempCell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
        BuildCellReference(nRow, nCol, ref CellReference);
        if (null != CellReference) TempCell.CellReference = (DocumentFormat.OpenXml.StringValue)CellReference;

        AdObj = new XlsxWindows.XlsxObject();
        AdObj.Element = TempCell;
        AdObj.ShapeType = XlsxWindows.XLSXSHAPETYPE.CELL;
        AdObj.uRow = (uint)nRow;
        AdObj.uCol = (ushort)nCol;
        SortedCells.Add(AdObj);
    }
    /// <summary>
    /// Returns 1 when an object sits at exactly this row and column, and 0 otherwise. The linear
    /// scan stops early at the first entry lying both below and to the right of the target.
    /// Example: when searching for row 3, column 2, an entry at row 4, column 5 ends the scan with
    /// 0, but an entry at row 4, column 1 does not.
    /// </summary>
    internal static int ContainsCell(int nRow, int nCol, List<XlsxWindows.XlsxObject> SortedCells)
    {
        for (int i = 0; i < SortedCells.Count; i++)
        {
            if (((int)SortedCells[i].uRow == nRow) && (SortedCells[i].uCol == nCol)) return 1;
            else if (SortedCells[i].uRow > (uint)nRow && SortedCells[i].uCol > (uint)nCol) return 0; 
        }

        return 0;
    }

    // 返回行 列地址   Exp: A1, AC15, AW235
    internal static void BuildCellReference
    (
        int nRow, int nCol,
        ref String CellReference
    )
    {
        // A fixed en-US culture keeps the letter and digit conversions independent of the
        // machine's regional settings.
        CultureInfo ci = new CultureInfo("en-US");

        String columnName = null; 

        // Rows are clamped to 0..65535 and columns to 0..16384, the last of which is column XFD.
        if (nRow < 0)
        {
            nRow = 0;
        }
        else
        {
            if (nRow > 65535)
            {
                nRow = 65535;
            }
        }

        if (nCol < 0)
        {
            nCol = 0;
        }
        else
        {
            if (nCol > 16384)
            {
                nCol = 16384;
            }
        }

        // Columns 1 to 26 map to 'A' through 'Z' by adding 64 to the number.
        if (nCol <= 26)
        {
            columnName = Convert.ToString(Convert.ToChar(nCol + 64, ci), ci);
        }
        // Si sobrepasamos Z, tenemos que poner combinar letras,
        // con lo que pasamos a la representacion de columnas AA, AB, AC, etc.

        if (nCol >= 27 && nCol <= 702)
        {
            // Two letters cover columns 27 to 702. The first letter is (n-1)/26 and the second is
            // what remains. Example: 28 gives 1 ('A') and 28-26 = 2 ('B'), so "AB"; 702 gives 26
            // and 26, so "ZZ".
            int nFirst = ((nCol - 1) / 26);
            string strFirst = Convert.ToString(Convert.ToChar(nFirst + 64, ci), ci);
            string strSecond = Convert.ToString(Convert.ToChar(nCol - nFirst * 26 + 64, ci), ci);
            columnName = strFirst + strSecond;
        }

        if (nCol >= 703)
        {
            // Three letters start at 703, which gives "AAA". Example: for 16384, the first letter
            // is (16384-27)/676 = 24 ('X'). The rest is 16384-16224 = 160, so the second is 159/26
            // = 6 ('F') and the third is 159%26 = 3 ('D'), giving "XFD".
            int nFirst = ((nCol - 27) / 676);
            string strFirst = Convert.ToString(Convert.ToChar(nFirst + 64, ci), ci);
            int nRest = (nCol - (nFirst * 676));
            string strSecond = Convert.ToString(Convert.ToChar((nRest - 1) / 26 + 64, ci), ci);
            string strThird = Convert.ToString(Convert.ToChar((nRest - 1) % 26 + 65, ci), ci);
            columnName = strFirst + strSecond + strThird;
        }

        // The row follows the letters as plain decimal, so row 15 at column 29 gives "AC15".
        String strRow = Convert.ToString(nRow, ci);
        CellReference = columnName + strRow;
    }

    /// <summary>
    /// Skips leading non-digit characters, such as column letters and '$', and parses the rest as
    /// the row, clamped to 65535 to fit the ushort result. Example: "$AC$15" skips to "15" and
    /// returns 15. The reference must contain a digit; an empty string, or one with only letters,
    /// indexes past its end and throws.
    /// </summary>
    internal static ushort GetRowFromReference(String CellReference)
    {
        UInt32 uRow;
        int nPos;
        CultureInfo ci = new CultureInfo("en-US");
        nPos = 0;

        char c = CellReference[0];

        if (int.TryParse(Convert.ToString(c, ci), out _) == false)
        {
            do
            {
                nPos = nPos + 1;
                c = CellReference[nPos];

            } while (false == int.TryParse(Convert.ToString(c, ci), out _));

        }
        uRow = Convert.ToUInt32(CellReference.Substring(nPos), ci);

        if (65535 < uRow)
        {
            uRow = 65535;
        }

        return Convert.ToUInt16(uRow, ci);
    }

    /// <summary>
    /// Removes every '$', takes the characters before the first digit as the column name, and reads
    /// them as base-26 digits from the right, with A or a worth 1 and Z or z worth 26. Example:
    /// "$AC$15" becomes "AC15" with name "AC", giving 3×1 + 1×26 = 29. A reference starting with a
    /// digit yields 0; one with no digit indexes past its end and throws.
    /// </summary>
    internal static ushort GetColumnFromReference(String CellReference)
    {
        sbyte c;
        int nLetter;
        int nPos;
        ushort uColumn = 0;
        String ColumnName;
        ushort uColumnIndexTemp = 0;

        if (CellReference.Contains("$"))
        {
            do
            {
                int nDollar = CellReference.IndexOf("$");
                CellReference = CellReference.Remove(nDollar, 1);
            } while (CellReference.Contains("$"));
        }

        nPos = 0;
        c = (sbyte)CellReference[0];
        if (false == Char.IsDigit((char)c))
        {
            do
            {
                nPos = nPos + 1;
                c = (sbyte)CellReference[nPos];

            } while (false == Char.IsDigit((char)c));

        }
        ColumnName = CellReference.Substring(0, nPos);

        uColumn = 0;

        nLetter = 0;
        if (ColumnName.Length > 0)
        {
            do
            {
                c = (sbyte)ColumnName[ColumnName.Length - nLetter - 1];
                if (((c >= 97) && (c <= 122)) ||
                    ((c >= 65) && (c <= 90)))
                {
                    if (c >= 97)
                    {
                        uColumnIndexTemp = (ushort)((ushort)c - 96);
                    }
                    else
                    {
                        uColumnIndexTemp = (ushort)((ushort)c - 64);
                    }
                }

                // Each letter's value is multiplied by 26 raised to its place from the right and
                // masked to 16 bits before it joins the running total.
                uColumn = (ushort)(((uint)(Math.Pow(26, nLetter) * uColumnIndexTemp) & 65535u) + uColumn);
                nLetter = nLetter + 1;
            } while (nLetter < ColumnName.Length);
        }

        return uColumn;
    }
    /// <summary>
    /// Splits a range at its first colon and decodes each corner into the returned bounds. Example:
    /// "B3:E10" gives rows 3 to 10 and columns 2 to 5. Without a colon, IndexOf returns -1 and
    /// Substring throws.
    /// </summary>
    internal static XlsxWindows.MyCellBounds ParseRangeToBounds(String ReferenceRange)
    {
        XlsxWindows.MyCellBounds TempMyCellBounds = new XlsxWindows.MyCellBounds();
        String Temp2;
        String StrTemp;
        int iTemp = ReferenceRange.IndexOf(":");
        StrTemp = ReferenceRange.Substring(0, iTemp);
        Temp2 = ReferenceRange.Substring(iTemp + 1);

        TempMyCellBounds.RowFirst = GetRowFromReference(StrTemp);
        TempMyCellBounds.ColFirst = GetColumnFromReference(StrTemp);

        TempMyCellBounds.RowLast = GetRowFromReference(Temp2);
        TempMyCellBounds.ColLast = GetColumnFromReference(Temp2);

        return TempMyCellBounds;
    }

    /// <summary>
    /// Orders objects by row and then by column, returning -1, 0 or 1 as List.Sort expects; equal
    /// positions compare as 0. Example: row 2, column 9 sorts before row 3, column 1.
    /// </summary>
    internal static int CompareCellObjects(XlsxWindows.XlsxObject Obj1, XlsxWindows.XlsxObject Obj2) 
    {
        UInt32 uiRow1, uiRow2, uiCol1, uiCol2;

        uiRow1 = Obj1.uRow;
        uiCol1 = Obj1.uCol;

        uiRow2 = Obj2.uRow;
        uiCol2 = Obj2.uCol;
    
        if(uiRow1 > uiRow2)
        {
            return 1;
        }
        if((uiRow1 == uiRow2) && (uiCol1 > uiCol2))
        {
            return 1;
        }
        if(uiRow1 < uiRow2)
        {
            return -1;
        }
        if((uiRow1 == uiRow2) && (uiCol1 < uiCol2)) 
        {
            return -1;
        }

        return 0;
    }

    // 获得每行的高度
    internal static double GetRowHeightPoints
    (
        XlsxWindows.XlsxReader Xlsx, 
        XlsxWindows.MyWorksheet MySheet, 
        uint uRowIndex
    )
    {

        // Finds the row by a linear search on RowIndex. The result is in device units (points ×
        // resolution ÷ 72 × print scale), not points. Example: 15 points at 96 dpi and scale 1
        // gives 20. A row missing from the sheet data uses dDefRowHeight.
        DocumentFormat.OpenXml.Spreadsheet.Row TempRow = MySheet.WrkSheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>().GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Row>();

        while (TempRow != null)
        {
            if (uRowIndex == (uint)TempRow.RowIndex)
            {
                double dRowHeight;

                // A hidden row counts as height 0 unless bShowHidden is exactly 1. Otherwise a
                // custom Height attribute takes precedence over the sheet default.
                if ((null != TempRow.Hidden) && ((bool)TempRow.Hidden) && (Xlsx.bShowHidden != 1))
                {
                    dRowHeight = 0.0;
                }
                else if (null != TempRow.Height)   //custom
                {
                    dRowHeight = TempRow.Height;
                }
                else                                            //default
                {
                    dRowHeight = MySheet.dDefRowHeight;
                }

                return (Xlsx.Options.uYResolution * dRowHeight) * MySheet.dPrintScale / 72.0;
            }
            TempRow = (DocumentFormat.OpenXml.Spreadsheet.Row)TempRow.NextSibling();
        }

        return (Xlsx.Options.uYResolution * MySheet.dDefRowHeight)* MySheet.dPrintScale / 72.0;
    }

    internal static unsafe void FillFontLogFont(XlsxWindows.XlsxReader Xlsx, DocumentFormat.OpenXml.Spreadsheet.Font TempFont, double dScale, tagLOGFONTW* pLogFont)
    {
        // 92 is the byte size of LOGFONTW: five 4-byte fields, eight 1-byte fields and a
        // 32-character UTF-16 face name.
        L_MemorySet(pLogFont, 0, 92);

        //logfont.size 字体大小
        pLogFont->lfHeight = -(int)(((double)TempFont.FontSize.Val * Xlsx.Options.uYResolution * dScale / 72.0) + 0.5);
        // The height set just above is negative, so GDI matches the character height rather than
        // the cell height. Example: 11 points at 96 dpi and scale 1 gives 14.67, rounded to 15 and
        // stored as -15. A width of 0 lets GDI choose a width to suit that height.
        pLogFont->lfWidth = 0;

        //logfont.weight 字体粗细
        if(TempFont.Bold != null)
        {
            // The mere presence of a Bold element selects weight 700, and its absence selects 400;
            // the element's own value is not read.
            pLogFont->lfWeight = 700;
        }
        else
        {
            pLogFont->lfWeight = 400;
        }

        //logfont.CharSet 字符集
        if(TempFont.FontCharSet != null)
        {
            pLogFont->lfCharSet = (sbyte)(int)TempFont.FontCharSet.Val;
        }
        else
        {
            // Without a charset element, 1 is used, the Win32 DEFAULT_CHARSET value.
            pLogFont->lfCharSet = System.Convert.ToSByte(1);
        }

        //logfont.Italic 
        if(TempFont.Italic != null)
        {
            // Italic, underline and strike-out likewise depend only on whether their elements
            // exist.
            pLogFont->lfItalic = System.Convert.ToSByte(1);
        }
        else
        {
            pLogFont->lfItalic = System.Convert.ToSByte(0);
        }

        //logfont.Underline
        if(TempFont.Underline != null)
        {
            pLogFont->lfUnderline = System.Convert.ToSByte(1);
        }
        else
        {
            pLogFont->lfUnderline = System.Convert.ToSByte(0);
        }

        //logfont.StrikeOut
        if(TempFont.Strike != null)
        {
            pLogFont->lfStrikeOut = System.Convert.ToSByte(1);
        }
        else
        {
            pLogFont->lfStrikeOut = System.Convert.ToSByte(0);
        }

        //logfont.FamilyValue
        if(TempFont.FontFamilyNumbering != null)
        {
            // The family number goes into the high four bits of lfPitchAndFamily, where Win32
            // keeps the font family, and the low pitch bits stay 0. Example: family 2 becomes
            // 0x20.
            pLogFont->lfPitchAndFamily = (sbyte)((int)TempFont.FontFamilyNumbering.Val << 4);
        }
        else
        {
            pLogFont->lfPitchAndFamily = System.Convert.ToSByte(0);
        }

        //logfont.FontName
        CopyFontFaceName(pLogFont->lfFaceName, 32, TempFont.FontName.Val.Value);
    }

    /// <summary>
    /// Appends one MyMergedCell per mergeCell element, in document order, each holding its range as
    /// decoded by ParseRangeToBounds. The list is not cleared first, so a second call adds the same
    /// ranges again.
    /// </summary>
    internal static void LoadMergedCells(XlsxWindows.XlsxReader Xlsx, XlsxWindows.MyWorksheet MySheet)
    {
        DocumentFormat.OpenXml.Spreadsheet.MergeCells MergeCells = MySheet.WrkSheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.MergeCells>();
        if (null != MergeCells)
        {
            DocumentFormat.OpenXml.Spreadsheet.MergeCell TempMergeCell = (DocumentFormat.OpenXml.Spreadsheet.MergeCell)MergeCells.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.MergeCell>();
            if (TempMergeCell != null)
            {
                do
                {
                    XlsxWindows.MyMergedCell TempMyMergedCell = new XlsxWindows.MyMergedCell();
                    TempMyMergedCell.MergeCellsRef = ParseRangeToBounds((string)TempMergeCell.Reference);

                    MySheet.MyMergedCells.Add(TempMyMergedCell);

                    TempMergeCell = (DocumentFormat.OpenXml.Spreadsheet.MergeCell)TempMergeCell.NextSibling();
                } while (TempMergeCell != null);
            }
        }
    }

    /// <summary>
    /// Returns 0 when the cell has a CellValue element with text, and 1 otherwise.
    /// ComputeSheetBounds widens its bounds only when this returns 0, and placeholders from
    /// AppendEmptyCell have no CellValue, so they count as blank.
    /// </summary>
    internal static byte IsCellBlank(DocumentFormat.OpenXml.Spreadsheet.Cell TempCell)
    {
        if ((null != TempCell.CellValue) && (null != TempCell.CellValue.InnerText))
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }
}
