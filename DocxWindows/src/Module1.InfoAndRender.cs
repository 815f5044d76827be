using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;
using ltdrw = RasterDrawing;

internal partial class Module1
{
    /// <summary>
    /// The info pass: lays the document out into pages at the options' resolution and reports
    /// them in the host's page block: the page count, 24 bits per pixel, and for each page its
    /// width and height in pixels and the two GCHandles the render pass reuses (m_pageLink, the
    /// page's DocxPageElements: where it starts and ends, its section, the numbering at its start
    /// and its behind-text drawings; m_closeLink, that numbering alone, for LfDxu_GetNumbering).
    /// FreePageHandles frees them. Returns 1, or -9 when the file is not a document or cannot be
    /// laid out, or when it has more pages than nMaxPages (which then receives the number
    /// needed); on -9 nothing is handed over.
    /// </summary>
    internal static unsafe int GetInformation(_INFODISPATCH* pDispatch, char* pszFileName, _DOCXOPTIONS* pLoadOptions, _PAGEINFO* pPageInfo)
    {
        DocxInfo docxInfo = new DocxInfo();

        try
        {
            docxInfo.wordDoc = WordprocessingDocument.Open(new string(pszFileName), false);
        }
        catch (Exception)
        {
            return -9;
        }

        int ret = -9;
        try
        {
            docxInfo.culture = new CultureInfo("en-US");
            docxInfo.pageDPI = pLoadOptions->uXResolution;
            docxInfo.flags.isInfo = 1;
            LfDxu_ReadDocument(docxInfo, pPageInfo);
            LfDxu_LayoutBody(docxInfo, null);

            int pageCount = docxInfo.curPageNum;
            if (pageCount > pPageInfo->nMaxPages)
            {
                pPageInfo->nMaxPages = pageCount;
            }
            else
            {
                _PAGEINFOPAGE* page = &pPageInfo->page;
                for (int i = 0; i < pageCount; i++, page++)
                {
                    DocxPageElements pageElements = docxInfo.docxPageElements[i];
                    page->m_width = (int)(pageElements.sectPr.pageWidth + 0.5);
                    page->m_height = (int)(pageElements.sectPr.pageHeight + 0.5);
                    page->m_pageLink = GCHandle.ToIntPtr(GCHandle.Alloc(pageElements));
                    page->m_closeLink = pageElements.docxAbstractNumList != null ? GCHandle.ToIntPtr(GCHandle.Alloc(pageElements.docxAbstractNumList)) : 0;
                }
                pPageInfo->ndxPageCount = pageCount;
                pPageInfo->nBitsPerPixel = 24;
                ret = 1;
            }
        }
        catch (Exception)
        {
        }

        CloseDocument(docxInfo);
        return ret;
    }

