/*
 * Reads a Word table cell's property elements into the layout state, and records how a cell is
 * split across pages while table heights are measured. ReadTableCellProperties walks the cell's
 * sibling property elements and writes each one into docxTblPr.cell; borders, margins and
 * conditional formatting go to helper readers. RecordCellSplit works on the per-row and per-cell
 * split records in DocxTableHeight. From the current vertical position, the cell's height and the
 * row's height rule, it decides whether the cell breaks on this page and where its next piece
 * starts, and it rewrites the shared vertical position through a pointer. CountCells counts the
 * cell elements among a run of siblings.
 */
using DocumentFormat.OpenXml;

    internal partial class Module1
    {
        /// <summary>
        /// Walks element and every following sibling, usually the children of a cell's property
        /// block. Each recognised kind overwrites one field of docxTblPr.cell. If an element
        /// appears twice, the later one wins. Fields whose element is absent, or whose attribute is
        /// missing, keep the value they already had. A null element leaves the cell untouched. The
        /// method returns 1 on every path.
        /// </summary>
        internal static int ReadTableCellProperties(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxTblPr docxTblPr)
        {

            // Guarding here lets the do-while below read element before its first test without a
            // null dereference.
            if (element is not null)
            {
                do
                {
                    // A gridSpan is clamped into the range 0 to gridColumnCount. If Val is
                    // missing, the clamp still runs on the value already stored.
                    if (element is DocumentFormat.OpenXml.Wordprocessing.GridSpan)
                    {
                        if (((DocumentFormat.OpenXml.Wordprocessing.GridSpan)element).Val is not null)
                        {
                            docxTblPr.cell.gridSpan = ((DocumentFormat.OpenXml.Wordprocessing.GridSpan)element).Val.Value;
                        }

                        // Upper clamp first: a span of 5 in a table with gridColumnCount 3 becomes
                        // 3. Because the lower clamp runs after it, a negative gridColumnCount
                        // ends as 0 rather than negative.
                        if (docxTblPr.cell.gridSpan > docxTblPr.gridColumnCount)
                        {
                            docxTblPr.cell.gridSpan = docxTblPr.gridColumnCount;
                        }

                        if (docxTblPr.cell.gridSpan < 0)
                        {
                            docxTblPr.cell.gridSpan = 0;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.HorizontalMerge)
                    {
                        // Without a val attribute the previous horMergedCell is left as it was.
                        if (((DocumentFormat.OpenXml.Wordprocessing.HorizontalMerge)element).Val is not null)
                        {
                            docxTblPr.cell.horMergedCell = ((DocumentFormat.OpenXml.Wordprocessing.HorizontalMerge)element).Val.Value;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.NoWrap)
                    {
                        // A noWrap element with no val counts as on, like the other on/off
                        // elements read here. Only an explicit non-On value clears the flag.
                        DocumentFormat.OpenXml.Wordprocessing.NoWrap cNoWarap = (DocumentFormat.OpenXml.Wordprocessing.NoWrap)element;

                        // 设置为禁止换行
                        if (cNoWarap.Val is null || cNoWarap.Val.Value.Equals(DocumentFormat.OpenXml.Wordprocessing.OnOffOnlyValues.On))
                        {
                            docxTblPr.cell.noWrap = true;
                        }
                        else
                        // 设置为不禁止换行
                        {
                            docxTblPr.cell.noWrap = false;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TableCellBorders)
                    {
                        // getTableBorders is handed the first border child rather than the tcBorders element
                        // itself.
                        DocumentFormat.OpenXml.OpenXmlElement cBorderElem = ((DocumentFormat.OpenXml.Wordprocessing.TableCellBorders)element).GetFirstChild<OpenXmlElement>();
                        // Borders are written into the cell's own borders object. If tcBorders has
                        // no children, GetFirstChild yields null, and that null is what
                        // getTableBorders receives.
                        Module1.getTableBorders(docxInfo, cBorderElem, docxTblPr.cell.borders);
                    }
                    // 设置自动拟合文本
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TableCellFitText)
                    {
                        // Same on/off rule as noWrap: present without val means fit text is
                        // enabled.
                        DocumentFormat.OpenXml.Wordprocessing.TableCellFitText cFitText = (DocumentFormat.OpenXml.Wordprocessing.TableCellFitText)element;
                        if (cFitText.Val is null || cFitText.Val.Value.Equals(DocumentFormat.OpenXml.Wordprocessing.OnOffOnlyValues.On))
                        {
                            docxTblPr.cell.isFitText = true;
                        }
                        else
                        {
                            docxTblPr.cell.isFitText = false;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TableCellMargin)
                    {
                        // As with borders, the first child of tcMar is what the helper walks from,
                        // and the results land in cell.cellMargin.
                        DocumentFormat.OpenXml.OpenXmlElement cMarginElem = ((DocumentFormat.OpenXml.Wordprocessing.TableCellMargin)element).GetFirstChild<OpenXmlElement>();
                        Module1.getTableCellMargins(docxInfo, cMarginElem, docxTblPr.cell.cellMargin);
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.ConditionalFormatStyle)
                    {
                        // Unlike borders and margins, the cnfStyle element itself is passed, not
                        // its first child.
                        Module1.LfDocx_Set_CNFStyle_Style(docxInfo, element, docxTblPr.cell.cnfStyle);
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TableCellVerticalAlignment)
                    {
                        // A vAlign without val keeps the alignment already stored.
                        if (((DocumentFormat.OpenXml.Wordprocessing.TableCellVerticalAlignment)element).Val is not null)
                        {
                            docxTblPr.cell.align = ((DocumentFormat.OpenXml.Wordprocessing.TableCellVerticalAlignment)element).Val.Value;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TableCellWidth)
                    {
                        // TableCellWidth derives from TableWidthType in the Open XML SDK, so this
                        // cast holds. Both the unit type and the width string must be present,
                        // because the pixel conversion needs the two together. Otherwise the width
                        // stays unchanged.
                        if (((DocumentFormat.OpenXml.Wordprocessing.TableWidthType)element).Type is not null && ((DocumentFormat.OpenXml.Wordprocessing.TableWidthType)element).Width is not null)
                        {
                            docxTblPr.cell.width = TableUnitWidthStringToPixels(
                                    docxInfo,
                                    ((DocumentFormat.OpenXml.Wordprocessing.TableWidthType)element).Type.Value,
                                    ((DocumentFormat.OpenXml.Wordprocessing.TableWidthType)element).Width.Value
                                );
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.TextDirection)
                    {
                        if (((DocumentFormat.OpenXml.Wordprocessing.TextDirection)element).Val is not null)
                        {
                            docxTblPr.cell.textDirection = ((DocumentFormat.OpenXml.Wordprocessing.TextDirection)element).Val.Value;
                        }
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.VerticalMerge)
                    {
                        // The merge flag is set whenever vMerge appears, even with no val
                        // attribute. verMergedCell is only overwritten when val is given, so a
                        // bare vMerge keeps the earlier merge value.
                        docxTblPr.cell.bVerMerge = true;
                        if (((DocumentFormat.OpenXml.Wordprocessing.VerticalMerge)element).Val is not null)
                        {
                            docxTblPr.cell.verMergedCell = ((DocumentFormat.OpenXml.Wordprocessing.VerticalMerge)element).Val.Value;
                        }
                    }
                    // 单元格的 底纹 设置
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.Shading)
                    {
                        // Shading is resolved in a fixed order: fill first, then pattern colour,
                        // then theme fill. The pattern-colour step can overwrite the background
                        // chosen by the fill step, so reordering the steps changes the result.
                        DocumentFormat.OpenXml.Wordprocessing.Shading shading = (DocumentFormat.OpenXml.Wordprocessing.Shading)element;

                        if (shading.Fill is not null)
                        {
                            // When fill and color are both auto, the fallback color handed to HexColorToUInt
                            // depends on the pattern. Clear and nil patterns leave the cell
                            // without shading.
                            if (shading.Fill.Value.Equals("auto") && shading.Color is not null && shading.Color.Value.Equals("auto"))
                            {
                                // Solid pattern with both fill and colour auto: the black fallback
                                // is used and the cell counts as shaded.
                                if (shading.Val == DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Solid)
                                {
                                    docxTblPr.cell.shadingBackgroundColor = HexColorToUInt(shading.Fill.Value, 0xFF000000u);
                                    docxTblPr.cell.haveShading = true;
                                }
                                else
                                {
                                    // Any other pattern with both values auto uses the grey
                                    // fallback. Clear and nil patterns set nothing here, so
                                    // haveShading keeps its previous value.
                                    if (shading.Val != DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Clear && shading.Val != DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Nil)
                                    {
                                        docxTblPr.cell.shadingBackgroundColor = HexColorToUInt(shading.Fill.Value, 0xFFE1E1E1u);
                                        docxTblPr.cell.haveShading = true;
                                    }
                                }
                            }
                            else
                            {
                                // This branch is also reached when fill is auto but colour is
                                // missing or not auto. An auto fill, in either of the two
                                // spellings tested, then sets no background. Only an explicit fill
                                // colour is converted, with the white fallback.
                                if (!shading.Fill.Value.Equals("auto") && !shading.Fill.Value.Equals("Auto"))
                                {
                                    docxTblPr.cell.shadingBackgroundColor = HexColorToUInt(shading.Fill.Value, 0xFFFFFFFFu);
                                    docxTblPr.cell.haveShading = true;
                                }
                            }
                        }

                        // Runs independently of the fill branch. An explicit pattern colour is
                        // stored even when the fill was auto or absent.
                        if (shading.Color is not null && !shading.Color.Value.Equals("auto") && !shading.Color.Value.Equals("Auto"))
                        {
                            docxTblPr.cell.shadingPatternColor = HexColorToUInt(shading.Color.Value, 0xFFFFFFFFu);
                            // For a solid pattern the pattern colour covers the whole cell, so it
                            // replaces whatever background the fill step produced. For example,
                            // fill FFFF00 with colour 0000FF and val solid ends with the 0000FF
                            // value as background.
                            if (shading.Val.InnerText.Equals("solid"))
                            {
                                docxTblPr.cell.shadingBackgroundColor = docxTblPr.cell.shadingPatternColor;
                            }
                        }

                        // Only the text2 theme fill is handled. The theme colour goes into
                        // shadingTextColor, not the background, and other theme fills are ignored.
                        if (shading.ThemeFill is not null && shading.ThemeFill.InnerText.Equals("text2"))
                        {
                            docxTblPr.cell.shadingTextColor = getThemeColor(docxInfo, shading.ThemeFill.InnerText);
                            docxTblPr.cell.haveShadingText = true;
                        }

                    }
                    else
                    {

                        // Unrecognised property elements are handed to SkipElement, so the walk
                        // continues over anything this reader does not model.
                        SkipElement(docxInfo, element);

                    }

                    // Advancing to the next sibling drives the loop. It stops at the last child of
                    // the parent.
                    element = element.NextSibling();
                }
                while (element is not null);
            }

            // There is no failure return; callers receive 1 regardless of what was read.
            return ((1));
        }


        /// <summary>
        /// Called once per cell while heights are measured, with cellHeight being the cell's
        /// accumulated content height and prgHeight the height of the paragraph being laid out. It
        /// records where the cell breaks across a page and updates the row's split record. It then
        /// moves *currYPos so the next piece is measured relative to the new page. Nothing happens
        /// unless getTableHeight is set, and the method returns 1 on every path.
        /// </summary>
        internal static unsafe int RecordCellSplit(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxTableHeight docxTableHeight,
            DocxWindows.DocxTblPr docxTblPr, int rowIndex, int cellIndex, double* currYPos, double cellHeight, double prgHeight, int cellChildCount
        )
        {

            if (docxTableHeight.getTableHeight)
            {
                double targetNumber;
                double real_currYPos;
                double splitHeight = 0.0d;
                int cellSplitIndex;
                int lineNumber = 0;
                double prgLineHeight;
                DocxWindows.DocxPrgLinePr docxPrgLinePr;
                int rowCellSplitCount;
                DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues exact = DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues.Exact;
                double rowHeight;
                double maxCellPageHeight;
                int index;

                // docxRowHeight and iCellHeiTemp are reference views into docxTableHeight. Writes
                // through them land in the shared records, which is why later code can mix them
                // with full index expressions.
                DocxWindows.DocxRowHeight docxRowHeight = docxTableHeight.rows[rowIndex];
                DocxWindows.DocxCellHeight iCellHeiTemp = docxRowHeight.cells[cellIndex];
                int cellSplitCount = iCellHeiTemp.splitCount;

                // Once either this cell or its row has 49 split records, the call records nothing
                // further. Every index below is splitCount or splitCount + 1 of these arrays.
                if (cellSplitCount < 49 && docxRowHeight.splitCount < 49)
                {
                    // 保存切割标志
                    iCellHeiTemp.cellSplit[0].bLastPart = 1;

                    iCellHeiTemp = docxTableHeight.rows[rowIndex].cells[cellIndex];
                    // The current piece provisionally ends at this child. The branches below may
                    // change this, or the end is simply kept when no split happens.
                    iCellHeiTemp.cellSplit[iCellHeiTemp.splitCount].childLast = cellChildCount;

                    // Content-driven split path. The cell overflows the page, the row is not
                    // marked unsplittable, and the height rule is not exact. The else branch
                    // handles rows that fit, cannot split, or have an exact height.
                    if (currYPos[0] + cellHeight > docxInfo.controls.pageLogicalHeight && docxTableHeight.rows[rowIndex].bCannotSplit == 0 && !object.Equals(docxTblPr.row.height.rule, exact))
                    {
                        DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues atLeast = DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues.AtLeast;
                        DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues autoRule = DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues.Auto;
                        // Content may break inside the cell only when the row's height is driven
                        // by its content: auto, or atLeast with a minimum below the content.
                        // Otherwise the branch at the end of this block moves the whole cell to
                        // the next page.
                        if ((object.Equals(docxTblPr.row.height.rule, atLeast) && docxTblPr.row.height.value < cellHeight) || object.Equals(docxTblPr.row.height.rule, autoRule))
                        {
                            // The line list of the paragraph being measured decides how many of
                            // its lines stay on this page. Without it, the cell breaks before the
                            // paragraph.
                            docxPrgLinePr = docxInfo.docxPrgLinePr.first;
                            if (docxPrgLinePr is not null)
                            {
                                // targetNumber is the cell content above the current paragraph,
                                // that is, the cell height minus this paragraph.
                                targetNumber = cellHeight - prgHeight;
                                real_currYPos = currYPos[0];
                                maxCellPageHeight = docxInfo.controls.pageLogicalHeight;

                                // The paragraph is split only if at least its first line fits
                                // after the content above it. Otherwise the whole paragraph moves
                                // to the next piece, in the else branch.
                                if (docxPrgLinePr.lineHeight + targetNumber + real_currYPos < maxCellPageHeight)
                                {
                                    DocxWindows.DocxPrgLinePr iPrgLine = docxPrgLinePr;
                                    prgLineHeight = iPrgLine.lineHeight;

                                    if (maxCellPageHeight > targetNumber + 0.0d + prgLineHeight + real_currYPos)
                                    {
                                        // Adds lines while the next one would still fit. For
                                        // example, with page 1000, y 800, content above 100 and
                                        // lines of 30: after 1 line the next gives 960, after 2 it
                                        // gives 990, after 3 it would give 1020, so it stops with
                                        // lineNumber 3 and splitHeight 90.
                                        do
                                        {
                                            lineNumber = lineNumber + 1;

                                            splitHeight = prgLineHeight + splitHeight;
                                            iPrgLine = iPrgLine.next;
                                            prgLineHeight = iPrgLine.lineHeight;
                                        }
                                        while (maxCellPageHeight > targetNumber + splitHeight + prgLineHeight + real_currYPos);
                                    }

                                    // 最后段落行号
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].lastLineNumber = lineNumber;

                                    // 获取已经分割出来的高度
                                    rowHeight = targetNumber + splitHeight;

                                    // 保存此分割段落的高度
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].ContentHeight = rowHeight;
                                    // The height just stored is measured from the cell's top. When
                                    // earlier pieces exist, it must be reduced to the height of
                                    // this piece alone.
                                    cellSplitIndex = docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount;

                                    if (cellSplitIndex > 0)
                                    {

                                        docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[cellSplitIndex].ContentHeight = rowHeight;

                                        index = 1;
                                        if (1 <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount)
                                        {
                                            do
                                            {

                                                DocxWindows.DocxCellHeight iCell1 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                                DocxWindows.DocxCellSplit[] cellSpilt00 = iCell1.cellSplit;
                                                DocxWindows.DocxCellSplit iCell00 = cellSpilt00[iCell1.splitCount];

                                                // Removes each earlier piece, from index 0 up to
                                                // splitCount - 1. With earlier pieces of 900 and 950
                                                // and a cumulative 2050, this piece becomes 200.
                                                iCell00.ContentHeight = iCell00.ContentHeight - cellSpilt00[index - 1].ContentHeight;

                                                index = index + 1;
                                            }
                                            while (index <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount);
                                        }
                                    }

                                    // Marks the cell as broken so later layout knows to read its
                                    // split records.
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].splittedCell = 1;

                                    DocxWindows.DocxRowHeight iRowTemp = docxTableHeight.rows[rowIndex];
                                    iCellHeiTemp = iRowTemp.cells[cellIndex];
                                    DocxWindows.DocxRowSplit iRowSpilt = iRowTemp.rowsSplit[iRowTemp.splitCount];

                                    targetNumber = iCellHeiTemp.cellSplit[iCellHeiTemp.splitCount].ContentHeight;

                                    // A row piece is as tall as its tallest cell piece, so the
                                    // row's current split height only ever grows here.
                                    if (targetNumber > iRowSpilt.ContentHeight)
                                    {
                                        iRowSpilt.ContentHeight = targetNumber;
                                    }

                                    // The record after the current one is flagged as a
                                    // continuation piece. It becomes current once splitCount is
                                    // incremented below.
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount + 1].bFirstPart = 1;
                                }
                                else
                                {
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].splittedCell = 1;

                                    targetNumber = cellHeight - prgHeight;
                                    docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].ContentHeight = targetNumber;
                                    // In the first piece with nothing above the paragraph, the
                                    // piece's last child is moved back one, to the child before
                                    // the paragraph.
                                    if (docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount == 0 && targetNumber == 0.0d)
                                    {
                                        docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[0].childLast = cellChildCount - 1;
                                    }

                                    // Same reduction as in the line-splitting branch: the
                                    // cumulative height becomes the height of this piece alone.
                                    rowCellSplitCount = docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount;
                                    if (rowCellSplitCount > 0)
                                    {
                                        docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[rowCellSplitCount].ContentHeight = targetNumber;

                                        index = 1;
                                        if (1 <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount)
                                        {
                                            do
                                            {

                                                DocxWindows.DocxCellHeight iCell1 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                                DocxWindows.DocxCellSplit[] cellSpilt00 = iCell1.cellSplit;
                                                DocxWindows.DocxCellSplit iCell00 = cellSpilt00[iCell1.splitCount];

                                                iCell00.ContentHeight = iCell00.ContentHeight - cellSpilt00[index - 1].ContentHeight;

                                                index = index + 1;
                                            }
                                            while (index <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount);
                                        }
                                    }

                                    DocxWindows.DocxRowHeight iRowTemp = docxTableHeight.rows[rowIndex];
                                    iCellHeiTemp = iRowTemp.cells[cellIndex];
                                    DocxWindows.DocxRowSplit iRowSpilt = iRowTemp.rowsSplit[iRowTemp.splitCount];

                                    targetNumber = iCellHeiTemp.cellSplit[iCellHeiTemp.splitCount].ContentHeight;

                                    // Keeps the row's current split height at the tallest cell
                                    // piece.
                                    if (targetNumber > iRowSpilt.ContentHeight)
                                    {
                                        iRowSpilt.ContentHeight = targetNumber;
                                    }

                                    docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount + 1].bFirstPart = 1;

                                }
                            }
                            else
                            {
                                // No line list is available, so the piece ends before the current
                                // paragraph, as when its first line does not fit.
                                docxTableHeight.rows[rowIndex].cells[cellIndex].splittedCell = 1;

                                targetNumber = cellHeight - prgHeight;

                                DocxWindows.DocxCellHeight iCell = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                iCell.cellSplit[iCell.splitCount].ContentHeight = targetNumber;
                                cellSplitIndex = iCell.splitCount;


                                // Reduces the cumulative height to this piece's own height by
                                // removing each earlier piece.
                                if (cellSplitIndex > 0)
                                {
                                    iCell.cellSplit[cellSplitIndex].ContentHeight = targetNumber;

                                    index = 1;
                                    if (1 <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount)
                                    {
                                        do
                                        {

                                            DocxWindows.DocxCellHeight iCell1 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                            DocxWindows.DocxCellSplit[] cellSpilt00 = iCell1.cellSplit;
                                            DocxWindows.DocxCellSplit iCell00 = cellSpilt00[iCell1.splitCount];

                                            iCell00.ContentHeight = iCell00.ContentHeight - cellSpilt00[index - 1].ContentHeight;

                                            index = index + 1;
                                        }
                                        while (index <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount);
                                    }
                                }

                                DocxWindows.DocxRowHeight iRow = docxTableHeight.rows[rowIndex];
                                DocxWindows.DocxCellHeight iCell4 = iRow.cells[cellIndex];
                                DocxWindows.DocxRowSplit iRowSpilt = iRow.rowsSplit[iRow.splitCount];

                                targetNumber = iCell4.cellSplit[iCell4.splitCount].ContentHeight;

                                if (targetNumber > iRowSpilt.ContentHeight)
                                {
                                    iRowSpilt.ContentHeight = targetNumber;
                                }

                                DocxWindows.DocxCellHeight iCell8 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                // Flags the next record as a continuation piece before the split
                                // count is advanced.
                                iCell8.cellSplit[iCell8.splitCount + 1].bFirstPart = 1;
                            }

                            // The position restarts at the new page but is pushed back by the
                            // height of every piece recorded so far, indices 0 to splitCount.
                            // Because cellHeight is measured from the cell's top, y + cellHeight
                            // on the next call then lands on the new page. For example, a single
                            // piece of 190 gives y = -190, so a cell height of 250 later ends at
                            // 60.
                            currYPos[0] = 0.0d;
                            index = 0;
                            if (0 <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount)
                            {
                                do
                                {
                                    currYPos[0] = currYPos[0] - docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[index].ContentHeight;
                                    index = index + 1;
                                }
                                while (index <= docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount);
                            }

                            // Opens the next piece for this cell. The row's split count is raised
                            // to the largest count among its cells, so the row has a record for
                            // every page any cell reaches.
                            docxTableHeight.rows[rowIndex].splittedRow = 1;
                            DocxWindows.DocxCellHeight cellTemp = docxTableHeight.rows[rowIndex].cells[cellIndex];
                            cellTemp.splitCount = cellTemp.splitCount + 1;

                            DocxWindows.DocxRowHeight rowTemp = docxTableHeight.rows[rowIndex];
                            DocxWindows.DocxCellHeight cellTemp1 = rowTemp.cells[cellIndex];

                            rowCellSplitCount = cellTemp1.splitCount;
                            if (rowCellSplitCount > rowTemp.splitCount)
                            {
                                rowTemp.splitCount = rowCellSplitCount;
                            }

                            // The next piece resumes inside the same child, since the paragraph
                            // continues there, starting from the line after the last one kept on
                            // this page.
                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childFirst = cellChildCount;

                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].firstLineNumber = lineNumber + 1;

                            // In info mode the table is flagged as both first and last row across
                            // this break.
                            if (docxInfo.flags.isInfo != 0)
                            {
                                docxTableHeight.isFirstRow = 1;
                                docxTableHeight.isLastRow = 1;
                            }

                        }
                        else
                        {
                            // Rule-driven break, for atLeast with a minimum not below the content
                            // or another non-auto rule. Nothing of the cell stays on this page, so
                            // the piece gets zero height and no last child, and the row's current
                            // split is zeroed.
                            docxTableHeight.rows[rowIndex].cells[cellIndex].splittedCell = 1;

                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childLast = 0;

                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].ContentHeight = 0.0d;
                            docxTableHeight.rows[rowIndex].rowsSplit[docxTableHeight.rows[rowIndex].splitCount].ContentHeight = 0.0d;

                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount + 1].bFirstPart = 1;
                            // The whole cell starts at the top of the next page, so the position
                            // resets to 0 with no offset for earlier pieces.
                            currYPos[0] = 0.0d;

                            docxTableHeight.rows[rowIndex].splittedRow = 1;
                            DocxWindows.DocxCellHeight iCell5 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                            iCell5.splitCount = iCell5.splitCount + 1;

                            DocxWindows.DocxRowHeight iRowHei4 = docxTableHeight.rows[rowIndex];
                            rowCellSplitCount = iRowHei4.cells[cellIndex].splitCount;
                            if (rowCellSplitCount > iRowHei4.splitCount)
                            {
                                iRowHei4.splitCount = rowCellSplitCount;
                            }

                            // The next piece starts at the first child and the first line, because
                            // nothing was kept.
                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childFirst = 1;

                            docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].firstLineNumber = 1;

                            // Unlike the content split, only isFirstRow is set here; isLastRow is
                            // cleared.
                            if (docxInfo.flags.isInfo != 0)
                            {
                                docxTableHeight.isFirstRow = 1;
                                docxTableHeight.isLastRow = 0;
                            }
                        }

                    }

                    else
                    {
                        // Reached when the cell fits, when the row is marked unsplittable, or when
                        // the row height is exact.
                        real_currYPos = currYPos[0];
                        maxCellPageHeight = docxInfo.controls.pageLogicalHeight;

                        // A row whose bCannotSplit flag is 1 and that overflows is moved whole to
                        // the next page. Other flag values fall through to the row-height check
                        // below.
                        if (real_currYPos + cellHeight > maxCellPageHeight)
                        {
                            docxRowHeight = docxTableHeight.rows[rowIndex];

                            if (docxRowHeight.bCannotSplit == 1)
                            {

                                docxRowHeight.cells[cellIndex].splittedCell = 1;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childLast = 0;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].ContentHeight = 0.0d;
                                docxTableHeight.rows[rowIndex].rowsSplit[docxTableHeight.rows[rowIndex].splitCount].ContentHeight = 0.0d;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount + 1].bFirstPart = 1;
                                currYPos[0] = 0.0d;

                                docxTableHeight.rows[rowIndex].splittedRow = 1;
                                DocxWindows.DocxCellHeight iCellHei06 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                iCellHei06.splitCount = iCellHei06.splitCount + 1;

                                DocxWindows.DocxRowHeight iRowHei5 = docxTableHeight.rows[rowIndex];
                                rowCellSplitCount = iRowHei5.cells[cellIndex].splitCount;
                                if (rowCellSplitCount > iRowHei5.splitCount)
                                {
                                    iRowHei5.splitCount = rowCellSplitCount;
                                }

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childFirst = 1;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].firstLineNumber = 1;

                                if (docxInfo.flags.isInfo != 0)
                                {
                                    docxTableHeight.isFirstRow = 1;
                                    docxTableHeight.isLastRow = 0;
                                }

                                // Returns early so the row-height check below cannot record a
                                // second break for the same call.
                                return ((1));
                            }
                        }

                        // A cell that fits by its content can still overflow by the row's declared
                        // height. This applies to exact and atLeast rules, where the declared
                        // height is enforced.
                        DocxWindows.DocxRowHeightValue rowHeightValue = docxTblPr.row.height;
                        if (rowHeightValue.value + real_currYPos > maxCellPageHeight)
                        {
                            DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues atLeast = DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues.AtLeast;

                            // The row moves whole to the next page with the same zeroed piece,
                            // position reset and first-child restart as the unsplittable case
                            // above.
                            if (object.Equals(rowHeightValue.rule, exact) || object.Equals(docxTblPr.row.height.rule, atLeast))
                            {

                                docxTableHeight.rows[rowIndex].cells[cellIndex].splittedCell = 1;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childLast = 0;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].ContentHeight = 0.0d;
                                docxTableHeight.rows[rowIndex].rowsSplit[docxTableHeight.rows[rowIndex].splitCount].ContentHeight = 0.0d;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount + 1].bFirstPart = 1;
                                currYPos[0] = 0.0d;

                                docxTableHeight.rows[rowIndex].splittedRow = 1;
                                DocxWindows.DocxCellHeight iCellHei07 = docxTableHeight.rows[rowIndex].cells[cellIndex];
                                iCellHei07.splitCount = iCellHei07.splitCount + 1;

                                docxRowHeight = docxTableHeight.rows[rowIndex];
                                cellSplitIndex = docxRowHeight.cells[cellIndex].splitCount;

                                if (cellSplitIndex > docxRowHeight.splitCount)
                                {
                                    docxRowHeight.splitCount = cellSplitIndex;
                                }

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].childFirst = 1;

                                docxTableHeight.rows[rowIndex].cells[cellIndex].cellSplit[docxTableHeight.rows[rowIndex].cells[cellIndex].splitCount].firstLineNumber = 1;

                                if (docxInfo.flags.isInfo != 0)
                                {
                                    docxTableHeight.isFirstRow = 1;
                                    docxTableHeight.isLastRow = 0;
                                }

                            }
                        }
                    }
                }
            }
            // Reached when nothing had to be recorded, when the split limit was hit, or after a
            // break was stored.
            return ((1));
        }


        /// <summary>
        /// Counts TableCell and SdtCell elements from element through its following siblings. Any
        /// other sibling is passed over. A content control wrapping cells counts once, not per cell
        /// inside it, and a null start gives 0.
        /// </summary>
        internal static int CountCells(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            int cellChildCount = 0;

            if (element is not null)
            {
                do
                {
                    // Only direct siblings are examined; cells nested inside other elements are
                    // not counted.
                    if (element is DocumentFormat.OpenXml.Wordprocessing.TableCell)
                    {
                        cellChildCount = cellChildCount + 1;
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.SdtCell)
                    {
                        cellChildCount = cellChildCount + 1;
                    }

                    // Moves along the sibling chain; the loop ends after the parent's last child.
                    element = element.NextSibling();
                }
                while (element is not null);
            }

            return ((cellChildCount));
        }

    }
