/*
 * Resets and copies the layout records for runs, table borders, cell margins and drawings field by
 * field, and computes positions and heights for paragraph lines, table cells, paragraph borders
 * and page overflow. The paragraph border work is done in two passes. ReadParagraphBorders builds
 * one record per body element and uses MergeParagraphBorders to chain neighbours with matching
 * borders into start/middle/end groups. GetParagraphBorderRect later fills in each record's
 * position and height; when it reaches an end record, it uses FindBorderGroupStart to produce one
 * rectangle for the whole group. SeekBodyElement and SkipSiblings move to an element index while
 * tracking section breaks, either by moving docxInfo.curSectPr or by raising flags.getNextSectPr.
 * The height helpers read the paragraph line list kept on docxInfo.docxPrgLinePr, which
 * StartLineList resets between paragraphs.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Wordprocessing;

internal partial class Module1
{
    /// <summary>
    /// Sets defaults for only part of the run record. Fields such as bold, italic, fontHighAnsi,
    /// lang and the other boxText members are not touched, so a reused record keeps their earlier
    /// values.
    /// </summary>
    internal static void InitRunProperties(DocxWindows.DocxRunPr docxRunPr)
    {
        docxRunPr.fontHint = FontTypeHintValues.Default;
        docxRunPr.highlight = HighlightColorValues.None;
        docxRunPr.underline = UnderlineValues.None;
        docxRunPr.VerticalPosition = VerticalPositionValues.Baseline;
        docxRunPr.fontAscii = "Times New Roman";
        docxRunPr.fontCs = "Times New Roman";
        docxRunPr.fontSize = 20;
        docxRunPr.fontSizeCs = 20;
        // NextTableCell uses this same colour value to reset the cell shading colours.
        docxRunPr.color = 4278190080;
        docxRunPr.autoClr = 1;
        docxRunPr.characterScale = 100;
        docxRunPr.spacing = 0;
        docxRunPr.RightToLeft = false;
        docxRunPr.shade = false;
        // Only the haveBorder flag of boxText is cleared; its colour, space, type and width keep
        // whatever they held.
        docxRunPr.boxText.haveBorder = 0;
    }

    /// <summary>
    /// Copies member by member, including the nested fitText and boxText members one at a time
    /// rather than assigning the nested objects. A field added to DocxRunPr must also be added
    /// here, or the destination will keep its old value for that field.
    /// </summary>
    internal static void CopyRunProperties(DocxWindows.DocxRunPr docxRunPrDst, DocxWindows.DocxRunPr docxRunPrSrc)
    {
        docxRunPrDst.bold = docxRunPrSrc.bold;
        docxRunPrDst.italic = docxRunPrSrc.italic;
        docxRunPrDst.fontSize = docxRunPrSrc.fontSize;
        docxRunPrDst.underline = docxRunPrSrc.underline;
        docxRunPrDst.fontAscii = docxRunPrSrc.fontAscii;
        docxRunPrDst.fontHighAnsi = docxRunPrSrc.fontHighAnsi;
        docxRunPrDst.RightToLeft = docxRunPrSrc.RightToLeft;
        docxRunPrDst.lang = docxRunPrSrc.lang;
        docxRunPrDst.bidi = docxRunPrSrc.bidi;
        docxRunPrDst.kern = docxRunPrSrc.kern;
        docxRunPrDst.color = docxRunPrSrc.color;
        docxRunPrDst.autoClr = docxRunPrSrc.autoClr;
        docxRunPrDst.highlight = docxRunPrSrc.highlight;
        docxRunPrDst.cs = docxRunPrSrc.cs;
        docxRunPrDst.boldCs = docxRunPrSrc.boldCs;
        docxRunPrDst.italicCs = docxRunPrSrc.italicCs;
        docxRunPrDst.fontSizeCs = docxRunPrSrc.fontSizeCs;
        docxRunPrDst.fontCs = docxRunPrSrc.fontCs;
        docxRunPrDst.referenceFont = docxRunPrSrc.referenceFont;
        docxRunPrDst.outline = docxRunPrSrc.outline;
        docxRunPrDst.emboss = docxRunPrSrc.emboss;
        docxRunPrDst.imprint = docxRunPrSrc.imprint;
        docxRunPrDst.shadow = docxRunPrSrc.shadow;
        docxRunPrDst.fontHint = docxRunPrSrc.fontHint;
        docxRunPrDst.caps = docxRunPrSrc.caps;
        docxRunPrDst.smallCaps = docxRunPrSrc.smallCaps;
        docxRunPrDst.Doublestrike = docxRunPrSrc.Doublestrike;
        docxRunPrDst.strike = docxRunPrSrc.strike;
        docxRunPrDst.vanish = docxRunPrSrc.vanish;
        docxRunPrDst.VerticalPosition = docxRunPrSrc.VerticalPosition;
        docxRunPrDst.position = docxRunPrSrc.position;
        docxRunPrDst.characterScale = docxRunPrSrc.characterScale;
        docxRunPrDst.spacing = docxRunPrSrc.spacing;
        docxRunPrDst.textHeight = docxRunPrSrc.textHeight;
        docxRunPrDst.fitText.id = docxRunPrSrc.fitText.id;
        docxRunPrDst.fitText.val = docxRunPrSrc.fitText.val;
        docxRunPrDst.shade = docxRunPrSrc.shade;
        docxRunPrDst.shadeColor = docxRunPrSrc.shadeColor;
        docxRunPrDst.boxText.haveBorder = docxRunPrSrc.boxText.haveBorder;
        docxRunPrDst.boxText.color = docxRunPrSrc.boxText.color;
        docxRunPrDst.boxText.space = docxRunPrSrc.boxText.space;
        docxRunPrDst.boxText.type = docxRunPrSrc.boxText.type;
        docxRunPrDst.boxText.width = docxRunPrSrc.boxText.width;
        docxRunPrDst.boxText.isFrame = docxRunPrSrc.boxText.isFrame;
        docxRunPrDst.boxText.isShadow = docxRunPrSrc.boxText.isShadow;
    }

    /// <summary>
    /// Copies all five values of one border side, including haveBorder, from source to destination.
    /// </summary>
    internal static void CopyTableBorderValues(DocxWindows.DocxTableBorderValues docxTblBrdValDst, DocxWindows.DocxTableBorderValues docxTblBrdValSrc)
    {
        docxTblBrdValDst.color = docxTblBrdValSrc.color;
        docxTblBrdValDst.size = docxTblBrdValSrc.size;
        docxTblBrdValDst.space = docxTblBrdValSrc.space;
        docxTblBrdValDst.value = docxTblBrdValSrc.value;
        docxTblBrdValDst.haveBorder = docxTblBrdValSrc.haveBorder;
    }

    /// <summary>
    /// haveBorders is always copied, but a side is copied only when the source side has haveBorder
    /// set. Sides the source leaves unset keep the destination's earlier values. For example, a
    /// source with only top set leaves the destination's left, right, bottom and inside borders
    /// unchanged.
    /// </summary>
    internal static void CopyTableBorder(DocxWindows.DocxTableBorder docxTblBrdDst, DocxWindows.DocxTableBorder docxTblBrdSrc)
    {
        docxTblBrdDst.haveBorders = docxTblBrdSrc.haveBorders;
        if (docxTblBrdSrc.top.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.top, docxTblBrdSrc.top);
        }
        if (docxTblBrdSrc.left.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.left, docxTblBrdSrc.left);
        }
        if (docxTblBrdSrc.right.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.right, docxTblBrdSrc.right);
        }
        if (docxTblBrdSrc.bottom.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.bottom, docxTblBrdSrc.bottom);
        }
        if (docxTblBrdSrc.insideHor.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.insideHor, docxTblBrdSrc.insideHor);
        }
        if (docxTblBrdSrc.insideVer.haveBorder)
        {
            CopyTableBorderValues(docxTblBrdDst.insideVer, docxTblBrdSrc.insideVer);
        }
    }

    /// <summary>
    /// Puts one border side back to "no border", with type Nil and zero colour, size and space.
    /// </summary>
    internal static void ClearTableBorderValues(DocxWindows.DocxTableBorderValues docxTblBrdVal)
    {
        docxTblBrdVal.haveBorder = false;
        docxTblBrdVal.color = 0;
        docxTblBrdVal.size = 0;
        docxTblBrdVal.space = 0;
        docxTblBrdVal.value = BorderValues.Nil;
    }

    /// <summary>
    /// Clears all six sides plus the group flag; this is the reset that CopyTableBorder's selective
    /// copy builds on.
    /// </summary>
    internal static void ClearTableBorder(DocxWindows.DocxTableBorder docxTblBrd)
    {
        docxTblBrd.haveBorders = false;
        ClearTableBorderValues(docxTblBrd.top);
        ClearTableBorderValues(docxTblBrd.left);
        ClearTableBorderValues(docxTblBrd.right);
        ClearTableBorderValues(docxTblBrd.bottom);
        ClearTableBorderValues(docxTblBrd.insideHor);
        ClearTableBorderValues(docxTblBrd.insideVer);
    }

    /// <summary>
    /// Allocates room for 64 grid column widths, which gridColumnCount indexes into, and creates
    /// fresh conditional-format records for cell and row. The style id starts as the "noStyle"
    /// placeholder.
    /// </summary>
    internal static void InitTableProperties(DocxWindows.DocxTblPr docxTblPr)
    {
        docxTblPr.tblSyleID = "noStyle";
        docxTblPr.gridColumn = new double[64];
        docxTblPr.cell.cnfStyle = new DocxWindows.DocxConditionalFormatStyle();
        docxTblPr.row.cnfStyle = new DocxWindows.DocxConditionalFormatStyle();
    }

    /// <summary>
    /// Prepares the shared table record for a new table by zeroing the grid and cell counters and
    /// the span cursor. Cell shading is not reset here; NextTableCell resets it.
    /// </summary>
    internal static void ResetTableProperties(DocxWindows.DocxTblPr docxTblPr)
    {
        docxTblPr.gridColumnCount = 0;
        docxTblPr.cellCount = 0;
        ClearTableBorder(docxTblPr.cell.borders);
        docxTblPr.row.align = TableRowAlignmentValues.Left;
        docxTblPr.cell.align = TableVerticalAlignmentValues.Top;
        docxTblPr.cell.width = 0;
        docxTblPr.cell.gridSpan = 0;
        docxTblPr.cell.gridSpanIndex = 0;
    }

    /// <summary>
    /// Moves the grid cursor past the cell just finished, then clears all per-cell state so the
    /// next cell starts from defaults. A gridSpan of 0 means the cell had no span and counts as one
    /// column. For example, gridSpanIndex 2 becomes 3 when gridSpan is 0, and becomes 5 when
    /// gridSpan is 3.
    /// </summary>
    internal static void NextTableCell(DocxWindows.DocxTblPr docxTblPr)
    {
        docxTblPr.cell.haveShading = false;
        if (docxTblPr.cell.gridSpan == 0)
        {
            docxTblPr.cell.gridSpanIndex = docxTblPr.cell.gridSpanIndex + 1;
        }
        else
        {
            docxTblPr.cell.gridSpanIndex = docxTblPr.cell.gridSpanIndex + docxTblPr.cell.gridSpan;
        }
        // The span must be zeroed after it is used, so the next cell counts as one column unless
        // it sets its own gridSpan.
        docxTblPr.cell.gridSpan = 0;
        docxTblPr.cell.shadingBackgroundColor = 4278190080;
        docxTblPr.cell.shadingPatternColor = 4278190080;
        docxTblPr.cell.haveShadingText = false;
        docxTblPr.cell.shadingTextColor = 4278190080;
        docxTblPr.cell.align = TableVerticalAlignmentValues.Top;
        docxTblPr.cell.width = 0;
        // Row alignment is also reset on every cell move, not only at the start of a row.
        docxTblPr.row.align = TableRowAlignmentValues.Left;
        ClearTableBorder(docxTblPr.cell.borders);
    }

    /// <summary>
    /// Returns a drawing record to an empty state: no picture id, zero size, offsets and crop, text
    /// wrapped on both sides, and positions relative to the margin.
    /// </summary>
    internal static void ClearDrawing(DocxWindows.DocxDrawing docxDrawing)
    {
        docxDrawing.anchorWrapText = WrapTextValues.BothSides;
        docxDrawing.distBottom = 0;
        docxDrawing.distLeft = 0;
        docxDrawing.distRight = 0;
        docxDrawing.distTop = 0;
        docxDrawing.height = 0;
        docxDrawing.width = 0;
        docxDrawing.hPosType = HorizontalRelativePositionValues.Margin;
        docxDrawing.vPosType = VerticalRelativePositionValues.Margin;
        docxDrawing.picId = null;
        docxDrawing.x = 0;
        docxDrawing.xSimple = 0;
        docxDrawing.y = 0;
        docxDrawing.ySimple = 0;
        docxDrawing.cropped = false;
        docxDrawing.srcRect.bottom = 0;
        docxDrawing.srcRect.right = 0;
        docxDrawing.srcRect.left = 0;
        docxDrawing.srcRect.top = 0;
    }

    /// <summary>
    /// Copies the four margin sides from source to destination.
    /// </summary>
    internal static void CopyCellMargin(DocxWindows.DocxCellMargin docxcellMarginDes, DocxWindows.DocxCellMargin docxcellMarginSrc)
    {
        docxcellMarginDes.top = docxcellMarginSrc.top;
        docxcellMarginDes.left = docxcellMarginSrc.left;
        docxcellMarginDes.right = docxcellMarginSrc.right;
        docxcellMarginDes.bottom = docxcellMarginSrc.bottom;
    }

    /// <summary>
    /// Passes the pointer straight to DeleteFileW and returns its result unchanged.
    /// </summary>
    internal static unsafe int DeleteFile(char* lpFileName)
    {
        return DeleteFileW(lpFileName);
    }

    /// <summary>
    /// Moves the line cursor controls.xPos to the right. When numbering is active (flags.isNum is
    /// 1) and the current numbering is roman, it moves by the numbering's firstWidth and ignores
    /// width. For example, with xPos 100 and width 30, a roman list with firstWidth 50 gives 150,
    /// and any other case gives 130.
    /// </summary>
    internal static void AdvanceXPos(DocxWindows.DocxInfo docxInfo, double width)
    {
        DocxWindows.DocxNum docxCurNum = docxInfo.docxCurNum;
        if (docxCurNum != null)
        {
            if (docxInfo.flags.isNum == 1 && docxCurNum.isRoman == 1)
            {
                docxInfo.controls.xPos = docxCurNum.firstWidth + docxInfo.controls.xPos;
            }
            else
            {
                docxInfo.controls.xPos = docxInfo.controls.xPos + width;
            }
        }
        else
        {
            docxInfo.controls.xPos = docxInfo.controls.xPos + width;
        }
    }

    /// <summary>
    /// Counts how many of the first len characters equal charToCount. The sbyte is widened before
    /// the comparison, so a negative value can never match a char. No terminator is looked for:
    /// exactly len characters are read.
    /// </summary>
    internal static unsafe int CountChar(char* pszText, int len, sbyte charToCount)
    {
        int counter;
        int index;

        counter = 0;
        index = 0;
        // The guard makes a zero or negative len return 0 without reading pszText.
        if (0 < len)
        {
            do
            {
                if (pszText[index] == charToCount)
                {
                    counter = counter + 1;
                }
                index = index + 1;
            }
            while (index < len);
        }
        return counter;
    }

    /// <summary>
    /// Starts from the left indent. On the first line of a paragraph, indentType 2 subtracts the
    /// hanging indent and indentType 1 adds the firstLine indent; any other type, and every later
    /// line, uses the plain left indent. For example, left 720 with hanging 360 gives 360 on the
    /// first line and 720 afterwards.
    /// </summary>
    internal static double GetLineIndent(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxPrgPr docxPrgPr)
    {
        double left;
        DocxWindows.DocxPrIndentation indentation = docxPrgPr.indentation;
        left = indentation.left;
        if (docxInfo.controls.isFirstLine)
        {
            if (indentation.indentType == 2)
            {
                left = left - indentation.hanging;
            }
            else if (indentation.indentType == 1)
            {
                left = indentation.firstLine + left;
            }
        }
        return left;
    }

    /// <summary>
    /// Walks back from currEle to the nearest record whose type is start, checking currEle itself
    /// first. It stops at index 0 even when that record is not a start. For example, with records 3
    /// start, 4 middle and 5 end, a call with 5 returns 3. A currEle of 0 or less is returned as
    /// given.
    /// </summary>
    internal static int FindBorderGroupStart(DocxWindows.DocxParagraphBorderList paragraphBorderList, int currEle)
    {
        int counter = currEle;
        if (currEle > 0)
        {
            DocxWindows.DocxPrgBdr[] prgBdrs = paragraphBorderList.prgBdrs;
            while (prgBdrs[counter].type != DocxWindows.DocxParagraphBorderType.start)
            {
                counter = counter - 1;
                if (counter <= 0)
                {
                    break;
                }
            }
        }

        return counter;
    }

    /// <summary>
    /// Fills rectDim with the border rectangle for the current paragraph and returns 1. It returns
    /// 0 when the current record opens or continues a merged group, because that group's rectangle
    /// is produced only when its end record is reached. The width comes from the last column of the
    /// current section, or from the line list's prgWidth inside a table.
    /// </summary>
    internal static int GetParagraphBorderRect(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxPrgPr docxPrgPr, double xPos, double yPos, DocxWindows.DocxParagraphBorderList paragraphBorderList, DocxWindows.RectDimensions rectDim)
    {
        DocxWindows.DocxPrgLinePrLinkList docxPrgLinePrLinkList;
        double positionX;
        double prgHeight;
        double curSectPrWidth;
        double posY;
        DocxWindows.DocxSectCols columns;
        DocxWindows.DocxPrBorder left;
        DocxWindows.DocxPrBorder right;
        DocxWindows.DocxPrBorders prgBorders;
        DocxWindows.DocxPrgLinePr specifiedPrgLinePr;
        DocxWindows.DocxPrgLinePr docxPrgLinePr;
        DocxWindows.DocxPrgBdr[] prgBdrsClone;
        DocxWindows.DocxPrgBdr docxPrgBdr;
        DocxWindows.DocxPrgBdr prgBdrIteration;
        int currElement;
        int intCounter;
        int innerLoopIndex;

        posY = yPos;
        columns = docxInfo.curSectPr.columns;
        // Reads the last column of the section's column list, so the list must hold at least one
        // column.
        curSectPrWidth = columns.col[columns.count - 1].width;
        if (docxInfo.flags.isTable == 1)
        {
            curSectPrWidth = docxInfo.docxPrgLinePr.prgWidth;
            // Inside a table, xPos is relative to the paragraph, so the paragraph's xPrgPos is
            // added to it.
            positionX = docxInfo.controls.xPrgPos + xPos;
        }
        else
        {
            positionX = xPos;
        }

        prgHeight = docxInfo.docxPrgLinePr.prgHeight;
        // With Auto spacing the height stays the line list's prgHeight. With any other rule it is
        // replaced by GetLineHeight for the current line, or for the first line when no current
        // line is set.
        if (!object.Equals(docxPrgPr.spacing.lineRule, LineSpacingRuleValues.Auto))
        {
            docxPrgLinePrLinkList = docxInfo.docxPrgLinePr;
            docxPrgLinePr = docxPrgLinePrLinkList.curr;
            if (docxPrgLinePr != null)
            {
                prgHeight = GetLineHeight(docxInfo, docxPrgPr, docxPrgLinePr);
            }
            else
            {
                specifiedPrgLinePr = docxPrgLinePrLinkList.first;
                if (specifiedPrgLinePr != null)
                {
                    prgHeight = GetLineHeight(docxInfo, docxPrgPr, specifiedPrgLinePr);
                }
            }
        }

        if (paragraphBorderList != null)
        {
            currElement = paragraphBorderList.currElement;
            prgBdrsClone = paragraphBorderList.prgBdrs;
            // A type of 0 means the paragraph is in no merged group; it skips the group logic and
            // gets a rectangle for itself alone.
            if (prgBdrsClone[currElement].type != 0)
            {
                intCounter = currElement;
                // Stores this paragraph's height and position in its record so that the group's
                // end can gather them later.
                prgBdrsClone[intCounter].bdrHeight = prgHeight;
                paragraphBorderList.prgBdrs[intCounter].xPos = positionX;
                paragraphBorderList.prgBdrs[intCounter].yPos = yPos;
                docxPrgBdr = paragraphBorderList.prgBdrs[intCounter];
                // Adds half of docxInfo.docxPrgPr's spacing-after, converted by PointsToPixels at
                // pageDPI, to the stored height.
                docxPrgBdr.bdrHeight = PointsToPixels(docxInfo.docxPrgPr.spacing.after / 2, docxInfo.pageDPI) + docxPrgBdr.bdrHeight;
                // At a group's end, the rectangle starts at the start record's stored position.
                // Its height is the stored heights from the start up to, but not including, this
                // record, plus this paragraph's own prgHeight without the spacing added to its
                // record. For example, stored heights 20 and 18 plus a prgHeight of 22 give 60.
                if (paragraphBorderList.prgBdrs[intCounter].type == DocxWindows.DocxParagraphBorderType.end)
                {
                    currElement = FindBorderGroupStart(paragraphBorderList, intCounter);
                    prgBdrsClone = paragraphBorderList.prgBdrs;
                    prgBdrIteration = prgBdrsClone[currElement];
                    positionX = prgBdrIteration.xPos;
                    posY = prgBdrIteration.yPos;
                    innerLoopIndex = currElement;
                    if (currElement < intCounter)
                    {
                        do
                        {
                            prgHeight = prgBdrsClone[innerLoopIndex].bdrHeight + prgHeight;
                            innerLoopIndex = innerLoopIndex + 1;
                        }
                        while (innerLoopIndex < intCounter);
                    }
                }
                else
                {
                    // Start and middle records draw nothing yet; their stored position and height
                    // wait for the end record to collect them.
                    return 0;
                }
            }
        }

        prgBorders = docxPrgPr.prgBorders;
        left = prgBorders.left;
        // Border space is in points and is converted with pageDPI/72; at 96 DPI a space of 3
        // becomes 4 pixels. Left space moves x to the left without adding to the width, while
        // right space only adds to the width.
        if (left.haveBorder != 0)
        {
            positionX = positionX - left.space * docxInfo.pageDPI / 72d;
        }
        right = prgBorders.right;
        if (right.haveBorder != 0)
        {
            curSectPrWidth = right.space * docxInfo.pageDPI / 72d + curSectPrWidth;
        }
        rectDim.x = positionX;
        rectDim.y = posY;
        rectDim.width = curSectPrWidth;
        rectDim.height = prgHeight;
        return 1;
    }

    /// <summary>
    /// Returns how far down to place cell content in a row. Center uses half the leftover space,
    /// Bottom uses all of it, and Top or any other value uses 0. For example, with row height 100
    /// and content height 60, Center gives 20 and Bottom gives 40; content taller than the row
    /// gives a negative offset.
    /// </summary>
    internal static double GetCellVerticalOffset(TableVerticalAlignmentValues align, double rowHeight, double cellContentHeight)
    {
        double diff;
        switch (align)
        {
            case TableVerticalAlignmentValues.Center:
                diff = (rowHeight - cellContentHeight) * 0.5;
                break;
            case TableVerticalAlignmentValues.Bottom:
                diff = rowHeight - cellContentHeight;
                break;
            default:
                diff = 0;
                break;
        }
        return diff;
    }

    /// <summary>
    /// Restarts from the first body child and steps forward firstElement siblings. Each time a
    /// paragraph's properties hold a sectPr, curSectPr moves one section on, whether the paragraph
    /// sits directly in the body or inside a block content control. It returns the element at index
    /// firstElement, or null when the body has no child at that index. Zero or a negative value
    /// returns the first child without scanning.
    /// </summary>
    internal static OpenXmlElement SeekBodyElement(DocxWindows.DocxInfo docxInfo, int firstElement)
    {
        OpenXmlElement element;
        OpenXmlElement child;
        OpenXmlElement childChild;
        OpenXmlElement childChildChild;
        DocxWindows.DocxSectPr nextSectPr;
        DocxWindows.DocxSectPr nextSectPrAgain;
        int counter;

        element = ((OpenXmlElement)docxInfo.docPart.Document.Body).GetFirstChild<OpenXmlElement>();
        // Resetting to the first section is needed because section tracking is recomputed from the
        // top on every seek. Without it, repeated calls would move curSectPr too far.
        docxInfo.curSectPr = docxInfo.sectPrList.first;
        if (0 < firstElement)
        {
            counter = 0;
            while (true)
            {
                if (element == null)
                {
                    return null;
                }
                if (element is Paragraph)
                {
                    childChild = element.GetFirstChild<OpenXmlElement>();
                    while (childChild != null)
                    {
                        if (childChild is ParagraphProperties)
                        {
                            childChildChild = childChild.GetFirstChild<OpenXmlElement>();
                            while (childChildChild != null)
                            {
                                if (childChildChild is SectionProperties)
                                {
                                    nextSectPr = docxInfo.curSectPr.next;
                                    if (nextSectPr != null)
                                    {
                                        // curSectPr stays on the last section once the list runs
                                        // out, so extra sectPr elements do not make it null.
                                        docxInfo.curSectPr = nextSectPr;
                                    }
                                }
                                childChildChild = childChildChild.NextSibling();
                            }
                        }
                        childChild = childChild.NextSibling();
                    }
                }
                else if (element is SdtBlock)
                {
                    // Inside a content control, only paragraphs that sit directly in its content
                    // block are examined.
                    child = element.GetFirstChild<OpenXmlElement>();
                    while (child != null)
                    {
                        if (child is SdtContentBlock)
                        {
                            childChild = child.GetFirstChild<OpenXmlElement>();
                            while (childChild != null)
                            {
                                if (childChild is Paragraph)
                                {
                                    childChildChild = childChild.GetFirstChild<OpenXmlElement>();
                                    while (childChildChild != null)
                                    {
                                        if (childChildChild is ParagraphProperties)
                                        {
                                            OpenXmlElement cnfChild = childChildChild.GetFirstChild<OpenXmlElement>();
                                            while (cnfChild != null)
                                            {
                                                if (cnfChild is SectionProperties)
                                                {
                                                    nextSectPrAgain = docxInfo.curSectPr.next;
                                                    if (nextSectPrAgain != null)
                                                    {
                                                        docxInfo.curSectPr = nextSectPrAgain;
                                                    }
                                                }
                                                cnfChild = cnfChild.NextSibling();
                                            }
                                        }
                                        childChildChild = childChildChild.NextSibling();
                                    }
                                }
                                childChild = childChild.NextSibling();
                            }
                        }
                        child = child.NextSibling();
                    }
                }
                element = element.NextSibling();
                // The counter is checked only after moving on, so the element that is returned has
                // not itself been scanned for a sectPr. For example, firstElement 3 scans children
                // 0, 1 and 2 and returns child 3.
                counter = counter + 1;
                if (counter >= firstElement)
                {
                    break;
                }
            }
        }

        return element;
    }

    /// <summary>
    /// Advances from element by firstElement siblings and returns the one reached, or null if the
    /// siblings run out first. Here a sectPr does not move curSectPr. Instead, paragraph properties
    /// whose parent is a Paragraph set flags.getNextSectPr to 1, and this method never clears that
    /// flag.
    /// </summary>
    internal static OpenXmlElement SkipSiblings(DocxWindows.DocxInfo docxInfo, OpenXmlElement element, int firstElement)
    {
        OpenXmlElement child;
        int counter;

        counter = 0;
        if (0 < firstElement)
        {
            do
            {
                if (element == null)
                {
                    return null;
                }
                if (element.Parent is Paragraph)
                {
                    if (element is ParagraphProperties)
                    {
                        child = element.GetFirstChild<OpenXmlElement>();
                        while (child != null)
                        {
                            if (child is SectionProperties)
                            {
                                docxInfo.flags.getNextSectPr = 1;
                            }
                            child = child.NextSibling();
                        }
                    }
                }
                element = element.NextSibling();
                counter = counter + 1;
            }
            while (counter < firstElement);
        }

        return element;
    }

    /// <summary>
    /// Prepares a line list for a new paragraph. The source's current style, spacing-after and
    /// contextual-spacing values become the destination's previous values; this must happen before
    /// the current values are zeroed, which matters when both arguments are the same list. A null
    /// source means there is no previous paragraph. Neither curr nor windowControl is touched here.
    /// </summary>
    internal static void StartLineList(DocxWindows.DocxPrgLinePrLinkList docxPrgLinePrDes, DocxWindows.DocxPrgLinePrLinkList docxPrgLinePrSrc, double logicalWidth)
    {
        if (docxPrgLinePrSrc != null)
        {
            docxPrgLinePrDes.prevPrgStyle = docxPrgLinePrSrc.currPrgStyle;
            docxPrgLinePrDes.prevPrgSpacingAfter = docxPrgLinePrSrc.currPrgSpacingAfter;
            docxPrgLinePrDes.prevPrgContextualSpacing = docxPrgLinePrSrc.currPrgContextualSpacing;
        }
        else
        {
            docxPrgLinePrDes.prevPrgStyle = null;
            docxPrgLinePrDes.prevPrgSpacingAfter = 0;
            docxPrgLinePrDes.prevPrgContextualSpacing = false;
        }

        docxPrgLinePrDes.prgWidth = logicalWidth;
        // first and last are only dropped, not walked, so the old lines are no longer reachable
        // from this list.
        docxPrgLinePrDes.first = null;
        docxPrgLinePrDes.last = null;
        docxPrgLinePrDes.nextIndex = 0;
        docxPrgLinePrDes.linesCount = 0;
        docxPrgLinePrDes.prgHeight = 0;
        docxPrgLinePrDes.currPrgSpacingAfter = 0;
        docxPrgLinePrDes.currPrgSpacingBefore = 0;
        docxPrgLinePrDes.currPrgContextualSpacing = false;
        docxPrgLinePrDes.currPrgChildCount = 0;
        docxPrgLinePrDes.paragraphBreakBefore = 0;
        docxPrgLinePrDes.footNoteCount = 0;
        docxPrgLinePrDes.docxFootNotes = null;
        docxPrgLinePrDes.totalFootnotesHeight = 0;
        docxPrgLinePrDes.isListParagraph = 0;
        docxPrgLinePrDes.bDontLoadPrg = 0;
    }

    internal static double GetLineHeight(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxPrgPr docxPrgPr, DocxWindows.DocxPrgLinePr docxPrgLinePr)
    {
        double lineHeight;
        double charHeight;
        int line;
        double minHeight;
        lineHeight = docxPrgLinePr.lineHeight;
        if (object.Equals(docxPrgPr.spacing.lineRule, LineSpacingRuleValues.Auto))
        {
            line = docxPrgPr.spacing.line;
            if (line != 0)
            {
                charHeight = docxPrgLinePr.textHeight;
                lineHeight = line / 240d * charHeight - charHeight + lineHeight;
            }
            docxPrgLinePr.lineSpacing = lineHeight - docxPrgLinePr.lineHeight;
        }
        else
        {
            // Integer division happens before PointsToPixels is called, so a line value of 285 passes 14. Rule
            // 1 always replaces the measured height, and any other rule only raises it to this
            // minimum.
            minHeight = PointsToPixels(docxPrgPr.spacing.line / 10 / 2, docxInfo.pageDPI);
            if (object.Equals(docxPrgPr.spacing.lineRule, LineSpacingRuleValues.Exact))
            {
                lineHeight = minHeight;
            }
            else if (lineHeight < minHeight)
            {
                lineHeight = minHeight;
            }
        }
        return lineHeight;
    }

    /// <summary>
    /// Borders count as equal when colour, width and type match; space and haveBorder are not
    /// compared. It returns 1 when they match and 0 otherwise.
    /// </summary>
    internal static int SameBorder(DocxWindows.DocxPrBorder boder1, DocxWindows.DocxPrBorder boder2)
    {
        if (boder1.color == boder2.color && boder1.width == boder2.width && boder1.type == boder2.type)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// When all four sides of record count match those of the record before it, the two are linked.
    /// An ungrouped predecessor becomes a start; a predecessor already in a group becomes a middle;
    /// the current record becomes the end. For example, three identical paragraphs A, B, C end as
    /// start, middle, end. count must be at least 1. The method always returns 1.
    /// </summary>
    internal static int MergeParagraphBorders(DocxWindows.DocxPrgBdr[] prgBdrs, int count)
    {
        int prevBorder = count - 1;
        if (SameBorder(prgBdrs[prevBorder].bdr.bottom, prgBdrs[count].bdr.bottom) != 0
            && SameBorder(prgBdrs[prevBorder].bdr.right, prgBdrs[count].bdr.right) != 0
            && SameBorder(prgBdrs[prevBorder].bdr.left, prgBdrs[count].bdr.left) != 0
            && SameBorder(prgBdrs[prevBorder].bdr.top, prgBdrs[count].bdr.top) != 0)
        {
            DocxWindows.DocxPrgBdr docxPrgBdr = prgBdrs[prevBorder];
            if (docxPrgBdr.type == 0)
            {
                docxPrgBdr.type = DocxWindows.DocxParagraphBorderType.start;
                prgBdrs[count].type = DocxWindows.DocxParagraphBorderType.end;
            }
            else
            {
                docxPrgBdr.type = DocxWindows.DocxParagraphBorderType.middle;
                prgBdrs[count].type = DocxWindows.DocxParagraphBorderType.end;
            }
        }
        return 1;
    }

    /// <summary>
    /// Builds one border record for each element index from firstElement up to, but not including,
    /// lastElement, so lastElement must not be less than firstElement. Each element gets a fresh
    /// record. Only paragraphs with a pBdr in their properties are parsed into the record's bdr and
    /// merged with the previous record; other elements keep a blank record of type 0. If the
    /// siblings run out early, the remaining array slots stay null. The method always returns 1.
    /// </summary>
    internal static int ReadParagraphBorders(DocxWindows.DocxInfo docxInfo, OpenXmlElement element, int firstElement, int lastElement, DocxWindows.DocxParagraphBorderList paragraphBorderList)
    {
        OpenXmlElement child;
        OpenXmlElement childChild;
        int flagBreak;
        int intCount;

        paragraphBorderList.prgBdrs = new DocxWindows.DocxPrgBdr[lastElement - firstElement];
        intCount = 0;
        if (firstElement < lastElement)
        {
            while (element != null)
            {
                paragraphBorderList.prgBdrs[intCount] = new DocxWindows.DocxPrgBdr();
                if (element is Paragraph)
                {
                    flagBreak = 0;
                    child = element.GetFirstChild<OpenXmlElement>();
                    if (child != null)
                    {
                        // flagBreak ends both loops once the paragraph's first pBdr has been read,
                        // so later properties are skipped.
                        while (flagBreak == 0)
                        {
                            if (child is ParagraphProperties)
                            {
                                childChild = child.GetFirstChild<OpenXmlElement>();
                                if (childChild != null)
                                {
                                    while (flagBreak == 0)
                                    {
                                        if (childChild is ParagraphBorders)
                                        {
                                            paragraphBorderList.prgBdrs[intCount].havePrgBorders = true;
                                            LfDocx_Set_Att_Style_Paragraph_Border(docxInfo, childChild, paragraphBorderList.prgBdrs[intCount].bdr);
                                            // The first record has nothing before it, so merging
                                            // starts at index 1. The previous record may be a
                                            // blank one left by an element that is not a
                                            // paragraph.
                                            if (intCount > 0)
                                            {
                                                MergeParagraphBorders(paragraphBorderList.prgBdrs, intCount);
                                            }
                                            flagBreak = 1;
                                        }
                                        childChild = childChild.NextSibling();
                                        if (childChild == null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            child = child.NextSibling();
                            if (child == null)
                            {
                                break;
                            }
                        }
                    }
                }
                element = element.NextSibling();
                intCount = intCount + 1;
                // intCount counts from element, so intCount + firstElement is the absolute index.
                // For example, firstElement 4 and lastElement 7 read three elements.
                if (intCount + firstElement >= lastElement)
                {
                    break;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Records how wide the content after the last positional tab on the last line is: the line's
    /// current position minus the tab's start. For example, 300 - 220 gives 80. Nothing happens
    /// when there are no lines or no tabs.
    /// </summary>
    internal static void ClosePositionalTab(DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr)
    {
        DocxWindows.DocxPrgLinePr last;
        DocxWindows.DocxPositionalTab tabLast;

        last = docxPrgLinePr.last;
        if (last != null)
        {
            tabLast = last.positionalTabs.last;
            if (tabLast != null)
            {
                tabLast.contentWidth = last.curPos - tabLast.posStart;
            }
        }
    }

    /// <summary>
    /// Returns the part of the paragraph's height that does not fit on the current page. Line
    /// heights are summed, and fitHeight keeps the running total for lines that still end at or
    /// above pageLogicalHeight once spacing is counted. For example, three 20-pixel lines with a
    /// limit of 50 on a page 100 high give totals 70, 90 and 110, so fitHeight is 40 and 20 is
    /// returned.
    /// </summary>
    internal static double GetOverflowHeight(DocxWindows.DocxInfo docxInfo, double prevPosY, double spacingBeforePrg, double currSpacingAfterCalculation)
    {
        double height;
        DocxWindows.DocxPrgLinePr current;
        double fitHeight;
        double posY;
        DocxWindows.DocxPrgLinePrLinkList docxPrgLinePrLinkList;
        DocxWindows.DocxPrgLinePr singlePrgLinePr;
        double lineHeight;
        int withinCount;
        int lines;

        posY = prevPosY;
        height = 0;
        withinCount = 0;
        fitHeight = 0;
        lineHeight = 0;
        current = docxInfo.docxPrgLinePr.first;
        // With no lines in the list, fitHeight stays 0, so the whole prgHeight counts as overflow
        // and the spacing arguments are not used.
        if (current == null)
        {
            singlePrgLinePr = new DocxWindows.DocxPrgLinePr();
            singlePrgLinePr.lineHeight = docxInfo.docxPrgLinePr.prgHeight;
            singlePrgLinePr.textHeight = docxInfo.docxPrgLinePr.prgHeight;
            singlePrgLinePr.lineDocxRunPr = new DocxWindows.DocxRunPr();
            height = docxInfo.docxPrgLinePr.prgHeight;
        }
        else
        {
            posY = posY + spacingBeforePrg;
            // The limit includes both the spacing before, already added to posY, and the spacing
            // after, so a line fits only when it and the paragraph's remaining spacing both fit.
            double limit = posY + currSpacingAfterCalculation;
            do
            {
                lineHeight = current.lineHeight;
                if (docxInfo.docxPrgPr.frameProp.isFrame != 0)
                {
                    height = lineHeight + height;
                }
                else
                {
                    height = lineHeight + height;
                }
                if (docxInfo.controls.pageLogicalHeight >= limit + height)
                {
                    withinCount += 1;
                    fitHeight = height;
                }
                current = current.next;
            }
            while (current != null);
        }
        docxPrgLinePrLinkList = docxInfo.docxPrgLinePr;
        // When windowControl is 1 and every line but one fits, fitHeight is reduced by the height
        // of the last line visited and by currPrgSpacingAfter. This stops a single line being left
        // alone on the next page. For example, three 20-pixel lines with 40 fitting and zero
        // spacing after give fitHeight 20 and a returned overflow of 40.
        if (docxPrgLinePrLinkList.windowControl == 1)
        {
            lines = docxPrgLinePrLinkList.linesCount;
            // lines comes from linesCount, not from the number of lines walked above, so the two
            // must agree for this check to match.
            if (lines > 1 && withinCount + 1 == lines)
            {
                fitHeight = fitHeight - lineHeight - docxPrgLinePrLinkList.currPrgSpacingAfter;
            }
        }
        return height - fitHeight;
    }
}