    /// <summary>
    /// Renders page uPageNumber, which the info pass laid out into pPageInfo, into the output
    /// bitmap at the page's size: its behind-text pictures, its header and footer, its part of
    /// the body from where the info pass says it starts, with the numbering as it stood there,
    /// and the page border. A zoom request in the options scales the resolution first. With
    /// bUseDispathEngine set and an engine in the load dispatch, that engine is drawn into and
    /// left to the host; otherwise an engine is made on the bitmap and destroyed afterwards.
    /// Returns 1, -100 when the engine stopped drawing, or -9 when the page is not one of the
    /// info pass's or the file cannot be read.
    /// </summary>
    internal static unsafe int LoadFile(_LOADDISPATCH* pDispatch, char* pszFileName, _DOCXOPTIONS* pLoadOptions, _PAGEINFO* pPageInfo, _BITMAPHANDLE* pOutBitmap, int bUseDispathEngine)
    {
        int pageNumber = (int)pLoadOptions->uPageNumber;
        if (pageNumber < 1 || pageNumber > pPageInfo->ndxPageCount)
        {
            return -9;
        }
        DocxInfo docxInfo = new DocxInfo();
        try
        {
            docxInfo.wordDoc = WordprocessingDocument.Open(new string(pszFileName), false);
        }
        catch (Exception)
        {
            return -9;
        }

        // The numbering the page starts with is a copy, so that the page can be drawn again.
        _PAGEINFOPAGE* record = &pPageInfo->page + (pageNumber - 1);
        GCHandle numbering = default(GCHandle);
        if (record->m_closeLink != 0)
        {
            DocxAbstractNumbering[] startNumbering = (DocxAbstractNumbering[])GCHandle.FromIntPtr(record->m_closeLink).Target;
            DocxAbstractNumbering[] docxAbstractNumList = new DocxAbstractNumbering[startNumbering.Length];
            CopyNumbering(startNumbering, docxAbstractNumList);
            numbering = GCHandle.Alloc(docxAbstractNumList);
        }
        pPageInfo->docxAbstractNumListPtr = numbering.IsAllocated ? GCHandle.ToIntPtr(numbering) : 0;

        int ret = -9;
        try
        {
            DocxPageElements page = (DocxPageElements)GCHandle.FromIntPtr(record->m_pageLink).Target;
            docxInfo.culture = new CultureInfo("en-US");
            docxInfo.pageDPI = pLoadOptions->uXResolution;
            docxInfo.pRasterizeDocOptions = pLoadOptions->pRasterizeDocOptions;
            docxInfo.flags.isLoad = 1;
            docxInfo.flags.isRender = 1;
            ApplyPageZoom(docxInfo, pPageInfo, pageNumber);
            LfDxu_ReadDocument(docxInfo, pPageInfo);

            docxInfo.curPageNum = pageNumber;
            docxInfo.totalPages = pPageInfo->ndxPageCount;
            docxInfo.secFirstPageNumNumbering = page.sectPr.secFirstPageNumbering;
            docxInfo.docxPageElements = new DocxPageElements[pageNumber];
            docxInfo.docxPageElements[pageNumber - 1] = page;
            SeekBodyElement(docxInfo, page.first.parent);
            LfDxu_CalculateNewPagePositions(docxInfo);
            DocxSectPr sectPr = docxInfo.curSectPr;

            if (L_SizeBitmap(pOutBitmap, (int)(sectPr.pageWidth + 0.5), (int)(sectPr.pageHeight + 0.5), 0) < 0)
            {
                throw new InvalidDataException();
            }
            if (bUseDispathEngine != 0 && pDispatch != null && pDispatch->pEngine != null)
            {
                docxInfo.engineDispatch = pDispatch->pEngine;
            }
            else
            {
                ltdrw.Engine* engineDispatch = null;
                if (L_Drw_FromBitmap(L_Drw_GetDefaultEngine(), &engineDispatch, pOutBitmap) < 0)
                {
                    throw new InvalidDataException();
                }
                docxInfo.engineDispatch = engineDispatch;
                docxInfo.bDestroyengineDispatch = 1;
            }
            InitEngine(docxInfo.engineDispatch);

            ret = LfDxu_DrawPage(docxInfo, page);
        }
        catch (Exception)
        {
            ret = -9;
        }

        CloseDocument(docxInfo);
        pPageInfo->docxAbstractNumListPtr = 0;
        if (numbering.IsAllocated)
        {
            numbering.Free();
        }
        return ret;
    }

    /// <summary>
    /// Draws the page curPageNum, set up by LoadFile: the behind-text pictures the info pass
    /// gathered into page (CollectImagesBehindText), each in the part it was found in, then the page's header and
    /// footer, its part of the body and the page border (DrawPageBorder). Returns 1, or -100 when drawing
    /// was stopped.
    /// </summary>
    internal static unsafe int LfDxu_DrawPage(DocxInfo docxInfo, DocxPageElements page)
    {
        DocxSectPr sectPr = docxInfo.curSectPr;
        DocxHeaderFooterRef headerRef = LfDxu_PageHeaderFooter(docxInfo, sectPr.headerRef);
        DocxHeaderFooterRef footerRef = LfDxu_PageHeaderFooter(docxInfo, sectPr.footerRef);
        int ret = 1;
        for (int i = 0; i < page.nImageBehindDoc && ret != -100; i++)
        {
            DocxDrawing docxDrawing = page.imageBehindDoc[i];
            string id = docxDrawing.bodyType == DocxBodyType.type_Header ? headerRef.id : docxDrawing.bodyType == DocxBodyType.type_Footer ? footerRef.id : null;
            docxInfo.curPart = id != null ? docxInfo.docPart.GetPartById(id) : null;
            ret = LfDxu_DrawDrawing(docxInfo, docxDrawing, docxDrawing.x, docxDrawing.y, null);
        }
        docxInfo.curPart = null;

        double width = sectPr.pageWidth - sectPr.marginLeft - sectPr.marginRight;
        if (ret != -100)
        {
            ret = LfDxu_LayoutHeaderFooter(docxInfo, headerRef, sectPr.marginLeft, sectPr.headerStartingPos, width, 1);
        }
        if (ret != -100)
        {
            ret = LfDxu_LayoutHeaderFooter(docxInfo, footerRef, sectPr.marginLeft, sectPr.footerStartingPos, width, 1);
        }
        if (ret != -100)
        {
            ret = LfDxu_LayoutBody(docxInfo, page);
        }
        if (ret != -100)
        {
            ret = DrawPageBorder(docxInfo);
        }
        return ret;
    }

