/*
 * Helpers for laying out text runs: a field-by-field equality test for run properties, a loop that
 * hands each Run in a chain of siblings to LayoutRun, a handler that skips an element, and the
 * search for the next tab position. GetNextTabPos first looks for an explicit stop in the
 * paragraph's tab list, lets a hanging or first-line indent that comes sooner take its place, and
 * records right or center alignment in docxInfo.flags. Without such a stop it falls back to the
 * next multiple of the document's default tab interval.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxWindows;

internal partial class Module1
{
    /// <summary>
    /// Returns 1 when both arguments are the same object or every listed property matches,
    /// otherwise 0. Two nulls count as equal through the reference test; a single null, or a null
    /// fitText or boxText, throws when its fields are read. string.Equals is case-sensitive and
    /// treats two nulls as equal, and the &amp;= chain reads every field even after a mismatch.
    /// </summary>
    internal static int CompareRunPr(DocxRunPr docxRunPr1, DocxRunPr docxRunPr2)
    {
        if ((object)docxRunPr1 == (object)docxRunPr2)
            return 1;

        bool same = docxRunPr1.bold == docxRunPr2.bold;
        same &= docxRunPr1.italic == docxRunPr2.italic;
        same &= docxRunPr1.fontSize == docxRunPr2.fontSize;
        same &= docxRunPr1.underline == docxRunPr2.underline;
        same &= string.Equals(docxRunPr1.fontAscii, docxRunPr2.fontAscii);
        same &= string.Equals(docxRunPr1.fontHighAnsi, docxRunPr2.fontHighAnsi);
        same &= docxRunPr1.RightToLeft == docxRunPr2.RightToLeft;
        same &= string.Equals(docxRunPr1.lang, docxRunPr2.lang);
        same &= string.Equals(docxRunPr1.bidi, docxRunPr2.bidi);
        same &= docxRunPr1.kern == docxRunPr2.kern;
        same &= docxRunPr1.color == docxRunPr2.color;
        same &= docxRunPr1.highlight == docxRunPr2.highlight;
        same &= docxRunPr1.cs == docxRunPr2.cs;
        same &= docxRunPr1.boldCs == docxRunPr2.boldCs;
        same &= docxRunPr1.italicCs == docxRunPr2.italicCs;
        same &= docxRunPr1.fontSizeCs == docxRunPr2.fontSizeCs;
        same &= string.Equals(docxRunPr1.fontCs, docxRunPr2.fontCs);
        same &= docxRunPr1.outline == docxRunPr2.outline;
        same &= docxRunPr1.emboss == docxRunPr2.emboss;
        same &= docxRunPr1.imprint == docxRunPr2.imprint;
        same &= docxRunPr1.shadow == docxRunPr2.shadow;
        same &= docxRunPr1.fontHint == docxRunPr2.fontHint;
        same &= docxRunPr1.caps == docxRunPr2.caps;
        same &= docxRunPr1.smallCaps == docxRunPr2.smallCaps;
        same &= docxRunPr1.Doublestrike == docxRunPr2.Doublestrike;
        same &= docxRunPr1.strike == docxRunPr2.strike;
        same &= docxRunPr1.vanish == docxRunPr2.vanish;
        same &= docxRunPr1.VerticalPosition == docxRunPr2.VerticalPosition;
        same &= docxRunPr1.position == docxRunPr2.position;
        same &= docxRunPr1.characterScale == docxRunPr2.characterScale;
        same &= docxRunPr1.spacing == docxRunPr2.spacing;
        same &= docxRunPr1.textHeight == docxRunPr2.textHeight;
        same &= string.Equals(docxRunPr1.fitText.text, docxRunPr2.fitText.text);

        DocxFitText fit1 = docxRunPr1.fitText;
        DocxFitText fit2 = docxRunPr2.fitText;
        same &= fit1.val == fit2.val;
        same &= fit1.id == fit2.id;

        same &= docxRunPr1.shade == docxRunPr2.shade;
        same &= docxRunPr1.shadeColor == docxRunPr2.shadeColor;

        DocxPrBorder box1 = docxRunPr1.boxText;
        DocxPrBorder box2 = docxRunPr2.boxText;
        same &= box1.haveBorder == box2.haveBorder;
        same &= box1.color == box2.color;
        same &= box1.type == box2.type;
        same &= box1.width == box2.width;
        same &= box1.space == box2.space;
        same &= box1.isFrame == box2.isFrame;
        same &= box1.isShadow == box2.isShadow;

        return same ? 1 : 0;
    }

    /// <summary>
    /// Walks element and every later sibling, passing over anything that is not a Run. Each run's
    /// first child goes to LayoutRun with the shared docxInfo.docxRunPr. Only the last run's result is
    /// returned, because earlier ones are overwritten. With no runs the result is 1.
    /// </summary>
    internal static int ProcessRuns(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes)
    {
        int result = 1;
        for (; element != null; element = element.NextSibling())
        {
            Run run = element as Run;
            if (run != null)
            {
                // A run with no children yields null here, which is passed to LayoutRun unchanged.
                OpenXmlElement firstChild = run.GetFirstChild<OpenXmlElement>();
                result = LayoutRun(docxInfo, firstChild, docxPrgShapes, docxInfo.docxRunPr);
            }
        }
        return result;
    }

    /// <summary>
    /// Ignores both arguments and returns 1, the same value ProcessRuns gives when it finds no
    /// runs.
    /// </summary>
    internal static int SkipElement(DocxInfo docxInfo, OpenXmlElement element)
    {
        return 1;
    }

    /// <summary>
    /// Marked unsafe only because tabLeader is a pointer; a caller passing null gets the position
    /// without the leader being written.
    /// </summary>
    internal static unsafe double GetNextTabPos(DocxInfo docxInfo, double startPos, double curPos, DocxPrgPr docxPrgPr, TabStopLeaderCharValues* tabLeader)
    {
        DocxPrIndentation indentation;
        double absPos = startPos + curPos;

        DocxPrTabs tabs = docxPrgPr.tabs;
        if (tabs.count > 0)
        {
            DocxTab tab = tabs.first;
            // The test is strictly greater, so a stop sitting exactly at absPos is passed over:
            // with stops at 720 and 1440 and absPos 720, the stop at 1440 is used.
            while (tab != null && !(tab.tabPos > absPos))
                tab = tab.next;

            if (tab != null)
            {
                double tabPos = tab.tabPos;
                indentation = docxPrgPr.indentation;
                // An indent lying before the chosen stop replaces it, shifted by startPos: with
                // startPos 0, curPos 200, a stop at 1440 and hanging 360, the result is 360.
                if (indentation.hanging < tabPos && indentation.hanging > curPos)
                    tabPos = indentation.hanging + startPos;
                else if (indentation.firstLine < tabPos && indentation.firstLine > absPos)
                    tabPos = indentation.firstLine + startPos;

                // Every branch writes both flags, so values left by an earlier call do not carry
                // over; Right and End both mean right alignment, and any other type clears both.
                if (tab.tabType == TabStopValues.Right || tab.tabType == TabStopValues.End)
                {
                    docxInfo.flags.isRightTab = 1;
                    docxInfo.flags.isCenterTab = 0;
                }
                else if (tab.tabType == TabStopValues.Center)
                {
                    docxInfo.flags.isCenterTab = 1;
                    docxInfo.flags.isRightTab = 0;
                }
                else
                {
                    docxInfo.flags.isRightTab = 0;
                    docxInfo.flags.isCenterTab = 0;
                }

                // The leader and the alignment flags are set only when an explicit stop is found;
                // the default path below changes neither, so they keep whatever values they held.
                if (tabLeader != null)
                    *tabLeader = tab.tabLeader;

                return tabPos;
            }
        }

        double defaultTab = docxInfo.docxDocSettings.defaultTabStop;
        double nextPos;
        if (absPos < 0d)
        {
            // For negative positions, floor plus one gives the next multiple strictly above: with
            // defaultTab 720, absPos -1000 gives (-2 + 1) * 720 = -720, and absPos -720 gives 0.
            nextPos = (Math.Floor(absPos / defaultTab) + 1d) * defaultTab;
        }
        else
        {
            // For example, with defaultTab 720, absPos 1000 gives ceil(1.39) * 720 = 1440. An
            // absPos of exactly 1440 gives 2160, and an absPos of 0 gives 720.
            nextPos = Math.Ceiling(absPos / defaultTab) * defaultTab;
            if (nextPos <= absPos)
                nextPos = nextPos + defaultTab;
        }

        indentation = docxPrgPr.indentation;
        // The same indent override as for explicit stops, here tested against curPos for both
        // indents: with startPos 100, curPos 50 and hanging 360, a default result of 720 becomes
        // 460.
        if (indentation.hanging < nextPos && indentation.hanging > curPos)
            nextPos = indentation.hanging + startPos;
        else if (indentation.firstLine < nextPos && indentation.firstLine > curPos)
            nextPos = indentation.firstLine + startPos;

        return nextPos;
    }
}
