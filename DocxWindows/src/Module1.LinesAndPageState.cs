/*
 * Supports page layout by working on one shared DocxInfo. It measures content-control blocks,
 * appends measured lines to the paragraph's line list, gathers behind-text drawings for the
 * current page, resets per-page column and wrap state, copies numbering and line-list data,
 * computes picture tops and closes the document. Most of these methods read or write the same
 * fields: docxInfo.docxPrgLinePr, docxPrgPr, curSectPr, curPageNum, and the docxPageElements entry
 * at curPageNum - 1. A paragraph's lines must begin with an AddLine or AddOutlineLine call that
 * has isFirst set, because later calls extend the current last record. CollectImagesBehindText
 * uses up the pending docxInfo.nImageBehindDoc count and sets it back to zero.
 */
using System.Collections.Generic;
using ltdrw = RasterDrawing;

partial class Module1
{
    /// <summary>
    /// Walks element and each sibling after it under the same parent. Properties elements apply
    /// their first child's formatting. Each SdtContentBlock gets a new DocxSdtContentBlock entry:
    /// its children are measured through LfDocx_Set_Att_Style_Paragraph, their heights are summed
    /// into contHeight, and that total is added to sdtBlockHeight.sdtHeight. The return value is
    /// always 0, so callers read the measured height from sdtBlockHeight. The render flag is
    /// cleared for the whole walk and restored before returning.
    /// </summary>
    public static double MeasureSdtBlocks(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxSdtBlockHeight sdtBlockHeight, DocxWindows.DocxPrgShapes docxPrgShapes, bool isParent, bool isParentfirst, int childFirst, int childLast, double logicalWidth)
    {
        
        DocxWindows.DocxFlags docxFlags = docxInfo.flags;
        // Saves the caller's render flag so it can be put back after the walk; nested measuring
        // calls see it as 0.
        int num5 = docxFlags.isRender;
        docxFlags.isRender = 0;
        // Only the block count is reset. sdtHeight is not cleared, so block heights are added to
        // whatever value the caller left there.
        sdtBlockHeight.countStdCont = 0;
        // The walk visits element and later siblings of the same parent only, so the parent's
        // child count is an upper bound on how many content blocks can be stored.
        sdtBlockHeight.sdtConts = new DocxWindows.DocxSdtContentBlock[(element.Parent.ChildElements.Count)];
        if ((element != null))
        {
            do
            {
                // For properties and end-character properties, only the first child is handed to
                // the style setter; any further children are not read here.
                if ((element is DocumentFormat.OpenXml.Wordprocessing.SdtProperties))
                {
                    DocumentFormat.OpenXml.OpenXmlElement ch1 = ((DocumentFormat.OpenXml.OpenXmlElement)(((DocumentFormat.OpenXml.Wordprocessing.SdtProperties)element)));
                    DocumentFormat.OpenXml.OpenXmlElement child = ch1.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                    LfDocx_Set_Style_Paragraph_RunProperties(docxInfo, child);
                }
                else if ((element is DocumentFormat.OpenXml.Wordprocessing.SdtEndCharProperties))
                {
                    DocumentFormat.OpenXml.OpenXmlElement ch1 = ((DocumentFormat.OpenXml.OpenXmlElement)(((DocumentFormat.OpenXml.Wordprocessing.SdtEndCharProperties)element)));
                    DocumentFormat.OpenXml.OpenXmlElement child = ch1.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                    LfDocx_Set_Style_Paragraph_SdtEndCharProperties(docxInfo, child);
                }
                else if ((element is DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock))
                {
                    DocumentFormat.OpenXml.OpenXmlElement ch1 = ((DocumentFormat.OpenXml.OpenXmlElement)(((DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock)element)));
                    DocumentFormat.OpenXml.OpenXmlElement child = ch1.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                    // A childLast of -1 means "through the end": it becomes the block's child
                    // count. For a block with 4 children, childLast becomes 4.
                    if (childLast == -1)
                    {
                        DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock ch2 = ((DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock)(element));
                        childLast = ch2.ChildElements.Count;
                    }
                    // Uses the slot at countStdCont, which is advanced only after this block's
                    // height has been added, so each content block gets its own slot.
                    sdtBlockHeight.sdtConts[((int)(sdtBlockHeight.countStdCont))] = new DocxWindows.DocxSdtContentBlock();
                    // One slot per child of the block. LfDocx_Set_Att_Style_Paragraph fills them, and any slot it leaves null
                    // is skipped in the sum below.
                    sdtBlockHeight.sdtConts[((int)(sdtBlockHeight.countStdCont))].contents = new DocxWindows.DocxSdtContHeight[((DocumentFormat.OpenXml.OpenXmlElement)(((DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock)element))).ChildElements.Count];
                    // Measuring starts from the block's first child. The childFirst, childLast and
                    // width limits pass through unchanged.
                    LfDocx_Set_Att_Style_Paragraph(docxInfo, child, sdtBlockHeight.sdtConts[((int)(sdtBlockHeight.countStdCont))], docxPrgShapes, isParent, isParentfirst, childFirst, childLast, logicalWidth);
                    // Sums the filled slots in order. For child heights 12, null and 18,
                    // contHeight grows by 30, starting from the value the new entry holds.
                    int num = ((int)(0));
                    if ((num < sdtBlockHeight.sdtConts[((int)(sdtBlockHeight.countStdCont))].contents.Length))
                    {
                        do
                        {
                            DocxWindows.DocxSdtContentBlock docxSdtContentBlocks = sdtBlockHeight.sdtConts[sdtBlockHeight.countStdCont];
                            DocxWindows.DocxSdtContHeight docxSdtConts = docxSdtContentBlocks.contents[(num)];
                            if ((docxSdtConts != null))
                            {
                                docxSdtContentBlocks.contHeight = docxSdtConts.height + docxSdtContentBlocks.contHeight;
                            }
                            num = num + 1;
                        }
                        while ((num < sdtBlockHeight.sdtConts[(sdtBlockHeight.countStdCont)].contents.Length));
                    }
                    // Adds this block's total to the running height and only then moves the count
                    // on. With two blocks of 30 and 20, sdtHeight grows by 50 and countStdCont
                    // ends at 2.
                    int countStdCont = ((int)(sdtBlockHeight.countStdCont));
                    sdtBlockHeight.sdtHeight = sdtBlockHeight.sdtConts[(countStdCont)].contHeight + sdtBlockHeight.sdtHeight;
                    sdtBlockHeight.countStdCont = ((int)((countStdCont + 1)));

                }
                // The loop ends after the parent's last child, because NextSibling then returns
                // null.
                element = ((DocumentFormat.OpenXml.OpenXmlElement)(element.NextSibling()));
            }
            while ((element != null));
        }
        // Restores the flag saved on entry, so the caller's render state is the same after
        // measuring as before.
        docxInfo.flags.isRender = num5;
        // The result is always 0, whatever was measured; the height is returned only through
        // sdtBlockHeight.
        return ((double)(0));
    }
    /// <summary>
    /// Shuts down in a fixed order: it releases document state, ends the engine, destroys the
    /// engine only when this DocxInfo is flagged as its owner, and then closes the OpenXML package.
    /// </summary>
    unsafe public static void CloseDocument(DocxWindows.DocxInfo docxInfo)
    {
        ReleaseDocumentState(docxInfo);
        {
            // The engine is ended whether or not it is destroyed next.
            EndEngine((docxInfo.engineDispatch));
            ltdrw.Engine* p;
            {
                p = (docxInfo.engineDispatch);
            }
            // Destruction needs both a non-null pointer and a nonzero bDestroyengineDispatch. An
            // engine with the flag at zero is ended but not destroyed here.
            if (((p != null)
                        && ((docxInfo.bDestroyengineDispatch) != 0)))
            {
                L_Drw_Destroy(p);
            }
        }
        {
            ((DocumentFormat.OpenXml.Packaging.OpenXmlPackage)(docxInfo.wordDoc)).Close();
        }
    }
    /// <summary>
    /// Adds one line record to the paragraph's line list and prepares it. The record gets its
    /// starting character index and is measured with MeasureLine. It then gets its line number and
    /// a usable width: a frame width or column width for framed paragraphs, and otherwise the
    /// paragraph width minus indents, adjusted for first-line or hanging indent on the first line.
    /// Its position is set to zero. Callers must pass isFirst for the paragraph's opening line
    /// before any non-first call.
    /// </summary>
    unsafe public static void AddLine(DocxWindows.DocxInfo docxInfo, bool isFirst, double textHeight, ltdrw.FontMetrics* textMetric, DocxWindows.DocxRunPr docxRunPr, int charIndex)
    {
        int num4;
        // A first line replaces both ends of the list with one new record, so the list no longer
        // reaches any earlier chain. linesCount is not reset here; it is only incremented below.
        if ((isFirst))
        {
            DocxWindows.DocxPrgLinePr docxPrgLinePr = new DocxWindows.DocxPrgLinePr();
            docxInfo.docxPrgLinePr.last = docxPrgLinePr;
            docxInfo.docxPrgLinePr.first = docxPrgLinePr;
            docxInfo.docxPrgLinePr.last.firstCharIndex = ((int)(0));
            num4 = ((int)(0));
        }
        else
        {
            num4 = ((int)(docxInfo.docxPrgLinePr.last.lineNum));
            // Links a new record after the current last one and makes it the new tail, so first
            // stays unchanged and the list grows at the end.
            docxInfo.docxPrgLinePr.last.next = new DocxWindows.DocxPrgLinePr();
            {
                DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                docxPrgLinePr.last = ((DocxWindows.DocxPrgLinePr)((docxPrgLinePr.last.next)));
            }
            {
                DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                // The new line's first character is nextIndex plus charIndex. With nextIndex 40
                // and charIndex 5 the line starts at 45.
                docxPrgLinePr.last.firstCharIndex = ((int)((docxPrgLinePr.nextIndex + charIndex)));
            }
            // Runs only for non-first lines, after the new tail is in place.
            ClosePositionalTab(docxInfo.docxPrgLinePr);
        }
        {
            DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
            // The current character index starts one before the line's first character: 44 for a
            // line starting at 45, and -1 for a first line.
            docxPrgLinePr.currCharIndex = ((int)((docxPrgLinePr.firstCharIndex - 1)));
        }
        // Measuring happens before this call sets the line number, width and position below, so
        // MeasureLine sees the new record without them.
        MeasureLine(docxInfo, docxInfo.docxPrgLinePr.last, textHeight, textMetric, docxRunPr);
        {
            DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
            docxPrgLinePr.linesCount = ((int)((docxPrgLinePr.linesCount + 1)));
        }
        docxInfo.docxPrgLinePr.last.lineNum = ((int)((num4 + 1)));
        {
            DocxWindows.DocxPrgPr docxPrgPr = ((DocxWindows.DocxPrgPr)((docxInfo.docxPrgPr)));
            DocxWindows.DocxPrFrameProp docxPrFrameProp = ((DocxWindows.DocxPrFrameProp)((docxPrgPr.frameProp)));
            // Framed paragraphs ignore indentation. An Auto width type takes the width of the
            // current section's last column, col[count - 1], which is col[1] for two columns. Any
            // other type uses the frame's own width.
            if ((((double)((docxPrFrameProp.isFrame))) != 0))
            {
                if ((object.Equals(((object)((docxPrFrameProp.widthType))), ((object)(DocumentFormat.OpenXml.Wordprocessing.TextWrappingValues.Auto)))))
                {
                    DocxWindows.DocxSectCols docxSectCols = ((DocxWindows.DocxSectCols)((docxInfo.curSectPr.columns)));
                    docxInfo.docxPrgLinePr.last.lineWidth = ((double)((docxSectCols.col[((int)((docxSectCols.count - 1)))].width)));
                }
                else
                {
                    docxInfo.docxPrgLinePr.last.lineWidth = ((double)((docxInfo.docxPrgPr.frameProp.width)));
                }
            }
            else
            {
                {
                    DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr1 = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                    DocxWindows.DocxPrIndentation docxPrIndentation = ((DocxWindows.DocxPrIndentation)((docxPrgPr.indentation)));
                    // Without a frame, the width is the paragraph width minus both side indents.
                    // With prgWidth 500, left 36 and right 18, the width is 446.
                    docxPrgLinePr1.last.lineWidth = ((double)((docxPrgLinePr1.prgWidth - (docxPrIndentation.right + docxPrIndentation.left))));
                }
                if ((isFirst))
                {
                    DocxWindows.DocxPrIndentation docxPrIndentation = ((DocxWindows.DocxPrIndentation)((docxInfo.docxPrgPr.indentation)));
                    // Only the first line is adjusted. Indent type 2 adds the hanging amount (446
                    // + 24 = 470), type 1 subtracts firstLine (446 - 24 = 422), and any other type
                    // leaves 446.
                    int num3 = ((int)(docxPrIndentation.indentType));
                    if (((num3
                                == 2)))
                    {
                        DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
                        docxPrgLinePr.lineWidth = ((double)((docxPrIndentation.hanging + docxPrgLinePr.lineWidth)));
                    }
                    else if ((num3
                                == 1))
                    {
                        DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
                        docxPrgLinePr.lineWidth = ((double)((docxPrgLinePr.lineWidth - docxPrIndentation.firstLine)));
                    }
                }
            }
        }
        // Placement on the new line starts from position zero.
        docxInfo.docxPrgLinePr.last.curPos = ((double)(0));
    }
    /// <summary>
    /// Same steps as AddLine, but measures with MeasureOutlineLine and the outline metrics. It also copies the
    /// paragraph's widow control setting into the list as 1 or 0.
    /// </summary>
    unsafe public static void AddOutlineLine(DocxWindows.DocxInfo docxInfo, bool isFirst, double textHeight, ltdrw.FontMetrics* outLineTextMetric, DocxWindows.DocxRunPr docxRunPr, int charIndex)
    {
        int num4;
        if ((isFirst))
        {
            DocxWindows.DocxPrgLinePr docxPrgLinePr = new DocxWindows.DocxPrgLinePr();
            docxInfo.docxPrgLinePr.last = docxPrgLinePr;
            docxInfo.docxPrgLinePr.first = docxPrgLinePr;
            docxInfo.docxPrgLinePr.last.firstCharIndex = ((int)(0));
            num4 = ((int)(0));
        }
        else
        {
            num4 = ((int)(docxInfo.docxPrgLinePr.last.lineNum));
            docxInfo.docxPrgLinePr.last.next = new DocxWindows.DocxPrgLinePr();
            {
                DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                docxPrgLinePr.last = ((DocxWindows.DocxPrgLinePr)((docxPrgLinePr.last.next)));
            }
            {
                DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                docxPrgLinePr.last.firstCharIndex = ((int)((docxPrgLinePr.nextIndex + charIndex)));
            }
            ClosePositionalTab(docxInfo.docxPrgLinePr);
        }
        {
            DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
            docxPrgLinePr.currCharIndex = ((int)((docxPrgLinePr.firstCharIndex - 1)));
        }
        // Uses the outline metrics pointer instead of the plain text metrics; the list bookkeeping
        // around it is the same.
        MeasureOutlineLine(docxInfo, docxInfo.docxPrgLinePr.last, textHeight, outLineTextMetric, docxRunPr);
        {
            DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
            docxPrgLinePr.linesCount = ((int)((docxPrgLinePr.linesCount + 1)));
        }
        docxInfo.docxPrgLinePr.last.lineNum = ((int)((num4 + 1)));
        {
            DocxWindows.DocxPrgPr docxPrgPr = ((DocxWindows.DocxPrgPr)((docxInfo.docxPrgPr)));
            DocxWindows.DocxPrFrameProp docxPrFrameProp = ((DocxWindows.DocxPrFrameProp)((docxPrgPr.frameProp)));
            if ((((double)((docxPrFrameProp.isFrame))) != 0))
            {
                if ((object.Equals(((object)((docxPrFrameProp.widthType))), ((object)(DocumentFormat.OpenXml.Wordprocessing.TextWrappingValues.Auto)))))
                {
                    DocxWindows.DocxSectCols docxSectCols = ((DocxWindows.DocxSectCols)((docxInfo.curSectPr.columns)));
                    docxInfo.docxPrgLinePr.last.lineWidth = ((double)((docxSectCols.col[((int)((docxSectCols.count - 1)))].width)));
                }
                else
                {
                    docxInfo.docxPrgLinePr.last.lineWidth = ((double)((docxInfo.docxPrgPr.frameProp.width)));
                }
            }
            else
            {
                {
                    DocxWindows.DocxPrgLinePrLinkList docxPrgLinePr1 = ((DocxWindows.DocxPrgLinePrLinkList)((docxInfo.docxPrgLinePr)));
                    DocxWindows.DocxPrIndentation docxPrIndentation = ((DocxWindows.DocxPrIndentation)((docxPrgPr.indentation)));
                    docxPrgLinePr1.last.lineWidth = ((double)((docxPrgLinePr1.prgWidth - (docxPrIndentation.right + docxPrIndentation.left))));
                }
                if ((isFirst))
                {
                    DocxWindows.DocxPrIndentation docxPrIndentation = ((DocxWindows.DocxPrIndentation)((docxInfo.docxPrgPr.indentation)));
                    int num3 = ((int)(docxPrIndentation.indentType));
                    if (((num3
                                == 2)))
                    {
                        DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
                        docxPrgLinePr.lineWidth = ((double)((docxPrIndentation.hanging + docxPrgLinePr.lineWidth)));
                    }
                    else if ((num3
                                == 1))
                    {
                        DocxWindows.DocxPrgLinePr docxPrgLinePr = ((DocxWindows.DocxPrgLinePr)((docxInfo.docxPrgLinePr.last)));
                        docxPrgLinePr.lineWidth = ((double)((docxPrgLinePr.lineWidth - docxPrIndentation.firstLine)));
                    }
                }
            }
        }
        docxInfo.docxPrgLinePr.last.curPos = ((double)(0));
        // Set on every call, not only for the first line, so the list always holds the current
        // paragraph's setting.
        docxInfo.docxPrgLinePr.windowControl = ((int)(((((bool)((docxInfo.docxPrgPr.windowControl))) ? ((int)(1)) : ((int)(0))))));
    }
    /// <summary>
    /// Returns a * b / c with the product formed first, e.g. MulDiv(12, 96, 72) = 16. In double
    /// arithmetic a zero c gives infinity or NaN rather than an exception.
    /// </summary>
    public static double MulDiv(double a, double b, double c)
    {
        // No rounding is done: MulDiv(10, 3, 4) gives 7.5.
        return ((a
                    * b / c));
    }
    /// <summary>
    /// Rebuilds each abstract numbering entry of src into the same index of dst, creating new
    /// objects. dst must have at least src.Length slots, and every src entry must be non-null. An
    /// empty src copies nothing. Levels are copied only when src has a non-empty array. Each level
    /// gets its curNum and its lvl value assigned as is.
    /// </summary>
    public static void CopyNumbering(DocxWindows.DocxAbstractNumbering[] src, DocxWindows.DocxAbstractNumbering[] dst)
    {
        int num = ((int)(0));
        if ((num < src.Length))
        {
            do
            {
                // Every dst slot is replaced with a new object, even if it already held one.
                dst[(num)] = new DocxWindows.DocxAbstractNumbering();
                dst[(num)].abstractNumId = ((int)(src[(num)].abstractNumId));
                dst[(num)].numId = ((int)(src[(num)].numId));
                dst[(num)].bOverLoadUpdated = ((int)(src[(num)].bOverLoadUpdated));
                if ((null != src[(num)].numStyleLink))
                {
                    // A null style link is skipped, so the new entry keeps the default value of a
                    // fresh object.
                    dst[(num)].numStyleLink = string.Copy(src[(num)].numStyleLink);
                }
                DocxWindows.DocxLevel[] docxLevels = src[(num)].levels;
                if ((null != docxLevels))
                {
                    int num2 = ((int)(docxLevels.Length));
                    // A null or zero-length levels array leaves dst's levels unset instead of
                    // creating an empty array.
                    if ((num2 > 0))
                    {
                        dst[(num)].levels = new DocxWindows.DocxLevel[((int)(num2))];
                        int num3 = ((int)(0));
                        if ((num3 < src[(num)].levels.Length))
                        {
                            do
                            {
                                dst[(num)].levels[(num3)] = new DocxWindows.DocxLevel();
                                dst[(num)].levels[(num3)].curNum = ((int)(src[(num)].levels[(num3)].curNum));
                                dst[(num)].levels[(num3)].lvl = (src[(num)].levels[(num3)].lvl);
                                num3 = num3 + 1;
                            }
                            while ((num3 < src[(num)].levels.Length));
                        }
                    }
                }
                num = num + 1;
            }
            while ((num < src.Length));
        }
    }
    /// <summary>
    /// Builds the current page's behind-text drawing array from three sources in a fixed order.
    /// Header drawings come first at [0, h), then footer drawings at [h, h+f), then the document's
    /// pending drawings at [h+f, h+f+d). Each drawing is copied field by field into a new
    /// DocxDrawing. The page's count becomes h+f+d, and the pending document count is set back to
    /// zero. Example: h=2, f=1, d=3 gives an array of 6, with the header at 0-1, the footer at 2
    /// and the document at 3-5.
    /// </summary>
    public static void CollectImagesBehindText(DocxWindows.DocxInfo docxInfo)
    {
        int num4 = ((int)(0));
        DocxWindows.DocxSectPr curSectPr;
        {
            curSectPr = (docxInfo.curSectPr);
        }
        int nImageBehindDoc;
        int nImageBehindDocfooter;
        List<DocxWindows.DocxDrawing> headerBlock;
        DocxWindows.DocxPageElements[] docxPageElements;
        // Chooses the header reference. A title page on page 1 uses first; with even/odd headers
        // enabled, an even page number uses even; every other page uses default.
        if (((curSectPr.titlePage)
                    && (docxInfo.curPageNum == 1)))
        {
            {
                DocxWindows.DocxSectPr docxSectPr = ((DocxWindows.DocxSectPr)((curSectPr)));
                DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = ((DocxWindows.DocxHeaderFooterRef)((docxSectPr.headerRef.first)));
                nImageBehindDoc = ((int)(docxHeaderFooterRef.nImageBehindDoc));
                {
                    List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                    headerBlock = docxDrawings;
                }
            }
        }
        else if (((docxInfo.docxDocSettings.isEvenAndOddHeaders)
                    && (docxInfo.curPageNum % 2 == 0)))
        {
            DocxWindows.DocxSectPr docxSectPr = ((DocxWindows.DocxSectPr)((curSectPr)));
            DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = ((DocxWindows.DocxHeaderFooterRef)((docxSectPr.headerRef.even)));
            nImageBehindDoc = ((int)(docxHeaderFooterRef.nImageBehindDoc));
            {
                List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                headerBlock = docxDrawings;
            }
        }
        else
        {
            DocxWindows.DocxSectPr docxSectPr = ((DocxWindows.DocxSectPr)((curSectPr)));
            DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = ((DocxWindows.DocxHeaderFooterRef)((docxSectPr.headerRef.@default)));
            nImageBehindDoc = ((int)(docxHeaderFooterRef.nImageBehindDoc));
            {
                List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                headerBlock = docxDrawings;
            }
        }
        List<DocxWindows.DocxDrawing> block;
        // The footer reference follows the same rules as the header, so both always come from the
        // same variant for a given page.
        if (((curSectPr.titlePage)
                    && (docxInfo.curPageNum == 1)))
        {
            {
                DocxWindows.DocxSectPr docxSectPr = (curSectPr);
                DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = (docxSectPr.footerRef.first);
                nImageBehindDocfooter = (docxHeaderFooterRef.nImageBehindDoc);
                {
                    List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                    block = docxDrawings;
                }
            }
        }
        else if (((docxInfo.docxDocSettings.isEvenAndOddHeaders)
                    && (docxInfo.curPageNum % 2 == 0)))
        {
            DocxWindows.DocxSectPr docxSectPr = (curSectPr);
            DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = (docxSectPr.footerRef.even);
            nImageBehindDocfooter = (docxHeaderFooterRef.nImageBehindDoc);
            {
                List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                block = docxDrawings;
            }
        }
        else
        {
            DocxWindows.DocxSectPr docxSectPr = (curSectPr);
            DocxWindows.DocxHeaderFooterRef docxHeaderFooterRef = (docxSectPr.footerRef.@default);
            nImageBehindDocfooter = (docxHeaderFooterRef.nImageBehindDoc);
            {
                List<DocxWindows.DocxDrawing> docxDrawings = docxHeaderFooterRef.imageBehindDoc;
                block = docxDrawings;
            }
        }
        // The array is sized for all three groups at once. num4 records that it now exists, so the
        // footer and document groups write into it instead of allocating again.
        if ((((int)(nImageBehindDoc)) > 0) && (headerBlock != null))
        {
            docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].imageBehindDoc = new DocxWindows.DocxDrawing[(((int)(docxInfo.nImageBehindDoc + nImageBehindDoc + nImageBehindDocfooter)))];
            num4 = ((int)(1));
            int num = ((int)(0));
            if ((num < nImageBehindDoc))
            {
                do
                {
                    {
                        DocxWindows.DocxPageElements docxPageElements1 = ((DocxWindows.DocxPageElements)((docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))])));
                        docxPageElements1.imageBehindDoc[num] = new DocxWindows.DocxDrawing();
                        docxPageElements1.imageBehindDoc[num].height = headerBlock[num].height;
                        docxPageElements1.imageBehindDoc[num].width = headerBlock[num].width;
                        docxPageElements1.imageBehindDoc[num].picId = headerBlock[num].picId;
                        docxPageElements1.imageBehindDoc[num].x = headerBlock[num].x;
                        docxPageElements1.imageBehindDoc[num].y = headerBlock[num].y;
                        docxPageElements1.imageBehindDoc[num].xSimple = headerBlock[num].xSimple;
                        docxPageElements1.imageBehindDoc[num].ySimple = headerBlock[num].ySimple;
                        docxPageElements1.imageBehindDoc[num].bodyType = headerBlock[num].bodyType;
                        docxPageElements1.imageBehindDoc[num].useSimple = headerBlock[num].useSimple;
                        docxPageElements1.imageBehindDoc[num].bShape = headerBlock[num].bShape;
                        docxPageElements1.imageBehindDoc[num].shapeInTable = headerBlock[num].shapeInTable;
                        docxPageElements1.imageBehindDoc[num].currSection = headerBlock[num].currSection;

                        // Shape drawings also carry their shape element; for other drawings only
                        // the picture id is copied again.
                        if ((headerBlock[num].bShape == 1))
                        {
                            docxPageElements1.imageBehindDoc[num].shapeElement = headerBlock[num].shapeElement;
                        }
                        else
                        {
                            docxPageElements1.imageBehindDoc[num].picId = headerBlock[num].picId;
                        }
                    }
                    num = num + 1;
                }
                while ((num < nImageBehindDoc));
            }
        }
        if ((((int)(nImageBehindDocfooter)) > 0) && (block != null))
        {
            // Allocates only when the header group did not, so the header entries already written
            // are kept.
            if ((num4 == 0))
            {
                docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].imageBehindDoc = new DocxWindows.DocxDrawing[(((int)(docxInfo.nImageBehindDoc + nImageBehindDoc + nImageBehindDocfooter)))];
                num4 = ((int)(1));
            }
            int num1 = ((int)(nImageBehindDoc));
            if ((num1 < ((int)((nImageBehindDoc + nImageBehindDocfooter)))))
            {
                do
                {
                    // Maps the page slot back to the footer list. With h=2, slot 2 reads footer
                    // entry 0.
                    int num2 = ((int)((num1 - nImageBehindDoc)));
                    {
                        DocxWindows.DocxPageElements docxPageElements1 = ((DocxWindows.DocxPageElements)((docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))])));
                        {
                            docxPageElements1.imageBehindDoc[num1] = new DocxWindows.DocxDrawing();
                            docxPageElements1.imageBehindDoc[num1].height = block[num2].height;
                            docxPageElements1.imageBehindDoc[num1].width = block[num2].width;
                            docxPageElements1.imageBehindDoc[num1].picId = block[num2].picId;
                            docxPageElements1.imageBehindDoc[num1].x = block[num2].x;
                            docxPageElements1.imageBehindDoc[num1].y = block[num2].y;
                            docxPageElements1.imageBehindDoc[num1].xSimple = block[num2].xSimple;
                            docxPageElements1.imageBehindDoc[num1].ySimple = block[num2].ySimple;
                            docxPageElements1.imageBehindDoc[num1].bodyType = block[num2].bodyType;
                            docxPageElements1.imageBehindDoc[num1].useSimple = block[num2].useSimple;
                            docxPageElements1.imageBehindDoc[num1].bShape = block[num2].bShape;
                            docxPageElements1.imageBehindDoc[num1].shapeInTable = block[num2].shapeInTable;
                            docxPageElements1.imageBehindDoc[num1].currSection = block[num2].currSection;
                        }
                        if ((block[num2].bShape == 1))
                        {
                            docxPageElements1.imageBehindDoc[num1].shapeElement = block[num2].shapeElement;
                        }
                        else
                        {
                            docxPageElements1.imageBehindDoc[num1].picId = block[num2].picId;
                        }
                    }
                    num1 = num1 + 1;
                }
                while ((num1 < ((int)((nImageBehindDoc + nImageBehindDocfooter)))));
            }
        }
        if ((null != docxInfo.imageBehindDoc))
        {
            int nImageBehindDoc2 = ((int)(docxInfo.nImageBehindDoc));
            if ((nImageBehindDoc2 > 0))
            {
                // Allocates here only when neither header nor footer allocated; that array is
                // sized for the document's drawings alone.
                if ((num4 == 0))
                {
                    docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].imageBehindDoc = new DocxWindows.DocxDrawing[(((int)(nImageBehindDoc2)))];
                }
                int num5 = ((int)((nImageBehindDoc + nImageBehindDocfooter)));
                if ((num5 < ((int)((docxInfo.nImageBehindDoc + nImageBehindDocfooter + nImageBehindDoc)))))
                {
                    // The source index starts at 0, because num5 begins at h+f. With h=2 and f=1,
                    // slot 3 reads document entry 0.
                    int num6 = ((int)((num5 - nImageBehindDocfooter - nImageBehindDoc)));
                    do
                    {
                        {
                            DocxWindows.DocxPageElements docxPageElements1 = ((DocxWindows.DocxPageElements)((docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))])));
                            docxPageElements1.imageBehindDoc[num5] = new DocxWindows.DocxDrawing();
                            docxPageElements1.imageBehindDoc[num5].height = docxInfo.imageBehindDoc[num6].height;
                            docxPageElements1.imageBehindDoc[num5].width = docxInfo.imageBehindDoc[num6].width;
                            docxPageElements1.imageBehindDoc[num5].x = docxInfo.imageBehindDoc[num6].x;
                            docxPageElements1.imageBehindDoc[num5].y = docxInfo.imageBehindDoc[num6].y;
                            docxPageElements1.imageBehindDoc[num5].xSimple = docxInfo.imageBehindDoc[num6].xSimple;
                            docxPageElements1.imageBehindDoc[num5].ySimple = docxInfo.imageBehindDoc[num6].ySimple;
                            docxPageElements1.imageBehindDoc[num5].bodyType = docxInfo.imageBehindDoc[num6].bodyType;
                            docxPageElements1.imageBehindDoc[num5].useSimple = docxInfo.imageBehindDoc[num6].useSimple;
                            docxPageElements1.imageBehindDoc[num5].bShape = docxInfo.imageBehindDoc[num6].bShape;
                            docxPageElements1.imageBehindDoc[num5].shapeInTable = docxInfo.imageBehindDoc[num6].shapeInTable;
                            docxPageElements1.imageBehindDoc[num5].currSection = docxInfo.imageBehindDoc[num6].currSection;
                            // Unlike the header and footer groups, picId is copied here only for
                            // non-shape drawings, not in the shared field list.
                            if ((docxInfo.imageBehindDoc[num6].bShape == 1))
                            {
                                docxPageElements1.imageBehindDoc[num5].shapeElement = docxInfo.imageBehindDoc[num6].shapeElement;
                            }
                            else
                            {
                                docxPageElements1.imageBehindDoc[num5].picId = docxInfo.imageBehindDoc[num6].picId;
                            }
                        }
                        num5 = num5 + 1;
                        num6 = num6 + 1;
                    }
                    while ((num5 < ((int)((docxInfo.nImageBehindDoc + nImageBehindDocfooter + nImageBehindDoc)))));
                }
            }
        }
        docxPageElements = docxInfo.docxPageElements;
        if ((null != docxPageElements))
        {
            // The stored count is the sum of all three groups, 6 in the example, and it is written
            // before the pending count is cleared.
            docxPageElements[((int)((docxInfo.curPageNum - 1)))].nImageBehindDoc = ((int)((docxInfo.nImageBehindDoc + nImageBehindDocfooter + nImageBehindDoc)));
        }
        // Clears the pending document count so the next page does not repeat these drawings. The
        // docxInfo.imageBehindDoc list itself is left as it is.
        docxInfo.nImageBehindDoc = ((int)(0));
        docxInfo.tableOverLapped.bOverLapped = ((int)(0));
    }
    /// <summary>
    /// Prepares the current page's per-section, per-column tracking table and clears wrap and
    /// section state. The table has sectCount + 1 rows. Row i is sized by the i-th section's column
    /// count, and each cell starts with parent -1. Wrap squares up to wrapSquareCount are zeroed,
    /// and the count, the section height and the previous-list flag are reset to 0.
    /// </summary>
    public static void ResetPageState(DocxWindows.DocxInfo docxInfo)
    {
        int num4, num, num2;
        DocxWindows.DocxSectPr docxSectPr;
        {
            DocxWindows.DocxSectPrList docxSectPrList = ((DocxWindows.DocxSectPrList)((docxInfo.sectPrList)));
            docxSectPr = ((DocxWindows.DocxSectPr)((docxSectPrList.first)));
            // Always allocates one row more than sectCount. With sectCount 2 and sections of 1, 2
            // and 1 columns, the rows have lengths 1, 2 and 1.
            docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].columnLastParent = new DocxWindows.DocxColumnLastParent[(((int)(docxSectPrList.sectCount + 1)))][];
            num = ((int)(0));
            if ((num < ((int)((docxSectPrList.sectCount + 1)))))
            {
                do
                {
                    docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].columnLastParent[((int)(num))] = new DocxWindows.DocxColumnLastParent[(((int)(docxSectPr.columns.count)))];
                    {
                        // Moves on only when a next section exists. Once the chain ends, the
                        // remaining rows reuse the last section's column count.
                        DocxWindows.DocxSectPr docxSectPr1 = ((DocxWindows.DocxSectPr)((docxSectPr.next)));
                        if ((docxSectPr1 != null))
                        {
                            docxSectPr = ((DocxWindows.DocxSectPr)(docxSectPr1));
                        }
                    }
                    num = ((int)((num + 1)));
                }
                while ((num < ((int)((docxSectPrList.sectCount + 1)))));
            }
        }
        {
            // Restarts from the first section and walks the chain the same way as the first pass,
            // so each row's fill loop matches the length that row was given.
            DocxWindows.DocxSectPrList docxSectPrList = ((DocxWindows.DocxSectPrList)((docxInfo.sectPrList)));
            docxSectPr = ((DocxWindows.DocxSectPr)((docxSectPrList.first)));
            num2 = ((int)(0));
            if ((num2 < ((int)((docxSectPrList.sectCount + 1)))))
            {
                do
                {
                    {
                        num = ((int)(0));
                        if ((num < ((int)((docxSectPr.columns.count)))))
                        {
                            do
                            {
                                docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].columnLastParent[((int)(num2))][((int)(num))] = new DocxWindows.DocxColumnLastParent();
                                // Every cell starts with parent -1 rather than the default 0.
                                docxInfo.docxPageElements[((int)((docxInfo.curPageNum - 1)))].columnLastParent[((int)(num2))][((int)(num))].parent = ((int)(-1));
                                num = ((int)((num + 1)));
                            }
                            while ((num < ((int)((docxSectPr.columns.count)))));
                        }
                    }
                    {
                        DocxWindows.DocxSectPr docxSectPr1 = ((DocxWindows.DocxSectPr)((docxSectPr.next)));
                        if ((docxSectPr1 != null))
                        {
                            docxSectPr = ((DocxWindows.DocxSectPr)(docxSectPr1));
                        }
                    }
                    num2 = ((int)((num2 + 1)));
                }
                while ((num2 < ((int)((docxSectPrList.sectCount + 1)))));
            }
        }
        // Zeroes the geometry of the first wrapSquareCount entries only. The objects stay in the
        // array, and entries past the count are untouched.
        num4 = ((int)(0));
        if ((num4 < ((int)(docxInfo.wrapSquareCount))))
        {
            do
            {
                docxInfo.wrapSquareArray[((int)(num4))].height = ((double)(0));
                docxInfo.wrapSquareArray[((int)(num4))].width = ((double)(0));
                docxInfo.wrapSquareArray[((int)(num4))].xPos = ((double)(0));
                docxInfo.wrapSquareArray[((int)(num4))].yPos = ((double)(0));
                num4 = num4 + 1;
            }
            while ((num4 < ((int)(docxInfo.wrapSquareCount))));
        }
        docxInfo.wrapSquareCount = ((int)(0));
        docxInfo.curSectPr.sectHeight = ((double)(0));
        docxInfo.flags.prevListFlag = ((int)(0));
    }
    /// <summary>
    /// Copies the list state from src into dest field by field. Numbers and flags are copied by
    /// value. first, last, curr, the footnote data and the style references are assigned, not
    /// duplicated, so afterwards both lists point at the same line records, and a change made to a
    /// record through one list is seen through the other.
    /// </summary>
    public static void CopyLineList(DocxWindows.DocxPrgLinePrLinkList dest, DocxWindows.DocxPrgLinePrLinkList src)
    {
        dest.bKeepLines = ((int)(src.bKeepLines));
        dest.bKeepLinesTemp = ((int)(src.bKeepLinesTemp));
        dest.curr = ((DocxWindows.DocxPrgLinePr)(src.curr));
        dest.currPrgChildCount = ((int)(src.currPrgChildCount));
        dest.currPrgContextualSpacing = (src.currPrgContextualSpacing);
        dest.currPrgSpacingAfter = ((double)(src.currPrgSpacingAfter));
        dest.currPrgSpacingBefore = ((double)(src.currPrgSpacingBefore));
        dest.currPrgStyle = (src.currPrgStyle);
        dest.first = ((DocxWindows.DocxPrgLinePr)(src.first));
        dest.firstPrgLineNum = ((int)(src.firstPrgLineNum));
        dest.flags.havePageBreak = (src.flags.havePageBreak);
        dest.flags.inTable = (src.flags.inTable);
        dest.last = ((DocxWindows.DocxPrgLinePr)(src.last));
        dest.lastLineLineSpacing = ((double)(src.lastLineLineSpacing));
        dest.lastPageBreakLine = ((int)(src.lastPageBreakLine));
        dest.lastPrgLineNum = ((int)(src.lastPrgLineNum));
        dest.linesCount = ((int)(src.linesCount));
        dest.nextIndex = ((int)(src.nextIndex));
        dest.prevPrgContextualSpacing = (src.prevPrgContextualSpacing);
        dest.prevPrgSpacingAfter = ((double)(src.prevPrgSpacingAfter));
        dest.prevPrgStyle = (src.prevPrgStyle);
        dest.prgHeight = ((double)(src.prgHeight));
        dest.prgWidth = ((double)(src.prgWidth));
        dest.windowControl = ((int)(src.windowControl));
        dest.footNoteCount = ((int)(src.footNoteCount));
        dest.docxFootNotes = (src.docxFootNotes);
        dest.totalFootnotesHeight = ((double)(src.totalFootnotesHeight));
        dest.isListParagraph = ((int)(src.isListParagraph));
    }
    /// <summary>
    /// Returns the picture's top y from its vertical alignment and the frame it is measured
    /// against. Bottom alignment subtracts the height from the reference bottom. Top alignment uses
    /// the reference top. Center alignment subtracts half the height from the reference middle. Any
    /// other alignment returns 0.
    /// </summary>
    public static double GetPictureTop(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxPictureStyle pictStyle)
    {
        double y = 0;
        DocxWindows.MsoPositionVertical positionVerRel;
        {
            positionVerRel = ((DocxWindows.MsoPositionVertical)(pictStyle.positionVerRel));
        }
        if ((positionVerRel == DocxWindows.MsoPositionVertical.msoPositionBottom))
        {
            DocxWindows.MsoPositionRelative positionVer;
            {
                positionVer = ((DocxWindows.MsoPositionRelative)(pictStyle.positionVer));
            }
            if ((positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionText) || (positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionCharacter))
            {
                DocxWindows.DocxControls controls;
                {
                    controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                }
                {
                    // Text or character reference: the bottom is the current y plus the start
                    // offset. yPos 200, yStartPos 72 and height 50 give 222.
                    y = controls.yPos - pictStyle.height + controls.yStartPos;
                }
            }
            else if (positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionPageArea)
            {
                {
                    DocxWindows.DocxSectPr curSectPr = ((DocxWindows.DocxSectPr)((docxInfo.curSectPr)));
                    // Page-area reference: the bottom edge is the full page height. A pageHeight
                    // of 792 and height 100 give 692.
                    y = curSectPr.pageHeight - pictStyle.height;
                }
            }
            else
            {
                {
                    DocxWindows.DocxSectPr curSectPr = ((DocxWindows.DocxSectPr)((docxInfo.curSectPr)));
                    // Any other reference aligns the bottom with the footer's starting position.
                    y = curSectPr.footerStartingPos - pictStyle.height;
                }
            }
        }
        else if (positionVerRel == DocxWindows.MsoPositionVertical.msoPositionTop)
        {
            DocxWindows.MsoPositionRelative positionVer;
            {
                positionVer = ((DocxWindows.MsoPositionRelative)(pictStyle.positionVer));
            }
            if ((positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionText) || (positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionCharacter))
            {
                DocxWindows.DocxControls controls;
                {
                    controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                }
                {
                    // Top alignment against text or character is the current y offset by the start
                    // position, with no height term.
                    y = controls.yStartPos + controls.yPos;
                }
            }
            else if ((positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionPageArea))
            {
                // Page-area top is the very top of the page.
                y = 0;
            }
            else
            {
                {
                    DocxWindows.DocxControls controls;
                    {
                        controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                    }
                    {
                        // Other references put the top at the start position itself.
                        y = controls.yStartPos;
                    }
                }
            }
        }
        else if (positionVerRel == DocxWindows.MsoPositionVertical.msoPositionCenter)
        {
            DocxWindows.MsoPositionRelative positionVer;
            {
                positionVer = ((DocxWindows.MsoPositionRelative)(pictStyle.positionVer));
            }
            if ((positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionText) || (positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionCharacter))
            {
                DocxWindows.DocxControls controls;
                {
                    controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                }
                {
                    // Text or character reference: centered on the current y. yPos 200, height 50
                    // and yStartPos 72 give 200 - 25 + 72 = 247.
                    y = controls.yPos - (pictStyle.height * 0.5) + controls.yStartPos;
                }
            }
            else if (positionVer == DocxWindows.MsoPositionRelative.msoRelativePositionPageArea)
            {
                DocxWindows.DocxControls controls;
                {
                    controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                }
                double tHeight = ((double)((pictStyle.height * 0.5)));
                {
                    // Page-area centering in the body: pageLogicalHeight 648, height 100 and
                    // yStartPos 72 give 324 - 50 + 72 = 346.
                    y = ((double)((((controls.pageLogicalHeight * 0.5)
                                        - tHeight)
                                        + controls.yStartPos)));
                    // In a footer, page-area centering uses the section's full page height and no
                    // start offset: 396 - 50 = 346 for a 792 page.
                    if ((docxInfo.bodyType == DocxWindows.DocxBodyType.type_Footer))
                    {
                        DocxWindows.DocxSectPr curSectPr = ((DocxWindows.DocxSectPr)((docxInfo.curSectPr)));
                        y = ((double)(((curSectPr.pageHeight * 0.5)
                                            - tHeight)));
                    }
                }
            }
            else
            {
                DocxWindows.DocxBodyType bodyType;
                {
                    bodyType = ((DocxWindows.DocxBodyType)(docxInfo.bodyType));
                }
                // Other references center on the logical page area in the body. In headers and
                // footers they center on the full section page height instead.
                if (bodyType != DocxWindows.DocxBodyType.type_Header && bodyType != DocxWindows.DocxBodyType.type_Footer)
                {
                    DocxWindows.DocxControls controls;
                    {
                        controls = ((DocxWindows.DocxControls)(docxInfo.controls));
                    }
                    {
                        y = ((double)(((controls.pageLogicalHeight * 0.5)
                                            - (pictStyle.height * 0.5)) 
                                            + controls.yStartPos));
                    }
                }
                else
                {
                    DocxWindows.DocxSectPr curSectPr = ((DocxWindows.DocxSectPr)((docxInfo.curSectPr)));
                    y = ((double)(((curSectPr.pageHeight * 0.5)
                                        - (pictStyle.height * 0.5))));
                }
            }
        }
        return y;
    }
}
