/*
 * Lays out table rows for a Word document renderer built on the Open XML SDK, and styles them.
 * LayoutTableRows measures a table through MeasureTable and gives an x and y position to each cell
 * in the requested row range. It also places floating tables and moves rows below an earlier
 * floating table, then merges each cell's borders through MergeCellBorders.
 * ApplyCellConditionalFormat copies the table's inside borders into one cell and applies the table
 * style's conditional formats through ReadTableStyleProperties. The smaller helpers find a style
 * by id, count TableRow siblings, map color names to 32-bit values and draw tab leader characters.
 * Much of the state is shared through DocxInfo (flags, current run and paragraph properties,
 * controls.yPos and tableOverLapped), so LayoutTableRows saves and puts back yPos and isRender,
 * and records a floating table's extent for the next table to read.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;

    partial class Module1
    {
        /// <summary>
        /// Copies the table's inside borders into one cell's borders based on where the row and
        /// cell sit, then applies each tblStylePr conditional format whose row or cell flag is set.
        /// Each format goes through ReadTableStyleProperties with level 0 and the document's
        /// default paragraph and run properties. Always returns 1.
        /// </summary>
        internal static int ApplyCellConditionalFormat(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, int row, int cell)
        {
            DocxRowHeight docxRowHeight = default(DocxRowHeight);

            // Inside horizontal borders go on the bottom of the first row, the top of the last
            // row, and both sides of middle rows. Each edge shared by two rows therefore gets the
            // border from the cell on either side of it.
            DocxTableBorderValues tableInsideHorBorder = docxTblPr.tableBorder.insideHor;
            if (tableInsideHorBorder.haveBorder == true)
            {
                docxRowHeight = docxTableHeight.rows[row];

                RowFlags rowFlags = docxRowHeight.rowFlags;
                // A row flagged as both first and last, as in a one-row table, takes this branch
                // and gets only a bottom border.
                if (rowFlags.firstRow == true)
                {
                    tableInsideHorBorder.CopyTo(docxRowHeight.cells[cell].borders.bottom);
                }
                else if (rowFlags.lastRow == true)
                {
                    tableInsideHorBorder.CopyTo(docxRowHeight.cells[cell].borders.top);
                }
                else
                {
                    // Middle rows take the inside border on both top and bottom.
                    tableInsideHorBorder.CopyTo(docxRowHeight.cells[cell].borders.top);
                    docxTblPr.tableBorder.insideHor.CopyTo(docxTableHeight.rows[row].cells[cell].borders.bottom);
                }
            }

            int cellsCount;

            DocxTableBorderValues tableInsideVerBorder = docxTblPr.tableBorder.insideVer;
            if (tableInsideVerBorder.haveBorder == true)
            {
                docxRowHeight = docxTableHeight.rows[row];
                // The count comes from this row, not from the table grid. With 3 cells, cell 0
                // gets a right border, cell 1 gets left and right, and cell 2 gets a left border.
                cellsCount = docxRowHeight.cellsCount;

                // For inside vertical borders, the last cell gets a left border, the first cell a
                // right border, and middle cells both. A single-cell row matches no branch and
                // gets none. The table's outer left and right borders stay for the merge (MergeCellBorders).
                if (cell == cellsCount - 1 && cellsCount > 1)
                {
                    tableInsideVerBorder.CopyTo(docxRowHeight.cells[cell].borders.left);
                }
                else if (cell == 0 && cell != (cellsCount - 1))
                {
                    tableInsideVerBorder.CopyTo(docxRowHeight.cells[0].borders.right);
                }
                else if (cellsCount > 1)
                {
                    tableInsideVerBorder.CopyTo(docxRowHeight.cells[cell].borders.left);
                    docxTblPr.tableBorder.insideVer.CopyTo(docxTableHeight.rows[row].cells[cell].borders.right);
                }
            }

            // With no conditional style list, only the inside borders above are applied and the
            // method still returns 1.
            DocxTableStylePropertitesList tblStylePr = docxTblPr.tblStylePr;
            if (tblStylePr != null)
            {
                // The conditional formats are applied in a fixed order: vertical bands, horizontal
                // bands, first/last column, first/last row, corner cells. Reordering changes which
                // properties ReadTableStyleProperties applies last. Banding also needs the tableLook band switch on and
                // the matching cnfStyle flag.
                if (docxTableHeight.rows[row].cells[cell].cellFlags.band1Ver == true)
                {
                    OpenXmlElement element = tblStylePr.band1Vert;
                    if (element != null && docxTblPr.tableLook.noVBand == false && docxTblPr.cell.cnfStyle.band1Vert == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].cells[cell].cellFlags.band2Ver == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.band2Vert;
                    if (element != null && docxTblPr.tableLook.noVBand == false && docxTblPr.cell.cnfStyle.band2Vert == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }

                if (docxTableHeight.rows[row].rowFlags.band1Hor == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.band1Horz;
                    if (element != null && docxTblPr.tableLook.noHBand == false && docxTblPr.row.cnfStyle.band1Horz == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].rowFlags.band2Hor == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.band2Horz;
                    if (element != null && docxTblPr.tableLook.noHBand == false && docxTblPr.row.cnfStyle.band2Horz == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }

                // First and last column and row formats need only their tableLook switch; no
                // cnfStyle flag is checked.
                if (docxTableHeight.rows[row].cells[cell].cellFlags.firstCol == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.firstCol;
                    if (element != null && docxTblPr.tableLook.firstColumn == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].cells[cell].cellFlags.lastCol == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.lastCol;
                    if (element != null && docxTblPr.tableLook.lastColumn == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }

                if (docxTableHeight.rows[row].rowFlags.firstRow == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.firstRow;
                    if (element != null && docxTblPr.tableLook.firstRow == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].rowFlags.lastRow == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.lastRow;
                    if (element != null && docxTblPr.tableLook.lastRow == true)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }

                // The four corner formats need only the cell flag and a style element. The
                // tableLook switches do not gate them, so a corner cell can get its corner format
                // after the row and column formats.
                if (docxTableHeight.rows[row].cells[cell].cellFlags.neCell == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.neCell;
                    if (element != null)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].cells[cell].cellFlags.nwCell == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.nwCell;
                    if (element != null)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].cells[cell].cellFlags.seCell == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.seCell;
                    if (element != null)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
                if (docxTableHeight.rows[row].cells[cell].cellFlags.swCell == true)
                {
                    OpenXmlElement element = docxTblPr.tblStylePr.swCell;
                    if (element != null)
                    {
                        ReadTableStyleProperties(docxInfo, element, 0, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault, docxTblPr);
                    }
                }
            }

            // The result is a fixed 1; callers learn nothing about which formats were applied.
            return 1;
        }

        /// <summary>
        /// Walks the style linked list from docxStyles.first through next and returns the first
        /// style whose styleId matches exactly. The comparison is ordinal and case-sensitive. With
        /// duplicate ids the earliest wins; an empty list or no match returns null.
        /// </summary>
        internal static DocxStyle LookupStyle(DocxInfo docxInfo, string styleId)
        {
            for (DocxStyle docxStyle = docxInfo.docxStyles.first; docxStyle != null; docxStyle = docxStyle.next)
            {
                if (docxStyle.styleId.Equals(styleId))
                {
                    return docxStyle;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts TableRow elements among element and the siblings after it, visiting at most
        /// childLast minus childFirst elements. For childFirst 2 and childLast 5, three elements
        /// are visited. Any non-row siblings still use up a visit without being counted.
        /// </summary>
        internal static int CountRows(OpenXmlElement element, int childFirst, int childLast)
        {
            int count = 0;

            int childOffset = childFirst;
            // If the range is empty or reversed, or element is null, the result is 0.
            if (childFirst < childLast)
            {
                while (element != null)
                {
                    if (element as TableRow != null) count = count + 1;

                    element = element.NextSibling();

                    childOffset = childOffset + 1;
                    // The offset moves once per visited element, so the walk stops after the visit
                    // that brings childOffset to childLast.
                    if (childOffset >= childLast) break;
                }
            }

            return count;
        }

        /// <summary>
        /// Merges table and cell borders for one cell and writes the result back into cellBorder
        /// through CopyTableBorder. The order sets precedence for each side: inside borders are the base, outer
        /// table edges apply to edge rows and columns, and the cell's own borders come last.
        /// </summary>
        internal static void MergeCellBorders(DocxCellHeight cell, DocxTableBorder tableBorder, DocxTableBorder cellBorder)
        {
            // The merge starts from a fresh border set. When tableBorder.haveBorders is false,
            // only the cell's own sides with haveBorder set carry over into the result.
            DocxTableBorder cellBorderTable = new DocxTableBorder();
            if (tableBorder.haveBorders == true)
            {
                // Inside borders form the base on all four sides; the outer table edges below
                // replace them only for cells on the edge of the table.
                CopyTableBorderValues(cellBorderTable.top, tableBorder.insideHor);
                CopyTableBorderValues(cellBorderTable.left, tableBorder.insideVer);
                CopyTableBorderValues(cellBorderTable.right, tableBorder.insideVer);
                CopyTableBorderValues(cellBorderTable.bottom, tableBorder.insideHor);

                // A cell in a one-cell table is first row, last row, first column and last column
                // at once, so it takes all four outer table sides.
                if (cell.rowFlags.firstRow == true)
                {
                    CopyTableBorderValues(cellBorderTable.top, tableBorder.top);
                }
                if (cell.rowFlags.lastRow == true)
                {
                    CopyTableBorderValues(cellBorderTable.bottom, tableBorder.bottom);
                }
                if (cell.cellFlags.firstCol == true)
                {
                    CopyTableBorderValues(cellBorderTable.left, tableBorder.left);
                }
                if (cell.cellFlags.lastCol == true)
                {
                    CopyTableBorderValues(cellBorderTable.right, tableBorder.right);
                }
            }

            // The cell's own sides are read before CopyTableBorder overwrites cellBorder, so the merge always
            // starts from the original cell values.
            DocxTableBorderValues cellBorderValue = cellBorder.top;
            // Only sides with haveBorder set replace the table-derived value. For a first-row,
            // first-column cell with its own top only, top comes from the cell, left from the
            // table's left, right from insideVer and bottom from insideHor.
            if (cellBorderValue.haveBorder == true)
            {
                CopyTableBorderValues(cellBorderTable.top, cellBorderValue);
            }
            cellBorderValue = cellBorder.left;
            if (cellBorderValue.haveBorder == true)
            {
                CopyTableBorderValues(cellBorderTable.left, cellBorderValue);
            }
            cellBorderValue = cellBorder.right;
            if (cellBorderValue.haveBorder == true)
            {
                CopyTableBorderValues(cellBorderTable.right, cellBorderValue);
            }
            cellBorderValue = cellBorder.bottom;
            if (cellBorderValue.haveBorder == true)
            {
                CopyTableBorderValues(cellBorderTable.bottom, cellBorderValue);
            }

            // The merged set replaces the contents of cellBorder, so a later call on the same cell
            // starts from these merged values.
            CopyTableBorder(cellBorder, cellBorderTable);
        }

        /// <summary>
        /// Measures the table, then places rows rowFirst to rowlast starting at prevPosY and
        /// returns their total height. Repeated header rows and any downward move below an
        /// overlapped floating table are included in that height. Cell x starts at tableIndent, or
        /// at tblpX for a floating table, and moves right by each cell's width; y moves down by
        /// each row's height. The height is also stored in docxTableHeight.tableHeight.
        /// </summary>
        internal static double LayoutTableRows(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, OpenXmlElement element, double prevPosY, bool isParent, int childFirst, int childLast, int rowFirst, int rowlast)
        {
            DocxRowHeight docxRowHeight = default(DocxRowHeight);

            double height = 0.0;
            double leftPos;

            int c1;
            int r1;
            int c2;
            int c2LastCol;
            int c3;
            int c4;
            int r5;
            DocxCellHeight[] cellsArray_4;
            DocxCellHeight docxCellHeight;
            DocxFlags flags;
            int cellsCount_3;
            int r4;
            DocxRowHeight row_3;
            DocxRowHeight row_4;
            int r2;
            int r3;
            double d2;
            double[] gridColumns;
            int c5;
            int r6;
            int r7;

            // The caller's controls.yPos is saved here and written back just before returning, so
            // the caller sees it unchanged.
            double table1YPos = docxInfo.controls.yPos;
            // This flag stays set for the whole layout and is cleared just before returning.
            docxTableHeight.getTableHeight = true;

            DocxFlags docxFlags = docxInfo.flags;
            // The caller's isRender is kept and written back after the MeasureTable passes. It is zero while
            // they measure.
            int isRender = docxFlags.isRender;
            docxFlags.isRender = 0;

            // When the table's parent has no TableGrid descendant, column widths come from the
            // content. A separate measurement with fresh default properties fills
            // cellMaxContentWidth for each cell. Each grid column is then widened to the largest
            // content width in that column across all rows.
            if (element != null && new List<TableGrid>(element.Parent.Descendants<TableGrid>()).Count == 0)
            {
                DocxTblPr docxTblPr1 = new DocxTblPr();
                DocxTableHeight docxTableHeight1 = new DocxTableHeight();

                InitTableProperties(docxTblPr1);

                docxTableHeight1.getTableHeight = true;

                //Підрахунок максмальної ширини колонок
                MeasureTable(docxInfo, docxTableHeight1, docxTblPr1, element, isParent, childFirst, childLast, rowFirst, rowlast);

                int rowsCount_2 = docxTableHeight1.rowsCount;
                for (r1 = 0; r1 < rowsCount_2; r1++)
                {
                    DocxRowHeight row_2 = docxTableHeight1.rows[r1];
                    int cellsCount = row_2.cellsCount;
                    if (0 < cellsCount)
                    {
                        // The grid columns are widened in place in the array read from
                        // docxTblPr.gridColumn, and the measurement below uses them. If column 1
                        // starts at 0 and rows hold content widths 120 and 90 there, it ends at
                        // 120.
                        gridColumns = docxTblPr.gridColumn;
                        for (c1 = 0; c1 < cellsCount; c1++)
                        {
                            double cellMaxWidth = docxTableHeight1.rows[r1].cells[c1].cellMaxContentWidth;
                            if (gridColumns[c1] < cellMaxWidth)
                            {
                                gridColumns[c1] = cellMaxWidth;
                            }
                        }
                    }
                }

                // повернення параметрів шрифтів, після рендерингу Table2
                CopyRunProperties(docxInfo.docxRunPr, docxInfo.docxRunPrDefault);
                CopyParagraphProperties(docxInfo.docxPrgPr, docxInfo.docxPrgPrDefault);
            }

            // This is the measurement that counts, using the caller's table properties and height
            // record and any grid widths widened above.
            MeasureTable(docxInfo, docxTableHeight, docxTblPr, element, isParent, childFirst, childLast, rowFirst, rowlast);

            // The saved isRender is written back through docxInfo.flags once measuring is done.
            docxInfo.flags.isRender = isRender;

            // A rowlast of -1, or one equal to the row count, means the last row; with 5 rows
            // either becomes 4.
            if (rowlast == -1 || rowlast == docxTableHeight.rowsCount)
            {
                rowlast = docxTableHeight.rowsCount - 1;
            }

            if (docxTableHeight.hasTableHeader == 1)
            {
                // When loading a range that starts after row 0, header rows 0 to
                // tableHeaderLastIndex are placed first at prevPosY. Their heights are added to
                // height and prevPosY so the body rows follow below them.
                if (docxInfo.flags.isLoad == 1 && 0 < rowFirst)
                {
                    for (r2 = 0; r2 <= docxTableHeight.tableHeaderLastIndex; r2++)
                    {
                        // x restarts for each header row, at tableIndent or tblpX for a floating
                        // table.
                        leftPos = docxTblPr.tableIndent;
                        if (docxTblPr.floatTable == 1)
                        {
                            leftPos = docxTblPr.tblpX;
                        }

                        row_3 = docxTableHeight.rows[r2];
                        // yCellPos holds the row's height; once all the row's cells are placed it
                        // is added to both height and prevPosY.
                        double yCellPos = row_3.rowHeight;
                        int cellsCount_2 = row_3.cellsCount;
                        if (0 < cellsCount_2)
                        {
                            for (c2 = 0; c2 < cellsCount_2; c2++)
                            {
                                // In an inner table each cell's x is moved right by its own left
                                // margin. The running x still moves only by cellWidth, so the
                                // margins do not add up across cells.
                                if (docxTableHeight.innerTable == 1)
                                {
                                    DocxCellHeight docxCellHeight2 = row_3.cells[c2];
                                    docxCellHeight2.xCellPos = docxCellHeight2.cellMargin.left + leftPos;
                                }
                                else
                                {
                                    row_3.cells[c2].xCellPos = leftPos;
                                }
                                docxTableHeight.rows[r2].cells[c2].yCellPos = prevPosY;

                                row_3 = docxTableHeight.rows[r2];
                                leftPos = row_3.cells[c2].cellWidth + leftPos;
                            }
                        }
                        height = yCellPos + height;
                        prevPosY = yCellPos + prevPosY;
                    }
                }
            }

            // A floating table's rows start at tblpY, whatever prevPosY was on entry or after the
            // header rows.
            if (docxTblPr.floatTable == 1)
            {
                prevPosY = docxTblPr.tblpY;
            }

            OverLappedTable tableOverLapped;
            tableOverLapped = docxInfo.tableOverLapped;
            // An overlap record from an earlier floating table is dropped once this table starts
            // below its bottom. With yPos 100 and height 50, a start at 151 clears it and a start
            // at 150 keeps it.
            if (tableOverLapped.bOverLapped == 1 && prevPosY > tableOverLapped.height + tableOverLapped.yPos)
            {
                tableOverLapped.bOverLapped = 0;
            }

            r3 = rowFirst;
            if (rowFirst < rowlast + 1)
            {
                do
                {
                    // x restarts for each row, so every row begins at the same left edge even when
                    // cell counts differ.
                    leftPos = docxTblPr.tableIndent;
                    if (docxTblPr.floatTable == 1)
                    {
                        leftPos = docxTblPr.tblpX;
                    }

                    docxRowHeight = docxTableHeight.rows[r3];
                    // As in the header loop, yCellPos_2 is the row's height; it moves prevPosY to
                    // this row's bottom after the cells are placed.
                    double yCellPos_2 = docxRowHeight.rowHeight;
                    int cellsCount_4 = docxRowHeight.cellsCount;
                    if (0 < cellsCount_4)
                    {
                        for (c3 = 0; c3 < cellsCount_4; c3++)
                        {
                            if (docxTableHeight.innerTable == 1)
                            {
                                DocxCellHeight docxCellHeight3 = docxRowHeight.cells[c3];
                                docxCellHeight3.xCellPos = docxCellHeight3.cellMargin.left + leftPos;
                            }
                            else
                            {
                                docxRowHeight.cells[c3].xCellPos = leftPos;
                            }
                            docxTableHeight.rows[r3].cells[c3].yCellPos = prevPosY;

                            docxRowHeight = docxTableHeight.rows[r3];
                            leftPos = docxRowHeight.cells[c3].cellWidth + leftPos;
                        }
                    }
                    height = yCellPos_2 + height;
                    prevPosY = yCellPos_2 + prevPosY;
                    tableOverLapped = docxInfo.tableOverLapped;
                    // Once the running bottom reaches the top of the floating table, this row is
                    // moved to sit just below it. x restarts at tableIndent (not tblpX), the
                    // rows after it follow on below it, the jump is added to the total, and
                    // bOverLapped is cleared so the jump happens only once per table.
                    if (tableOverLapped.bOverLapped == 1 && prevPosY >= tableOverLapped.yPos)
                    {
                        leftPos = docxTblPr.tableIndent;
                        c4 = 0;
                        docxRowHeight = docxTableHeight.rows[r3];
                        if (0 < docxRowHeight.cellsCount)
                        {
                            cellsArray_4 = docxRowHeight.cells;
                            do
                            {
                                cellsArray_4[c4].xCellPos = leftPos;
                                tableOverLapped = docxInfo.tableOverLapped;
                                // Each cell of the moved row gets the y just below the floating
                                // table, tableOverLapped.yPos plus its height.
                                docxTableHeight.rows[r3].cells[c4].yCellPos = tableOverLapped.height + tableOverLapped.yPos;

                                docxRowHeight = docxTableHeight.rows[r3];
                                cellsArray_4 = docxRowHeight.cells;
                                leftPos = cellsArray_4[c4].cellWidth + leftPos;
                                c4++;
                            }
                            while (c4 < docxRowHeight.cellsCount);
                        }
                        tableOverLapped = docxInfo.tableOverLapped;
                        // Example: with yPos 200, height 80, a row 30 high and prevPosY 210 after
                        // the row, the row moves to 280. prevPosY becomes 310 and height grows by
                        // 280 + 30 - 210 = 100.
                        height = tableOverLapped.height + tableOverLapped.yPos + yCellPos_2 - prevPosY + height;
                        prevPosY = tableOverLapped.height + tableOverLapped.yPos + yCellPos_2;
                        tableOverLapped.bOverLapped = 0;
                    }

                    r3++;
                }
                while (r3 < rowlast + 1);
            }

            // A centered floating table is moved so its middle sits at half of pageLogicalHeight;
            // with a page height of 1000 and a table height of 300 the top is 350. The comparison
            // is exact, so other spellings or values keep the positions worked out above.
            if (docxTblPr.floatTable == 1 && docxTblPr.tblYAlighmnet == "center")
            {
                prevPosY = docxInfo.controls.pageLogicalHeight * 0.5 - height * 0.5;
                docxTblPr.tblpY = prevPosY;

                // Rows are stacked again from the new top using only their heights; x positions
                // stay as laid out above. The new top is also stored in tblpY.
                r4 = rowFirst;
                if (rowFirst < rowlast + 1)
                {
                    do
                    {
                        row_4 = docxTableHeight.rows[r4];
                        double yCellPos_3 = row_4.rowHeight;
                        int cellsCount_5 = row_4.cellsCount;
                        if (0 < cellsCount_5)
                        {
                            int value = 0;
                            if (0 < cellsCount_5)
                            {
                                do
                                {
                                    docxTableHeight.rows[r4].cells[value].yCellPos = prevPosY;

                                    value++;
                                }
                                while (value < docxTableHeight.rows[r4].cellsCount);
                            }
                        }
                        prevPosY = yCellPos_3 + prevPosY;

                        r4++;
                    }
                    while (r4 < rowlast + 1);
                }
            }
            else if (docxTblPr.floatTable == 1 && docxTblPr.tblYAlighmnet == "top")
            {
                // With the page anchor the top is 0 minus controls.yStartPos; any other anchor
                // uses 0. The rows are then stacked from there by their heights.
                if (docxTblPr.verticalAnchor == "page")
                {
                    prevPosY = (0.0 - docxInfo.controls.yStartPos);
                }
                else
                {
                    prevPosY = 0.0;
                }
                docxTblPr.tblpY = prevPosY;

                r6 = rowFirst;
                if (rowFirst < rowlast + 1)
                {
                    do
                    {
                        DocxRowHeight row_6 = docxTableHeight.rows[r6];
                        double yCellPos_6 = row_6.rowHeight;
                        int num_7 = 0;
                        int cellsCount_7 = row_6.cellsCount;
                        if (0 < cellsCount_7)
                        {
                            do
                            {
                                docxTableHeight.rows[r6].cells[num_7].yCellPos = prevPosY;

                                num_7++;
                            }
                            while (num_7 < cellsCount_7);
                        }
                        prevPosY = yCellPos_6 + prevPosY;

                        r6++;
                    }
                    while (r6 < rowlast + 1);
                }
            }
            else if (docxTblPr.floatTable == 1 && docxTblPr.tblYAlighmnet == "bottom")
            {
                // The bottom edge lines up with the page height for the page anchor, otherwise
                // with footerStartingPos. With pageHeight 1100, height 200 and yStartPos 100, the
                // top is 800.
                if (docxTblPr.verticalAnchor == "page")
                {
                    prevPosY = (docxInfo.curSectPr.pageHeight - height - docxInfo.controls.yStartPos);
                }
                else
                {
                    prevPosY = (docxInfo.curSectPr.footerStartingPos - height - docxInfo.controls.yStartPos);
                }
                docxTblPr.tblpY = prevPosY;

                r5 = rowFirst;
                if (rowFirst < rowlast + 1)
                {
                    do
                    {
                        DocxRowHeight row_5 = docxTableHeight.rows[r5];
                        double yCellPos_5 = row_5.rowHeight;
                        int num_6 = 0;
                        int cellsCount_6 = row_5.cellsCount;
                        if (0 < cellsCount_6)
                        {
                            do
                            {
                                docxTableHeight.rows[r5].cells[num_6].yCellPos = prevPosY;

                                num_6++;
                            }
                            while (num_6 < cellsCount_6);
                        }
                        prevPosY = yCellPos_5 + prevPosY;

                        r5++;
                    }
                    while (r5 < rowlast + 1);
                }
            }

            if (docxTblPr.floatTable == 1 && docxTblPr.tblXAlighmnet == "center")
            {
                r7 = rowFirst;
                if (rowFirst < rowlast + 1)
                {
                    do
                    {
                        // tblpX is reset for each row to half the page width minus half the table
                        // width. It is then used as the running x, moving right by each cell's
                        // width.
                        docxTblPr.tblpX = docxInfo.curSectPr.pageWidth * 0.5 - docxTblPr.tableWidth * 0.5;
                        int num_8 = 0;
                        int cellsCount_8 = docxTableHeight.rows[r7].cellsCount;
                        if (0 < cellsCount_8)
                        {
                            do
                            {
                                docxTableHeight.rows[r7].cells[num_8].xCellPos = docxTblPr.tblpX;
                                // Because tblpX is the running x, after the loop it holds the
                                // right edge of the last row's last cell, not the table's left
                                // edge.
                                docxTblPr.tblpX = docxTableHeight.rows[r7].cells[num_8].cellWidth + docxTblPr.tblpX;

                                num_8++;
                            }
                            while (num_8 < cellsCount_8);
                        }
                        r7++;
                    }
                    while (r7 < rowlast + 1);
                }
            }

            if (docxTblPr.floatTable != 0)
            {
                OverLappedTable docxTableOverLapped = docxInfo.tableOverLapped;
                // Any floating table records its indent, top, height and bOverLapped = 1 in
                // tableOverLapped. Later calls read this at the start-position check and during
                // the per-row move.
                docxTableOverLapped.bOverLapped = 1;
                docxTableOverLapped.xPos = docxTblPr.tableIndent;
                docxTableOverLapped.yPos = docxTblPr.tblpY;
                docxTableOverLapped.height = height;
            }

            docxTableHeight.tableWidth = docxTblPr.tableWidth;
            // With no table width set, the width is the sum of the cell widths in row rowFirst;
            // cells of 100, 150 and 50 give 300. It is written to both records, so a later call
            // with the same properties skips the sum.
            if (docxTblPr.tableWidth == 0.0)
            {
                d2 = 0.0;
                c5 = 0;

                var row_7 = docxTableHeight.rows[rowFirst];
                var num_9 = row_7.cellsCount;
                if (0 < num_9)
                {
                    var array_8 = row_7.cells;
                    do
                    {
                        d2 = array_8[c5].cellWidth + d2;

                        ++c5;
                    }
                    while (c5 < num_9);
                }
                docxTableHeight.tableWidth = d2;
                docxTblPr.tableWidth = d2;
            }
            flags = docxInfo.flags;
            // After loading or collecting objects, run and paragraph properties go back to the
            // defaults. ResetTableProperties is called only outside loading.
            if (flags.isLoad != 0 || flags.getDocxObjects != 0)
            {
                CopyRunProperties(docxInfo.docxRunPr, docxInfo.docxRunPrDefault);
                CopyParagraphProperties(docxInfo.docxPrgPr, docxInfo.docxPrgPrDefault);
                if (docxInfo.flags.isLoad == 0)
                {
                    ResetTableProperties(docxTblPr);
                }
            }
            // The repeated header rows above a continued table are merged too.
            c2LastCol = docxTableHeight.hasTableHeader == 1 && docxInfo.flags.isLoad == 1 ? 0 : rowFirst;
            if (rowFirst < rowlast + 1)
            {
                do
                {
                    // Each cell's own borders are merged in place with the table borders, using
                    // that cell's row and column flags.
                    docxRowHeight = docxTableHeight.rows[c2LastCol];
                    if (0 < docxRowHeight.cellsCount)
                    {
                        cellsCount_3 = 0;
                        do
                        {
                            docxCellHeight = docxRowHeight.cells[cellsCount_3];
                            MergeCellBorders(docxCellHeight, docxTblPr.tableBorder, docxCellHeight.borders); // заповнення певного об'єкта комірки docxCellHeight

                            cellsCount_3 = cellsCount_3 + 1;
                            docxRowHeight = docxTableHeight.rows[c2LastCol];
                        }
                        while (docxRowHeight.cellsCount > cellsCount_3);
                    }
                    c2LastCol = c2LastCol + 1;
                }
                while (c2LastCol < rowlast + 1);
            }

            docxInfo.controls.yPos = table1YPos;

            docxInfo.docxPrgPr.prgStylesCount = 0;
            // The stored height matches the returned value, including header rows and any move
            // below an overlapped table.
            docxTableHeight.tableHeight = height;
            docxTableHeight.getTableHeight = false;

            return height;
        }

        /// <summary>
        /// Maps a color name to a 32-bit value. Only the capitalized or all-lowercase spelling
        /// matches, so "BLACK" does not. Names not listed return the same value as Black, and
        /// "window" returns the same value as White. Every result has 0xFF in its top byte. A null
        /// colorValue throws at the first Equals call.
        /// </summary>
        internal static uint GetNamedColor(string colorValue)
        {
            if (!(colorValue.Equals("Black") || colorValue.Equals("black")))
            {
                if (!(colorValue.Equals("Silver") || colorValue.Equals("silver")))
                {
                    if (!(colorValue.Equals("Gray") || colorValue.Equals("gray")))
                    {
                        if (!(colorValue.Equals("White") || colorValue.Equals("white")))
                        {
                            if (!(colorValue.Equals("Maroon") || colorValue.Equals("maroon")))
                            {
                                if (!(colorValue.Equals("Red") || colorValue.Equals("red")))
                                {
                                    if (!(colorValue.Equals("Purple") || colorValue.Equals("purple")))
                                    {
                                        if (!(colorValue.Equals("Fuchsia") || colorValue.Equals("fuchsia")))
                                        {
                                            if (!(colorValue.Equals("Green") || colorValue.Equals("green")))
                                            {
                                                if (!(colorValue.Equals("Lime") || colorValue.Equals("lime")))
                                                {
                                                    if (!(colorValue.Equals("Olive") || colorValue.Equals("olive")))
                                                    {
                                                        if (!(colorValue.Equals("Yellow") || colorValue.Equals("yellow")))
                                                        {
                                                            if (!(colorValue.Equals("Navy") || colorValue.Equals("navy")))
                                                            {
                                                                if (!(colorValue.Equals("Blue") || colorValue.Equals("blue")))
                                                                {
                                                                    if (!(colorValue.Equals("Teal") || colorValue.Equals("teal")))
                                                                    {
                                                                        if (!(colorValue.Equals("Aqua") || colorValue.Equals("aqua")))
                                                                        {
                                                                            if (!(colorValue.Equals("window") || colorValue.Equals("Window")))
                                                                            {
                                                                                return 0xFF000000;
                                                                            }
                                                                            return 0xFFFFFFFF;
                                                                        }
                                                                        return 0xFFFFFF00;
                                                                    }
                                                                    return 0xFF808000;
                                                                }
                                                                return 0xFFFF0000;
                                                            }
                                                            return 0xFF800000;
                                                        }
                                                        return 0xFF00FFFF;
                                                    }
                                                    return 0xFF008080;
                                                }
                                                return 0xFF00FF00;
                                            }
                                            return 0xFF008000;
                                        }
                                        return 0xFFFF00FF;
                                    }
                                    return 0xFF800080;
                                }
                                return 0xFF0000FF;
                            }
                            return 0xFF000080;
                        }
                        return 0xFFFFFFFF;
                    }
                    return 0xFF808080;
                }
                return 0xFFC0C0C0;
            }
            return 0xFF000000;
        }

        /// <summary>
        /// Draws the leader for tabPosition through DrawLeaderChars: '.' for Dot, '-' for Hyphen,
        /// and '_' for Underscore. A tab with no leader in a run whose underline is not None also
        /// gets '_'. Each drawing case sets drawTabSpecialChar to 1 first; any other leader value
        /// draws nothing and leaves the flag as it was. Always returns 1.
        /// </summary>
        internal static int DrawTabLeader(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, double tabPosition, TabStopLeaderCharValues tabLeader)
        {
            if (tabLeader != TabStopLeaderCharValues.Dot)
            {
                if (tabLeader == TabStopLeaderCharValues.Hyphen)
                {
                    docxInfo.flags.drawTabSpecialChar = 1;
                    DrawLeaderChars(docxInfo, docxPrgShapes, '-', tabPosition);
                }
                else if (tabLeader == TabStopLeaderCharValues.Underscore)
                {
                    docxInfo.flags.drawTabSpecialChar = 1;
                    DrawLeaderChars(docxInfo, docxPrgShapes, '_', tabPosition);
                }
                else if (tabLeader == TabStopLeaderCharValues.None && docxInfo.docxRunPr.underline != UnderlineValues.None)
                {
                    docxInfo.flags.drawTabSpecialChar = 1;
                    DrawLeaderChars(docxInfo, docxPrgShapes, '_', tabPosition);
                }
            }
            else
            {
                docxInfo.flags.drawTabSpecialChar = 1;
                DrawLeaderChars(docxInfo, docxPrgShapes, '.', tabPosition);
            }

            return 1;
        }
    }
