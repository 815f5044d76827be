/*
 * Reads parts of a Word package into DocxInfo structures for layout: the font table, the numbering
 * definitions, footnote lookups and several paragraph properties. LfDxu_GetNumbering builds the
 * abstract-numbering array and the numbering-instance array first. LfDxu_GetLevel then resolves a
 * numId to a levels array and applies that instance's start overrides, and LfDxu_GetLvl with
 * LfDxu_GetLvlText turns a level into list label text. The tab, indentation, contextual-spacing
 * and page-break helpers each receive one property element and write into a DocxPrgPr or into
 * docxInfo's page bookkeeping. Most methods return 1 as their status; LfDxu_GetLevel returns 0
 * when it cannot resolve levels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

internal partial class Module1
{
    /// <summary>
    /// Walks the direct children of the font table and appends one DocxFont per Font element to a
    /// singly linked list through fontTable.first and fontTable.last. An existing fontTable is
    /// extended rather than replaced, so calling this twice lists every font twice. A package with
    /// no font table part returns 1 and leaves the list unchanged.
    /// </summary>
    internal static int LfDxu_GetFontTable(DocxWindows.DocxInfo docxInfo)
    {
        FontTablePart val = docxInfo.docPart.FontTablePart;
        if (val == null)
        {
            return 1;
        }

        OpenXmlElement child = val.Fonts.GetFirstChild<OpenXmlElement>();
        if (child != null)
        {
            while (true)
            {
                if (child is Font)
                {
                    // The first font creates the table with first and last pointing at the same
                    // node. Each later font is linked after last, and last moves onto it.
                    if (docxInfo.fontTable == null)
                    {
                        docxInfo.fontTable = new DocxWindows.DocxFontTable();
                        docxInfo.fontTable.first = (docxInfo.fontTable.last = new DocxWindows.DocxFont());
                    }
                    else
                    {
                        docxInfo.fontTable.last.next = new DocxWindows.DocxFont();
                        docxInfo.fontTable.last = docxInfo.fontTable.last.next;
                    }

                    Font font = (Font)child;
                    // The node is already linked before LfDxu_GetFont fills it, so it stays in the
                    // list even if it is only partly filled.
                    LfDxu_GetFont(docxInfo, font, docxInfo.fontTable.last);
                }

                child = child.NextSibling();
                if (child == null)
                {
                    break;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Linear search of the font linked list by name using string.Equals, which compares ordinally
    /// and is case-sensitive. Returns the first node whose name matches, or null when there is no
    /// table, the table is empty, or nothing matches.
    /// </summary>
    internal static DocxWindows.DocxFont LfDxu_GetFontEntry(DocxWindows.DocxInfo docxInfo, string font)
    {
        DocxWindows.DocxFontTable fontTable = docxInfo.fontTable;
        if (fontTable == null)
        {
            return null;
        }

        DocxWindows.DocxFont first = fontTable.first;
        if (first == null)
        {
            return null;
        }

        while (true)
        {
            if (first.name.Equals(font))
            {
                break;
            }

            first = first.next;
            if (first == null)
            {
                return null;
            }
        }

        return first;
    }

    /// <summary>
    /// Builds docxInfo.docxAbstractNumList from the abstract numbering definitions and
    /// docxInfo.docxNumList from the numbering instances, then links each instance to its abstract
    /// definition by abstractNumId. The per-level counters (curNum) live in the abstract
    /// definitions' levels arrays, so every instance that points at the same definition advances
    /// the same counters.
    /// </summary>
    internal static unsafe int LfDxu_GetNumbering(DocxWindows.DocxInfo docxInfo, DocxWindows._PAGEINFO* pPageInfo)
    {
        NumberingDefinitionsPart numPart = docxInfo.docPart.NumberingDefinitionsPart;
        docxInfo.numPart = numPart;
        if (numPart != null)
        {
            int i = 0;
            // pPageInfo may carry a GCHandle to an abstract-numbering array saved earlier. In load
            // mode that array object is reused, so the counters reached on an earlier page
            // continue instead of restarting. The handle's target must be a
            // DocxAbstractNumbering[] or the cast throws.
            nint handleValue = pPageInfo->docxAbstractNumListPtr;
            if (0 != handleValue && docxInfo.flags.isLoad != 0)
            {
                GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(handleValue));
                docxInfo.docxAbstractNumList = (DocxWindows.DocxAbstractNumbering[])gCHandle.Target;
            }

            if (null == docxInfo.docxAbstractNumList)
            {
                int num2 = 0;
                List<AbstractNum> list = new List<AbstractNum>(docxInfo.numPart.Numbering.Descendants<AbstractNum>());
                docxInfo.docxAbstractNumList = new DocxWindows.DocxAbstractNumbering[list.Count];
                using (List<AbstractNum>.Enumerator enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        AbstractNum current = enumerator.Current;
                        docxInfo.docxAbstractNumList[i] = new DocxWindows.DocxAbstractNumbering();
                        if (current.NumberingStyleLink != null && current.NumberingStyleLink.Val != null)
                        {
                            docxInfo.docxAbstractNumList[i].numStyleLink = current.NumberingStyleLink.Val.Value;
                            num2 = 1;
                        }

                        MultiLevelType multiLevelType = current.MultiLevelType;
                        // The level count is 1 only when multiLevelType is explicitly singleLevel.
                        // It is 9 when the element is missing or has any other value. For example,
                        // an abstractNum with no multiLevelType gets slots 0 to 8.
                        int result = ((multiLevelType == null || multiLevelType.Val.Value != MultiLevelValues.SingleLevel) ? 9 : 1);
                        List<Level> list2 = new List<Level>(current.Descendants<Level>());
                        // A definition with no Level children keeps null levels and an unset
                        // abstractNumId at this point. The style-link pass below can fill both in.
                        if (list2.Count > 0)
                        {
                            docxInfo.docxAbstractNumList[i].levels = new DocxWindows.DocxLevel[result];
                            int num3 = 0;
                            if (0 < result)
                            {
                                do
                                {
                                    docxInfo.docxAbstractNumList[i].levels[num3] = new DocxWindows.DocxLevel();
                                    num3++;
                                }
                                while (num3 < result);
                            }

                            docxInfo.docxAbstractNumList[i].abstractNumId = current.AbstractNumberId.Value;
                            using (List<Level>.Enumerator enumerator2 = list2.GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    Level current2 = enumerator2.Current;
                                    int levelIndex = (int)current2.LevelIndex;
                                    // Level indexes outside the allocated slots are ignored. For a
                                    // single-level list only ilvl 0 is stored.
                                    if (levelIndex < 0 || levelIndex >= result)
                                    {
                                        continue;
                                    }

                                    docxInfo.docxAbstractNumList[i].levels[levelIndex].lvl = current2;
                                    if (current2.StartNumberingValue != null)
                                    {
                                        // The counter starts at the level's start value. When
                                        // start is absent, curNum keeps the value given by the
                                        // DocxLevel constructor.
                                        docxInfo.docxAbstractNumList[i].levels[levelIndex].curNum = current2.StartNumberingValue.Val.Value;
                                    }
                                }
                            }
                        }

                        i++;
                    }

                    // Second pass, run only if some definition has a numStyleLink. GetStyleNumId
                    // maps the linked style to a numId. The instance with that numId names a
                    // target abstract definition, and the linking definition takes that target's
                    // levels array. It is the same array object, not a copy, so both definitions
                    // share counters.
                    if (num2 != 0)
                    {
                        for (int j = 0; j < docxInfo.docxAbstractNumList.Length; j++)
                        {
                            if (!(docxInfo.docxAbstractNumList[j].numStyleLink == null))
                            {
                                int abstractNumId = GetStyleNumId(docxInfo, docxInfo.docxAbstractNumList[j].numStyleLink);
                                using (List<NumberingInstance>.Enumerator enumerator3 = new List<NumberingInstance>(docxInfo.numPart.Numbering.Descendants<NumberingInstance>()).GetEnumerator())
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        NumberingInstance current3 = enumerator3.Current;
                                        if (current3.NumberID.Value != abstractNumId)
                                        {
                                            continue;
                                        }

                                        // Every definition whose abstractNumId matches is checked,
                                        // so if several match and have levels, the last one in
                                        // document order wins.
                                        for (int k = 0; k < docxInfo.docxAbstractNumList.Length; k++)
                                        {
                                            DocxWindows.DocxAbstractNumbering[] docxAbstractNumList = docxInfo.docxAbstractNumList;
                                            DocxWindows.DocxAbstractNumbering docxAbstractNumbering = docxAbstractNumList[k];
                                            if (docxAbstractNumbering.abstractNumId != current3.AbstractNumId.Val.Value)
                                            {
                                                continue;
                                            }

                                            DocxWindows.DocxLevel[] levels = docxAbstractNumbering.levels;
                                            if (levels != null)
                                            {
                                                docxAbstractNumList[j].levels = levels;
                                                // The linking definition's own abstractNumId is then
                                                // set from its AbstractNum element. It is matched by
                                                // position j, which relies on docxAbstractNumList
                                                // having been built in the same order as list in the
                                                // first pass.
                                                docxInfo.docxAbstractNumList[j].abstractNumId = list[j].AbstractNumberId.Value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This runs on both paths, including when the abstract list was reused from the page
            // handle. Instance data such as overrides is therefore always re-read from the part.
            List<NumberingInstance> list3 = new List<NumberingInstance>(docxInfo.numPart.Numbering.Descendants<NumberingInstance>());
            docxInfo.docxNumList = new DocxWindows.DocxNumbering[list3.Count];
            int l = 0;
            using (List<NumberingInstance>.Enumerator enumerator4 = list3.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    NumberingInstance current4 = enumerator4.Current;
                    docxInfo.docxNumList[l] = new DocxWindows.DocxNumbering();
                    docxInfo.docxNumList[l].numId = current4.NumberID.Value;
                    LfDxu_GetLevelOverride(docxInfo, current4, docxInfo.docxNumList[l]);
                    // Each instance is linked to the abstract definition with the same
                    // abstractNumId. The whole array is scanned, so the last match wins. An
                    // instance with no match keeps a null abstractNum, and LfDxu_GetLevel then
                    // returns 0 for it.
                    for (int m = 0; m < docxInfo.docxAbstractNumList.Length; m++)
                    {
                        DocxWindows.DocxAbstractNumbering docxAbstractNumbering2 = docxInfo.docxAbstractNumList[m];
                        if ((int)current4.AbstractNumId.Val == docxAbstractNumbering2.abstractNumId)
                        {
                            docxInfo.docxNumList[l].abstractNum = docxAbstractNumbering2;
                            docxInfo.docxNumList[l].abstractNumId = docxInfo.docxAbstractNumList[m].abstractNumId;
                            docxInfo.docxNumList[l].numId = current4.NumberID.Value;
                        }
                    }

                    l++;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Copies each override's startOverride into the matching level's counter, once per override.
    /// The updated flag marks an override as used, so a later call does not reset a counter that
    /// has already advanced. Overrides whose lvlIndex falls outside levels are skipped and stay
    /// unmarked.
    /// </summary>
    internal static void justOverRide(DocxWindows.DocxLevel[] levels, DocxWindows.DocxLevelOverride[] lvlOverride)
    {
        for (int i = 0; i < lvlOverride.Length; i++)
        {
            DocxWindows.DocxLevelOverride docxLevelOverride = lvlOverride[i];
            if (docxLevelOverride.updated == 0 && docxLevelOverride.lvlIndex >= 0 && docxLevelOverride.lvlIndex < levels.Length)
            {
                levels[docxLevelOverride.lvlIndex].curNum = docxLevelOverride.startOverride;
                lvlOverride[i].updated = 1;
            }
        }
    }

    /// <summary>
    /// Finds the first numbering instance with the given numId and writes its abstract definition's
    /// levels array through the levels pointer. The caller receives the shared array, so changes it
    /// makes to curNum persist in the definition. Returns 0 when numId is unknown or the definition
    /// has no levels, and 1 otherwise. On success it also records the definition's id in
    /// lastNumList.
    /// </summary>
    internal static unsafe int LfDxu_GetLevel(DocxWindows.DocxInfo docxInfo, int numId, DocxWindows.DocxLevel[]* levels)
    {
        int num = 0;
        while (true)
        {
            if (num < docxInfo.docxNumList.Length)
            {
                if (docxInfo.docxNumList[num].numId == numId)
                {
                    break;
                }

                num++;
                continue;
            }

            return 0;
        }

        DocxWindows.DocxAbstractNumbering abstractNum = docxInfo.docxNumList[num].abstractNum;
        if (abstractNum != null && abstractNum.levels != null)
        {
            docxInfo.lastNumList = abstractNum.abstractNumId;
            DocxWindows.DocxLevel[] levels2 = (*levels = docxInfo.docxNumList[num].abstractNum.levels);
            DocxWindows.DocxNumbering docxNumbering = docxInfo.docxNumList[num];
            DocxWindows.DocxLevelOverride[] lvlOverride = docxNumbering.lvlOverride;
            // Outside load mode, overrides are offered on every call, but justOverRide's updated
            // flags still stop them from being applied twice. In load mode the definition-level
            // bOverLoadUpdated flag skips the call entirely once any instance sharing the
            // definition has applied its overrides.
            if (lvlOverride != null && (1 != docxInfo.flags.isLoad || 1 != docxNumbering.abstractNum.bOverLoadUpdated))
            {
                justOverRide(levels2, lvlOverride);
                docxInfo.docxNumList[num].abstractNum.bOverLoadUpdated = 1;
            }

            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Copies every lvlOverride under the numbering instance into num.lvlOverride in document
    /// order. The array length equals the number of overrides found, and it is empty when there are
    /// none.
    /// </summary>
    internal static int LfDxu_GetLevelOverride(DocxWindows.DocxInfo docxInfo, NumberingInstance numIns, DocxWindows.DocxNumbering num)
    {
        List<LevelOverride> list = new List<LevelOverride>(numIns.Descendants<LevelOverride>());
        num.lvlOverride = new DocxWindows.DocxLevelOverride[list.Count];
        int num2 = 0;
        using (List<LevelOverride>.Enumerator enumerator = list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                LevelOverride current = enumerator.Current;
                num.lvlOverride[num2] = new DocxWindows.DocxLevelOverride();
                if (current.LevelIndex != null)
                {
                    num.lvlOverride[num2].lvlIndex = (int)current.LevelIndex;
                }

                // A startOverride of 0 is treated like an absent one, so the field keeps the
                // DocxLevelOverride default. An override with only a nested lvl definition
                // therefore contributes just its index.
                if (current.StartOverrideNumberingValue != null && (int)current.StartOverrideNumberingValue.Val != 0)
                {
                    num.lvlOverride[num2].startOverride = (int)current.StartOverrideNumberingValue.Val;
                }

                num2++;
            }
        }

        return 1;
    }

    /// <summary>
    /// Fills docxLvl from a Level element's children in document order: text, format, start,
    /// suffix, paragraph style, numbering-symbol run properties and paragraph properties.
    /// Unrecognised children are skipped. Returns 1 in every case.
    /// </summary>
    internal static int LfDxu_GetLvl(DocxWindows.DocxInfo docxInfo, Level lvl, DocxWindows.DocxLvl docxLvl)
    {
        DocumentFormat.OpenXml.OpenXmlElement openXmlElement = lvl.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
        if (openXmlElement != null)
        {
            while (true)
            {
                DocumentFormat.OpenXml.OpenXmlElement openXmlElement2 = openXmlElement;
                if (!(openXmlElement2 is LevelText))
                {
                    if (!(openXmlElement2 is NumberingFormat))
                    {
                        if (!(openXmlElement2 is StartNumberingValue))
                        {
                            if (!(openXmlElement2 is LevelSuffix))
                            {
                                if (!(openXmlElement2 is ParagraphStyleIdInLevel))
                                {
                                    if (!(openXmlElement2 is PreviousParagraphProperties))
                                    {
                                        // Only the first child of the run-properties element is
                                        // kept, not the rPr element itself.
                                        if (openXmlElement2 is NumberingSymbolRunProperties)
                                        {
                                            DocumentFormat.OpenXml.OpenXmlElement firstChild = openXmlElement.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                                            docxLvl.rPrElement = firstChild;
                                        }
                                    }
                                    else
                                    {
                                        DocumentFormat.OpenXml.OpenXmlElement firstChild2 = openXmlElement.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                                        // The level's paragraph properties are applied to
                                        // docxInfo.docxPrgPr, the shared paragraph-property state,
                                        // not to docxLvl. Calling this therefore changes the
                                        // current paragraph's properties.
                                        LfDxu_SetPrgPr(docxInfo, firstChild2, docxInfo.docxPrgPr, null, 0, 0);
                                    }
                                }
                                else if (lvl.ParagraphStyleIdInLevel != null)
                                {
                                    docxLvl.pStyle = lvl.ParagraphStyleIdInLevel.Val.Value;
                                }
                                else
                                {
                                    docxLvl.pStyle = ((ParagraphStyleIdInLevel)openXmlElement).Val.Value;
                                }
                            }
                            else if (lvl.LevelSuffix != null)
                            {
                                docxLvl.suff = lvl.LevelSuffix.Val.Value;
                            }
                            else
                            {
                                docxLvl.suff = ((LevelSuffix)openXmlElement).Val.Value;
                            }
                        }
                        else if (lvl.StartNumberingValue != null)
                        {
                            docxLvl.start = lvl.StartNumberingValue.Val.Value;
                        }
                        else
                        {
                            docxLvl.start = ((StartNumberingValue)openXmlElement).Val.Value;
                        }
                    }
                    else if (lvl.NumberingFormat != null)
                    {
                        docxLvl.numFrm = lvl.NumberingFormat.Val.Value;
                    }
                    else
                    {
                        docxLvl.numFrm = ((NumberingFormat)openXmlElement).Val.Value;
                    }
                }
                else
                {
                    if (lvl.LevelText != null)
                    {
                        docxLvl.text = lvl.LevelText.Val.Value;
                    }
                    else
                    {
                        docxLvl.text = ((LevelText)openXmlElement).Val.Value;
                    }
                }

                openXmlElement = openXmlElement.NextSibling();
                if (openXmlElement == null)
                {
                    break;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Builds the label for level ilvl by replacing each placeholder %1 to %(ilvl+1) in the level
    /// text with the number of the matching level, formatted in that level's numbering format.
    /// Bullet levels return their text unchanged. levels must have at least ilvl+1 entries. Numbers
    /// are formatted with the en-US culture, so output does not depend on the machine's locale.
    /// </summary>
    internal static string LfDxu_GetLvlText(DocxWindows.DocxLevel[] levels, int ilvl, DocxWindows.DocxLvl docxLvl, DocxWindows.DocxLevelOverride[] lvlOverride)
    {
        string text = null;
        CultureInfo culture = new CultureInfo("en-US");
        if (text == null && docxLvl.text != null)
        {
            text = docxLvl.text;
        }

        if (docxLvl.numFrm == NumberFormatValues.Bullet)
        {
            text = docxLvl.text;
        }
        else
        {
            // For each level up to ilvl, curNum is the stored counter and prevNum is one less.
            // prevNum is clamped to docxLvl.start, the start of the level being labelled, even
            // when level i is an ancestor. With curNum 1 and start 1, both values are 1.
            for (int i = 0; i < ilvl + 1; i++)
            {
                int curNum = levels[i].curNum;
                int prevNum = Math.Max(curNum - 1, docxLvl.start);
                string curText;
                string prevText;
                // Each placeholder takes its own level's number format.
                NumberFormatValues numFrm = i != ilvl && levels[i].lvl?.NumberingFormat?.Val != null ? levels[i].lvl.NumberingFormat.Val.Value : docxLvl.numFrm;
                switch (numFrm)
                {
                    case NumberFormatValues.UpperRoman:
                        curText = LfDxg_Roman(curNum, true);
                        prevText = LfDxg_Roman(prevNum, true);
                        break;
                    case NumberFormatValues.LowerRoman:
                        curText = LfDxg_Roman(curNum, false);
                        prevText = LfDxg_Roman(prevNum, false);
                        break;
                    case NumberFormatValues.UpperLetter:
                        curText = NumberToLetters(curNum, true);
                        prevText = NumberToLetters(prevNum, true);
                        break;
                    case NumberFormatValues.LowerLetter:
                        curText = NumberToLetters(curNum, false);
                        prevText = NumberToLetters(prevNum, false);
                        break;
                    default:
                        curText = Convert.ToString(curNum, culture);
                        prevText = Convert.ToString(prevNum, culture);
                        break;
                }

                // The labelled level always shows curNum. An ancestor shows prevNum, one less than
                // its counter, unless the counter still equals its startOverride or its start
                // value. For example, with text "%1.%2", ancestor counter 3, start 1 and the
                // labelled level at 2, both decimal, the result is "2.2".
                if (text != null)
                {
                    string placeholder = "%" + (i + 1);
                    if (ilvl == i)
                    {
                        text = text.Replace(placeholder, curText);
                    }
                    else if (lvlOverride != null && lvlOverride.Length != 0)
                    {
                        DocxWindows.DocxLevelOverride levelOverride = Array.Find(lvlOverride, o => o.lvlIndex == i);
                        if (levelOverride != null && levels[i].curNum == levelOverride.startOverride)
                        {
                            text = text.Replace(placeholder, curText);
                        }
                        else
                        {
                            text = text.Replace(placeholder, prevText);
                        }
                    }
                    else if (levels[i].lvl.StartNumberingValue != null && (int)levels[i].lvl.StartNumberingValue.Val == levels[i].curNum)
                    {
                        text = text.Replace(placeholder, curText);
                    }
                    else
                    {
                        text = text.Replace(placeholder, prevText);
                    }
                }
            }
        }

        if (text == null && docxLvl.text != null)
        {
            text = docxLvl.text;
        }

        return text;
    }

    /// <summary>
    /// Scans the footnotes part for footnotes whose id equals requestedFootNoteId and returns
    /// LfDxu_GetFooNoteProps's result. That callee receives footNoteHeight for its output. Returns
    /// 1 if no footnote matches, and if several match, the last one's result is returned. A
    /// document without a footnotes part fails on the first access.
    /// </summary>
    internal static unsafe int LfDxu_GetFootNote(DocxWindows.DocxInfo docxInfo, int requestedFootNoteId, double* footNoteHeight)
    {
        int result = 1;
        DocumentFormat.OpenXml.OpenXmlElement openXmlElement = docxInfo.docPart.FootnotesPart.Footnotes.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
        if (openXmlElement != null)
        {
            while (true)
            {
                DocumentFormat.OpenXml.OpenXmlElement openXmlElement2 = openXmlElement;
                if (openXmlElement2 is Footnote footnote && requestedFootNoteId == footnote.Id.Value)
                {
                    result = LfDxu_GetFooNoteProps(docxInfo, footnote, footNoteHeight);
                }

                openXmlElement = openXmlElement.NextSibling();
                if (openXmlElement == null)
                {
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies one TabStop's leader, position and alignment into docxTab, leaving fields for missing
    /// attributes unchanged. The position is converted from the attribute's raw text to pixels at
    /// docxInfo.pageDPI.
    /// </summary>
    internal static int LfDxu_GetTab(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxTab docxTab)
    {
        TabStop tabStop = (TabStop)element;
        if (tabStop.Leader != null)
        {
            docxTab.tabLeader = tabStop.Leader.Value;
        }

        if (tabStop.Position != null)
        {
            docxTab.tabPos = TwipsOrPointsToPixels(tabStop.Position.InnerText, docxInfo.pageDPI, docxInfo.culture);
        }

        if (tabStop.Val != null)
        {
            docxTab.tabType = tabStop.Val.Value;
        }

        return 1;
    }

    /// <summary>
    /// Walks element and its following siblings, merging each TabStop into docxPrs.tabs. That is a
    /// doubly linked list kept in ascending tabPos order, with first, last and count. A clear-type
    /// stop removes the first stop at the same pixel position. Any other stop is inserted in order,
    /// and count changes with each insert and removal.
    /// </summary>
    internal static int LfDxu_SetTabStopProperty(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxPrgPr docxPrs)
    {
        if (element != null)
        {
            while (true)
            {
                if (element is TabStop)
                {
                    DocxWindows.DocxTab docxTab = new DocxWindows.DocxTab();
                    LfDxu_GetTab(docxInfo, element, docxTab);
                    bool cleared = false;
                    if (docxTab.tabType == TabStopValues.Clear)
                    {
                        DocxWindows.DocxPrTabs tabs = docxPrs.tabs;
                        DocxWindows.DocxTab first = tabs.first;
                        // Removal compares converted pixel positions exactly with ==. A clear stop
                        // whose position matches nothing is dropped without being added. When the
                        // list is empty, cleared stays false, so the clear stop itself is inserted
                        // below.
                        if (first != null)
                        {
                            cleared = true;
                            double num = docxTab.tabPos;
                            DocxWindows.DocxTab last = tabs.last;
                            if (first.tabPos == num)
                            {
                                tabs.first = first.next;
                                docxPrs.tabs.count--;
                            }
                            else if (last != null && last.tabPos == num)
                            {
                                tabs.last = last.prev;
                                docxPrs.tabs.last.next = null;
                                docxPrs.tabs.count--;
                            }
                            else
                            {
                                // This walk is reached only when the match is neither first nor
                                // last. The found node therefore has both neighbours to splice
                                // together.
                                DocxWindows.DocxTab docxTab2 = first;
                                while (docxTab2 != null && docxTab2.tabPos != num)
                                {
                                    docxTab2 = docxTab2.next;
                                }

                                if (docxTab2 != null)
                                {
                                    DocxWindows.DocxTab docxTab3 = docxTab2.prev;
                                    DocxWindows.DocxTab docxTab4 = docxTab2.next;
                                    docxTab3.next = docxTab4;
                                    docxTab4.prev = docxTab3;
                                    docxPrs.tabs.count--;
                                }
                            }
                        }
                    }

                    if (!cleared)
                    {
                        DocxWindows.DocxPrTabs tabs2 = docxPrs.tabs;
                        DocxWindows.DocxTab first2 = tabs2.first;
                        if (first2 == null)
                        {
                            tabs2.first = docxTab;
                            docxPrs.tabs.last = docxTab;
                        }
                        else
                        {
                            DocxWindows.DocxTab last2 = tabs2.last;
                            double num2 = docxTab.tabPos;
                            // Positions above the last stop are appended, and positions not above
                            // the first are prepended. Both avoid a walk.
                            if (num2 > last2.tabPos)
                            {
                                last2.next = docxTab;
                                tabs2 = docxPrs.tabs;
                                last2 = tabs2.last;
                                DocxWindows.DocxTab prev = last2;
                                tabs2.last = last2.next;
                                docxPrs.tabs.last.prev = prev;
                            }
                            else if (num2 <= first2.tabPos)
                            {
                                DocxWindows.DocxTab next = first2;
                                tabs2.first = docxTab;
                                docxPrs.tabs.first.next = next;
                                DocxWindows.DocxTab newFirst = docxPrs.tabs.first;
                                newFirst.next.prev = newFirst;
                            }
                            else
                            {
                                DocxWindows.DocxTab following = first2;
                                while (following.tabPos < num2)
                                {
                                    following = following.next;
                                }

                                DocxWindows.DocxTab preceding = following.prev;
                                docxTab.next = following;
                                docxTab.prev = preceding;
                                if (preceding != null)
                                {
                                    preceding.next = docxTab;
                                }

                                if (following != null)
                                {
                                    following.prev = docxTab;
                                }
                            }
                        }

                        docxPrs.tabs.count++;
                    }
                }

                element = element.NextSibling();
                if (element == null)
                {
                    break;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Converts each indentation attribute present to pixels and stores it in docxPrs.indentation.
    /// Missing attributes leave earlier values, such as ones inherited from a style, unchanged.
    /// indentType becomes 2 for hanging and 1 for firstLine. When both are present, firstLine is
    /// handled second, so indentType ends as 1.
    /// </summary>
    internal static int LfDxu_GetIndentation(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxPrgPr docxPrs)
    {
        Indentation indentation = (Indentation)element;
        if (indentation.Hanging != null)
        {
            DocxWindows.DocxPrIndentation docxPrIndentation = docxPrs.indentation;
            docxPrIndentation.hanging = TwipsOrPointsToPixels(indentation.Hanging.Value, docxInfo.pageDPI, docxInfo.culture);
            docxPrIndentation.indentType = 2;
        }

        if (indentation.FirstLine != null)
        {
            DocxWindows.DocxPrIndentation docxPrIndentation2 = docxPrs.indentation;
            docxPrIndentation2.firstLine = TwipsOrPointsToPixels(indentation.FirstLine.Value, docxInfo.pageDPI, docxInfo.culture);
            docxPrIndentation2.indentType = 1;
        }

        if (indentation.Left != null)
        {
            docxPrs.indentation.left = TwipsOrPointsToPixels(indentation.Left.Value, docxInfo.pageDPI, docxInfo.culture);
        }

        if (indentation.Right != null)
        {
            docxPrs.indentation.right = TwipsOrPointsToPixels(indentation.Right.Value, docxInfo.pageDPI, docxInfo.culture);
        }

        // start is written into the same left field after left, so when a paragraph has both,
        // start wins.
        if (indentation.Start != null)
        {
            docxPrs.indentation.left = TwipsOrPointsToPixels(indentation.Start.Value, docxInfo.pageDPI, docxInfo.culture);
        }

        return 1;
    }

    /// <summary>
    /// Per the OOXML on/off convention, an element without a val attribute means on. With a val, it
    /// is converted through OnOffValue.ToBoolean.
    /// </summary>
    internal static int LfDxu_GetContextualSpacing(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxPrgPr docxPrs)
    {
        ContextualSpacing contextualSpacing = (ContextualSpacing)element;
        if (contextualSpacing.Val != null)
        {
            docxPrs.contextualSpacing = OnOffValue.ToBoolean(contextualSpacing.Val);
        }
        else
        {
            docxPrs.contextualSpacing = true;
        }

        return 1;
    }

    /// <summary>
    /// Handles pageBreakBefore, which is on when val is absent. Nothing happens unless the break is
    /// on and at least one parent element has already been processed (parentElementsCount not 0),
    /// so a break on the very first paragraph starts no extra page. In every case where the break
    /// applies, paragraphBreakBefore is set on the line properties.
    /// </summary>
    internal static int LfDxu_SetPageBreak(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxPrgPr docxPrs)
    {
        PageBreakBefore pageBreakBefore = (PageBreakBefore)element;
        bool flag;
        if (pageBreakBefore.Val != null)
        {
            flag = OnOffValue.ToBoolean(pageBreakBefore.Val);
        }
        else
        {
            flag = true;
        }

        int parentElementsCount = docxInfo.parentElementsCount;
        if (parentElementsCount != 0 && flag)
        {
            // In info mode, the current page is closed just before this paragraph: its last parent
            // becomes parentElementsCount - 1, and child and prgLineNum are set to -1. A new page
            // entry is then added, and curPageNum is incremented so that
            // docxPageElements[curPageNum - 1] refers to that new entry.
            if (docxInfo.flags.isInfo != 0)
            {
                int num = docxInfo.curPageNum - 1;
                docxInfo.docxPageElements[num].last.parent = parentElementsCount - 1;
                docxInfo.docxPageElements[num].last.child = -1;
                docxInfo.docxPageElements[num].last.prgLineNum = -1;
                LfDxu_AddInfoPageElements(docxInfo);
                docxInfo.curPageNum++;
                LfDxu_CalculateNewPagePositions(docxInfo);
                // The new page gets its own copy of the numbering state as it stands at the break,
                // made through CopyNumbering. Rendering can then start from this page with the
                // counters it would have reached.
                DocxWindows.DocxAbstractNumbering[] docxAbstractNumList = docxInfo.docxAbstractNumList;
                if (null != docxAbstractNumList)
                {
                    int num2 = docxAbstractNumList.Length;
                    if (num2 > 0)
                    {
                        docxInfo.docxPageElements[docxInfo.curPageNum - 1].docxAbstractNumList = new DocxWindows.DocxAbstractNumbering[num2];
                        CopyNumbering(docxInfo.docxAbstractNumList, docxInfo.docxPageElements[docxInfo.curPageNum - 1].docxAbstractNumList);
                    }
                }

                // The new page begins at this paragraph (parent parentElementsCount, child 0) and
                // records the active section properties. Line data is reset so layout restarts at
                // the top of the page.
                int num3 = docxInfo.curPageNum - 1;
                docxInfo.docxPageElements[num3].first.parent = docxInfo.parentElementsCount;
                docxInfo.docxPageElements[num3].first.child = 0;
                docxInfo.docxPageElements[num3].last.prgLineNum = 0;
                docxInfo.docxPageElements[num3].sectPr = docxInfo.curSectPr;
                LfDxu_NewLineDataReset(docxInfo, default(DocxWindows.DocxCurrentPosition));
            }

            DocxWindows.DocxFlags flags = docxInfo.flags;
            // When loading or collecting document objects, line data is reset only if rendering is
            // also on.
            if (flags.isLoad != 0 || flags.getDocxObjects != 0)
            {
                if (flags.isRender != 0)
                {
                    LfDxu_NewLineDataReset(docxInfo, default(DocxWindows.DocxCurrentPosition));
                }
            }

            docxInfo.docxPrgLinePr.paragraphBreakBefore = 1;
        }

        return 1;
    }

    /// <summary>
    /// Returns 1 without reading the element or changing docxInfo.
    /// </summary>
    internal static int LfDxu_SetFrameProperty(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element)
    {
        return 1;
    }
}
