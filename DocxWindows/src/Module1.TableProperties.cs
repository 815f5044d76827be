/*
 * Reads table-level formatting from Open XML wordprocessing elements into the program's own
 * records (DocxCellMargin, DocxTblPr, DocxTableBorder, DocxTableLook). Widths become pixels
 * through TableWidthStringToPixels or TableUnitWidthStringToPixels, and colours become packed
 * integers through HexColorToUInt. The margin, border and default-style readers start at the given
 * element and walk it and each following sibling, choosing a branch by element type. A later
 * sibling overwrites what an earlier one wrote to the same field. Results go into caller-supplied
 * objects, and every method except getThemeColor returns 1 whatever it finds.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;

static partial class Module1
{

    /// <summary>
    /// Fills cellMargin from a run of margin elements, starting with element itself and moving
    /// through its siblings. A null element leaves cellMargin untouched. Sides with no matching
    /// element keep whatever values the caller already set.
    /// </summary>
    internal static int getTableCellMargins(DocxInfo docxInfo, OpenXmlElement element, DocxCellMargin cellMargin)
    {
        {
            var current = element;
            if (current !=null)
            {
                do
                {
                    // The type tests are exclusive, so each sibling sets at most one side.
                    // Siblings of any other type are skipped, but they do not stop the walk.
                    if(current as TableCellLeftMargin != null)
                    {
                        TableCellLeftMargin margin = (TableCellLeftMargin)current;
                        // The left and right cell margins pass the width's raw text to
                        // TableWidthStringToPixels. The other sides pass the parsed value to
                        // TableUnitWidthStringToPixels.
                        cellMargin.left = TableWidthStringToPixels(docxInfo, margin.Type, margin.Width.InnerText);
                    }
                    else if(current as TableCellRightMargin != null)
                    {
                        TableCellRightMargin margin = (TableCellRightMargin)current;
                        cellMargin.right = TableWidthStringToPixels(docxInfo, margin.Type, margin.Width.InnerText);
                    }
                    else if(current as TopMargin != null)
                    {
                        TopMargin margin = (TopMargin)current;
                        cellMargin.top = TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value);
                    }
                    else if(current as BottomMargin != null)
                    {
                        BottomMargin margin = (BottomMargin)current;
                        cellMargin.bottom = TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value);
                    }
                    else if(current as StartMargin != null)
                    {
                        StartMargin margin = (StartMargin)current;
                        // StartMargin writes the same left field as TableCellLeftMargin and
                        // LeftMargin. When several of them are present, the one that comes last
                        // among the siblings decides the value.
                        cellMargin.left = TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value);
                    }
                    else if(current as EndMargin != null)
                    {
                        EndMargin margin = (EndMargin)current;
                        // EndMargin, TableCellRightMargin and RightMargin all share the right
                        // field in the same way, so the last of them wins.
                        cellMargin.right = TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value) ;
                    }
                    else if(current as LeftMargin != null)
                    {
                        LeftMargin margin = (LeftMargin)current;
                        cellMargin.left =TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value) ;
                    }
                    else if(current as RightMargin != null)
                    {
                        RightMargin margin = (RightMargin)current;
                        cellMargin.right =TableUnitWidthStringToPixels(docxInfo, margin.Type, margin.Width.Value) ;
                    }

                    // The loop ends only when the sibling chain runs out. There is no early exit
                    // once all four sides are filled.
                    current = current.NextSibling();
                }
                while (current !=null);
            }
        }

        return 1;
    }

    /// <summary>
    /// Converts a table indentation element to pixels and stores it in docxTblPr.tableIndent. The
    /// element is cast directly, so passing any other element type throws InvalidCastException.
    /// </summary>
    internal static int getTableIndent(DocxInfo docxInfo, OpenXmlElement element, DocxTblPr docxTblPr)
    {

            var tableIndentation = (TableIndentation)element;

            // With no type attribute, the width is treated as Dxa.
            TableWidthUnitValues enumType = TableWidthUnitValues.Dxa;

            if(tableIndentation.Type!=null)
                enumType = tableIndentation.Type.Value;

            // Without a Width attribute, tableIndent keeps its previous value. The width's raw
            // text is what gets passed to the converter.
            if(tableIndentation.Width!=null)
                docxTblPr.tableIndent = TableUnitWidthStringToPixels(docxInfo ,enumType, tableIndentation.Width.InnerText);

            return 1;
    }

    /// <summary>
    /// Fills the six border slots of tableBorder from border elements found among element and its
    /// following siblings. Start and End borders map onto left and right.
    /// </summary>
    internal static int getTableBorders(DocxInfo docxInfo, OpenXmlElement element, DocxTableBorder tableBorder)
    {

        // This is set before the walk. So haveBorders is true even when element is null or no
        // sibling is a recognised border.
        tableBorder.haveBorders = true;
        {
            var current = element;
            if (current !=null)
            {
                do
                {
                    if(current as TopBorder != null)
                    {
                TopBorder topBorder = (TopBorder)current;

                // Each attribute overwrites its field only when present. A border that omits, for
                // example, Color keeps the colour set by an earlier sibling or by the caller.
                if(topBorder.Val!=null)
               tableBorder.top.value = topBorder.Val.Value;
                if(topBorder.Color!=null)
                    tableBorder.top.color = HexColorToUInt(topBorder.Color.Value, 0xFF000000);
                if(topBorder.Size!=null)
                {
                    // The size attribute's text is parsed as a double and then truncated toward
                    // zero into an int. For example, "12" gives 12.
                    int val = (int)Convert.ToDouble(topBorder.Size.InnerText);
                    tableBorder.top.size = val;
                }
                if(topBorder.Space!=null)
                    tableBorder.top.space = (int)topBorder.Space.Value;
                // The side is marked as having a border even when the element carries no
                // attributes at all.
                tableBorder.top.haveBorder = true;
            }
                    else if(current as BottomBorder != null)
            {
                BottomBorder bottomBorder = (BottomBorder)current;

                if(bottomBorder.Val!=null)
                    tableBorder.bottom.value = bottomBorder.Val.Value;
                if(bottomBorder.Color!=null)
                    tableBorder.bottom.color = HexColorToUInt(bottomBorder.Color.Value, 0xFF000000);
                if(bottomBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(bottomBorder.Size.InnerText);
                    tableBorder.bottom.size = val;
                }
                if(bottomBorder.Space!=null)
                    tableBorder.bottom.space = (int)bottomBorder.Space.Value;
                tableBorder.bottom.haveBorder = true;
            }

                    else if(current as LeftBorder != null)
                    {
                        LeftBorder leftBorder = (LeftBorder)current;


                if(leftBorder.Val!=null)
                    tableBorder.left.value = leftBorder.Val.Value;
                if(leftBorder.Color!=null)
                    tableBorder.left.color = HexColorToUInt(leftBorder.Color.Value, 0xFF000000);
                if(leftBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(leftBorder.Size.InnerText);
                    tableBorder.left.size = val;
                }
                if(leftBorder.Space!=null)
                    tableBorder.left.space = (int)leftBorder.Space.Value;
                tableBorder.left.haveBorder = true;
                    }
                    else if(current as StartBorder != null)
                {
                // StartBorder writes into the left slot, the same slot LeftBorder writes to. If
                // both appear, the later one overwrites only the attributes it actually carries.
                StartBorder startBorder = (StartBorder)current;


                if(startBorder.Val!=null)
                    tableBorder.left.value =startBorder.Val.Value;
                if(startBorder.Color!=null)
                    tableBorder.left.color=HexColorToUInt(startBorder.Color.Value, 0xFF000000);
                if(startBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(startBorder.Size.InnerText);
                    tableBorder.left.size = val;
                }
                if(startBorder.Space!=null)
                    tableBorder.left.space =(int)startBorder.Space.Value;
                tableBorder.left.haveBorder = true;
            }
                    else if(current as RightBorder != null)
                    {
                        RightBorder rightBorder = (RightBorder)current;


                if(rightBorder.Val!=null)
                    tableBorder.right.value = rightBorder.Val.Value;

                if(rightBorder.Color!=null)
                    tableBorder.right.color = HexColorToUInt(rightBorder.Color.Value, 0xFF000000);
                if(rightBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(rightBorder.Size.InnerText);
                    tableBorder.right.size = val;
                }
                if(rightBorder.Space!=null)
                    tableBorder.right.space = (int)rightBorder.Space.Value;
                tableBorder.right.haveBorder = true;
                    }
                    else if(current as EndBorder != null)
            {
                // EndBorder shares the right slot with RightBorder under the same last-wins rule.
                EndBorder endBorder = (EndBorder)current;


                if(endBorder.Val!=null)
                    tableBorder.right.value = endBorder.Val.Value;

                if(endBorder.Color!=null)
                    tableBorder.right.color = HexColorToUInt(endBorder.Color.Value, 0xFF000000);
                if(endBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(endBorder.Size.InnerText);
                    tableBorder.right.size = val;
                }
                if(endBorder.Space!=null)
                    tableBorder.right.space = (int)endBorder.Space.Value;
                tableBorder.right.haveBorder = true;
            }
                    else if(current as InsideHorizontalBorder != null)
                    {
                        InsideHorizontalBorder insideHBorder = (InsideHorizontalBorder)current;


                if(insideHBorder.Val!=null)
                    tableBorder.insideHor.value = insideHBorder.Val.Value;

                if(insideHBorder.Color!=null)
                    tableBorder.insideHor.color = HexColorToUInt(insideHBorder.Color.Value, 0xFF000000);
                if(insideHBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(insideHBorder.Size.InnerText);
                    tableBorder.insideHor.size = val;
                }
                if(insideHBorder.Space!=null)
                    tableBorder.insideHor.space = (int)insideHBorder.Space.Value;
                tableBorder.insideHor.haveBorder = true;
                    }
                    else if(current as InsideVerticalBorder != null)
            {
                InsideVerticalBorder insideVBorder = (InsideVerticalBorder)current;


                if(insideVBorder.Val!=null)
                    tableBorder.insideVer.value = insideVBorder.Val.Value;

                if(insideVBorder.Color!=null)
                    tableBorder.insideVer.color = HexColorToUInt(insideVBorder.Color.Value, 0xFF000000);
                if(insideVBorder.Size!=null)
                {
                    int val = (int)Convert.ToDouble(insideVBorder.Size.InnerText);
                    tableBorder.insideVer.size = val;
                }
                if(insideVBorder.Space!=null)
                    tableBorder.insideVer.space = (int)insideVBorder.Space.Value;
                tableBorder.insideVer.haveBorder = true;
            }

                    // Non-border siblings are passed over and the walk continues to the end of the
                    // chain.
                    current = current.NextSibling();
                }
                while (current !=null);
            }
        }

        
        return 1;
    }

    /// <summary>
    /// Sets the conditional-formatting flags in docxTblLook from a TableLook element. The element
    /// is cast directly, so any other element type throws.
    /// </summary>
    internal static int getTableLook(DocxInfo docxInfo, OpenXmlElement element, DocxTableLook docxTblLook)
    {

        TableLook tableLook = (TableLook)element;

        // When the packed Val attribute is present, it is the only source used, and the separate
        // FirstRow, LastRow and similar attributes are ignored.
        if(tableLook.Val!=null)
        {
            if(tableLook.Val.Value != null)
            {
                // Val is read as hexadecimal. For example, "04A0" gives 0x04A0 = 0x0400 + 0x0080 +
                // 0x0020, which sets firstRow, firstColumn and noVBand. Text that is not valid hex
                // makes Convert.ToInt32 throw.
                int val = Convert.ToInt32(tableLook.Val.Value.ToString(),16);

                // Bits can only switch flags on. A flag the caller already set to true stays true
                // even when its bit is clear.
                if((val & 0x0020) == 0x0020)
                    docxTblLook.firstRow = true;
                if((val & 0x0040) == 0x0040)
                    docxTblLook.lastRow = true;
                if((val & 0x0080) == 0x0080 )
                    docxTblLook.firstColumn = true;
                if((val & 0x0100) == 0x0100)
                    docxTblLook.lastColumn = true;
                if((val & 0x0200) == 0x0200 )
                    docxTblLook.noHBand = true;
                if((val & 0x0400) == 0x0400)
                    docxTblLook.noVBand = true;
            }

        }
        else
        {

            // Unlike the packed branch, these separate attributes can set a flag to false as well
            // as true. Absent attributes leave the flag unchanged.
            if(tableLook.FirstRow!=null)
            {
                docxTblLook.firstRow = (bool)OnOffValue.ToBoolean(tableLook.FirstRow);
            }
            if(tableLook.LastRow!=null)
            {
                docxTblLook.lastRow = (bool)OnOffValue.ToBoolean(tableLook.LastRow);
            }
            if(tableLook.FirstColumn!=null)
            {
                docxTblLook.firstColumn = (bool)OnOffValue.ToBoolean(tableLook.FirstColumn);

            }
            if(tableLook.LastColumn!=null)
            {
                docxTblLook.lastColumn = (bool)OnOffValue.ToBoolean(tableLook.LastColumn);
            }
            if(tableLook.NoVerticalBand!=null)
            {
                docxTblLook.noVBand = (bool)OnOffValue.ToBoolean(tableLook.NoVerticalBand);

            }
            if(tableLook.NoHorizontalBand!=null)
            {
                docxTblLook.noHBand = (bool)OnOffValue.ToBoolean(tableLook.NoHorizontalBand);

            }
        }

        return 1;
}

    /// <summary>
    /// Applies the document's default table style to docxTblPr, but only when no TableStyle element
    /// appears among element and its following siblings.
    /// </summary>
    internal static int getDefaultTableStyle(DocxInfo docxInfo, OpenXmlElement element, DocxTblPr docxTblPr)
    {

        /* tabla no tiene TableStyle, buscar default por defecto */
        Boolean defaultStyle = true;
        Boolean hasTableStyle = false;

        
        {
            var current = element;
            if (current !=null)
            {
                do
                {
                        // Finding one TableStyle is enough, so the scan stops at the first.
                        if(	current as TableStyle != null)
                        {
                            hasTableStyle = true;
                            break;
                        }
                     current = current.NextSibling();
                }
                while (current !=null);
            }
        }

        // With an explicit style present, docxTblPr is left untouched here.
        if(hasTableStyle)
            return 1;
       
            DocxStyle foundStyle = null;
            
            // Walks the style list through its next links, from the first style to the last.
            var styleNode = docxInfo.docxStyles.first;

            if(styleNode != null)
            {
                do
                {
                    // The loop does not break on a match. If several table styles are flagged as
                    // default, the last one in the list is used.
                    if( styleNode.styleType == StyleValues.Table && styleNode.defaultStyle == defaultStyle)
                    {
                        foundStyle = styleNode;
                    }
                    
                    styleNode = styleNode.next;
                }
                while(styleNode != null);
            }

            // The chosen style's table-properties element is handed to getTableProperties to fill
            // docxTblPr. If no default table style exists, nothing is changed.
            if(foundStyle != null)
                getTableProperties(docxInfo, foundStyle.tblPrElement, docxTblPr, 1);

            return 1;

    }

    /// <summary>
    /// Stores the justification's attribute text, for example "center", in
    /// docxTblPr.tableJustification rather than the enum value.
    /// </summary>
    internal static int getTableJustification(TableJustification tableJustification, DocxTblPr docxTblPr)
    {

            EnumValue<TableRowAlignmentValues> enumValue = tableJustification.Val;

            // When the attribute carries no value, the existing tableJustification is kept.
            if(enumValue.HasValue)
                docxTblPr.tableJustification = tableJustification.Val.InnerText;

            return 1;
    }

    /// <summary>
    /// The theme's text2 colour (its second dark colour, as an RGB value or a system colour's last
    /// value), packed as HexColorToUInt packs it; uint.MaxValue for any other name or when the
    /// theme gives none.
    /// </summary>
    internal static uint getThemeColor(DocxInfo docxInfo, string themeColor)
    {

        {
            var colorScheme = docxInfo.docPart.ThemePart.Theme.ThemeElements.ColorScheme;
            // Only the name "text2" is recognised. Any other name falls through to the
            // uint.MaxValue result.
            if (colorScheme !=null && themeColor == "text2")
            {
                if (colorScheme.Dark2Color != null)
                {
                    if (colorScheme.Dark2Color.HasChildren)
                    {
                        // The children of the second dark colour are checked in document order.
                        // The first RGB child with a Val, or the first system-colour child with a
                        // LastColor, supplies the result.
                        var child = colorScheme.Dark2Color.GetFirstChild<OpenXmlElement>();

                        if(child != null)
                        {
                            do
                            {
                                if (child is DocumentFormat.OpenXml.Drawing.RgbColorModelHex rgbColor && rgbColor.Val != null)
                                {
                                    return HexColorToUInt(rgbColor.Val.Value, uint.MaxValue);
                                }
                                if (child is DocumentFormat.OpenXml.Drawing.SystemColor systemColor && systemColor.LastColor != null)
                                {
                                    return HexColorToUInt(systemColor.LastColor.Value, uint.MaxValue);
                                }
                                // Children of other colour types are skipped. If none qualifies,
                                // the loop ends and the method falls through.
                                child = child.NextSibling();
                            } while (child != null);
                        }
                    }
                }
            }
            
        }

        // This is reached when the scheme is null, the name is not "text2", or no usable colour
        // child exists. HexColorToUInt receives the same uint.MaxValue as its fallback, so callers
        // can test for that one value.
        return uint.MaxValue;
    }
}