    /// <summary>
    /// The header or footer of refs that the current page shows: the first page's on page 1 of
    /// a section with a title page, the even pages' on even pages when the document has them,
    /// else the default one (as BrabeRioRefreshSectionLogicalInfo and CollectImagesBehindText choose it).
    /// </summary>
    internal static DocxHeaderFooterRef LfDxu_PageHeaderFooter(DocxInfo docxInfo, DocxHeaderFooter refs)
    {
        if (docxInfo.curSectPr.titlePage && docxInfo.curPageNum == 1)
        {
            return refs.first;
        }
        return docxInfo.docxDocSettings.isEvenAndOddHeaders && docxInfo.curPageNum % 2 == 0 ? refs.even : refs.@default;
    }

    /// <summary>
    /// Reads what the pages are laid out with, for the info and the render pass: the settings,
    /// the styles and theme (ReadStyles), the font table, the numbering (LfDxu_GetNumbering, which
    /// reuses the list pPageInfo holds when loading), the VML shape types (ReadShapeTypes) and the sections:
    /// one for each paragraph that ends a section, then the body's own (US Letter when the body
    /// has none), each with the heights of its headers and footers. Returns 1.
    /// </summary>
    internal static unsafe int LfDxu_ReadDocument(DocxInfo docxInfo, _PAGEINFO* pPageInfo)
    {
        docxInfo.docPart = docxInfo.wordDoc.MainDocumentPart;
        Body body = docxInfo.docPart.Document.Body;
        LfDxu_GetSettings(docxInfo);
        ReadStyles(docxInfo);
        LfDxu_GetFontTable(docxInfo);
        LfDxu_GetNumbering(docxInfo, pPageInfo);
        ReadShapeTypes(docxInfo);

        DocxHeaderFooter tempHeaderRef = new DocxHeaderFooter();
        DocxHeaderFooter tempFooterRef = new DocxHeaderFooter();
        int bHaveSection = 0;
        int sectionHdrFtrFlag = 0;
        foreach (Paragraph paragraph in body.Descendants<Paragraph>())
        {
            BrabeRioSectionPropertiesOpenXmlParser(docxInfo, pPageInfo, paragraph, tempHeaderRef, tempFooterRef, &bHaveSection, &sectionHdrFtrFlag);
        }
        // The body's own sectPr is read the same way, through a paragraph made to hold it.
        SectionProperties sectionProperties = body.GetFirstChild<SectionProperties>();
        Paragraph holder = new Paragraph(new ParagraphProperties(sectionProperties != null ? sectionProperties.CloneNode(true) : new SectionProperties()));
        BrabeRioSectionPropertiesOpenXmlParser(docxInfo, pPageInfo, holder, tempHeaderRef, tempFooterRef, &bHaveSection, &sectionHdrFtrFlag);

        for (DocxSectPr sectPr = docxInfo.sectPrList.first; sectPr != null; sectPr = sectPr.next)
        {
            double width = sectPr.pageWidth - sectPr.marginLeft - sectPr.marginRight;
            docxInfo.curSectPr = sectPr;
            foreach (DocxHeaderFooterRef docxRef in new[] { sectPr.headerRef.first, sectPr.headerRef.@default, sectPr.headerRef.even, sectPr.footerRef.first, sectPr.footerRef.@default, sectPr.footerRef.even })
            {
                LfDxu_LayoutHeaderFooter(docxInfo, docxRef, sectPr.marginLeft, 0.0, width, 0);
            }
        }
        return 1;
    }

