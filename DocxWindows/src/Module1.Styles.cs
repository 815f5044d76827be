/*
 * Loads a Word document's style definitions into a singly linked list of DocxStyle records on
 * docxInfo.docxStyles and builds the default paragraph and run properties from the theme,
 * DocDefaults and any styles marked as default. FindStyle searches that list by id, so ReadStyles
 * must run before FindStyle, GetStyleNumId, ApplyStyle, ApplyParagraphStyle and
 * ApplyCharacterStyle. The Apply methods resolve the basedOn chain by recursion, base first, so
 * derived settings overwrite inherited ones; the paragraph and character variants also follow link
 * between a paired paragraph and character style. The remaining methods read table style sections
 * and the table grid, narrowing grid columns that run into a square-wrapped object, and fill a
 * native table drawing structure.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;
using ltdrw = RasterDrawing;

internal partial class Module1
{
    /// <summary>
    /// Returns 1 on every path, including when the document has no styles part. The work happens in
    /// a fixed order: theme, style list, creation of the four default property objects,
    /// DocDefaults, the copies to the NoStyle pair, then every style flagged as default.
    /// </summary>
    internal static int ReadStyles(DocxInfo docxInfo)
    {
        OpenXmlElement? styleChild;
        StyleDefinitionsPart? stylesPart;
        DocxStyle? docxStyle;
        OpenXmlElement? element;
        Style? style;
        int stylesCount = 0;
        // The theme is parsed first, before any style or default is read.
        if (docxInfo.docPart.ThemePart != null)
        {
            BrabeRioThemParser(docxInfo);
            BrabeRioThemeColor(docxInfo);
        }
        stylesPart = docxInfo.docPart.StyleDefinitionsPart;
        // Without a styles part no styles are listed, but the default property objects below are
        // still created, so later code can rely on them existing.
        if (stylesPart != null && stylesPart.Styles.StylesPart != null)
        {
            for (element = stylesPart.Styles.FirstChild; element != null; element = element.NextSibling())
            {
                if (element is Style)
                {
                    // Counts every style element, including ones without a StyleId, and the total
                    // is passed to InitParagraphProperties.
                    stylesCount++;
                    style = (Style)element;
                    // Styles are appended in document order and duplicates are kept; FindStyle returns
                    // the first one with a matching id.
                    if (docxInfo.docxStyles.first == null)
                    {
                        // First style: first and last both point at the new node.
                        docxInfo.docxStyles.last = new DocxStyle();
                        docxInfo.docxStyles.first = docxInfo.docxStyles.last;
                        docxInfo.docxStyles.last.next = null;
                    }
                    else
                    {
                        // Append at the tail, which keeps the list in the order the styles appear
                        // in the part.
                        docxInfo.docxStyles.last.next = new DocxStyle();
                        docxInfo.docxStyles.last = docxInfo.docxStyles.last.next;
                    }
                    // Fields whose attribute is missing keep the DocxStyle's initial value.
                    if (style.StyleId != null)
                    {
                        docxInfo.docxStyles.last.styleId = style.StyleId.Value;
                    }
                    if (style.Default != null)
                    {
                        docxInfo.docxStyles.last.defaultStyle = style.Default.Value;
                    }
                    if (style.Type != null)
                    {
                        docxInfo.docxStyles.last.styleType = style.Type.Value;
                    }
                    for (styleChild = style.FirstChild; styleChild != null; styleChild = styleChild.NextSibling())
                    {
                        if (styleChild is StyleName)
                        {
                            if (((StyleName)styleChild).Val != null)
                            {
                                docxInfo.docxStyles.last.styleName = ((StyleName)styleChild).Val.Value;
                            }
                        }
                        else if (styleChild is BasedOn)
                        {
                            if (((BasedOn)styleChild).Val != null)
                            {
                                docxInfo.docxStyles.last.basedOn = ((BasedOn)styleChild).Val.Value;
                            }
                        }
                        else if (styleChild is LinkedStyle)
                        {
                            if (((LinkedStyle)styleChild).Val != null)
                            {
                                docxInfo.docxStyles.last.link = ((LinkedStyle)styleChild).Val.Value;
                            }
                        }
                        else if (styleChild is StyleParagraphProperties)
                        {
                            // Only the first child is kept. GetStyleNumId walks from it with NextSibling, so
                            // this stands for the whole property list.
                            docxInfo.docxStyles.last.pPrElement = ((StyleParagraphProperties)styleChild).FirstChild;
                        }
                        else if (styleChild is StyleRunProperties)
                        {
                            // Stored the same way as pPrElement, as the first child of the
                            // property container; the run, table, cell and row readers all receive
                            // these first children.
                            docxInfo.docxStyles.last.rPrElement = ((StyleRunProperties)styleChild).FirstChild;
                        }
                        else if (styleChild is StyleTableProperties)
                        {
                            docxInfo.docxStyles.last.tblPrElement = ((StyleTableProperties)styleChild).FirstChild;
                        }
                        else if (styleChild is StyleTableCellProperties)
                        {
                            docxInfo.docxStyles.last.tcPrElement = ((StyleTableCellProperties)styleChild).FirstChild;
                        }
                        else if (styleChild is TableStyleConditionalFormattingTableRowProperties)
                        {
                            docxInfo.docxStyles.last.trPrElement = ((TableStyleConditionalFormattingTableRowProperties)styleChild).FirstChild;
                        }
                        else if (styleChild is TableStyleProperties)
                        {
                            // ApplyStyle later hands docxStyle.tblStylePrElement to the table
                            // properties; that field is not set anywhere else in this method.
                            BrabeRioStyleOpenXmlParser(docxInfo.docxStyles.last, styleChild);
                        }
                    }
                }
            }
        }
        // Each default object is created only while it is still null, so values already set on
        // docxInfo are kept rather than reinitialized.
        if (docxInfo.docxPrgPrDefault == null)
        {
            var docxPrgPr = docxInfo.docxPrgPrDefault = new DocxPrgPr();
            InitParagraphProperties(docxPrgPr, stylesCount);
        }
        if (docxInfo.docxRunPrDefault == null)
        {
            var docxRunPr = docxInfo.docxRunPrDefault = new DocxRunPr();
            InitRunProperties(docxRunPr);
        }
        if (docxInfo.docxPrgPrDefaultNoStyle == null)
        {
            var docxPrgPr = docxInfo.docxPrgPrDefaultNoStyle = new DocxPrgPr();
            InitParagraphProperties(docxPrgPr, stylesCount);
        }
        if (docxInfo.docxRunPrDefaultNoStyle == null)
        {
            var docxRunPr = docxInfo.docxRunPrDefaultNoStyle = new DocxRunPr();
            InitRunProperties(docxRunPr);
        }
        if (stylesPart != null && stylesPart.Styles.DocDefaults != null)
        {
            if (stylesPart.Styles.DocDefaults.ParagraphPropertiesDefault != null)
            {
                OpenXmlElement pElement = stylesPart.Styles.DocDefaults.ParagraphPropertiesDefault.FirstChild;
                // DocDefaults go only into docxPrgPrDefault and docxRunPrDefault, not into the
                // NoStyle pair.
                LfDxu_SetPrgPr(docxInfo, pElement, docxInfo.docxPrgPrDefault, null, 1, 0);
            }
            if (stylesPart.Styles.DocDefaults.RunPropertiesDefault != null)
            {
                OpenXmlElement rElement = stylesPart.Styles.DocDefaults.RunPropertiesDefault.FirstChild;
                LfDocx_Set_Att_Style_Paragraph(docxInfo, rElement, docxInfo.docxRunPrDefault, 1);
            }
            // These values are recorded before default styles are applied, so they hold the
            // document-wide values that the checks below compare against. Without a DocDefaults
            // element they keep whatever InitRunProperties and InitParagraphProperties set.
            docxInfo.docxRunPrDefault.defaultFontSize = docxInfo.docxRunPrDefault.fontSize;
            docxInfo.docxPrgPrDefault.defaultJustification = docxInfo.docxPrgPrDefault.justification;
        }
        // These copies run after DocDefaults and before the loop below applies default styles, so
        // whatever they copy reflects document defaults without any default style.
        CopyParagraphProperties(docxInfo.docxPrgPrDefaultNoStyle, docxInfo.docxPrgPrDefault);
        CopyRunProperties(docxInfo.docxRunPrDefaultNoStyle, docxInfo.docxRunPrDefault);
        // Every style flagged default has its properties applied, whatever its type; with several
        // default styles they are applied in list order, so the later one wins where they overlap.
        docxStyle = docxInfo.docxStyles.first;
        if (docxStyle != null)
        {
            while (true)
            {
                if (docxStyle.defaultStyle)
                {

                    OpenXmlElement? pPrElement;
                    OpenXmlElement? rPrElement;
                    pPrElement = docxStyle.pPrElement;
                    if (pPrElement != null)
                    {
                        LfDxu_SetPrgPr(docxInfo, pPrElement, docxInfo.docxPrgPrDefault, null, 1, 0);
                    }
                    rPrElement = docxStyle.rPrElement;
                    if (rPrElement != null)
                    {
                        LfDocx_Set_Att_Style_Paragraph(docxInfo, rPrElement, docxInfo.docxRunPrDefault, 1);
                    }
                    var docSettings = docxInfo.docxDocSettings;
                    // Only when overriding is off: the flag is raised when the default style
                    // changed the run font size from one of these two values to the other. With
                    // defaultFontSize 22 and fontSize 24 it is set; with 22 and 22, or with 20 and
                    // 24, it is not. This method never resets it to 0.
                    if (docSettings.overrideTableStyleFontSizeAndJustification == 0)
                    {
                        DocxRunPr docxRunPr;
                        int defaultFontSize;
                        int fontSize;
                        docxRunPr = docxInfo.docxRunPrDefault;
                        fontSize = docxRunPr.fontSize;
                        if (fontSize == 22 || fontSize == 24)
                        {
                            defaultFontSize = docxRunPr.defaultFontSize;
                            if (defaultFontSize == 22 || defaultFontSize == 24)
                            {
                                if (fontSize != defaultFontSize)
                                {
                                    docSettings.setDefaultFontSizeToTableStyle = 1;
                                }
                            }
                        }
                    }
                    var docxDocSettings2 = docxInfo.docxDocSettings;
                    if (docxDocSettings2.overrideTableStyleFontSizeAndJustification == 0)
                    {
                        DocxPrgPr docxPrgPr = docxInfo.docxPrgPrDefault;
                        // Raised when a default style left the justification at Left while the
                        // document default was something else. A document default of Left never
                        // raises it.
                        if (docxPrgPr.justification == JustificationValues.Left && docxPrgPr.defaultJustification != JustificationValues.Left)
                        {
                            docxDocSettings2.setDefaultJustificationToTableStyle = 1;
                        }
                    }
                }
                docxStyle = docxStyle.next;
                if (docxStyle == null) break;
            }
        }
        return 1;
    }

    /// <summary>
    /// Linear scan from the head that returns the first node whose styleId equals the argument
    /// under ordinal string equality; returns null when the list is empty or nothing matches, so
    /// callers must check the result.
    /// </summary>
    internal static DocxStyle FindStyle(DocxInfo docxInfo, string styleId)
    {
        DocxStyle? docxStyle = docxInfo.docxStyles.first;
        if (docxStyle != null)
        {
            do
            {
                if (docxStyle.styleId.Equals(styleId))
                {
                    return docxStyle;
                }
                docxStyle = docxStyle.next;
            } while (docxStyle != null);
        }
        return null!;
    }

    /// <summary>
    /// Returns -1 when the id is null, no style has that id, the style has no paragraph properties,
    /// or none of them has a NumberingProperties element holding a NumberingId. Otherwise it
    /// returns the first NumberingId found, walking the paragraph properties and each numbering
    /// element in document order.
    /// </summary>
    internal static int GetStyleNumId(DocxInfo docxInfo, string? numStyleLink)
    {
        if (numStyleLink == null)
        {
            return -1;
        }
        OpenXmlElement? pPrElement, pPrChild;
        DocxStyle? docxStyle = FindStyle(docxInfo, numStyleLink);
        if (docxStyle != null)
        {
            pPrElement = docxStyle.pPrElement;
            if (pPrElement != null)
            {
                // pPrElement is a first child, so NextSibling from it visits every paragraph
                // property of the style.
                for (pPrChild = pPrElement; pPrChild != null; pPrChild = pPrChild.NextSibling())
                {
                    if (pPrChild is NumberingProperties)
                    {
                        OpenXmlElement? firstChild;
                        firstChild = pPrChild.FirstChild;
                        if (firstChild != null)
                        {
                            do
                            {
                                if (firstChild is NumberingId)
                                {
                                    return (int)((NumberingId)firstChild).Val.Value;
                                }
                                firstChild = firstChild.NextSibling();
                            } while (firstChild != null);
                        }
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Writes fixed offsets of the native table properties record through a raw pointer, so
    /// pDrawTblPr must point to writable memory that is large enough to hold a double at offset 48.
    /// Every field written here is overwritten on each call.
    /// </summary>
    internal static unsafe void SetDrawTableProperties(DocxInfo docxInfo, ltdrw.TableProperties* pDrawTblPr, DocxTblPr docxTblPr, DocxTableHeight docxTableHeight)
    {
        byte* drawTblPr = (byte*)pDrawTblPr;
        *(double*)(drawTblPr + 8) = docxTblPr.tableIndent;
        *(int*)(drawTblPr + 16) = 0;
        *(int*)(drawTblPr + 20) = 0;
        // Assigned before the GetXInLine call below, which receives docxInfo; keep this order.
        docxInfo.controls.xPrgPos = docxTableHeight.xTableStartPos;
        // The x position comes from GetXInLine with the table width passed as both width
        // arguments; the y position is the current vertical start taken from docxInfo.controls.
        var docxPrgPr = docxInfo.docxPrgPr;
        double tableWidth = docxTableHeight.tableWidth;
        *(double*)(drawTblPr + 24) = GetXInLine(docxInfo, docxPrgPr, tableWidth, tableWidth, 0.0, 0.0, 1, docxPrgPr.textDirection ? 1 : 0);
        *(double*)(drawTblPr + 32) = docxInfo.controls.yStartPos;
        *(int*)(drawTblPr + 40) = 3;
        *(int*)(drawTblPr + 44) = 5;
        *(int*)drawTblPr = docxInfo.docxPrgPr.textDirection ? 1 : 0;
        *(double*)(drawTblPr + 48) = 0.0;
    }

    /// <summary>
    /// tblStylePrElement must be a direct child of a TableStyleProperties element, because its
    /// Parent is cast to that type. With useLocal nonzero, the five sections are read into the new
    /// object's own tblPr, pPr and rPr, and the passed property objects are untouched. With
    /// useLocal zero, they are merged into docxTblPr, docxPrgPr and docxRunPr, and the returned
    /// object stays as its constructor left it. A missing section is skipped.
    /// </summary>
    internal static DocxTableStylePropertites ReadTableStyleProperties(DocxInfo docxInfo, OpenXmlElement tblStylePrElement, int useLocal, DocxPrgPr docxPrgPr, DocxRunPr docxRunPr, DocxTblPr docxTblPr)
    {
        TableStyleProperties? tableStyleProperties;
        OpenXmlElement? tblStyleCondFormTblCellProp, styleParProp, tblStyleCondFormTableRowProp, condFormTableProp, runBaseStyleProp;
        DocxTableStylePropertites docxTableStylePropertites = new DocxTableStylePropertites();
        tableStyleProperties = (TableStyleProperties)tblStylePrElement.Parent;
        // Sections are read in this order: table, row, cell, paragraph, run. Row and cell settings
        // both land in the table properties object.
        if (tableStyleProperties.TableStyleConditionalFormattingTableProperties != null)
        {
            condFormTableProp = tableStyleProperties.TableStyleConditionalFormattingTableProperties.FirstChild;
            if (useLocal != 0)
            {
                getTableProperties(docxInfo, condFormTableProp, docxTableStylePropertites.tblPr, 0);
            }
            else
            {
                getTableProperties(docxInfo, condFormTableProp, docxTblPr, 0);
            }
        }
        if (tableStyleProperties.TableStyleConditionalFormattingTableRowProperties != null)
        {
            tblStyleCondFormTableRowProp = tableStyleProperties.TableStyleConditionalFormattingTableRowProperties.FirstChild;
            if (useLocal != 0)
            {
                ReadTableRowProperties(docxInfo, tblStyleCondFormTableRowProp, docxTableStylePropertites.tblPr);
            }
            else
            {
                ReadTableRowProperties(docxInfo, tblStyleCondFormTableRowProp, docxTblPr);
            }
        }
        if (tableStyleProperties.TableStyleConditionalFormattingTableCellProperties != null)
        {
            tblStyleCondFormTblCellProp = tableStyleProperties.TableStyleConditionalFormattingTableCellProperties.FirstChild;
            if (useLocal != 0)
            {
                ReadTableCellProperties(docxInfo, tblStyleCondFormTblCellProp, docxTableStylePropertites.tblPr);
            }
            else
            {
                ReadTableCellProperties(docxInfo, tblStyleCondFormTblCellProp, docxTblPr);
            }
        }
        if (tableStyleProperties.StyleParagraphProperties != null)
        {
            styleParProp = tableStyleProperties.StyleParagraphProperties.FirstChild;
            if (useLocal != 0)
            {
                LfDxu_SetPrgPr(docxInfo, styleParProp, docxTableStylePropertites.pPr, null, 1, 0);
            }
            else
            {
                LfDxu_SetPrgPr(docxInfo, styleParProp, docxPrgPr, null, 1, 0);
            }
        }
        if (tableStyleProperties.RunPropertiesBaseStyle != null)
        {
            runBaseStyleProp = tableStyleProperties.RunPropertiesBaseStyle.FirstChild;
            if (useLocal != 0)
            {
                LfDocx_Set_Att_Style_Paragraph(docxInfo, runBaseStyleProp, docxTableStylePropertites.rPr, 1);
            }
            else
            {
                LfDocx_Set_Att_Style_Paragraph(docxInfo, runBaseStyleProp, docxRunPr, 1);
            }
        }
        return docxTableStylePropertites;
    }

    /// <summary>
    /// Applies docxStyle to whichever targets are non-null and always returns 1. For a chain C
    /// based on B based on A, A is applied first, then B, then C, so each style overwrites what its
    /// base set. A base of a different style type, or one that is not found, ends the chain at that
    /// point.
    /// </summary>
    internal static int ApplyStyle(DocxInfo docxInfo, DocxStyle docxStyle, DocxTblPr? docxTblPr, DocxPrgPr? docxPrgPr, DocxRunPr? docxRunPr)
    {
        DocxStyle? docxStyle2;
        if (docxStyle.basedOn != null)
        {
            docxStyle2 = FindStyle(docxInfo, docxStyle.basedOn);
            if (docxStyle2 != null && Equals(docxStyle.styleType, docxStyle2.styleType))
            {
                ApplyStyle(docxInfo, docxStyle2, docxTblPr, docxPrgPr, docxRunPr);
            }
        }
        DocxTableStylePropertitesList? docxTableStylePropertitesList;
        OpenXmlElement? rPrElement, pPrElement, tcPrElement, trPrElement, tblPrElement;
        tblPrElement = docxStyle.tblPrElement;
        // Table, row and cell properties all need docxTblPr; passing null skips all three and the
        // table style sections.
        if (tblPrElement != null && docxTblPr != null)
        {
            getTableProperties(docxInfo, tblPrElement, docxTblPr, 0);
        }
        trPrElement = docxStyle.trPrElement;
        if (trPrElement != null && docxTblPr != null)
        {
            ReadTableRowProperties(docxInfo, trPrElement, docxTblPr);
        }
        tcPrElement = docxStyle.tcPrElement;
        if (tcPrElement != null && docxTblPr != null)
        {
            ReadTableCellProperties(docxInfo, tcPrElement, docxTblPr);
        }
        pPrElement = docxStyle.pPrElement;
        if (pPrElement != null && docxPrgPr != null)
        {
            LfDxu_SetPrgPr(docxInfo, pPrElement, docxPrgPr, null, 1, 0);
        }
        rPrElement = docxStyle.rPrElement;
        if (rPrElement != null && docxRunPr != null)
        {
            LfDocx_Set_Att_Style_Paragraph(docxInfo, rPrElement, docxRunPr, 1);
        }
        docxTableStylePropertitesList = docxStyle.tblStylePrElement;
        // Only a style that has table style sections replaces docxTblPr.tblStylePr, so a derived
        // style without them keeps the one set by its base.
        if (docxTableStylePropertitesList != null && docxTblPr != null)
        {
            docxTblPr.tblStylePr = docxTableStylePropertitesList;
        }
        return 1;
    }

    /// <summary>
    /// Applies a paragraph style in this order: its same-type base chain, then the run properties
    /// of a linked character style, then its own paragraph and run properties. Its own run settings
    /// therefore override those from the linked character style. A null docxPrgPr limits the effect
    /// to run properties.
    /// </summary>
    internal static int ApplyParagraphStyle(DocxInfo docxInfo, DocxStyle docxStyle, string? linkedStyle, DocxPrgPr? docxPrgPr, DocxRunPr? docxRunPr)
    {
        DocxStyle? docxStyle2, docxStyle3;
        OpenXmlElement? rPrElement, pPrElement;
        // Read on entry and written back at the end, so the flag a caller set for this call is
        // what LfDxu_SetPrgPr sees and what the style holds afterwards.
        bool isBasedOnStyle = docxStyle.isBasedOnStyle;
        if (docxStyle.basedOn != null)
        {
            docxStyle2 = FindStyle(docxInfo, docxStyle.basedOn);
            if (docxStyle2 != null)
            {
                // The base is flagged even when its type differs and it is not applied. LfDxu_SetPrgPr
                // receives this flag as its last argument.
                docxStyle2.isBasedOnStyle = true;
                if (Equals(docxStyle.styleType, docxStyle2.styleType))
                {
                    ApplyParagraphStyle(docxInfo, docxStyle2, null, docxPrgPr, docxRunPr);
                }
                // Cleared right after the base call returns, so a later direct use of that style
                // is not treated as a base.
                docxStyle2.isBasedOnStyle = false;
            }
        }
        // Skips the link back to the style we came from, so ApplyParagraphStyle and ApplyCharacterStyle don't bounce between a
        // linked pair forever.
        if (docxStyle.link != null && !docxStyle.link.Equals(linkedStyle))
        {
            docxStyle3 = FindStyle(docxInfo, docxStyle.link);
            // A link is followed only to a character style; any other target type is ignored.
            if (docxStyle3 != null && Equals(StyleValues.Character, docxStyle3.styleType))
            {
                ApplyCharacterStyle(docxInfo, docxStyle3, docxStyle.styleId, docxRunPr);
            }
        }
        pPrElement = docxStyle.pPrElement;
        if (pPrElement != null && docxPrgPr != null)
        {
            LfDxu_SetPrgPr(docxInfo, pPrElement, docxPrgPr, null, 1, isBasedOnStyle ? 1 : 0);
        }
        rPrElement = docxStyle.rPrElement;
        if (rPrElement != null && docxRunPr != null)
        {
            LfDocx_Set_Att_Style_Paragraph(docxInfo, rPrElement, docxRunPr, 1);
        }
        docxStyle.isBasedOnStyle = isBasedOnStyle;
        return 1;
    }

    /// <summary>
    /// Character counterpart of ApplyParagraphStyle: the same-type base chain first, then the
    /// linked paragraph style's run properties, then this style's own run properties, which take
    /// precedence. A null docxRunPr leaves everything unchanged but still walks the chain.
    /// </summary>
    internal static int ApplyCharacterStyle(DocxInfo docxInfo, DocxStyle docxStyle, string? linkedStyle, DocxRunPr? docxRunPr)
    {
        DocxStyle docxStyle2;
        DocxStyle docxStyle3;
        OpenXmlElement rPrElement;
        if (docxStyle.basedOn != null)
        {
            docxStyle3 = FindStyle(docxInfo, docxStyle.basedOn);
            if (docxStyle3 != null && Equals(docxStyle.styleType, docxStyle3.styleType))
            {
                ApplyCharacterStyle(docxInfo, docxStyle3, null, docxRunPr);
            }
        }
        if (docxStyle.link != null && !docxStyle.link.Equals(linkedStyle))
        {
            docxStyle2 = FindStyle(docxInfo, docxStyle.link);
            // A link is followed only to a paragraph style. When this method was reached from that
            // same paragraph style, linkedStyle equals the link and the step is skipped.
            if (docxStyle2 != null && Equals(StyleValues.Paragraph, docxStyle2.styleType))
            {
                // The linked paragraph style gets a null paragraph target, so only its run
                // properties are applied. Passing this style's id stops ApplyParagraphStyle from linking straight
                // back.
                ApplyParagraphStyle(docxInfo, docxStyle2, docxStyle.styleId, null, docxRunPr);
            }
        }
        rPrElement = docxStyle.rPrElement;
        if (rPrElement != null && docxRunPr != null)
        {
            LfDocx_Set_Att_Style_Paragraph(docxInfo, rPrElement, docxRunPr, 1);
        }
        return 1;
    }

    internal static void SetDrawRowProperties(ltdrw.RowProperties DrawRowPr, DocxTableRow docxRowPr)
    {
    }

    /// <summary>
    /// Field-by-field copy of the twelve banding, first/last row and column, and corner flags from
    /// srcCnfStyle into dstCnfStyle; the source is not modified.
    /// </summary>
    internal static void CopyConditionalFormatStyle(DocxConditionalFormatStyle dstCnfStyle, DocxConditionalFormatStyle srcCnfStyle)
    {
        dstCnfStyle.band1Horz = srcCnfStyle.band1Horz;
        dstCnfStyle.band1Vert = srcCnfStyle.band1Vert;
        dstCnfStyle.band2Horz = srcCnfStyle.band2Horz;
        dstCnfStyle.band2Vert = srcCnfStyle.band2Vert;
        dstCnfStyle.firstCol = srcCnfStyle.firstCol;
        dstCnfStyle.firstRow = srcCnfStyle.firstRow;
        dstCnfStyle.lastCol = srcCnfStyle.lastCol;
        dstCnfStyle.lastRow = srcCnfStyle.lastRow;
        dstCnfStyle.neCell = srcCnfStyle.neCell;
        dstCnfStyle.nwCell = srcCnfStyle.nwCell;
        dstCnfStyle.seCell = srcCnfStyle.seCell;
        dstCnfStyle.swCell = srcCnfStyle.swCell;
    }

    /// <summary>
    /// element must be a TableGrid, because it is cast to that type. Returns 1 on every path.
    /// </summary>
    internal static int ReadTableGrid(DocxInfo docxInfo, OpenXmlElement element, DocxTblPr docxTblPr)
    {
        int i;
        OpenXmlElement? gridColumnElement;
        int j;
        int columnIndex = 0;
        double columnWidth, fWidth;
        DocxControls docxControls;
        double[] gridColumns;
        int count, columnCount;
        double columnShift, fWidth2, tableRight, overlap;
        gridColumnElement = ((TableGrid)element).FirstChild;
        if (gridColumnElement != null)
        {
            do
            {
                if (gridColumnElement is GridColumn)
                {
                    // Each width is converted to pixels and truncated toward zero, so 96.7 is
                    // stored as 96.0. gridColumn must already be long enough for every gridCol
                    // element, or the store throws.
                    fWidth = TwipsOrPointsToPixels(((GridColumn)gridColumnElement).Width.Value, docxInfo.pageDPI, docxInfo.culture);
                    columnWidth = (int)fWidth;
                    docxTblPr.gridColumn[columnIndex] = columnWidth;
                    columnIndex++;
                }
                gridColumnElement = gridColumnElement.NextSibling();
            } while (gridColumnElement != null);
        }
        // Non-GridColumn children are skipped without taking an index, so the count equals the
        // number of stored widths.
        docxTblPr.gridColumnCount = columnIndex;
        // Narrowing applies only to tables that are not floating while square wrapping is active.
        if (docxInfo.bSquareWrap == 1 && docxTblPr.floatTable == 0)
        {
            i = 0;
            while (i < docxInfo.wrapSquareCount)
            {
                docxControls = docxInfo.controls;
                double yPos = docxInfo.wrapSquareArray[i].yPos;
                double height = docxInfo.wrapSquareArray[i].height;
                // Selects the first wrap object whose vertical span strictly contains the current
                // y. For an object at yPos 100 with height 50, a y of 120 matches, but a y of 100
                // or 150 does not. If nothing matches, i ends at wrapSquareCount and the grid is
                // left as read.
                if (docxControls.yPos > yPos && docxControls.yPos < height + yPos)
                {
                    break;
                }
                i++;
            }
            if (i < docxInfo.wrapSquareCount)
            {
                fWidth2 = 0.0;
                j = 0;
                count = docxTblPr.gridColumnCount;
                if (0 < count)
                {
                    gridColumns = docxTblPr.gridColumn;
                    do
                    {
                        fWidth2 = gridColumns[j] + fWidth2;
                        j++;
                    } while (j < count);
                }
                // The table's right edge is the paragraph start plus the indent plus the sum of
                // the truncated column widths. It is compared with the left edge of the wrap
                // object.
                tableRight = docxInfo.controls.xPrgPos + docxTblPr.tableIndent + fWidth2;
                overlap = tableRight - docxInfo.wrapSquareArray[i].xPos;
                columnCount = docxTblPr.gridColumnCount;
                // Spreads the overlap evenly across the columns. With the text at x 0, an indent of
                // 20, three 100-wide columns and the wrap object at x 250, the right edge is 320, the
                // overlap is 70, and each column shrinks by about 23.33 to 76.67. With no grid
                // columns this divides by zero and gives infinity or NaN, but the loop below then
                // never runs. An object right of that edge leaves the columns as they are.
                columnShift = System.Math.Max(overlap, 0.0) / columnCount;
                for (i = 0; i < docxTblPr.gridColumnCount; i++)
                {
                    gridColumns = docxTblPr.gridColumn;
                    gridColumns[i] -= columnShift;
                }
            }
        }
        return 1;
    }
}
