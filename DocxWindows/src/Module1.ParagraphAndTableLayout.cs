using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;

internal partial class Module1
{
    /// <summary>
    /// Lays out the siblings of element from the childFirst-th (SkipSiblings skips to it), childLast -
    /// childFirst of them, at the current position and logicalWidth wide: paragraphs and
    /// tables stack down from controls.yPos, runs and the other run content go onto the current
    /// paragraph's lines, content controls and hyperlinks are entered. With sdtContBlock each
    /// element's height is recorded in its contents slot. With isParent the elements are
    /// body-level, so parentElementsCount counts them; with isParentfirst the first one starts its
    /// container and drops its spacing before. Returns 1, or -100 when drawing was stopped.
    /// </summary>
    internal static int LfDocx_Set_Att_Style_Paragraph(DocxInfo docxInfo, OpenXmlElement element, DocxSdtContentBlock sdtContBlock, DocxPrgShapes docxPrgShapes, bool isParent, bool isParentfirst, int childFirst, int childLast, double logicalWidth)
    {
        int ret = 1;
        element = SkipSiblings(docxInfo, element, childFirst);
        for (int i = childFirst; i < childLast && element != null; i++, element = element.NextSibling())
        {
            double yPos = docxInfo.controls.yPos;
            if (element is Paragraph paragraph)
            {
                ret = LfDocx_Layout_Paragraph(docxInfo, paragraph, docxPrgShapes, isParentfirst && i == childFirst, logicalWidth);
            }
            else if (element is Table table)
            {
                ret = LfDocx_Layout_Table(docxInfo, table, docxPrgShapes, isParent, new DocxTableHeight(), 0, -1);
            }
            else if (element is SdtBlock || element is SdtRun)
            {
                ret = LfDocx_Set_Att_InlineContent_Style_Paragraph(docxInfo, element.FirstChild, docxPrgShapes, false, isParentfirst && i == childFirst, 0, 0, -1, logicalWidth);
            }
            else if (element is Run)
            {
                ret = LayoutRun(docxInfo, element.FirstChild, docxPrgShapes, docxInfo.docxRunPr);
            }
            else if (element is SimpleField simpleField && simpleField.Instruction != null && is_rt_field(simpleField.Instruction.Value, null))
            {
                DocxFieldChar fieldChar = new DocxFieldChar();
                fieldChar.fldText = simpleField.Instruction.Value;
                ret = LfDxu_AddText(docxInfo, docxPrgShapes, docxInfo.docxRunPr, LfDxu_GetFieldText(docxInfo, fieldChar));
            }
            else if (element is Hyperlink || element is SimpleField || element is InsertedRun || element is CustomXmlRun || element is CustomXmlBlock)
            {
                ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, element.FirstChild, null, docxPrgShapes, false, isParentfirst && i == childFirst, 0, element.ChildElements.Count, logicalWidth);
            }
            else if (element is AlternateContent)
            {
                ret = LfDocx_Set_Att_Shape_Style_Paragraph(docxInfo, element.FirstChild, docxPrgShapes);
            }
            if (ret == -100)
            {
                return -100;
            }
            if (sdtContBlock != null && i < sdtContBlock.contents.Length)
            {
                sdtContBlock.contents[i] = new DocxSdtContHeight();
                sdtContBlock.contents[i].height = docxInfo.controls.yPos - yPos;
            }
            if (isParent)
            {
                docxInfo.parentElementsCount++;
            }
        }
        return ret;
    }

    /// <summary>
    /// Lays out one paragraph at controls.yPos. Its properties are the document defaults, then
    /// its style and its pPr (LfDxu_SetPrgPr), then its numbering level. The content is measured
    /// first into the line records (docxInfo.docxPrgLinePr, prgHeight) and, when rendering, drawn
    /// on them, with the shading and borders. Only lines in firstPrgLineNum..lastPrgLineNum are
    /// drawn when lastPrgLineNum is set. controls.yPos ends below the paragraph and its spacing
    /// after. Spacing before is dropped at the top of a container (atTop) and, with contextual
    /// spacing, between paragraphs of one style.
    /// </summary>
    internal static unsafe int LfDocx_Layout_Paragraph(DocxInfo docxInfo, Paragraph paragraph, DocxPrgShapes docxPrgShapes, bool atTop, double logicalWidth)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        DocxPrgPr docxPrgPr = docxInfo.docxPrgPr;
        DocxControls controls = docxInfo.controls;
        CopyParagraphProperties(docxPrgPr, docxInfo.docxPrgPrDefault);
        CopyRunProperties(docxInfo.docxRunPr, docxInfo.docxRunPrDefault);
        DocxNum docxNum = new DocxNum();
        if (paragraph.ParagraphProperties != null)
        {
            LfDxu_SetPrgPr(docxInfo, paragraph.ParagraphProperties.FirstChild, docxPrgPr, docxNum, 0, 0);
        }
        if (docxNum.numId == 0 && docxPrgPr.pStyle != null)
        {
            docxNum.numId = Math.Max(GetStyleNumId(docxInfo, docxPrgPr.pStyle), 0);
        }
        docxInfo.docxCurNum = null;
        if (docxNum.numId > 0)
        {
            LfDxu_GetNumberText(docxInfo, docxNum);
        }

        double spacingBefore = PointsToPixels(docxPrgPr.spacing.before, docxInfo.pageDPI);
        double spacingAfter = PointsToPixels(docxPrgPr.spacing.after, docxInfo.pageDPI);
        StartLineList(lines, lines, logicalWidth);
        lines.currPrgStyle = docxPrgPr.pStyle;
        lines.currPrgContextualSpacing = docxPrgPr.contextualSpacing;
        lines.isListParagraph = docxInfo.docxCurNum != null ? 1 : 0;
        if (lines.prevPrgStyle != null && lines.prevPrgStyle == lines.currPrgStyle)
        {
            if (docxPrgPr.contextualSpacing)
            {
                spacingBefore = 0.0;
            }
            if (lines.prevPrgContextualSpacing)
            {
                controls.yPos = controls.yPos - lines.prevPrgSpacingAfter;
            }
        }
        if (atTop)
        {
            spacingBefore = 0.0;
        }
        lines.currPrgSpacingBefore = spacingBefore;
        lines.currPrgSpacingAfter = spacingAfter;
        double top = controls.yPos;

        int isRender = docxInfo.flags.isRender;
        DocxFieldChar fieldChar = docxInfo.docxFieldChar;
        bool isFldChar = fieldChar.isFldChar;
        string fldText = fieldChar.fldText;
        docxInfo.flags.isRender = 0;
        controls.isFirstLine = true;
        controls.xPos = 0.0;
        int ret = LfDxu_ParagraphContent(docxInfo, paragraph, docxPrgShapes, docxNum);
        if (lines.first == null)
        {
            LfDxu_NewLine(docxInfo, docxInfo.docxRunPr, 0);
        }
        double height = 0.0;
        for (DocxPrgLinePr line = lines.first; line != null; line = line.next)
        {
            height = line.lineHeight + height;
        }
        lines.prgHeight = height;

        if (isRender != 0 && ret != -100)
        {
            docxInfo.flags.isRender = isRender;
            fieldChar.isFldChar = isFldChar;
            fieldChar.fldText = fldText;
            bool first = lines.lastPrgLineNum == 0 || lines.firstPrgLineNum <= 1;
            bool last = lines.lastPrgLineNum == 0 || lines.lastPrgLineNum >= lines.linesCount;
            double drawnHeight = 0.0;
            for (DocxPrgLinePr line = lines.first; line != null; line = line.next)
            {
                drawnHeight = LfDxu_IsLineDrawn(docxInfo, line) ? line.lineHeight + drawnHeight : drawnHeight;
            }
            double yStart = top + (first ? spacingBefore : 0.0);
            if (docxPrgPr.shading.haveShading)
            {
                ret = LfDxu_FillRectangle(docxInfo, controls.xPrgPos + docxPrgPr.indentation.left, controls.yStartPos + yStart, lines.prgWidth - docxPrgPr.indentation.left - docxPrgPr.indentation.right, drawnHeight, docxPrgPr.shading.fill);
            }
            controls.yPos = yStart;
            controls.isFirstLine = true;
            controls.xPos = 0.0;
            lines.curr = lines.first;
            lines.nextIndex = 0;
            if (ret != -100)
            {
                ret = LfDxu_ParagraphContent(docxInfo, paragraph, docxPrgShapes, docxNum);
            }
            if (ret != -100)
            {
                controls.isFirstLine = true;
                ret = drawBorderLine(docxInfo, docxPrgPr, controls.xPrgPos + docxPrgPr.indentation.left, controls.yStartPos + yStart, null);
            }
            controls.yPos = yStart + drawnHeight + (last ? spacingAfter : 0.0);
        }
        else
        {
            controls.yPos = top + spacingBefore + height + spacingAfter;
        }
        docxInfo.flags.isRender = isRender;
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// Places a paragraph's content on its lines: the numbering label with its suffix, then the
    /// paragraph's runs and other run content.
    /// </summary>
    internal static int LfDxu_ParagraphContent(DocxInfo docxInfo, Paragraph paragraph, DocxPrgShapes docxPrgShapes, DocxNum docxNum)
    {
        int ret = 1;
        if (docxInfo.docxCurNum != null && docxNum.text != null)
        {
            DocxRunPr labelRunPr = new DocxRunPr();
            CopyRunProperties(labelRunPr, docxInfo.docxRunPr);
            if (docxNum.rPrElement != null)
            {
                LfDocx_Set_Att_Style_Paragraph(docxInfo, docxNum.rPrElement, labelRunPr, 1);
            }
            docxInfo.flags.isNum = 1;
            // Symbol-font bullets are written in the private-use area; they show as a bullet.
            ret = LfDxu_AddText(docxInfo, docxPrgShapes, labelRunPr, docxNum.text.Replace('\uF0B7', '\u2022').Replace('\uF0A7', '\u25AA'));
            if (docxNum.suff == LevelSuffixValues.Tab)
            {
                ret = LfDxu_AddTab(docxInfo, docxPrgShapes, labelRunPr);
            }
            else if (docxNum.suff == LevelSuffixValues.Space)
            {
                ret = LfDxu_AddText(docxInfo, docxPrgShapes, labelRunPr, " ");
            }
            docxInfo.flags.isNum = 0;
        }
        if (ret != -100)
        {
            ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, paragraph.FirstChild, null, docxPrgShapes, false, false, 0, paragraph.ChildElements.Count, docxInfo.docxPrgLinePr.prgWidth);
        }
        return ret;
    }

    /// <summary>
    /// The label of a numbered paragraph: its level's text with the counters filled in
    /// (LfDxu_GetLvlText), suffix and run properties, and the level's paragraph properties. The
    /// level's counter then moves on and the deeper levels start again. docxInfo.docxCurNum is the
    /// numbering from here on. Returns 0 when the numbering or level is not defined.
    /// </summary>
    internal static unsafe int LfDxu_GetNumberText(DocxInfo docxInfo, DocxNum docxNum)
    {
        DocxLevel[] levels = null;
        if (docxInfo.docxNumList == null || LfDxu_GetLevel(docxInfo, docxNum.numId, &levels) == 0)
        {
            return 0;
        }
        if (docxNum.ilvl < 0 || docxNum.ilvl >= levels.Length || levels[docxNum.ilvl].lvl == null)
        {
            return 0;
        }
        DocxLevelOverride[] lvlOverride = null;
        foreach (DocxNumbering docxNumbering in docxInfo.docxNumList)
        {
            if (docxNumbering.numId == docxNum.numId)
            {
                lvlOverride = docxNumbering.lvlOverride;
            }
        }
        DocxLvl docxLvl = new DocxLvl();
        LfDxu_GetLvl(docxInfo, levels[docxNum.ilvl].lvl, docxLvl);
        docxNum.text = LfDxu_GetLvlText(levels, docxNum.ilvl, docxLvl, lvlOverride);
        docxNum.suff = docxLvl.suff;
        docxNum.rPrElement = docxLvl.rPrElement;
        docxNum.pStyle = docxLvl.pStyle;
        levels[docxNum.ilvl].curNum++;
        for (int i = docxNum.ilvl + 1; i < levels.Length; i++)
        {
            Level level = levels[i].lvl;
            if (level != null)
            {
                levels[i].curNum = level.StartNumberingValue != null ? level.StartNumberingValue.Val.Value : 0;
            }
        }
        docxInfo.docxCurNum = docxNum;
        return 1;
    }

    /// <summary>
    /// Lays out one table at controls.yPos into docxTableHeight: LayoutTableRows measures its rows (MeasureTable) and
    /// places the cells of rows rowFirst..rowLast (-1: through the last), and when rendering
    /// those cells are drawn (LfDxu_DrawTable). controls.yPos ends below them.
    /// </summary>
    internal static int LfDocx_Layout_Table(DocxInfo docxInfo, Table table, DocxPrgShapes docxPrgShapes, bool isParent, DocxTableHeight docxTableHeight, int rowFirst, int rowLast)
    {
        DocxTblPr docxTblPr = new DocxTblPr();
        InitTableProperties(docxTblPr);
        docxTableHeight.xTableStartPos = docxInfo.controls.xPrgPos;
        docxTableHeight.yTableStartPos = docxInfo.controls.yStartPos + docxInfo.controls.yPos;
        double top = docxInfo.controls.yPos;
        int isTable = docxInfo.flags.isTable;
        docxInfo.flags.isTable = 1;
        double height = LayoutTableRows(docxInfo, docxTableHeight, docxTblPr, table.FirstChild, top, isParent, 0, table.ChildElements.Count, rowFirst, rowLast);
        int ret = 1;
        if (docxInfo.flags.isRender != 0)
        {
            ret = LfDxu_DrawTable(docxInfo, docxTableHeight, docxTblPr, table, docxPrgShapes, rowFirst, rowLast);
        }
        docxInfo.flags.isTable = isTable;
        docxInfo.controls.yPos = top + height;
        return ret;
    }

    /// <summary>
    /// Measures a table's rows from element (a child of the table) over childLast - childFirst
    /// children: the table properties (its style, or the default table style) and grid, then for
    /// each row its properties, flags and cells. A cell takes the width of the grid columns it
    /// spans, the default then its own margins and borders, the table style's conditional formats
    /// (ApplyCellConditionalFormat), and is as high as its content measured at that width plus its margins; a row is as
    /// high as its tallest cell, or its exact height. Returns 1.
    /// </summary>
    internal static int MeasureTable(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, OpenXmlElement element, bool isParent, int childFirst, int childLast, int rowFirst, int rowlast)
    {
        int rowsCount = CountRows(element, childFirst, childLast);
        docxTableHeight.rowsCount = rowsCount;
        docxTableHeight.rows = new DocxRowHeight[rowsCount];
        int rowIndex = 0;
        for (int i = childFirst; i < childLast && element != null; i++, element = element.NextSibling())
        {
            if (element is TableProperties tableProperties)
            {
                getTableProperties(docxInfo, tableProperties.FirstChild, docxTblPr, 0);
                if (tableProperties.TableStyle == null)
                {
                    getDefaultTableStyle(docxInfo, tableProperties.FirstChild, docxTblPr);
                }
            }
            else if (element is TableGrid)
            {
                ReadTableGrid(docxInfo, element, docxTblPr);
            }
            else if (element is TableRow tableRow)
            {
                LfDxu_MeasureRow(docxInfo, docxTableHeight, docxTblPr, tableRow, rowIndex);
                rowIndex++;
            }
        }
        return 1;
    }

    /// <summary>
    /// The cells of a row: its table cells and the cells inside content controls.
    /// </summary>
    internal static List<TableCell> LfDxu_GetRowCells(TableRow tableRow)
    {
        List<TableCell> cells = new List<TableCell>();
        for (OpenXmlElement child = tableRow.FirstChild; child != null; child = child.NextSibling())
        {
            if (child is TableCell tableCell)
            {
                cells.Add(tableCell);
            }
            else if (child is SdtCell)
            {
                cells.AddRange(child.Descendants<TableCell>());
            }
        }
        return cells;
    }

    /// <summary>
    /// Reads a cell's properties into docxTblPr.cell: the table's default margins, then the
    /// cell's tcPr (ReadTableCellProperties). Returns the first content element after the tcPr.
    /// </summary>
    internal static OpenXmlElement LfDxu_ReadCell(DocxInfo docxInfo, DocxTblPr docxTblPr, TableCell tableCell)
    {
        docxTblPr.defCellMargin.CopyTo(docxTblPr.cell.cellMargin);
        CopyConditionalFormatStyle(docxTblPr.cell.cnfStyle, new DocxConditionalFormatStyle());
        docxTblPr.cell.bVerMerge = false;
        OpenXmlElement content = tableCell.FirstChild;
        if (content is TableCellProperties)
        {
            ReadTableCellProperties(docxInfo, content.FirstChild, docxTblPr);
            content = content.NextSibling();
        }
        return content;
    }

    internal static void LfDxu_MeasureRow(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, TableRow tableRow, int rowIndex)
    {
        DocxRowHeight docxRowHeight = new DocxRowHeight();
        docxTableHeight.rows[rowIndex] = docxRowHeight;
        int rowBand = rowIndex / Math.Max(docxTblPr.rowBandSize, 1);
        docxRowHeight.rowFlags.firstRow = rowIndex == 0;
        docxRowHeight.rowFlags.lastRow = rowIndex == docxTableHeight.rowsCount - 1;
        docxRowHeight.rowFlags.band1Hor = rowBand % 2 == 0;
        docxRowHeight.rowFlags.band2Hor = rowBand % 2 == 1;

        DocxTableRow row = docxTblPr.row;
        row.height.value = 0.0;
        row.height.rule = HeightRuleValues.Auto;
        row.isCantSplit = false;
        row.bTableHeader = 0;
        row.gridBefore = 0.0;
        CopyConditionalFormatStyle(row.cnfStyle, new DocxConditionalFormatStyle());
        if (tableRow.TableRowProperties != null)
        {
            ReadTableRowProperties(docxInfo, tableRow.TableRowProperties.FirstChild, docxTblPr);
        }
        docxRowHeight.bCannotSplit = row.isCantSplit ? 1 : 0;
        docxRowHeight.gridBefore = row.gridBefore;
        // Header rows repeat on every page; they are the table's first rows that say so.
        if (row.bTableHeader == 1 && (rowIndex == 0 || (docxTableHeight.hasTableHeader == 1 && docxTableHeight.tableHeaderLastIndex == rowIndex - 1)))
        {
            docxTableHeight.hasTableHeader = 1;
            docxTableHeight.tableHeaderLastIndex = rowIndex;
        }

        List<TableCell> cells = LfDxu_GetRowCells(tableRow);
        docxRowHeight.cellsCount = cells.Count;
        docxRowHeight.cells = new DocxCellHeight[cells.Count];
        docxTblPr.cell.gridSpan = 0;
        docxTblPr.cell.gridSpanIndex = (int)row.gridBefore;
        double rowHeight = 0.0;
        for (int c = 0; c < cells.Count; c++)
        {
            DocxCellHeight docxCellHeight = new DocxCellHeight();
            docxRowHeight.cells[c] = docxCellHeight;
            int colBand = c / Math.Max(docxTblPr.colBandSize, 1);
            CellFlags cellFlags = docxCellHeight.cellFlags;
            cellFlags.firstCol = c == 0;
            cellFlags.lastCol = c == cells.Count - 1;
            cellFlags.band1Ver = colBand % 2 == 0;
            cellFlags.band2Ver = colBand % 2 == 1;
            cellFlags.nwCell = docxRowHeight.rowFlags.firstRow && cellFlags.firstCol;
            cellFlags.neCell = docxRowHeight.rowFlags.firstRow && cellFlags.lastCol;
            cellFlags.swCell = docxRowHeight.rowFlags.lastRow && cellFlags.firstCol;
            cellFlags.seCell = docxRowHeight.rowFlags.lastRow && cellFlags.lastCol;
            docxCellHeight.rowFlags.firstRow = docxRowHeight.rowFlags.firstRow;
            docxCellHeight.rowFlags.lastRow = docxRowHeight.rowFlags.lastRow;
            docxCellHeight.rowFlags.band1Hor = docxRowHeight.rowFlags.band1Hor;
            docxCellHeight.rowFlags.band2Hor = docxRowHeight.rowFlags.band2Hor;

            OpenXmlElement content = LfDxu_ReadCell(docxInfo, docxTblPr, cells[c]);
            docxTblPr.cell.cellMargin.CopyTo(docxCellHeight.cellMargin);
            docxTblPr.cell.borders.CopyTo(docxCellHeight.borders);
            docxTblPr.cell.cnfStyle.CopyTo(docxCellHeight.cellCnfStyle);
            double width = 0.0;
            int span = Math.Max(docxTblPr.cell.gridSpan, 1);
            for (int g = docxTblPr.cell.gridSpanIndex; g < docxTblPr.cell.gridSpanIndex + span && g < docxTblPr.gridColumnCount; g++)
            {
                width = docxTblPr.gridColumn[g] + width;
            }
            docxCellHeight.cellWidth = width > 0.0 ? width : docxTblPr.cell.width;
            docxCellHeight.cellMaxContentWidth = docxCellHeight.cellWidth;

            double contentHeight = LfDxu_LayoutCell(docxInfo, docxTableHeight, docxTblPr, rowIndex, c, content, null, 0.0, 0.0, 0);
            DocxCellMargin margin = docxCellHeight.cellMargin;
            docxCellHeight.cellContentHeight = contentHeight + margin.top + margin.bottom;
            rowHeight = Math.Max(rowHeight, docxCellHeight.cellContentHeight);
            NextTableCell(docxTblPr);
        }
        if (object.Equals(row.height.rule, HeightRuleValues.Exact))
        {
            rowHeight = row.height.value;
        }
        else
        {
            rowHeight = Math.Max(rowHeight, row.height.value);
        }
        docxRowHeight.rowHeight = rowHeight;
    }

    /// <summary>
    /// Lays out a cell's content at its width less the margins: measured (render 0) or drawn at
    /// x, y. For that time the defaults carry the table style's paragraph and run properties and
    /// its conditional formats for the cell (ApplyCellConditionalFormat). Returns the content's height.
    /// </summary>
    internal static unsafe double LfDxu_LayoutCell(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, int rowIndex, int cellIndex, OpenXmlElement content, DocxPrgShapes docxPrgShapes, double x, double y, int render)
    {
        DocxCellHeight docxCellHeight = docxTableHeight.rows[rowIndex].cells[cellIndex];
        DocxPrgPr docxPrgPrDefault = new DocxPrgPr();
        DocxRunPr docxRunPrDefault = new DocxRunPr();
        CopyParagraphProperties(docxPrgPrDefault, docxInfo.docxPrgPrDefault);
        CopyRunProperties(docxRunPrDefault, docxInfo.docxRunPrDefault);
        DocxStyle tableStyle = docxTblPr.tblSyleID != null ? FindStyle(docxInfo, docxTblPr.tblSyleID) : null;
        if (tableStyle != null)
        {
            ApplyStyle(docxInfo, tableStyle, null, docxInfo.docxPrgPrDefault, docxInfo.docxRunPrDefault);
        }
        ApplyCellConditionalFormat(docxInfo, docxTableHeight, docxTblPr, rowIndex, cellIndex);
        double height = 0.0;
        DocxCellMargin margin = docxCellHeight.cellMargin;
        LfDxu_LayoutContent(docxInfo, content, docxPrgShapes, x, y, docxCellHeight.cellWidth - margin.left - margin.right, render, &height);
        CopyParagraphProperties(docxInfo.docxPrgPrDefault, docxPrgPrDefault);
        CopyRunProperties(docxInfo.docxRunPrDefault, docxRunPrDefault);
        return height;
    }

    /// <summary>
    /// Draws the rows rowFirst..rowLast (-1: through the last) of a measured table, and the
    /// header rows that LayoutTableRows repeats above a continued table: for each cell its shading, its
    /// content at the top left inside its margins (moved down by its vertical alignment) and its
    /// merged borders (MergeCellBorders). Returns 1, or -100 when drawing was stopped.
    /// </summary>
    internal static int LfDxu_DrawTable(DocxInfo docxInfo, DocxTableHeight docxTableHeight, DocxTblPr docxTblPr, Table table, DocxPrgShapes docxPrgShapes, int rowFirst, int rowLast)
    {
        DocxControls controls = docxInfo.controls;
        DocxPrgShapes cellShapes = docxPrgShapes ?? new DocxPrgShapes();
        int rowIndex = 0;
        foreach (TableRow tableRow in table.Elements<TableRow>())
        {
            if (rowIndex >= docxTableHeight.rowsCount)
            {
                break;
            }
            bool isHeader = docxInfo.flags.isLoad == 1 && rowFirst > 0 && docxTableHeight.hasTableHeader == 1 && rowIndex <= docxTableHeight.tableHeaderLastIndex;
            if (!isHeader && (rowIndex < rowFirst || (rowLast >= 0 && rowIndex > rowLast)))
            {
                rowIndex++;
                continue;
            }
            DocxRowHeight docxRowHeight = docxTableHeight.rows[rowIndex];
            List<TableCell> cells = LfDxu_GetRowCells(tableRow);
            for (int c = 0; c < docxRowHeight.cellsCount && c < cells.Count; c++)
            {
                DocxCellHeight docxCellHeight = docxRowHeight.cells[c];
                NextTableCell(docxTblPr);
                OpenXmlElement content = LfDxu_ReadCell(docxInfo, docxTblPr, cells[c]);
                double x = controls.xPrgPos + docxCellHeight.xCellPos;
                double y = controls.yStartPos + docxCellHeight.yCellPos;
                double width = docxCellHeight.cellWidth;
                double height = docxRowHeight.rowHeight;
                DocxCellMargin margin = docxCellHeight.cellMargin;
                bool haveCellBackClr = cellShapes.haveCellBackClr;
                uint cellBackClr = cellShapes.cellBackClr;
                if (docxTblPr.cell.haveShading)
                {
                    if (LfDxu_FillRectangle(docxInfo, x, y, width, height, docxTblPr.cell.shadingBackgroundColor) == -100)
                    {
                        return -100;
                    }
                    cellShapes.haveCellBackClr = true;
                    cellShapes.cellBackClr = docxTblPr.cell.shadingBackgroundColor;
                }
                double offset = GetCellVerticalOffset(docxTblPr.cell.align, height - margin.top - margin.bottom, docxCellHeight.cellContentHeight - margin.top - margin.bottom);
                LfDxu_LayoutCell(docxInfo, docxTableHeight, docxTblPr, rowIndex, c, content, cellShapes, x + margin.left, y + margin.top + offset, 1);
                cellShapes.haveCellBackClr = haveCellBackClr;
                cellShapes.cellBackClr = cellBackClr;
                DocxTableBorder borders = docxCellHeight.borders;
                if (LfDxu_DrawCellBorder(docxInfo, borders.top, x, y, x + width, y, BorderSide.BorderTop) == -100
                    || LfDxu_DrawCellBorder(docxInfo, borders.left, x, y, x, y + height, BorderSide.BorderLeft) == -100
                    || LfDxu_DrawCellBorder(docxInfo, borders.right, x + width, y, x + width, y + height, BorderSide.BorderRight) == -100
                    || LfDxu_DrawCellBorder(docxInfo, borders.bottom, x, y + height, x + width, y + height, BorderSide.BorderBottom) == -100)
                {
                    return -100;
                }
            }
            rowIndex++;
        }
        return 1;
    }

    /// <summary>
    /// Draws one side of a cell with LfDrawDmBorder when the side has a border; size is in
    /// eighths of a point, as for paragraph borders.
    /// </summary>
    internal static unsafe int LfDxu_DrawCellBorder(DocxInfo docxInfo, DocxTableBorderValues border, double x1, double y1, double x2, double y2, BorderSide side)
    {
        if (!border.haveBorder || border.value == BorderValues.Nil || border.value == BorderValues.None)
        {
            return 1;
        }
        DocxPrBorder prBorder = new DocxPrBorder();
        prBorder.haveBorder = 1;
        prBorder.color = border.color != 0 ? border.color : 0xFF000000;
        prBorder.type = border.value;
        prBorder.width = border.size;
        prBorder.space = border.space;
        return LfDrawDmBorder(docxInfo.engineDispatch, prBorder, x1, y1, x2, y2, docxInfo, side);
    }

    /// <summary>
    /// Lays out content aside from the paragraph being laid out: the sibling elements from
    /// element, width wide, with its top left at x, y on the page, measured (render 0) or drawn.
    /// The layout position, the line records and the current paragraph and run properties are
    /// put back afterwards. *height receives the content's height. Returns 1, or -100 when
    /// drawing was stopped.
    /// </summary>
    internal static unsafe int LfDxu_LayoutContent(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, double x, double y, double width, int render, double* height)
    {
        DocxControls controls = docxInfo.controls;
        double xPrgPos = controls.xPrgPos, yStartPos = controls.yStartPos, yPos = controls.yPos, xPos = controls.xPos;
        bool isFirstLine = controls.isFirstLine;
        int isRender = docxInfo.flags.isRender;
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        DocxPrgPr docxPrgPr = docxInfo.docxPrgPr;
        DocxRunPr docxRunPr = docxInfo.docxRunPr;
        DocxNum docxCurNum = docxInfo.docxCurNum;
        docxInfo.docxPrgLinePr = new DocxPrgLinePrLinkList();
        docxInfo.docxPrgPr = new DocxPrgPr();
        docxInfo.docxRunPr = new DocxRunPr();
        controls.xPrgPos = x;
        controls.yStartPos = y;
        controls.yPos = 0.0;
        docxInfo.flags.isRender = render;
        int count = 0;
        for (OpenXmlElement sibling = element; sibling != null; sibling = sibling.NextSibling())
        {
            count++;
        }
        int ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, element, null, docxPrgShapes, false, true, 0, count, width);
        *height = controls.yPos;
        docxInfo.flags.isRender = isRender;
        docxInfo.docxPrgLinePr = lines;
        docxInfo.docxPrgPr = docxPrgPr;
        docxInfo.docxRunPr = docxRunPr;
        docxInfo.docxCurNum = docxCurNum;
        controls.xPrgPos = xPrgPos;
        controls.yStartPos = yStartPos;
        controls.yPos = yPos;
        controls.xPos = xPos;
        controls.isFirstLine = isFirstLine;
        return ret;
    }

    /// <summary>
    /// Lays out a text box's content (nextElement and its siblings) shapeWidth wide at the
    /// style's left and top on the page: measured when measure is nonzero, with the height in
    /// *contentHeight, else drawn while rendering. A text box that continues in another
    /// (nextTextbox) is recorded in docxInfo.docxTextBox when measured. Returns 1, or -100.
    /// </summary>
    internal static unsafe int LayoutTextBox(DocxInfo docxInfo, OpenXmlElement nextElement, DocxPrgShapes docxPrgShapes, double shapeWidth, DocxPictureStyle pictStyle, string nextTextbox, double* contentHeight, int measure)
    {
        if (nextTextbox != null && measure != 0 && nextElement != null)
        {
            AddTextBox(docxInfo, nextElement.Parent, nextTextbox);
        }
        int isTextBox = docxInfo.flags.isTextBox;
        docxInfo.flags.isTextBox = 1;
        int ret = LfDxu_LayoutContent(docxInfo, nextElement, docxPrgShapes, pictStyle.left, pictStyle.top, shapeWidth, measure != 0 ? 0 : docxInfo.flags.isRender, contentHeight);
        docxInfo.flags.isTextBox = isTextBox;
        return ret;
    }

    /// <summary>
    /// Closes the current page, when there is one, by gathering its behind-text drawings into its
    /// record (CollectImagesBehindText), and makes sure docxPageElements has a record for every page up to the one
    /// after it, so a page break can open the next page. Returns 1.
    /// </summary>
    internal static int LfDxu_AddInfoPageElements(DocxInfo docxInfo)
    {
        if (docxInfo.docxPageElements != null)
        {
            CollectImagesBehindText(docxInfo);
        }
        int count = docxInfo.curPageNum + 1;
        DocxPageElements[] pageElements = docxInfo.docxPageElements;
        if (pageElements == null || pageElements.Length < count)
        {
            pageElements = new DocxPageElements[count];
            if (docxInfo.docxPageElements != null)
            {
                Array.Copy(docxInfo.docxPageElements, pageElements, docxInfo.docxPageElements.Length);
            }
            docxInfo.docxPageElements = pageElements;
        }
        for (int i = 0; i < count; i++)
        {
            if (pageElements[i] == null)
            {
                pageElements[i] = new DocxPageElements();
            }
        }
        return 1;
    }

    /// <summary>
    /// Sets up the page that curPageNum has just moved to: the section's header and footer areas
    /// and body size for that page (BrabeRioRefreshSectionLogicalInfo), the body's top left, and
    /// the per-page state (ResetPageState). Returns 1.
    /// </summary>
    internal static int LfDxu_CalculateNewPagePositions(DocxInfo docxInfo)
    {
        BrabeRioRefreshSectionLogicalInfo(docxInfo, docxInfo.curPageNum);
        docxInfo.controls.yStartPos = docxInfo.curSectPr.headerHeight;
        docxInfo.controls.xPrgPos = docxInfo.curSectPr.marginLeft;
        docxInfo.controls.yPos = 0.0;
        ResetPageState(docxInfo);
        return 1;
    }

    /// <summary>
    /// Restarts the line state at position: x and y move there, the next line is a first line,
    /// and the paragraph laid out before is not carried over to the next one (StartLineList), so no
    /// contextual spacing is taken against it. Returns 1.
    /// </summary>
    internal static int LfDxu_NewLineDataReset(DocxInfo docxInfo, DocxCurrentPosition position)
    {
        docxInfo.controls.xPos = position.xPos;
        docxInfo.controls.yPos = position.yPos;
        docxInfo.controls.isFirstLine = true;
        docxInfo.docxPrgLinePr.curr = null;
        docxInfo.docxPrgLinePr.currPrgStyle = null;
        docxInfo.docxPrgLinePr.currPrgSpacingAfter = 0.0;
        return 1;
    }

    /// <summary>
    /// Lets go of the document's parsed state before the engine is ended and the package closed:
    /// styles, fonts, theme colours, shape types, text boxes, line records and the per-page
    /// drawing lists. What the host still holds through GCHandles (numbering, page records) is not
    /// touched.
    /// </summary>
    internal static void ReleaseDocumentState(DocxInfo docxInfo)
    {
        docxInfo.docxStyles.first = null;
        docxInfo.docxStyles.last = null;
        docxInfo.fontTable = null;
        docxInfo.themeColor = null;
        docxInfo.docxShapeTypes.first = null;
        docxInfo.docxShapeTypes.last = null;
        docxInfo.docxTextBox.first = null;
        docxInfo.docxTextBox.last = null;
        docxInfo.docxPrgLinePr.first = null;
        docxInfo.docxPrgLinePr.last = null;
        docxInfo.docxPrgLinePr.curr = null;
        docxInfo.imageBehindDoc = null;
        docxInfo.nImageBehindDoc = 0;
        docxInfo.wrapSquareArray.Clear();
        docxInfo.wrapSquareCount = 0;
    }
}
