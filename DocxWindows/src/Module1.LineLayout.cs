using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;
using ltdrw = RasterDrawing;

internal partial class Module1
{
    /// <summary>
    /// Measures a line record from the text metrics of its tallest run: ascent, descent, the text
    /// height and the run properties it starts with, then its height under the paragraph's
    /// line-spacing rule (GetLineHeight).
    /// </summary>
    internal static unsafe void MeasureLine(DocxInfo docxInfo, DocxPrgLinePr docxPrgLinePr, double textHeight, ltdrw.FontMetrics* textMetric, DocxRunPr docxRunPr)
    {
        docxPrgLinePr.textHeight = textHeight;
        docxPrgLinePr.lineAscent = textMetric->Ascent;
        docxPrgLinePr.lineDescent = textMetric->Descent;
        docxPrgLinePr.lineHeight = Math.Max(textHeight, textMetric->Height);
        docxPrgLinePr.lineDocxRunPr = new DocxRunPr();
        CopyRunProperties(docxPrgLinePr.lineDocxRunPr, docxRunPr);
        docxPrgLinePr.lineHeight = GetLineHeight(docxInfo, docxInfo.docxPrgPr, docxPrgLinePr);
    }

    /// <summary>
    /// Same as MeasureLine with outline metrics, whose line height also holds the gap the font keeps
    /// between lines (ExternalLeading).
    /// </summary>
    internal static unsafe void MeasureOutlineLine(DocxInfo docxInfo, DocxPrgLinePr docxPrgLinePr, double textHeight, ltdrw.FontMetrics* outLineTextMetric, DocxRunPr docxRunPr)
    {
        ltdrw.FontMetrics metric = *outLineTextMetric;
        metric.Height = metric.Ascent + metric.Descent + metric.ExternalLeading;
        MeasureLine(docxInfo, docxPrgLinePr, textHeight, &metric, docxRunPr);
    }

    /// <summary>
    /// The x on the page of an object width wide placed xPos into a line lineWidth wide that
    /// holds curPos of content: the paragraph's left edge (controls.xPrgPos, plus the line's left
    /// indent when addIndent is nonzero) and the justification's share of the free space. A
    /// right-to-left paragraph mirrors the line. Example: a centred line 600 wide holding 400 puts
    /// xPos 0 at xPrgPos + 100.
    /// </summary>
    internal static double GetXInLine(DocxInfo docxInfo, DocxPrgPr docxPrgPr, double lineWidth, double curPos, double width, double xPos, int addIndent, int rightToLeft)
    {
        double free = lineWidth - curPos;
        double offset = 0.0;
        if (free < 0.0)
        {
            free = 0.0;
        }
        JustificationValues justification = docxPrgPr.justification;
        if (justification == JustificationValues.Center)
        {
            offset = free * 0.5;
        }
        else if (justification == JustificationValues.Right || justification == JustificationValues.End)
        {
            offset = free;
        }
        double left = docxInfo.controls.xPrgPos;
        if (addIndent != 0)
        {
            left = GetLineIndent(docxInfo, docxPrgPr) + left;
        }
        if (rightToLeft != 0)
        {
            return left + lineWidth - offset - xPos - width;
        }
        return left + offset + xPos;
    }

    /// <summary>
    /// Fills a logical font from run properties: the height from the size in half-points (two
    /// thirds of it for superscript and subscript), weight, italic, underline and strike-through
    /// and the ASCII face, Times New Roman when none is set.
    /// </summary>
    internal static unsafe void LfDxu_GetLogFont(DocxInfo docxInfo, DocxRunPr docxRunPr, tagLOGFONTW* lf)
    {
        *lf = default(tagLOGFONTW);
        double points = docxRunPr.fontSize / 2.0;
        if (docxRunPr.VerticalPosition != VerticalPositionValues.Baseline)
        {
            points = points * 2.0 / 3.0;
        }
        lf->lfHeight = -(int)(points * docxInfo.pageDPI / 72.0 + 0.5);
        lf->lfWeight = docxRunPr.bold ? 700 : 400;
        lf->lfItalic = (sbyte)(docxRunPr.italic ? 1 : 0);
        lf->lfUnderline = (sbyte)(docxRunPr.underline != UnderlineValues.None ? 1 : 0);
        lf->lfStrikeOut = (sbyte)(docxRunPr.strike || docxRunPr.Doublestrike ? 1 : 0);
        string face = docxRunPr.fontAscii ?? "Times New Roman";
        int i = 0;
        for (; i < face.Length && i < 31; i++)
        {
            lf->lfFaceName[i] = face[i];
        }
        lf->lfFaceName[i] = '\0';
    }

