/*
 * Reads WordprocessingML property elements (paragraph, run, table, row and section properties,
 * font-table entries and VML shape types) into the program's own Docx* structures, and adds small
 * helpers for half-point sizes, DATE field text and Roman numerals. Each property reader walks a
 * chain of sibling elements and dispatches on the element's Open XML type. A field is overwritten
 * only when its element or attribute is present, so reading a style chain and then direct
 * formatting onto the same target layers them, and the later read wins. Style references (pStyle,
 * rStyle, tblStyle) are resolved through FindStyle and applied at the point where they appear in
 * the sibling chain. Shared state lives on docxInfo: the page DPI used for every twip-to-pixel
 * conversion, the theme fonts, the main document part, the shape-type list and the run properties
 * that a paragraph style feeds.
 */
using System;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;
using V = DocumentFormat.OpenXml.Vml;

internal partial class Module1
{
    /// <summary>
    /// Applies paragraph properties, starting at element and walking its siblings (the children of
    /// a pPr), onto docxPrgPr. With isStyle zero the properties are the paragraph's own: a pStyle
    /// first lays down that style's chain (ApplyParagraphStyle), and the style's run properties go into
    /// docxInfo.docxRunPr. docxNum, when given, receives the numbering reference. isBasedOnStyle
    /// is nonzero while a style that another one is based on is applied; its properties apply the
    /// same way. A pPr itself (as the document defaults hold it) is read through its children.
    /// Always returns 1.
    /// </summary>
    internal static int LfDxu_SetPrgPr(DocxInfo docxInfo, OpenXmlElement element, DocxPrgPr docxPrgPr, DocxNum docxNum, int isStyle, int isBasedOnStyle)
    {
        // Callers pass the first child of a pPr. When a pPr itself is passed, the recursive branch
        // reads its children, and then the loop goes on with the pPr's own next siblings.
        for (; element != null; element = element.NextSibling())
        {
            if (element is ParagraphPropertiesBaseStyle || element is ParagraphProperties)
            {
                // The recursion is what lets a document-defaults container be handed in directly.
                // Its children are applied with the same isStyle and isBasedOnStyle flags.
                LfDxu_SetPrgPr(docxInfo, element.FirstChild, docxPrgPr, docxNum, isStyle, isBasedOnStyle);
            }
            else if (element is ParagraphStyleId pStyleId)
            {
                // Inside a style definition (isStyle nonzero) a pStyle is skipped, so applying a
                // style never re-enters this branch through its own properties.
                if (isStyle == 0 && pStyleId.Val != null)
                {
                    docxPrgPr.pStyle = pStyleId.Val.Value;
                    // The id list is bounded. With prgStyleMax at 4, a fifth id is not recorded,
                    // and a null list records nothing, but the style is still applied in both
                    // cases.
                    if (docxPrgPr.prgStylesId != null && docxPrgPr.prgStylesCount < docxPrgPr.prgStyleMax)
                    {
                        docxPrgPr.prgStylesId[docxPrgPr.prgStylesCount] = docxPrgPr.pStyle;
                        docxPrgPr.prgStylesCount++;
                    }
                    // An id that FindStyle cannot resolve leaves pStyle set to that id while
                    // nothing from the style is applied.
                    DocxStyle docxStyle = FindStyle(docxInfo, docxPrgPr.pStyle);
                    if (docxStyle != null)
                    {
                        // The style's run properties land in docxInfo.docxRunPr, which is shared
                        // and read later. The schema places pStyle first in a pPr, so the direct
                        // properties that follow overwrite what the style laid down.
                        ApplyParagraphStyle(docxInfo, docxStyle, null, docxPrgPr, docxInfo.docxRunPr);
                    }
                }
            }
            else if (element is PageBreakBefore)
            {
                LfDxu_SetPageBreak(docxInfo, element, docxPrgPr);
            }
            else if (element is FrameProperties)
            {
                LfDxu_SetFrameProperty(docxInfo, element);
            }
            else if (element is WidowControl widowControl)
            {
                // GetOnOffValue receives the value laid down so far together with the element's
                // val, and its result replaces the field. Every on/off property in this file
                // follows that pattern.
                docxPrgPr.windowControl = GetOnOffValue(docxPrgPr.windowControl, widowControl.Val);
            }
            else if (element is NumberingProperties numPr)
            {
                // When docxNum is null, as when only a style's formatting is wanted, a numPr is
                // ignored. numId and ilvl are set independently, so a level with no id keeps an
                // earlier numId.
                if (docxNum != null)
                {
                    if (numPr.NumberingId != null && numPr.NumberingId.Val != null)
                    {
                        docxNum.numId = numPr.NumberingId.Val.Value;
                    }
                    if (numPr.NumberingLevelReference != null && numPr.NumberingLevelReference.Val != null)
                    {
                        docxNum.ilvl = numPr.NumberingLevelReference.Val.Value;
                    }
                }
            }
            else if (element is ParagraphBorders)
            {
                // The borders are written into the prgBorders object that docxPrgPr already holds,
                // not into a new one.
                LfDocx_Set_Att_Style_Paragraph_Border(docxInfo, element, docxPrgPr.prgBorders);
            }
            else if (element is Shading)
            {
                LfDocx_Set_Att_Style_Paragraph_Shading(docxInfo, element, docxPrgPr);
            }
            else if (element is Tabs)
            {
                // The first child of tabs is passed, so the tab-stop reader walks the individual
                // tab elements as siblings.
                LfDxu_SetTabStopProperty(docxInfo, element.FirstChild, docxPrgPr);
            }
            else if (element is SpacingBetweenLines spacing)
            {
                // Before and after are kept in points and line as written: 240ths of a line under
                // the auto rule, twips under exact and at-least.
                if (spacing.Before != null)
                {
                    // before is in twips and integer division truncates, so 240 gives 12 points
                    // and 250 also gives 12.
                    docxPrgPr.spacing.before = StringToInt(spacing.Before.Value) / 20;
                }
                if (spacing.After != null)
                {
                    docxPrgPr.spacing.after = StringToInt(spacing.After.Value) / 20;
                    // Only after gets a presence flag. A before of 0 cannot be told apart from an
                    // absent one.
                    docxPrgPr.hasSpacingAfter = true;
                }
                if (spacing.BeforeLines != null)
                {
                    // beforeLines and afterLines are in hundredths of a line and are stored
                    // unconverted, so 100 means one line.
                    docxPrgPr.spacing.beforeLines = spacing.BeforeLines.Value;
                }
                if (spacing.AfterLines != null)
                {
                    docxPrgPr.spacing.afterLines = spacing.AfterLines.Value;
                }
                if (spacing.BeforeAutoSpacing != null)
                {
                    // An absent auto-spacing attribute leaves the earlier 1 or 0 in place. A
                    // present one always sets the field.
                    docxPrgPr.hasAutoSpacingBefore = OnOffValue.ToBoolean(spacing.BeforeAutoSpacing) ? 1 : 0;
                }
                if (spacing.AfterAutoSpacing != null)
                {
                    docxPrgPr.hasAutoSpacingAfter = OnOffValue.ToBoolean(spacing.AfterAutoSpacing) ? 1 : 0;
                }
                if (spacing.Line != null)
                {
                    // For example, 360 means 1.5 lines under the auto rule and 18 points under
                    // exact or at-least. The rule is only interpreted once both values are read.
                    docxPrgPr.spacing.line = StringToInt(spacing.Line.Value);
                }
                if (spacing.LineRule != null)
                {
                    docxPrgPr.spacing.lineRule = spacing.LineRule.Value;
                }
            }
            else if (element is Indentation)
            {
                LfDxu_GetIndentation(docxInfo, element, docxPrgPr);
            }
            else if (element is ContextualSpacing)
            {
                LfDxu_GetContextualSpacing(docxInfo, element, docxPrgPr);
            }
            else if (element is Justification justification)
            {
                if (justification.Val != null)
                {
                    docxPrgPr.justification = justification.Val.Value;
                }
            }
            else if (element is TextAlignment textAlignment)
            {
                if (textAlignment.Val != null)
                {
                    docxPrgPr.textAlignment = textAlignment.Val.Value;
                }
            }
            else if (element is BiDi biDi)
            {
                // The bidi flag is stored in textDirection.
                docxPrgPr.textDirection = GetOnOffValue(docxPrgPr.textDirection, biDi.Val);
            }
            else if (element is ConditionalFormatStyle && docxPrgPr.cnfStyle != null)
            {
                // cnfStyle is read only when the target already has a holder for it. Otherwise the
                // element is skipped.
                LfDocx_Set_CNFStyle_Style(docxInfo, element, docxPrgPr.cnfStyle);
            }
        }
        // No path returns anything else, so callers cannot learn from the result whether anything
        // was applied.
        return 1;
    }