    /// <summary>
    /// Reads the settings the layout uses: the default tab stop and whether even pages have
    /// headers and footers of their own. Returns 1, also when the document has no settings.
    /// </summary>
    internal static int LfDxu_GetSettings(DocxInfo docxInfo)
    {
        DocumentSettingsPart settingsPart = docxInfo.docPart.DocumentSettingsPart;
        if (settingsPart == null)
        {
            return 1;
        }
        for (OpenXmlElement element = settingsPart.Settings.FirstChild; element != null; element = element.NextSibling())
        {
            if (element is DefaultTabStop defaultTabStop && defaultTabStop.Val != null)
            {
                docxInfo.docxDocSettings.defaultTabStop = TwipsToPixels(docxInfo.pageDPI, defaultTabStop.Val.Value);
            }
            else if (element is EvenAndOddHeaders evenAndOddHeaders)
            {
                docxInfo.docxDocSettings.isEvenAndOddHeaders = GetOnOffValue(false, evenAndOddHeaders.Val);
            }
        }
        return 1;
    }

    /// <summary>
    /// Lays out the header or footer that docxRef refers to, width wide with its top left at x, y
    /// on the page, its pictures looked up in its own part: measured when render is 0, which sets
    /// docxRef's height and behind-text drawings, else drawn. Returns 1 (also when docxRef refers
    /// to none), or -100 when drawing was stopped.
    /// </summary>
    internal static unsafe int LfDxu_LayoutHeaderFooter(DocxInfo docxInfo, DocxHeaderFooterRef docxRef, double x, double y, double width, int render)
    {
        if (docxRef.id == null)
        {
            return 1;
        }
        OpenXmlPart part = docxInfo.docPart.GetPartById(docxRef.id);
        OpenXmlElement root = part is HeaderPart headerPart ? headerPart.Header : ((FooterPart)part).Footer;
        List<DocxDrawing> imageBehindDoc = docxInfo.imageBehindDoc;
        int nImageBehindDoc = docxInfo.nImageBehindDoc;
        docxInfo.imageBehindDoc = null;
        docxInfo.nImageBehindDoc = 0;
        docxInfo.curPart = part;
        docxInfo.bodyType = part is HeaderPart ? DocxBodyType.type_Header : DocxBodyType.type_Footer;
        double height = 0.0;
        int ret = LfDxu_LayoutContent(docxInfo, root.FirstChild, null, x, y, width, render, &height);
        if (render == 0)
        {
            docxRef.height = height;
            docxRef.imageBehindDoc = docxInfo.imageBehindDoc;
            docxRef.nImageBehindDoc = docxInfo.nImageBehindDoc;
        }
        docxInfo.curPart = null;
        docxInfo.bodyType = DocxBodyType.type_Body;
        docxInfo.imageBehindDoc = imageBehindDoc;
        docxInfo.nImageBehindDoc = nImageBehindDoc;
        return ret;
    }