    /// <summary>
    /// While rendering, moves docxPrgLinePr.curr forward to the line that holds the character at
    /// charIndex. Each drawn line that is left adds its height to controls.yPos, and the next line
    /// starts at x 0 and is no longer the first.
    /// </summary>
    internal static DocxPrgLinePr LfDxu_SeekLine(DocxInfo docxInfo, int charIndex)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        if (lines.curr == null)
        {
            lines.curr = lines.first;
        }
        while (lines.curr != null && lines.curr.next != null && charIndex > lines.curr.lastCharIndex)
        {
            if (LfDxu_IsLineDrawn(docxInfo, lines.curr))
            {
                docxInfo.controls.yPos = lines.curr.lineHeight + docxInfo.controls.yPos;
            }
            lines.curr = lines.curr.next;
            docxInfo.controls.xPos = 0.0;
            docxInfo.controls.isFirstLine = false;
        }
        return lines.curr;
    }

    /// <summary>
    /// A line is drawn when the paragraph has no line range (lastPrgLineNum 0) or its number lies
    /// in firstPrgLineNum..lastPrgLineNum: the part of a paragraph that falls on the page.
    /// </summary>
    internal static bool LfDxu_IsLineDrawn(DocxInfo docxInfo, DocxPrgLinePr docxPrgLinePr)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        return lines.lastPrgLineNum == 0 || (docxPrgLinePr.lineNum >= lines.firstPrgLineNum && docxPrgLinePr.lineNum <= lines.lastPrgLineNum);
    }

    /// <summary>
    /// Starts a new line record before the character at charIndex of the current text, using
    /// the run's metrics; the first record of the paragraph starts the list, and any other ends
    /// the first line.
    /// </summary>
    internal static unsafe DocxPrgLinePr LfDxu_NewLine(DocxInfo docxInfo, DocxRunPr docxRunPr, int charIndex)
    {
        tagLOGFONTW lf;
        ltdrw.FontMetrics metric;
        LfDxu_GetLogFont(docxInfo, docxRunPr, &lf);
        GetDrawTextMetrics(docxInfo.engineDispatch, &lf, &metric);
        bool isFirst = docxInfo.docxPrgLinePr.last == null;
        AddOutlineLine(docxInfo, isFirst, metric.Height, &metric, docxRunPr, charIndex);
        if (!isFirst)
        {
            docxInfo.docxPrgLinePr.last.lastCharIndex = docxInfo.docxPrgLinePr.last.firstCharIndex - 1;
            docxInfo.controls.isFirstLine = false;
        }
        return docxInfo.docxPrgLinePr.last;
    }

    /// <summary>
    /// Places text of the current run. Measuring (flags.isRender 0), it breaks the text into
    /// pieces of a word and its following spaces, puts each on the last line record while it
    /// fits and starts a new record (AddOutlineLine) when it does not, and raises the line for a taller run.
    /// Rendering, it draws each piece on the line record that holds it, at the x that GetXInLine gives,
    /// its spaces widened on a justified line.
    /// Hidden text takes no room. docxPrgLinePr.nextIndex counts the paragraph's characters.
    /// </summary>
    internal static unsafe int LfDxu_AddText(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, DocxRunPr docxRunPr, string text)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        if (docxRunPr.vanish || text.Length == 0)
        {
            lines.nextIndex = lines.nextIndex + text.Length;
            return 1;
        }
        if (docxRunPr.caps)
        {
            text = text.ToUpper();
        }
        tagLOGFONTW lf;
        ltdrw.FontMetrics metric;
        tagSIZE extent;
        LfDxu_GetLogFont(docxInfo, docxRunPr, &lf);
        GetDrawTextMetrics(docxInfo.engineDispatch, &lf, &metric);
        int ret = 1;
        int i = 0;
        fixed (char* pszText = text)
        {
            while (i < text.Length)
            {
                int start = i;
                while (i < text.Length && text[i] != ' ')
                {
                    i++;
                }
                int wordEnd = i;
                while (i < text.Length && text[i] == ' ')
                {
                    i++;
                }
                GetDrawTextExtent(docxInfo.engineDispatch, pszText + start, i - start, &lf, &extent);
                double width = extent.cx;
                GetDrawTextExtent(docxInfo.engineDispatch, pszText + start, wordEnd - start, &lf, &extent);
                double wordWidth = extent.cx;
                if (docxInfo.flags.isRender == 0)
                {
                    DocxPrgLinePr line = lines.last;
                    if (line == null || (line.curPos > 0.0 && line.curPos + wordWidth > line.lineWidth))
                    {
                        line = LfDxu_NewLine(docxInfo, docxRunPr, start);
                    }
                    else if (metric.Height > line.textHeight)
                    {
                        MeasureOutlineLine(docxInfo, line, metric.Height, &metric, docxRunPr);
                    }
                    line.curPos = width + line.curPos;
                    line.lastCharIndex = lines.nextIndex + i - 1;
                    line.lineTotalSpaces = line.lineTotalSpaces + (i - wordEnd);
                    line.lastSpacesWidth = width - wordWidth;
                    if (wordEnd > start)
                    {
                        line.lastNonSpaceindex = lines.nextIndex + wordEnd - 1;
                    }
                }
                else
                {
                    DocxPrgLinePr line = LfDxu_SeekLine(docxInfo, lines.nextIndex + start);
                    // A justified line, but for its paragraph's last, spreads its free room over
                    // the spaces between its words.
                    double stretch = 0.0;
                    int innerSpaces = line != null ? line.lineTotalSpaces - (line.lastCharIndex - line.lastNonSpaceindex) : 0;
                    if (docxInfo.docxPrgPr.justification == JustificationValues.Both && innerSpaces > 0 && line.next != null && lines.nextIndex + i <= line.lastNonSpaceindex)
                    {
                        stretch = CountChar(pszText + start, i - start, (sbyte)' ') * (line.lineWidth - line.curPos + line.lastSpacesWidth) / innerSpaces;
                    }
                    if (line != null && LfDxu_IsLineDrawn(docxInfo, line))
                    {
                        double x = GetXInLine(docxInfo, docxInfo.docxPrgPr, line.lineWidth, line.curPos, width, docxInfo.controls.xPos, 1, docxInfo.docxPrgPr.textDirection ? 1 : 0);
                        double y = docxInfo.controls.yStartPos + docxInfo.controls.yPos + line.lineHeight - line.lineDescent - metric.Ascent;
                        uint backColor = docxRunPr.shade ? docxRunPr.shadeColor : docxPrgShapes != null && docxPrgShapes.haveCellBackClr ? docxPrgShapes.cellBackClr : 0xFFFFFFFF;
                        ret = AddDrawText(docxInfo.engineDispatch, pszText + start, i - start, &lf, x, y, x + width, y + metric.Height, docxRunPr.autoClr != 0 ? 0xFF000000 : docxRunPr.color, backColor, ltdrw.Alignment.Left);
                        ret = ret == -100 ? -100 : 1;
                    }
                    AdvanceXPos(docxInfo, width + stretch);
                }
                if (ret == -100)
                {
                    return -100;
                }
            }
        }
        lines.nextIndex = lines.nextIndex + text.Length;
        return 1;
    }

    /// <summary>
    /// Places an inline object width by height on the current line as one character. Measuring,
    /// it starts a new line when the object does not fit and raises the line to the object's
    /// height above the baseline. Rendering, it returns in *x and *y the object's top left on the
    /// page, with 1 when its line is drawn and 0 when it is not.
    /// </summary>
    internal static unsafe int LfDxu_AddObject(DocxInfo docxInfo, double width, double height, double* x, double* y)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        int drawn = 0;
        if (docxInfo.flags.isRender == 0)
        {
            DocxPrgLinePr line = lines.last;
            if (line == null || (line.curPos > 0.0 && line.curPos + width > line.lineWidth))
            {
                line = LfDxu_NewLine(docxInfo, docxInfo.docxRunPr, 0);
            }
            if (height > line.lineAscent)
            {
                line.lineHeight = height - line.lineAscent + line.lineHeight;
                line.lineAscent = height;
            }
            line.curPos = width + line.curPos;
            line.lastCharIndex = lines.nextIndex;
        }
        else
        {
            DocxPrgLinePr line = LfDxu_SeekLine(docxInfo, lines.nextIndex);
            if (line != null && LfDxu_IsLineDrawn(docxInfo, line))
            {
                *x = GetXInLine(docxInfo, docxInfo.docxPrgPr, line.lineWidth, line.curPos, width, docxInfo.controls.xPos, 1, docxInfo.docxPrgPr.textDirection ? 1 : 0);
                *y = docxInfo.controls.yStartPos + docxInfo.controls.yPos + line.lineHeight - line.lineDescent - height;
                drawn = 1;
            }
            AdvanceXPos(docxInfo, width);
        }
        lines.nextIndex = lines.nextIndex + 1;
        return drawn;
    }

    /// <summary>
    /// Moves to the next tab position (GetNextTabPos, from the line's left indent) as one
    /// character. A tab past the line's end starts a new line. Rendering, the stop's leader is
    /// drawn up to it (DrawTabLeader).
    /// </summary>
    internal static unsafe int LfDxu_AddTab(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, DocxRunPr docxRunPr)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        DocxPrgPr docxPrgPr = docxInfo.docxPrgPr;
        TabStopLeaderCharValues leader = TabStopLeaderCharValues.None;
        if (docxInfo.docxDocSettings.defaultTabStop <= 0.0)
        {
            // Half an inch when the settings give no default tab stop.
            docxInfo.docxDocSettings.defaultTabStop = docxInfo.pageDPI * 0.5;
        }
        if (docxInfo.flags.isRender == 0)
        {
            DocxPrgLinePr line = lines.last ?? LfDxu_NewLine(docxInfo, docxRunPr, 0);
            double indent = GetLineIndent(docxInfo, docxPrgPr);
            double tabPos = GetNextTabPos(docxInfo, indent, line.curPos, docxPrgPr, &leader) - indent;
            if (tabPos > line.lineWidth && line.curPos > 0.0)
            {
                line = LfDxu_NewLine(docxInfo, docxRunPr, 0);
                indent = GetLineIndent(docxInfo, docxPrgPr);
                tabPos = GetNextTabPos(docxInfo, indent, 0.0, docxPrgPr, &leader) - indent;
            }
            if (line.tabCount < line.tabCurrPos.Length)
            {
                line.posBeforeTab[line.tabCount] = line.curPos;
                line.tabCurrPos[line.tabCount] = tabPos;
                line.tabLeader[line.tabCount] = leader;
                line.tabCount++;
            }
            line.curPos = tabPos;
            line.lastCharIndex = lines.nextIndex;
        }
        else
        {
            DocxPrgLinePr line = LfDxu_SeekLine(docxInfo, lines.nextIndex);
            if (line != null)
            {
                double indent = GetLineIndent(docxInfo, docxPrgPr);
                double tabPos = GetNextTabPos(docxInfo, indent, docxInfo.controls.xPos, docxPrgPr, &leader) - indent;
                if (LfDxu_IsLineDrawn(docxInfo, line))
                {
                    DrawTabLeader(docxInfo, docxPrgShapes, tabPos, leader);
                }
                docxInfo.controls.xPos = tabPos;
            }
        }
        lines.nextIndex = lines.nextIndex + 1;
        return 1;
    }

    /// <summary>
    /// Draws a tab leader: as many copies of the leader character as fit from the current x to
    /// tabPosition, in the run's font, on the current line. It draws only while rendering and
    /// returns the engine's -100 or 1.
    /// </summary>
    internal static unsafe int DrawLeaderChars(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, char leader, double tabPosition)
    {
        DocxPrgLinePr line = docxInfo.docxPrgLinePr.curr;
        if (docxInfo.flags.isRender == 0 || line == null)
        {
            return 1;
        }
        tagLOGFONTW lf;
        ltdrw.FontMetrics metric;
        tagSIZE extent;
        LfDxu_GetLogFont(docxInfo, docxInfo.docxRunPr, &lf);
        GetDrawTextMetrics(docxInfo.engineDispatch, &lf, &metric);
        GetDrawTextExtent(docxInfo.engineDispatch, &leader, 1, &lf, &extent);
        int count = extent.cx > 0 ? (int)((tabPosition - docxInfo.controls.xPos) / extent.cx) : 0;
        if (count <= 0)
        {
            return 1;
        }
        string text = new string(leader, count);
        double width = count * extent.cx;
        double x = GetXInLine(docxInfo, docxInfo.docxPrgPr, line.lineWidth, line.curPos, width, tabPosition - width, 1, docxInfo.docxPrgPr.textDirection ? 1 : 0);
        double y = docxInfo.controls.yStartPos + docxInfo.controls.yPos + line.lineHeight - line.lineDescent - metric.Ascent;
        fixed (char* pszText = text)
        {
            if (AddDrawText(docxInfo.engineDispatch, pszText, count, &lf, x, y, x + width, y + metric.Height, docxInfo.docxRunPr.color, 0xFFFFFFFF, ltdrw.Alignment.Left) == -100)
            {
                return -100;
            }
        }
        return 1;
    }

    /// <summary>
    /// Ends the current line at a break character. A page or column break also marks the
    /// paragraph (flags.havePageBreak) and the line it ends (pageBreak; lastPageBreakLine is the
    /// last such line); the walk that pages the document acts on it.
    /// </summary>
    internal static int LfDxu_AddBreak(DocxInfo docxInfo, DocxRunPr docxRunPr, Break element)
    {
        DocxPrgLinePrLinkList lines = docxInfo.docxPrgLinePr;
        if (docxInfo.flags.isRender == 0)
        {
            DocxPrgLinePr line = lines.last ?? LfDxu_NewLine(docxInfo, docxRunPr, 0);
            line.lastCharIndex = lines.nextIndex;
            if (element.Type != null && element.Type.Value != BreakValues.TextWrapping)
            {
                lines.flags.havePageBreak = true;
                lines.lastPageBreakLine = line.lineNum;
                line.pageBreak = 1;
            }
            lines.nextIndex = lines.nextIndex + 1;
            LfDxu_NewLine(docxInfo, docxRunPr, 0);
            return 1;
        }
        lines.nextIndex = lines.nextIndex + 1;
        return 1;
    }

    /// <summary>
    /// Lays out one run: its rPr goes onto docxRunPr for the run's length, then each child is
    /// placed: text, tabs, breaks, symbols, fields (a DATE, PAGE or NUMPAGES result is replaced by
    /// its computed text, a form check box or drop-down by its state), footnote references and
    /// DrawingML and VML objects. docxRunPr is the paragraph's, so it is restored at the end.
    /// Returns 1, or -100 when drawing was stopped.
    /// </summary>
    internal static unsafe int LayoutRun(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, DocxRunPr docxRunPr)
    {
        DocxRunPr paragraphRunPr = new DocxRunPr();
        DocxFieldChar fieldChar = docxInfo.docxFieldChar;
        CopyRunProperties(paragraphRunPr, docxRunPr);
        int ret = 1;
        for (; element != null && ret != -100; element = element.NextSibling())
        {
            if (element is RunProperties)
            {
                LfDocx_Set_Att_Style_Paragraph(docxInfo, element.FirstChild, docxRunPr, 0);
            }
            else if (element is FieldChar fldChar)
            {
                FieldCharValues type = fldChar.FieldCharType != null ? fldChar.FieldCharType.Value : FieldCharValues.Begin;
                if (type == FieldCharValues.Begin)
                {
                    fieldChar.isFldChar = true;
                    fieldChar.fldText = "";
                    if (fldChar.FormFieldData != null)
                    {
                        LfDocx_Set_Style_Paragraph_FieldChar(docxInfo, fldChar.FormFieldData, fieldChar);
                    }
                }
                else if (type == FieldCharValues.Separate)
                {
                    // A computed field's stored result is skipped: fldText null marks it.
                    if (fieldChar.fldText != null && is_rt_field(fieldChar.fldText, null))
                    {
                        ret = LfDxu_AddText(docxInfo, docxPrgShapes, docxRunPr, LfDxu_GetFieldText(docxInfo, fieldChar));
                        fieldChar.fldText = null;
                    }
                }
                else
                {
                    if (fieldChar.fldText != null && is_rt_field(fieldChar.fldText, null))
                    {
                        ret = LfDxu_AddText(docxInfo, docxPrgShapes, docxRunPr, LfDxu_GetFieldText(docxInfo, fieldChar));
                    }
                    fieldChar.isFldChar = false;
                    fieldChar.fldText = null;
                }
            }
            else if (element is FieldCode fieldCode)
            {
                if (fieldChar.isFldChar && fieldChar.fldText != null)
                {
                    fieldChar.fldText = fieldChar.fldText + fieldCode.Text;
                }
            }
            else if (fieldChar.isFldChar && fieldChar.fldText == null)
            {
                // The stored result of a field that was computed above.
            }
            else if (element is Text textElement)
            {
                ret = LfDxu_AddText(docxInfo, docxPrgShapes, docxRunPr, textElement.Text);
            }
            else if (element is TabChar || element is PositionalTab)
            {
                ret = LfDxu_AddTab(docxInfo, docxPrgShapes, docxRunPr);
            }
            else if (element is Break breakElement)
            {
                ret = LfDxu_AddBreak(docxInfo, docxRunPr, breakElement);
            }
            else if (element is CarriageReturn)
            {
                ret = LfDxu_AddBreak(docxInfo, docxRunPr, new Break());
            }
            else if (element is NoBreakHyphen)
            {
                ret = LfDxu_AddText(docxInfo, docxPrgShapes, docxRunPr, "-");
            }
            else if (element is SymbolChar symbol)
            {
                DocxRunPr symbolRunPr = new DocxRunPr();
                CopyRunProperties(symbolRunPr, docxRunPr);
                symbolRunPr.fontAscii = symbol.Font != null ? symbol.Font.Value : docxRunPr.fontAscii;
                ret = LfDxu_AddText(docxInfo, docxPrgShapes, symbolRunPr, symbol.Char != null ? ((char)Convert.ToInt32(symbol.Char.Value, 16)).ToString() : "");
            }
            else if (element is FootnoteReference footnoteReference)
            {
                ret = LfDxu_AddFootnote(docxInfo, docxPrgShapes, docxRunPr, footnoteReference);
            }
            else if (element is Drawing)
            {
                ret = LayoutDrawing(docxInfo, element.FirstChild, docxPrgShapes, false, 0, element.ChildElements.Count);
            }
            else if (element is Picture)
            {
                ret = lf_pDocx_Set_Att_Style_Paragraph(docxInfo, element.FirstChild, docxPrgShapes, false, 0, element.ChildElements.Count, 0, null, null);
            }
            else if (element is AlternateContent)
            {
                ret = LfDocx_Set_Att_Shape_Style_Paragraph(docxInfo, element.FirstChild, docxPrgShapes);
            }
        }
        CopyRunProperties(docxRunPr, paragraphRunPr);
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// The text that stands for a computed field: a form check box shows its state, a drop-down
    /// its chosen entry, the others what get_FldChar_Text gives.
    /// </summary>
    internal static string LfDxu_GetFieldText(DocxInfo docxInfo, DocxFieldChar fieldChar)
    {
        if (is_rt_field(fieldChar.fldText, "FORMCHECKBOX"))
        {
            return fieldChar.ffData.@checked ? "\u2612" : "\u2610";
        }
        if (is_rt_field(fieldChar.fldText, "FORMDROPDOWN"))
        {
            return fieldChar.ffData.DropListText ?? "";
        }
        return get_FldChar_Text(docxInfo, fieldChar.fldText.Trim());
    }

    /// <summary>
    /// A footnote reference: its id is placed as a superscript mark.
    /// </summary>
    internal static int LfDxu_AddFootnote(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, DocxRunPr docxRunPr, FootnoteReference footnoteReference)
    {
        int id = footnoteReference.Id != null ? (int)footnoteReference.Id.Value : 0;
        DocxRunPr markRunPr = new DocxRunPr();
        CopyRunProperties(markRunPr, docxRunPr);
        markRunPr.VerticalPosition = VerticalPositionValues.Superscript;
        return LfDxu_AddText(docxInfo, docxPrgShapes, markRunPr, id.ToString());
    }

    /// <summary>
    /// Measures a footnote: its paragraphs are laid out aside (LfDxu_LayoutContent) at the
    /// page's logical width, and *footNoteHeight receives their height. Returns 1.
    /// </summary>
    internal static unsafe int LfDxu_GetFooNoteProps(DocxInfo docxInfo, Footnote footnote, double* footNoteHeight)
    {
        return LfDxu_LayoutContent(docxInfo, footnote.FirstChild, null, 0.0, 0.0, docxInfo.controls.pageLogicalWidth, 0, footNoteHeight);
    }
}