    /// <summary>
    /// Applies run properties, starting at element and walking its siblings (the children of an
    /// rPr), onto docxRunPr. With isStyle zero an rStyle first lays down that character style's
    /// chain (ApplyCharacterStyle). Theme fonts resolve through the theme when one was read. An rPr itself (as
    /// the document defaults hold it) is read through its children. Always returns 1.
    /// </summary>
    internal static int LfDocx_Set_Att_Style_Paragraph(DocxInfo docxInfo, OpenXmlElement element, DocxRunPr docxRunPr, int isStyle)
    {
        // The walk is the same as for paragraph properties: pass the first child of an rPr, or the
        // rPr itself to have its children read.
        for (; element != null; element = element.NextSibling())
        {
            if (element is RunPropertiesBaseStyle || element is RunProperties)
            {
                LfDocx_Set_Att_Style_Paragraph(docxInfo, element.FirstChild, docxRunPr, isStyle);
            }
            else if (element is RunStyle runStyle)
            {
                // As with pStyle, a style reference is ignored while a style is being read. rStyle
                // comes first in an rPr, so the direct properties after it override the character
                // style.
                if (isStyle == 0 && runStyle.Val != null)
                {
                    DocxStyle docxStyle = FindStyle(docxInfo, runStyle.Val.Value);
                    if (docxStyle != null)
                    {
                        ApplyCharacterStyle(docxInfo, docxStyle, null, docxRunPr);
                    }
                }
            }
            else if (element is RunFonts runFonts)
            {
                // Theme font names are used only when both the major and the minor theme fonts
                // were read. Otherwise the theme attributes are ignored and explicit names stand.
                bool haveTheme = docxInfo.docxThemeFonts.major != null && docxInfo.docxThemeFonts.minor != null;
                if (runFonts.Ascii != null)
                {
                    docxRunPr.fontAscii = runFonts.Ascii.Value;
                }
                if (runFonts.HighAnsi != null)
                {
                    docxRunPr.fontHighAnsi = runFonts.HighAnsi.Value;
                }
                if (runFonts.ComplexScript != null)
                {
                    docxRunPr.fontCs = runFonts.ComplexScript.Value;
                }
                // The theme attributes are checked after the explicit names. When both are present
                // and a theme exists, the theme result replaces the explicit name, which is handed
                // to GetThemeFont as its third argument.
                if (runFonts.AsciiTheme != null && haveTheme)
                {
                    docxRunPr.fontAscii = GetThemeFont(docxInfo, runFonts.AsciiTheme.Value, docxRunPr.fontAscii);
                }
                if (runFonts.HighAnsiTheme != null && haveTheme)
                {
                    docxRunPr.fontHighAnsi = GetThemeFont(docxInfo, runFonts.HighAnsiTheme.Value, docxRunPr.fontHighAnsi);
                }
                if (runFonts.ComplexScriptTheme != null && haveTheme)
                {
                    docxRunPr.fontCs = GetThemeFont(docxInfo, runFonts.ComplexScriptTheme.Value, docxRunPr.fontCs);
                }
                if (runFonts.Hint != null)
                {
                    // The hint is stored as read and does not change which font slot was filled.
                    docxRunPr.fontHint = runFonts.Hint.Value;
                }
            }
            else if (element is Bold bold)
            {
                docxRunPr.bold = GetOnOffValue(docxRunPr.bold, bold.Val);
            }
            else if (element is BoldComplexScript boldCs)
            {
                docxRunPr.boldCs = GetOnOffValue(docxRunPr.boldCs, boldCs.Val);
            }
            else if (element is Italic italic)
            {
                docxRunPr.italic = GetOnOffValue(docxRunPr.italic, italic.Val);
            }
            else if (element is ItalicComplexScript italicCs)
            {
                docxRunPr.italicCs = GetOnOffValue(docxRunPr.italicCs, italicCs.Val);
            }
            else if (element is Caps caps)
            {
                docxRunPr.caps = GetOnOffValue(docxRunPr.caps, caps.Val);
            }
            else if (element is SmallCaps smallCaps)
            {
                docxRunPr.smallCaps = GetOnOffValue(docxRunPr.smallCaps, smallCaps.Val);
            }
            else if (element is Strike strike)
            {
                docxRunPr.strike = GetOnOffValue(docxRunPr.strike, strike.Val);
            }
            else if (element is DoubleStrike doubleStrike)
            {
                docxRunPr.Doublestrike = GetOnOffValue(docxRunPr.Doublestrike, doubleStrike.Val);
            }
            else if (element is Outline outline)
            {
                docxRunPr.outline = GetOnOffValue(docxRunPr.outline, outline.Val);
            }
            else if (element is Shadow shadow)
            {
                docxRunPr.shadow = GetOnOffValue(docxRunPr.shadow, shadow.Val);
            }
            else if (element is Emboss emboss)
            {
                docxRunPr.emboss = GetOnOffValue(docxRunPr.emboss, emboss.Val);
            }
            else if (element is Imprint imprint)
            {
                docxRunPr.imprint = GetOnOffValue(docxRunPr.imprint, imprint.Val);
            }
            else if (element is Vanish vanish)
            {
                docxRunPr.vanish = GetOnOffValue(docxRunPr.vanish, vanish.Val);
            }
            else if (element is RightToLeftText rtl)
            {
                docxRunPr.RightToLeft = GetOnOffValue(docxRunPr.RightToLeft, rtl.Val);
            }
            else if (element is ComplexScript cs)
            {
                docxRunPr.cs = GetOnOffValue(docxRunPr.cs, cs.Val);
            }
            else if (element is Color color)
            {
                // "auto" leaves the colour to the background: the run keeps its colour and is
                // marked automatic.
                if (color.Val != null)
                {
                    // Only the exact spellings "auto" and "Auto" count as automatic. Any other
                    // text, such as "FF0000", goes to HexColorToUInt together with the current
                    // colour.
                    if (color.Val.Value.Equals("auto") || color.Val.Value.Equals("Auto"))
                    {
                        docxRunPr.autoClr = 1;
                    }
                    else
                    {
                        docxRunPr.color = HexColorToUInt(color.Val.Value, docxRunPr.color);
                        // Clearing autoClr lets a concrete colour in direct formatting override an
                        // automatic colour set by a style.
                        docxRunPr.autoClr = 0;
                    }
                }
            }
            else if (element is Spacing spacing)
            {
                if (spacing.Val != null)
                {
                    // Character spacing is in twips and is kept unconverted. For example, 20 means
                    // one point of extra space.
                    docxRunPr.spacing = spacing.Val.Value;
                }
            }
            else if (element is CharacterScale characterScale)
            {
                if (characterScale.Val != null)
                {
                    // The scale is a percentage kept as written, so 200 means double width.
                    docxRunPr.characterScale = characterScale.Val.Value;
                }
            }
            else if (element is Kern kern)
            {
                if (kern.Val != null)
                {
                    // Kerning is a half-point size threshold and is stored unconverted after the
                    // cast to int.
                    docxRunPr.kern = (int)kern.Val.Value;
                }
            }
            else if (element is Position position)
            {
                if (position.Val != null)
                {
                    // The position is a string in half-points, raised or lowered, and is parsed
                    // but not scaled.
                    docxRunPr.position = StringToInt(position.Val.Value);
                }
            }
            else if (element is FontSize fontSize)
            {
                if (fontSize.Val != null)
                {
                    // Sizes stay in half-points, so sz="24" stores 24, which is a 12-point font.
                    docxRunPr.fontSize = docx_ConvertFromHpsMeasure(fontSize.Val.Value);
                }
            }
            else if (element is FontSizeComplexScript fontSizeCs)
            {
                if (fontSizeCs.Val != null)
                {
                    docxRunPr.fontSizeCs = docx_ConvertFromHpsMeasure(fontSizeCs.Val.Value);
                }
            }
            else if (element is Highlight highlight)
            {
                if (highlight.Val != null)
                {
                    docxRunPr.highlight = highlight.Val.Value;
                }
            }
            else if (element is Underline underline)
            {
                // An underline with no val means single. An explicit "none" is stored as it is,
                // which is how a run clears an underline inherited from a style.
                docxRunPr.underline = underline.Val != null ? underline.Val.Value : UnderlineValues.Single;
            }
            else if (element is Border border)
            {
                // The border is written into the boxText object that docxRunPr already holds.
                LfDocx_Set_Run_Border(border, docxRunPr.boxText);
            }
            else if (element is Shading shading)
            {
                // A missing fill or an exact lowercase "auto" leaves shade and shadeColor as they
                // were. Otherwise 0xFFFFFFFF goes to the parser as its second argument.
                if (shading.Fill != null && !shading.Fill.Value.Equals("auto"))
                {
                    docxRunPr.shade = true;
                    docxRunPr.shadeColor = HexColorToUInt(shading.Fill.Value, 0xFFFFFFFF);
                }
            }
            else if (element is FitText fitText)
            {
                if (fitText.Val != null)
                {
                    // The width is in twips and is turned into pixels at the page DPI.
                    docxRunPr.fitText.val = TwipsToPixels(docxInfo.pageDPI, (int)fitText.Val.Value);
                }
                if (fitText.Id != null)
                {
                    // The id is stored so that runs sharing one fit-text region can be grouped
                    // later.
                    docxRunPr.fitText.id = fitText.Id.Value;
                }
            }
            else if (element is VerticalTextAlignment verticalAlignment)
            {
                if (verticalAlignment.Val != null)
                {
                    docxRunPr.VerticalPosition = verticalAlignment.Val.Value;
                }
            }
            else if (element is Languages languages)
            {
                if (languages.Val != null)
                {
                    docxRunPr.lang = languages.Val.Value;
                }
                if (languages.Bidi != null)
                {
                    // Only the default and bidi languages are kept. The eastAsia language is not
                    // read.
                    docxRunPr.bidi = languages.Bidi.Value;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Reads table properties, starting at element and walking its siblings (the children of a
    /// tblPr), into docxTblPr. With isStyle zero a tblStyle first lays down that table style's
    /// table-level properties (ApplyStyle). Always returns 1.
    /// </summary>
    internal static int getTableProperties(DocxInfo docxInfo, OpenXmlElement element, DocxTblPr docxTblPr, int isStyle)
    {
        // The walk is the same as for the other readers: pass the first child of a tblPr.
        for (; element != null; element = element.NextSibling())
        {
            if (element is TableStyle tableStyle)
            {
                if (isStyle == 0 && tableStyle.Val != null)
                {
                    // The id is stored even when FindStyle cannot resolve it.
                    docxTblPr.tblSyleID = tableStyle.Val.Value;
                    DocxStyle docxStyle = FindStyle(docxInfo, docxTblPr.tblSyleID);
                    if (docxStyle != null)
                    {
                        // Null paragraph and run targets make ApplyStyle apply only the style's
                        // table-level properties. The later siblings of the tblPr then override
                        // them.
                        ApplyStyle(docxInfo, docxStyle, docxTblPr, null, null);
                    }
                }
            }
            else if (element is TableWidth tableWidth)
            {
                // A width needs both value and type. Either one alone leaves tableWidth and
                // percentTableWidth unchanged.
                if (tableWidth.Width != null && tableWidth.Type != null)
                {
                    // For example, w:w of 2500 with type pct is 50 percent, so percentTableWidth
                    // becomes 2500. Any other type resets it to 0.
                    docxTblPr.tableWidth = TableUnitWidthStringToPixels(docxInfo, tableWidth.Type.Value, tableWidth.Width.Value);
                    // A percentage width is kept in fiftieths of a percent for the layout to apply.
                    docxTblPr.percentTableWidth = tableWidth.Type.Value == TableWidthUnitValues.Pct ? StringToInt(tableWidth.Width.Value) : 0;
                }
            }
            else if (element is TableIndentation)
            {
                getTableIndent(docxInfo, element, docxTblPr);
            }
            else if (element is TableBorders)
            {
                // Borders and default cell margins are read from the first child into objects that
                // docxTblPr already holds.
                getTableBorders(docxInfo, element.FirstChild, docxTblPr.tableBorder);
            }
            else if (element is TableCellMarginDefault)
            {
                getTableCellMargins(docxInfo, element.FirstChild, docxTblPr.defCellMargin);
            }
            else if (element is TableLook)
            {
                getTableLook(docxInfo, element, docxTblPr.tableLook);
            }
            else if (element is TableJustification tableJustification)
            {
                getTableJustification(tableJustification, docxTblPr);
            }
            else if (element is TableLayout tableLayout)
            {
                if (tableLayout.Type != null)
                {
                    docxTblPr.tableLayout = tableLayout.Type.Value;
                }
            }
            else if (element is TableStyleRowBandSize rowBandSize)
            {
                if (rowBandSize.Val != null)
                {
                    docxTblPr.rowBandSize = rowBandSize.Val.Value;
                }
            }
            else if (element is TableStyleColumnBandSize colBandSize)
            {
                if (colBandSize.Val != null)
                {
                    docxTblPr.colBandSize = colBandSize.Val.Value;
                }
            }
            else if (element is TablePositionProperties tblpPr)
            {
                // Any tblpPr marks the table as floating, even one with no attributes.
                docxTblPr.floatTable = 1;
                if (tblpPr.TablePositionX != null)
                {
                    // The X and Y offsets are in twips and become pixels at the page DPI.
                    docxTblPr.tblpX = TwipsToPixels(docxInfo.pageDPI, tblpPr.TablePositionX.Value);
                }
                if (tblpPr.TablePositionY != null)
                {
                    docxTblPr.tblpY = TwipsToPixels(docxInfo.pageDPI, tblpPr.TablePositionY.Value);
                }
                if (tblpPr.VerticalAnchor != null)
                {
                    // The anchors and alignments are kept as their XML text, such as "page" or
                    // "center", not as enum values.
                    docxTblPr.verticalAnchor = tblpPr.VerticalAnchor.InnerText;
                }
                if (tblpPr.HorizontalAnchor != null)
                {
                    docxTblPr.horizontalAnchor = tblpPr.HorizontalAnchor.InnerText;
                }
                if (tblpPr.TablePositionXAlignment != null)
                {
                    docxTblPr.tblXAlighmnet = tblpPr.TablePositionXAlignment.InnerText;
                }
                if (tblpPr.TablePositionYAlignment != null)
                {
                    docxTblPr.tblYAlighmnet = tblpPr.TablePositionYAlignment.InnerText;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Reads table row properties, starting at element and walking its siblings (the children of
    /// a trPr), into docxTblPr.row. A row height with no rule is a minimum. Always returns 1.
    /// </summary>
    internal static int ReadTableRowProperties(DocxInfo docxInfo, OpenXmlElement element, DocxTblPr docxTblPr)
    {
        // Writes go into the single row object held by docxTblPr. Properties missing from this
        // trPr keep whatever the row already held.
        DocxTableRow row = docxTblPr.row;
        for (; element != null; element = element.NextSibling())
        {
            if (element is CantSplit cantSplit)
            {
                // An element with no val means on, and only an explicit "on" counts. "off" gives
                // false.
                row.isCantSplit = cantSplit.Val == null || cantSplit.Val.Value == OnOffOnlyValues.On;
            }
            else if (element is TableRowHeight rowHeight)
            {
                if (rowHeight.Val != null)
                {
                    // The height is in twips and becomes pixels at the page DPI.
                    row.height.value = TwipsToPixels(docxInfo.pageDPI, (int)rowHeight.Val.Value);
                }
                // The rule is set whenever the element is present, even without a val, which
                // leaves the earlier height value in place.
                row.height.rule = rowHeight.HeightType != null ? rowHeight.HeightType.Value : HeightRuleValues.AtLeast;
            }
            else if (element is TableHeader tableHeader)
            {
                // This uses the same rule as cantSplit, but the result is stored as 1 or 0.
                row.bTableHeader = tableHeader.Val == null || tableHeader.Val.Value == OnOffOnlyValues.On ? 1 : 0;
            }
            else if (element is GridBefore gridBefore)
            {
                if (gridBefore.Val != null)
                {
                    // gridBefore and gridAfter are counts of grid columns skipped before the first
                    // cell and after the last cell, stored unconverted.
                    row.gridBefore = gridBefore.Val.Value;
                }
            }
            else if (element is GridAfter gridAfter)
            {
                if (gridAfter.Val != null)
                {
                    row.gridAfter = gridAfter.Val.Value;
                }
            }
            else if (element is WidthBeforeTableRow widthBefore)
            {
                if (widthBefore.Width != null && widthBefore.Type != null)
                {
                    // The widths before and after the row, and the cell spacing, go through the
                    // same unit conversion as the table width and need both value and type.
                    row.widthBefore = TableUnitWidthStringToPixels(docxInfo, widthBefore.Type.Value, widthBefore.Width.Value);
                }
            }
            else if (element is WidthAfterTableRow widthAfter)
            {
                if (widthAfter.Width != null && widthAfter.Type != null)
                {
                    row.widthAfter = TableUnitWidthStringToPixels(docxInfo, widthAfter.Type.Value, widthAfter.Width.Value);
                }
            }
            else if (element is TableCellSpacing cellSpacing)
            {
                if (cellSpacing.Width != null && cellSpacing.Type != null)
                {
                    row.cellSpacing = TableUnitWidthStringToPixels(docxInfo, cellSpacing.Type.Value, cellSpacing.Width.Value);
                }
            }
            else if (element is TableJustification justification)
            {
                if (justification.Val != null)
                {
                    row.align = justification.Val.Value;
                }
            }
            else if (element is Hidden hidden)
            {
                row.isHidden = GetOnOffValue(row.isHidden, hidden.Val);
            }
            else if (element is ConditionalFormatStyle && row.cnfStyle != null)
            {
                LfDocx_Set_CNFStyle_Style(docxInfo, element, row.cnfStyle);
            }
        }
        return 1;
    }

    /// <summary>
    /// Reads a section's sectPr into docxSectPr: page size and margins in pixels (a US Letter page
    /// with 1-inch margins when the section leaves them out), columns, page borders, the title
    /// page flag, page numbering and the header and footer references with their parts. The
    /// header and footer heights stay 0 until the header and footer are measured.
    /// </summary>
    internal static unsafe int ReadSectionProperties(DocxInfo docxInfo, SectionProperties sectionProperties, DocxSectPr docxSectPr, DocxWindows._PAGEINFO* pPageInfo)
    {
        // The defaults below are set before the loop so that any element the sectPr leaves out
        // keeps them. At 96 DPI the page is 816 by 1056 pixels, with margins of 96 and header and
        // footer distances of 48.
        double dpi = docxInfo.pageDPI;
        OpenXmlElement columns = null;
        docxSectPr.pageWidth = 8.5 * dpi;
        docxSectPr.pageHeight = 11 * dpi;
        docxSectPr.marginTop = docxSectPr.marginBottom = docxSectPr.marginLeft = docxSectPr.marginRight = dpi;
        docxSectPr.marginHeader = docxSectPr.marginFooter = 0.5 * dpi;
        docxSectPr.widthScaleFactor = 1.0;
        docxSectPr.numberFormat = NumberFormatValues.Decimal;
        // The gutter, orientation, title page and section type get no default here, so they keep
        // whatever docxSectPr held before.
        for (OpenXmlElement element = sectionProperties.FirstChild; element != null; element = element.NextSibling())
        {
            if (element is PageSize pageSize)
            {
                if (pageSize.Width != null)
                {
                    docxSectPr.pageWidth = TwipsToPixels(dpi, (int)pageSize.Width.Value);
                }
                if (pageSize.Height != null)
                {
                    docxSectPr.pageHeight = TwipsToPixels(dpi, (int)pageSize.Height.Value);
                }
                if (pageSize.Orient != null)
                {
                    docxSectPr.pageOrient = pageSize.Orient.Value;
                }
            }
            else if (element is PageMargin pageMargin)
            {
                if (pageMargin.Top != null)
                {
                    // Top and bottom margins may be negative in WordprocessingML, and only their
                    // size is kept, so -1440 at 96 DPI gives 96 pixels.
                    docxSectPr.marginTop = TwipsToPixels(dpi, Math.Abs(pageMargin.Top.Value));
                }
                if (pageMargin.Bottom != null)
                {
                    docxSectPr.marginBottom = TwipsToPixels(dpi, Math.Abs(pageMargin.Bottom.Value));
                }
                if (pageMargin.Left != null)
                {
                    docxSectPr.marginLeft = TwipsToPixels(dpi, (int)pageMargin.Left.Value);
                }
                if (pageMargin.Right != null)
                {
                    docxSectPr.marginRight = TwipsToPixels(dpi, (int)pageMargin.Right.Value);
                }
                if (pageMargin.Header != null)
                {
                    docxSectPr.marginHeader = TwipsToPixels(dpi, (int)pageMargin.Header.Value);
                }
                if (pageMargin.Footer != null)
                {
                    docxSectPr.marginFooter = TwipsToPixels(dpi, (int)pageMargin.Footer.Value);
                }
                if (pageMargin.Gutter != null)
                {
                    docxSectPr.marginGutter = TwipsToPixels(dpi, (int)pageMargin.Gutter.Value);
                }
            }
            else if (element is Columns)
            {
                // Columns are only remembered here. When the section has none, null goes to the
                // column parser after the loop.
                columns = element;
            }
            else if (element is PageBorders)
            {
                BrabeRioPageBorderOpenXmlParser(docxInfo, element, docxSectPr.pageBorders);
                // The flag is set whether or not the parser found any border sides.
                docxSectPr.havePageBorders = 1;
            }
            else if (element is TitlePage titlePage)
            {
                docxSectPr.titlePage = GetOnOffValue(docxSectPr.titlePage, titlePage.Val);
            }
            else if (element is GutterOnRight gutterOnRight)
            {
                docxSectPr.gutterOnRight = GetOnOffValue(docxSectPr.gutterOnRight, gutterOnRight.Val);
            }
            else if (element is PageNumberType pageNumberType)
            {
                if (pageNumberType.Start != null)
                {
                    docxSectPr.numberStart = pageNumberType.Start.Value;
                    // The flag separates an explicit start of 0 from an absent start.
                    docxSectPr.bNumberStart = 1;
                }
                if (pageNumberType.Format != null)
                {
                    docxSectPr.numberFormat = pageNumberType.Format.Value;
                }
            }
            else if (element is SectionType sectionType)
            {
                if (sectionType.Val != null)
                {
                    docxSectPr.sectionType = sectionType.Val.Value;
                }
            }
            else if (element is HeaderFooterReferenceType reference && reference.Id != null)
            {
                // The header and footer reference types share this base type, so one branch
                // handles both and isHeader picks the target.
                bool isHeader = element is HeaderReference;
                DocxHeaderFooter headerFooter = isHeader ? docxSectPr.headerRef : docxSectPr.footerRef;
                // A reference with no type fills the default slot. A second reference of the same
                // type overwrites the first.
                HeaderFooterValues type = reference.Type != null ? reference.Type.Value : HeaderFooterValues.Default;
                DocxHeaderFooterRef docxRef = type == HeaderFooterValues.First ? headerFooter.first : type == HeaderFooterValues.Even ? headerFooter.even : headerFooter.@default;
                docxRef.id = reference.Id.Value;
                // The id is resolved against the main document part's relationships. The "as"
                // casts leave the part and its root element null when the target is not the
                // expected part type.
                OpenXmlPart part = docxInfo.docPart.GetPartById(docxRef.id);
                if (isHeader)
                {
                    docxRef.headerPart = part as HeaderPart;
                    docxRef.element = docxRef.headerPart?.Header;
                }
                else
                {
                    docxRef.footerPart = part as FooterPart;
                    docxRef.element = docxRef.footerPart?.Footer;
                }
                // Any reference with an id sets the flag, even one whose part did not resolve.
                docxSectPr.haveHeaderFooter = true;
            }
        }
        // The columns are laid out last, since their widths come from the page and the margins.
        BrabeRioSectcolsOpenXmlParser(docxInfo, columns, docxSectPr);
        return 1;
    }

    /// <summary>
    /// Reads one font of the font table: its names, panose, character set, pitch and family, and
    /// the relationship ids of its embedded forms. Always returns 1.
    /// </summary>
    internal static int LfDxu_GetFont(DocxInfo docxInfo, Font font, DocxFont docxFont)
    {
        if (font.Name != null)
        {
            // Each value is taken only when present, so a DocxFont reused across fonts keeps older
            // values for attributes that this font lacks.
            docxFont.name = font.Name.Value;
        }
        if (font.AltName != null && font.AltName.Val != null)
        {
            docxFont.altName = font.AltName.Val.Value;
        }
        if (font.Panose1Number != null && font.Panose1Number.Val != null)
        {
            // The panose value and the character set arrive as hexadecimal text.
            docxFont.panose1 = HexStringToBytes(font.Panose1Number.Val.Value);
        }
        if (font.FontCharSet != null && font.FontCharSet.Val != null)
        {
            docxFont.charSet = HexToByte(font.FontCharSet.Val.Value);
        }
        if (font.Pitch != null && font.Pitch.Val != null)
        {
            docxFont.pitch = (byte)font.Pitch.Val.Value;
        }
        if (font.FontFamily != null && font.FontFamily.Val != null)
        {
            docxFont.fontFamily = (byte)font.FontFamily.Val.Value;
        }
        // The null-conditional chain gives null for an embedding that is absent or has no
        // relationship id.
        docxFont.pszEmbedRegularFont = font.EmbedRegularFont?.Id?.Value;
        docxFont.pszEmbedBoldFont = font.EmbedBoldFont?.Id?.Value;
        docxFont.pszEmbedItalicFont = font.EmbedItalicFont?.Id?.Value;
        docxFont.pszEmbedBoldItalicFont = font.EmbedBoldItalicFont?.Id?.Value;
        return 1;
    }

    /// <summary>
    /// Reads a VML shape type (v:shapetype) into a DocxShapeType appended to
    /// docxInfo.docxShapeTypes: its id, coordinate size, adjust values, path, formulas, text box
    /// rectangle and text path.
    /// </summary>
    internal static void ReadShapeType(DocxInfo docxInfo, OpenXmlElement item)
    {
        // The cast requires a v:shapetype. Any other element type throws.
        V.Shapetype shapetype = (V.Shapetype)item;
        DocxShapeType shapeType = new DocxShapeType();
        // The new shape type is appended to a singly linked list through first and last, so the
        // list keeps the order of reading.
        if (docxInfo.docxShapeTypes.first == null)
        {
            docxInfo.docxShapeTypes.first = shapeType;
        }
        else
        {
            docxInfo.docxShapeTypes.last.next = shapeType;
        }
        docxInfo.docxShapeTypes.last = shapeType;
        shapeType.id = shapetype.Id?.Value;
        shapeType.path = shapetype.EdgePath?.Value;
        if (shapetype.CoordinateSize != null)
        {
            // A coordsize such as "21600,21600" sets both sizes. Any other number of parts leaves
            // coordsize and useCoordSize untouched.
            string[] size = SplitValue(shapetype.CoordinateSize.Value, ",");
            if (size.Length == 2)
            {
                shapeType.coordsize.width = StringToInt(size[0]);
                shapeType.coordsize.height = StringToInt(size[1]);
                shapeType.coordsize.useCoordSize = true;
            }
        }
        if (shapetype.Adjustment != null)
        {
            // Empty places keep 0, as in "5400,,10800".
            string[] adjust = shapetype.Adjustment.Value.Split(',');
            // Values beyond the array's length are dropped. For example, ",5400" gives slot 0 the
            // value 0 and slot 1 the value 5400.
            for (int i = 0; i < adjust.Length && i < shapeType.adjustArray.Length; i++)
            {
                shapeType.adjustArray[i] = adjust[i].Trim().Length > 0 ? StringToInt(adjust[i]) : 0;
            }
            // The first two slots are copied out. With a single value such as "5400", adjust2 gets
            // whatever slot 1 already holds.
            shapeType.adjust1 = (int)shapeType.adjustArray[0];
            shapeType.adjust2 = (int)shapeType.adjustArray[1];
        }
        if (shapetype.OptionalNumber != null)
        {
            shapeType.optionShapeNumber = true;
            // The optional number is stored with a flag, so a number of 0 can be told apart from
            // none.
            shapeType.optionNumber = shapetype.OptionalNumber.Value;
        }
        for (OpenXmlElement child = shapetype.FirstChild; child != null; child = child.NextSibling())
        {
            if (child is V.Formulas)
            {
                // The flag is set before the formulas are read, whatever ReadFormulas then finds.
                shapeType.formulas = true;
                ReadFormulas(shapeType, child);
            }
            else if (child is V.Path path)
            {
                if (path.TextboxRectangle != null)
                {
                    // The text box rectangle is kept as raw characters and is not parsed here.
                    shapeType.textBoxRect = path.TextboxRectangle.Value.ToCharArray();
                }
            }
            else if (child is V.TextPath)
            {
                // Each v:textpath gets a fresh object, so a second one replaces the first.
                shapeType.textPath = new DocxTextPath();
                ReadTextPath(docxInfo, child, shapeType.textPath);
            }
        }
    }

    /// <summary>
    /// Converts a half-point measure to half-points: a plain number is taken as it is and a
    /// "pt" value is doubled, so "24" and "12pt" both give 24.
    /// </summary>
    internal static int docx_ConvertFromHpsMeasure(string value)
    {
        // Math.Round rounds half to even here, so "10.25pt" gives 20.5 and then 20, while "12.5pt"
        // gives 25.
        if (value.EndsWith("pt"))
        {
            return (int)Math.Round(Convert.ToDouble(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture) * 2);
        }
        // Without the "pt" suffix the text is parsed as a half-point count.
        return StringToInt(value);
    }

    /// <summary>
    /// The text of a DATE field: today's date in the picture of its \@ switch, or M/d/yyyy when
    /// it has none. The picture's letters are Word's (d, M, y, h, H, m, s, AM/PM); quoted text
    /// stays as written.
    /// </summary>
    internal static string doc_WinGetTime(string fldText)
    {
        string picture = "M/d/yyyy";
        // Only the first \@ switch is looked at.
        int at = fldText.IndexOf("\\@");
        if (at >= 0)
        {
            string rest = fldText.Substring(at + 2).Trim();
            // A quoted picture runs to the next quote. For example, DATE \@ "MMMM d, yyyy" gives
            // "MMMM d, yyyy". With no closing quote, everything after the opening quote is used.
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                picture = end > 0 ? rest.Substring(1, end - 1) : rest.Substring(1);
            }
            else if (rest.Length > 0)
            {
                // An unquoted picture ends at the first space.
                picture = SplitValue(rest, " ")[0];
            }
        }
        // AM/PM in either case becomes the .NET designator "tt", and single quotes become double
        // quotes, so literal text stays quoted for the .NET formatter.
        picture = picture.Replace("AM/PM", "tt").Replace("am/pm", "tt").Replace("'", "\"");
        // The en-US culture fixes the month names and the AM/PM designators whatever the machine's
        // culture, and the time is the local clock.
        return DateTime.Now.ToString(picture, new CultureInfo("en-US"));
    }

    /// <summary>
    /// Roman numerals, upper or lower case. Thousands repeat M, so 2024 gives MMXXIV; numbers
    /// below 1 give an empty string.
    /// </summary>
    internal static string LfDxg_Roman(int number, bool isUpper)
    {
        // The subtractive pairs sit between the plain values in descending order, so the greedy
        // loop needs no special cases. For example, 1994 takes M, CM, XC and IV to give MCMXCIV.
        int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] letters = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
        string text = "";
        for (int i = 0; i < values.Length; i++)
        {
            // Each value is taken as many times as it fits before moving to the next smaller one.
            // Zero or a negative number never enters the loop.
            while (number >= values[i])
            {
                text += letters[i];
                number -= values[i];
            }
        }
        // Lower case is made from the finished upper-case text.
        return isUpper ? text : text.ToLower();
    }
}