    /// <summary>
    /// The body walker, for both passes. In the info pass (flags.isInfo) it lays out the whole
    /// body from page 1 and pages it: each page's record in docxPageElements receives where the
    /// page starts and ends (first and last), its section and the numbering at its start; page is
    /// not read. Rendering, it lays out and draws the part of the body that page's record holds,
    /// from the current page position. A body-level content control is walked child by child.
    /// Returns 1, or -100 when drawing was stopped.
    /// </summary>
    internal static int LfDxu_LayoutBody(DocxInfo docxInfo, DocxPageElements page)
    {
        int ret = 1;
        if (docxInfo.flags.isInfo != 0)
        {
            docxInfo.curPageNum = 1;
            docxInfo.curSectPr = docxInfo.sectPrList.first;
            docxInfo.secFirstPageNumNumbering = 1;
            LfDxu_AddInfoPageElements(docxInfo);
            page = docxInfo.docxPageElements[0];
            page.sectPr = docxInfo.curSectPr;
            LfDxu_CalculateNewPagePositions(docxInfo);
        }

        docxInfo.parentElementsCount = page.first.parent;
        for (OpenXmlElement element = SeekBodyElement(docxInfo, page.first.parent); element != null && ret != -100; element = element.NextSibling())
        {
            int parent = docxInfo.parentElementsCount;
            if (docxInfo.flags.isInfo == 0 && parent > page.last.parent)
            {
                break;
            }
            if (element is SdtBlock sdtBlock)
            {
                int count = sdtBlock.SdtContentBlock != null ? sdtBlock.SdtContentBlock.ChildElements.Count : 0;
                for (int child = parent == page.first.parent ? page.first.child : 0; child < count && ret != -100; child++)
                {
                    if (docxInfo.flags.isInfo == 0 && parent == page.last.parent && page.last.child >= 0 && child > page.last.child)
                    {
                        break;
                    }
                    ret = LfDxu_LayoutBlock(docxInfo, element, page, child);
                }
            }
            else
            {
                ret = LfDxu_LayoutBlock(docxInfo, element, page, 0);
            }
            docxInfo.parentElementsCount++;
        }

        if (docxInfo.flags.isInfo != 0)
        {
            DocxPageElementsFL last = docxInfo.docxPageElements[docxInfo.curPageNum - 1].last;
            last.parent = docxInfo.parentElementsCount - 1;
            last.child = -1;
            last.prgLineNum = -1;
            CollectImagesBehindText(docxInfo);
            docxInfo.totalPages = docxInfo.curPageNum;
        }
        return ret;
    }

    /// <summary>
    /// Lays out one block for LfDxu_LayoutBody: the body element element, or its child-th child
    /// when it is a content control, at controls.yPos and the section's width. Rendering, only
    /// the lines (docxPrgLinePr.firstPrgLineNum..lastPrgLineNum) or rows of it that page holds
    /// are drawn. In the info pass the block is then paged: a paragraph by its lines, a table by
    /// its rows, anything else whole. A paragraph that ends a section moves the layout into the
    /// next section, on a new page unless that section is continuous. Returns 1, or -100 when
    /// drawing was stopped.
    /// </summary>
    internal static int LfDxu_LayoutBlock(DocxInfo docxInfo, OpenXmlElement element, DocxPageElements page, int child)
    {
        DocxControls controls = docxInfo.controls;
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        int parent = docxInfo.parentElementsCount;
        int isInfo = docxInfo.flags.isInfo;
        OpenXmlElement block = element is SdtBlock sdtBlock ? sdtBlock.SdtContentBlock.ChildElements[child] : element;
        int rowFirst = 0, rowLast = -1;
        if (isInfo == 0)
        {
            // A page's first and last blocks may be drawn in part: a line number or a row of 0
            // or less stands for the block's start or end.
            int firstLine = 0, lastLine = 0;
            if (parent == page.first.parent && child == page.first.child)
            {
                firstLine = page.first.prgLineNum;
                rowFirst = page.first.splitedTable == 1 ? page.first.rowNum : 0;
            }
            if (parent == page.last.parent && (page.last.child < 0 || child == page.last.child))
            {
                lastLine = page.last.prgLineNum;
                rowLast = page.last.splitedTable == 1 ? page.last.rowNum : -1;
            }
            if (firstLine > 0 || lastLine > 0)
            {
                lines.firstPrgLineNum = Math.Max(firstLine, 1);
                lines.lastPrgLineNum = lastLine > 0 ? lastLine : int.MaxValue;
            }
        }
        docxInfo.childElementsCount = child;
        double top = controls.yPos;
        DocxTableHeight docxTableHeight = new DocxTableHeight();
        int ret;
        if (element is Table table)
        {
            ret = LfDocx_Layout_Table(docxInfo, table, null, false, docxTableHeight, rowFirst, rowLast);
        }
        else if (element is SdtBlock)
        {
            ret = LfDocx_Set_Att_InlineContent_Style_Paragraph(docxInfo, element.FirstChild, null, false, false, 0, child, child + 1, controls.pageLogicalWidth);
        }
        else
        {
            ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, element, null, null, false, false, 0, 1, controls.pageLogicalWidth);
        }
        lines.firstPrgLineNum = 0;
        lines.lastPrgLineNum = 0;

        if (isInfo != 0)
        {
            if (element is Table)
            {
                LfDxu_PageTable(docxInfo, docxTableHeight, child, top);
            }
            else if (block is Paragraph)
            {
                LfDxu_PageParagraph(docxInfo, child);
            }
            else if (controls.yPos > controls.pageLogicalHeight && top > 0.0)
            {
                double height = controls.yPos - top;
                LfDxu_NewInfoPage(docxInfo, parent, child, 0, 1, docxInfo.curSectPr);
                controls.yPos = height;
            }
        }

        DocxSectPr sectPr = docxInfo.curSectPr;
        if (block is Paragraph paragraph && paragraph.ParagraphProperties?.SectionProperties != null && sectPr.next != null)
        {
            // The section that follows says how it starts. Its page numbers count on from the
            // section before unless it gives its own start.
            if (isInfo != 0 && sectPr.next.sectionType != SectionMarkValues.Continuous)
            {
                bool inBlock = element is SdtBlock && child + 1 < ((SdtBlock)element).SdtContentBlock.ChildElements.Count;
                LfDxu_NewInfoPage(docxInfo, inBlock ? parent : parent + 1, inBlock ? child + 1 : 0, 0, 1, sectPr.next);
                LfDxu_NewLineDataReset(docxInfo, default(DocxCurrentPosition));
            }
            else
            {
                docxInfo.curSectPr = sectPr.next;
                BrabeRioRefreshSectionLogicalInfo(docxInfo, docxInfo.curPageNum);
            }
            if (isInfo != 0)
            {
                DocxSectPr next = docxInfo.curSectPr;
                next.secFirstPageNumbering = next.bNumberStart == 1 ? docxInfo.curPageNum : sectPr.secFirstPageNumbering;
                docxInfo.secFirstPageNumNumbering = next.secFirstPageNumbering;
            }
        }
        return ret;
    }

    /// <summary>
    /// Info pass: pages the paragraph just laid out, which ends at controls.yPos; its lines are
    /// in docxPrgLinePr. Its lines stay on the page while they fit (GetOverflowHeight says how many, with its
    /// widow control) and the others go to the next pages; a page or column break in it ends the
    /// page after its line. When none of its lines fits below other content, the paragraph moves
    /// whole to the next page; at the top of a page at least one line stays. controls.yPos ends
    /// below its last line and its spacing after.
    /// </summary>
    internal static void LfDxu_PageParagraph(DocxInfo docxInfo, int child)
    {
        DocxControls controls = docxInfo.controls;
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        DocxPrgLinePr first = lines.first;
        int linesCount = lines.linesCount;
        double before = lines.currPrgSpacingBefore;
        double after = lines.currPrgSpacingAfter;
        double y = controls.yPos - after - lines.prgHeight - before;
        lines.flags.havePageBreak = false;

        DocxPrgLinePr start = first;
        while (start != null)
        {
            // The piece from start to the line with the break, or to the paragraph's end, is
            // what GetOverflowHeight measures.
            DocxPrgLinePr end = start;
            double height = start.lineHeight;
            while (end.next != null && end.pageBreak == 0)
            {
                end = end.next;
                height = end.lineHeight + height;
            }
            DocxPrgLinePr next = end.next;
            end.next = null;
            lines.first = start;
            lines.linesCount = end.lineNum - start.lineNum + 1;
            double fit = height - GetOverflowHeight(docxInfo, y, before, next == null ? after : 0.0);
            end.next = next;

            DocxPrgLinePr line = start;
            double placed = 0.0;
            while (line != next && placed + line.lineHeight <= fit + 0.001)
            {
                placed = line.lineHeight + placed;
                line = line.next;
            }
            if (line == start && start == first && y > 0.0)
            {
                LfDxu_NewInfoPage(docxInfo, docxInfo.parentElementsCount, child, 0, 0, docxInfo.curSectPr);
                y = 0.0;
                continue;
            }
            if (line == start)
            {
                placed = start.lineHeight;
                line = start.next;
            }
            y = y + before + placed;
            before = 0.0;
            if (line != null)
            {
                LfDxu_NewInfoPage(docxInfo, docxInfo.parentElementsCount, child, line.lineNum, 0, docxInfo.curSectPr);
                y = 0.0;
            }
            start = line;
        }
        lines.first = first;
        lines.linesCount = linesCount;
        controls.yPos = y + after;
    }

    /// <summary>
    /// Info pass: pages the table just laid out from top, row by row. A row that does not fit
    /// starts the next page, below the table's header rows, which repeat there; a table whose
    /// first row does not fit below other content moves whole. controls.yPos ends below the last
    /// row.
    /// </summary>
    internal static void LfDxu_PageTable(DocxInfo docxInfo, DocxTableHeight docxTableHeight, int child, double top)
    {
        double headerHeight = 0.0;
        for (int r = 0; docxTableHeight.hasTableHeader == 1 && r <= docxTableHeight.tableHeaderLastIndex; r++)
        {
            headerHeight = docxTableHeight.rows[r].rowHeight + headerHeight;
        }
        double y = top;
        int firstRow = 0;
        for (int r = 0; r < docxTableHeight.rowsCount; r++)
        {
            double height = docxTableHeight.rows[r].rowHeight;
            if (y + height > docxInfo.controls.pageLogicalHeight && (r > firstRow || (r == 0 && y > 0.0)))
            {
                LfDxu_NewInfoPage(docxInfo, docxInfo.parentElementsCount, child, r, 1, docxInfo.curSectPr);
                firstRow = r;
                y = r > docxTableHeight.tableHeaderLastIndex && docxTableHeight.hasTableHeader == 1 ? headerHeight : 0.0;
            }
            y = height + y;
        }
        docxInfo.controls.yPos = y;
    }

    /// <summary>
    /// Info pass: ends the current page and opens the next one, in section sectPr, at body
    /// element parent (its child-th child when that is a content control), at its part part: a
    /// line number, or with isTable a row index (blocks paged whole pass isTable too). With part
    /// 0 the page opens at the block itself and the current page ends with the block before. The
    /// new page keeps its own copy of the numbering state; when it opens at the paragraph just
    /// laid out, the copy is the state from before that paragraph's number, since rendering the
    /// page lays the paragraph out again. Returns 1.
    /// </summary>
    internal static int LfDxu_NewInfoPage(DocxInfo docxInfo, int parent, int child, int part, int isTable, DocxSectPr sectPr)
    {
        DocxPageElementsFL last = docxInfo.docxPageElements[docxInfo.curPageNum - 1].last;
        last.parent = part > 0 || child > 0 ? parent : parent - 1;
        last.child = part > 0 ? child : child - 1;
        last.prgLineNum = part > 0 && isTable == 0 ? part - 1 : -1;
        last.rowNum = part > 0 && isTable != 0 ? part - 1 : -1;
        last.splitedTable = part > 0 ? isTable : 0;
        LfDxu_AddInfoPageElements(docxInfo);
        docxInfo.curPageNum++;
        docxInfo.curSectPr = sectPr;
        LfDxu_CalculateNewPagePositions(docxInfo);

        DocxPageElements page = docxInfo.docxPageElements[docxInfo.curPageNum - 1];
        page.sectPr = sectPr;
        page.first.parent = parent;
        page.first.child = child;
        page.first.prgLineNum = isTable == 0 ? part : 0;
        page.first.rowNum = isTable != 0 ? part : 0;
        page.first.splitedTable = part > 0 ? isTable : 0;
        DocxAbstractNumbering[] docxAbstractNumList = docxInfo.docxAbstractNumList;
        if (docxAbstractNumList != null && docxAbstractNumList.Length > 0)
        {
            page.docxAbstractNumList = new DocxAbstractNumbering[docxAbstractNumList.Length];
            CopyNumbering(docxAbstractNumList, page.docxAbstractNumList);
            DocxNum docxNum = docxInfo.docxCurNum;
            if (isTable == 0 && docxNum != null && parent == docxInfo.parentElementsCount && child == docxInfo.childElementsCount)
            {
                foreach (DocxNumbering docxNumbering in docxInfo.docxNumList)
                {
                    if (docxNumbering.numId == docxNum.numId && docxNumbering.abstractNum != null)
                    {
                        page.docxAbstractNumList[Array.IndexOf(docxAbstractNumList, docxNumbering.abstractNum)].levels[docxNum.ilvl].curNum--;
                        break;
                    }
                }
            }
        }
        return 1;
    }
}
