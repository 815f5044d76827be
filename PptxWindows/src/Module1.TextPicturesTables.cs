/*
 * Lays out and draws slide text, pictures and tables through the ltdrw engine. DrawTable walks the
 * table grid and hands each visible cell to DrawTableCell, which layers table style parts through
 * ApplyTablePartStyle, draws the cell rectangle and passes the cell text to DrawTextBody with
 * style-derived run defaults. DrawTextBody resolves paragraph and run properties, measures words
 * with GetTextExtent and SetLogFont, and wraps them into positioned segments. It queues the draw
 * calls only after the total text height is known, so the vertical anchor can be applied.
 * DrawPicture loads an embedded image, processes, crops and queues it. Colours travel between
 * these methods in the third 32-bit word of a _MYPPTXBRUSH.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ltdrw = RasterDrawing;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

internal partial class Module1
{
/// <summary>
/// The text of a shape or table cell, laid out in the box given in pixels. Each paragraph takes its
/// properties through SetParagraphProperty, then the body's own list style and its own pPr; runs
/// start from pDefRunProp and the master's default run properties. Words wrap at the box width,
/// bullets and numbers hang at the indent, and the lines are placed by the vertical anchor. With
/// nRunText at 0 or more the run texts are taken from Pptx.AllRunTexts from that index on.
/// </summary>
internal static unsafe void DrawTextBody(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, P.Shape Sp, DocumentFormat.OpenXml.OpenXmlCompositeElement TextBody, double dLeft, double dTop, double dWidth, double dHeight, D.TextAnchoringTypeValues Anchor, PptxWindows._MYRUNPROPERTIES* pDefRunProp, int nRunText)
{
    // A missing bodyPr or normAutofit leaves the font scale at 1. FontScale is in thousandths of a
    // percent, so 62500 gives 0.625, and every measurement below multiplies font sizes by it.
    D.BodyProperties BodyPr = TextBody.GetFirstChild<D.BodyProperties>();
    D.ListStyle ShapeListStyle = TextBody.GetFirstChild<D.ListStyle>();
    D.NormalAutoFit AutoFit = BodyPr != null ? BodyPr.GetFirstChild<D.NormalAutoFit>() : null;
    double dFontScale = AutoFit != null && AutoFit.FontScale != null ? AutoFit.FontScale.Value / 100000.0 : 1;
    // Each segment is a measured piece of one line. X is relative to the box, and Y stays 0 until
    // the line ends and the line height is known.
    var Segments = new List<(string Text, double X, double Y, double Width, double Height, PptxWindows._MYRUNPROPERTIES RunProp, ltdrw.Alignment Align)>();
    // Running height of all text laid out so far, in pixels relative to the box top; the anchor
    // offset is derived from it.
    double y = 0;
    // The running number of each level; a paragraph ends the numbering of the levels below it.
    int[] AutoNumbers = new int[10];

    foreach (D.Paragraph Para in TextBody.Elements<D.Paragraph>())
    {
        D.ParagraphProperties PPr = Para.ParagraphProperties;
        // Levels are stored one-based here, so lvl 0 in the XML becomes 1 and selects the lvl1pPr
        // list-style entry below.
        Pptx.nCurrentParagraphLevel = (PPr != null && PPr.Level != null ? PPr.Level.Value : 0) + 1;
        PptxWindows.MyParagraphProperties MyParagProp = new PptxWindows.MyParagraphProperties();
        // The sources are applied in this order so that the paragraph's own pPr is applied last,
        // after the master-derived properties and the body's list style.
        SetParagraphProperty(Pptx, Sp, MyParagProp);
        if (ShapeListStyle != null)
            CopyParagraphProperties(MyParagProp, ShapeListStyle.ChildElements.OfType<D.TextParagraphPropertiesType>().FirstOrDefault(e => e.LocalName == "lvl" + Pptx.nCurrentParagraphLevel + "pPr"));
        CopyParagraphProperties(MyParagProp, PPr);
        D.ParagraphProperties ParagProp = MyParagProp.ParagProp;

        PptxWindows._MYRUNPROPERTIES ParaRunProp, RunProp, BulletProp;
        // The defaults are copied rather than modified in place, so each paragraph starts from the
        // same pDefRunProp.
        memcpy(&ParaRunProp, pDefRunProp, (uint)sizeof(PptxWindows._MYRUNPROPERTIES));
        ApplyRunProperties(Pptx, &ParaRunProp, MyParagProp.DefRunProp);

        // The pieces of the paragraph; a null text is a line break.
        var Pieces = new List<(string Text, PptxWindows._MYRUNPROPERTIES RunProp)>();
        foreach (DocumentFormat.OpenXml.OpenXmlElement Child in Para.ChildElements)
        {
            // Every child restarts from the paragraph's run properties, so one run's bold or size
            // never carries into the next.
            memcpy(&RunProp, &ParaRunProp, (uint)sizeof(PptxWindows._MYRUNPROPERTIES));
            if (Child is D.Run)
            {
                ApplyRunProperties(Pptx, &RunProp, ((D.Run)Child).RunProperties);
                // When nRunText is 0 or more it advances once per run, and fields do not advance
                // it. Its value carries across paragraphs, so the texts are consumed in document
                // order.
                Pieces.Add((nRunText >= 0 ? Pptx.AllRunTexts[nRunText++] : (((D.Run)Child).Text != null ? ((D.Run)Child).Text.Text : ""), RunProp));
            }
            else if (Child is D.Field)
            {
                ApplyRunProperties(Pptx, &RunProp, ((D.Field)Child).RunProperties);
                Pieces.Add((((D.Field)Child).Text != null ? ((D.Field)Child).Text.Text : "", RunProp));
            }
            else if (Child is D.Break)
            {
                // A null text marks a forced break; the layout loop ends the line when it meets
                // one.
                Pieces.Add((null, RunProp));
            }
        }

        string Bullet = null;
        // The cap keeps the index inside the 10-element array. Index 0 is never used, because
        // levels start at 1.
        int nLevel = Math.Min(9, Pptx.nCurrentParagraphLevel);
        // Starting a paragraph at level 2 clears indices 3 to 9, so a deeper list that follows
        // restarts its numbering.
        Array.Clear(AutoNumbers, nLevel + 1, AutoNumbers.Length - nLevel - 1);
        // A bullet is drawn only if some piece has non-empty text, so an empty paragraph takes
        // neither a bullet nor a number.
        if (Pieces.Any(Piece => !string.IsNullOrEmpty(Piece.Text)) && DoesBulletExist(MyParagProp) == 1)
        {
            // The bullet takes the run properties of the first non-empty piece; the bullet colour,
            // size and font below then adjust that copy only.
            BulletProp = Pieces.First(Piece => !string.IsNullOrEmpty(Piece.Text)).RunProp;
            if (MyParagProp.BulletAutoNum != null)
            {
                // The first numbered paragraph at a level takes StartAt, or 1 when StartAt is
                // missing; each later one adds 1. With StartAt 3, successive paragraphs number 3,
                // 4, 5.
                AutoNumbers[nLevel] = AutoNumbers[nLevel] > 0 ? AutoNumbers[nLevel] + 1
                    : (MyParagProp.BulletAutoNum.StartAt != null ? MyParagProp.BulletAutoNum.StartAt.Value : 1);
                Bullet = GetAutoNumberText(MyParagProp.BulletAutoNum, AutoNumbers[nLevel]);
            }
            else
            {
                Bullet = MyParagProp.CharacterBullet != null && MyParagProp.CharacterBullet.Char != null ? MyParagProp.CharacterBullet.Char.Value : "\u2022";
            }
            if (MyParagProp.BulletColor != null)
            {
                PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
                ((uint*)&MyPptxBrush)[2] = BulletProp.clrText;
                DrawFromSolidFilling(Pptx, MyParagProp.BulletColor, null, &MyPptxBrush);
                BulletProp.clrText = ((uint*)&MyPptxBrush)[2];
            }
            if (MyParagProp.BulletSizePercentage != null && MyParagProp.BulletSizePercentage.Val != null)
                BulletProp.nFontSize = (int)(BulletProp.nFontSize * (long)MyParagProp.BulletSizePercentage.Val.Value / 100000);
            else if (MyParagProp.BulletSizePoints != null && MyParagProp.BulletSizePoints.Val != null)
                BulletProp.nFontSize = MyParagProp.BulletSizePoints.Val.Value;
            if (MyParagProp.BulletFont != null && MyParagProp.BulletFont.Typeface != null)
                SetFaceName(Pptx, &BulletProp, MyParagProp.BulletFont.Typeface.Value);
        }
        // A plain or bulleted paragraph resets its level's counter, so a numbered list after it
        // starts again from StartAt.
        if (Bullet == null || MyParagProp.BulletAutoNum == null)
            AutoNumbers[nLevel] = 0;

        double dMarL = GetEmuPixels(Pptx, ParagProp.LeftMargin, 0, 1);
        // dRight is the wrap limit and right-alignment edge, measured from the box's left side.
        double dRight = dWidth - GetEmuPixels(Pptx, ParagProp.RightMargin, 0, 1);
        ltdrw.Alignment Align = GetTextAlignment(ParagProp.Alignment);
        double dLineFactor = 1;
        double dLinePixels = 0;
        // SpacingPercent scales the tallest item of each line (100000 is single spacing).
        // SpacingPoints is in hundredths of a point and sets an exact line pitch: 1800 at 96 dpi
        // gives 18 * 96 / 72 = 24 pixels.
        if (ParagProp.LineSpacing != null && ParagProp.LineSpacing.GetFirstChild<D.SpacingPercent>() != null)
            dLineFactor = ParagProp.LineSpacing.GetFirstChild<D.SpacingPercent>().Val.Value / 100000.0;
        else if (ParagProp.LineSpacing != null && ParagProp.LineSpacing.GetFirstChild<D.SpacingPoints>() != null)
            dLinePixels = ParagProp.LineSpacing.GetFirstChild<D.SpacingPoints>().Val.Value / 100.0 * (int)Pptx.Options.uYResolution / 72.0;

        // Percentage spacing is measured against the paragraph's font size after the autofit
        // scale.
        y += GetSpacingPixels(Pptx, ParagProp.SpaceBefore, ParaRunProp.nFontSize * dFontScale);
        // The first line starts at the margin plus the indent; a negative indent makes a hanging
        // bullet.
        double x = dMarL + GetEmuPixels(Pptx, ParagProp.Indent, 0, 1);
        double dLineHeight = 0;
        int nLineStart = Segments.Count;
        // A -1 value forces the next word into a new segment, even if it comes from the same piece
        // as the previous line's last word.
        int nSegmentPiece = -1;         // the piece the line's last segment holds
        tagSIZE Extent;

        if (Bullet != null)
        {
            Extent = GetTextExtent(Pptx, engineDispatch, Bullet, &BulletProp, dFontScale);
            Segments.Add((Bullet, x, 0, Extent.cx, Extent.cy, BulletProp, ltdrw.Alignment.Left));
            dLineHeight = Extent.cy;
            // Text after a hanging bullet is pushed to at least the left margin. With marL 40,
            // indent -20 and a bullet 12 wide, x becomes max(40, 32) = 40; a 30-wide bullet gives
            // 50.
            x = Math.Max(dMarL, x + Extent.cx);
        }

        // The loop runs one past the last piece so the final line is flushed by the same
        // end-of-line code as a break.
        for (int nPiece = 0; nPiece <= Pieces.Count; nPiece++)
        {
            if (nPiece == Pieces.Count || Pieces[nPiece].Text == null)
            {
                // End of a line: trailing spaces go, then the line is aligned and placed.
                if (Segments.Count > nLineStart && Segments[Segments.Count - 1].Text != Bullet)
                {
                    var Last = Segments[Segments.Count - 1];
                    Last.Text = Last.Text.TrimEnd();
                    Last.Width = GetTextExtent(Pptx, engineDispatch, Last.Text, &Last.RunProp, dFontScale).cx;
                    Segments[Segments.Count - 1] = Last;
                }
                // A line with no segments, such as an empty paragraph or two breaks in a row,
                // still advances by the height of the paragraph's font.
                if (dLineHeight == 0)
                    dLineHeight = GetTextExtent(Pptx, engineDispatch, "", &ParaRunProp, dFontScale).cy;
                double dShift = 0;
                if (Segments.Count > nLineStart && Align != ltdrw.Alignment.Left && Align != ltdrw.Alignment.Justify)
                    dShift = (dRight - Segments.Skip(nLineStart).Max(Seg => Seg.X + Seg.Width)) * (Align == ltdrw.Alignment.Center ? 0.5 : 1);
                for (int i = nLineStart; i < Segments.Count; i++)
                {
                    var Seg = Segments[i];
                    Seg.X += dShift;
                    // Each segment's bottom sits on the line's bottom, so smaller text on a line
                    // shares a common lower edge with the tallest item.
                    Seg.Y = y + dLineHeight - Seg.Height;
                    Segments[i] = Seg;
                }
                // An exact point spacing replaces the measured height; otherwise the tallest item
                // is scaled by the percentage factor.
                y += dLinePixels > 0 ? dLinePixels : dLineHeight * dLineFactor;
                x = dMarL;
                dLineHeight = 0;
                nLineStart = Segments.Count;
                // Resetting these lets the next line start fresh at the left margin with new
                // segments.
                nSegmentPiece = -1;
                continue;
            }

            RunProp = Pieces[nPiece].RunProp;
            // Each match is a word with its trailing spaces, or a run of spaces alone, so "Hello
            // world " yields "Hello  " and "world ".
            foreach (System.Text.RegularExpressions.Match Word in System.Text.RegularExpressions.Regex.Matches(Pieces[nPiece].Text, @"\S+\s*|\s+"))
            {
                Extent = GetTextExtent(Pptx, engineDispatch, Word.Value, &RunProp, dFontScale);
                // The fit test uses the width without trailing spaces, so a word that just fits is
                // not pushed down by the space after it.
                double dWordWidth = GetTextExtent(Pptx, engineDispatch, Word.Value.TrimEnd(), &RunProp, dFontScale).cx;
                // A word goes to the next line only if the line already holds something and x has
                // moved past the margin. A word wider than the whole box therefore stays on its
                // line instead of wrapping forever.
                if (x + dWordWidth > dRight && Segments.Count > nLineStart && x > dMarL)
                {
                    // The wrap is done by rewriting the piece list: a break is inserted before the
                    // current piece, and the piece is cut to start at this word. The decrement and
                    // the loop's increment land on the break, which ends the line; the remainder
                    // is then laid out as the next piece.
                    Pieces.Insert(nPiece, (null, RunProp));
                    Pieces[nPiece + 1] = (Pieces[nPiece + 1].Text.Substring(Word.Index), RunProp);
                    nPiece--;
                    goto NextPiece;
                }
                // Consecutive words of one piece on one line are merged into a single segment,
                // which is widened by each word's full extent.
                if (nSegmentPiece == nPiece)
                {
                    var Last = Segments[Segments.Count - 1];
                    Segments[Segments.Count - 1] = (Last.Text + Word.Value, Last.X, 0, Last.Width + Extent.cx, Last.Height, RunProp, Align);
                }
                else
                {
                    Segments.Add((Word.Value, x, 0, Extent.cx, Extent.cy, RunProp, Align));
                }
                nSegmentPiece = nPiece;
                x += Extent.cx;
                dLineHeight = Math.Max(dLineHeight, Extent.cy);
            }
        NextPiece:;
        }
        // Space after uses the same font basis as space before and adds to y before the next
        // paragraph starts.
        y += GetSpacingPixels(Pptx, ParagProp.SpaceAfter, ParaRunProp.nFontSize * dFontScale);
    }

    // The offset moves the laid-out block inside the box. With dHeight 100 and y 60, centring
    // gives 20 and bottom anchoring 40. Text taller than the box gives a negative offset, so it
    // extends above the top.
    double dOffset = Anchor == D.TextAnchoringTypeValues.Center ? (dHeight - y) / 2 : Anchor == D.TextAnchoringTypeValues.Bottom ? dHeight - y : 0;
    foreach (var Seg in Segments)
    {
        // Segments left empty, such as space-only text trimmed at a line end, are not drawn.
        if (Seg.Text.Length == 0)
            continue;
        // A local copy is taken because SetLogFont needs an address, and a tuple field cannot be
        // pinned.
        PptxWindows._MYRUNPROPERTIES SegRunProp = Seg.RunProp;
        tagLOGFONTW LogFont;
        SetLogFont(Pptx, &SegRunProp, dFontScale, &LogFont);
        fixed (char* pszText = Seg.Text)
        {
            // Segment positions are relative to the box, so the box's left and top and the anchor
            // offset are added here. The slide background colour is passed along with the text
            // colour.
            AddDrawText(engineDispatch, pszText, Seg.Text.Length, &LogFont, dLeft + Seg.X, dTop + dOffset + Seg.Y,
                dLeft + Seg.X + Seg.Width, dTop + dOffset + Seg.Y + Seg.Height, SegRunProp.clrText, Pptx.MyPptxSlide.clBackColor, Seg.Align);
        }
    }
}

/// <summary>
/// Measures one string in a run's font at the autofit scale; DrawTextBody uses it for bullets,
/// words, trimmed line ends and the height of empty lines.
/// </summary>
internal static unsafe tagSIZE GetTextExtent(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, string Text, PptxWindows._MYRUNPROPERTIES* pRunProp, double dFontScale)
{
    tagLOGFONTW LogFont;
    tagSIZE Extent;
    SetLogFont(Pptx, pRunProp, dFontScale, &LogFont);
    fixed (char* pszText = Text)
    {
        GetDrawTextExtent(engineDispatch, pszText, Text.Length, &LogFont, &Extent);
    }
    return Extent;
}

/// <summary>
/// Maps DrawingML alignment onto the engine's four alignments. Justified and distributed both
/// become Justify, and a missing value or any unlisted one falls back to Left.
/// </summary>
internal static ltdrw.Alignment GetTextAlignment(DocumentFormat.OpenXml.EnumValue<D.TextAlignmentTypeValues> Alignment)
{
    if (Alignment == null)
        return ltdrw.Alignment.Left;
    switch (Alignment.Value)
    {
        case D.TextAlignmentTypeValues.Center: return ltdrw.Alignment.Center;
        case D.TextAlignmentTypeValues.Right: return ltdrw.Alignment.Right;
        case D.TextAlignmentTypeValues.Justified: case D.TextAlignmentTypeValues.Distributed: return ltdrw.Alignment.Justify;
        default: return ltdrw.Alignment.Left;
    }
}

/// <summary>
/// Space before or after a paragraph, in points (hundredths) or as a percentage (thousandths) of
/// the font size, in pixels.
/// </summary>
internal static double GetSpacingPixels(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.OpenXmlCompositeElement Spacing, double dFontSize)
{
    if (Spacing == null)
        return 0;
    // Points are in hundredths, and a percentage is in thousandths of a percent of dFontSize,
    // which is itself in hundredths of a point. 150000 of a 1800 size gives 1.5 * 1800 / 100 = 27
    // points, which is 36 pixels at 96 dpi.
    double dPoints = Spacing.GetFirstChild<D.SpacingPoints>() != null ? Spacing.GetFirstChild<D.SpacingPoints>().Val.Value / 100.0
        : Spacing.GetFirstChild<D.SpacingPercent>() != null ? Spacing.GetFirstChild<D.SpacingPercent>().Val.Value / 100000.0 * dFontSize / 100.0 : 0;
    return dPoints * (int)Pptx.Options.uYResolution / 72.0;
}

/// <summary>
/// A number in the scheme's style: arabic, letters or roman numerals, upper case for the Uc
/// schemes, with a period or parentheses as the scheme's name ends.
/// </summary>
internal static string GetAutoNumberText(D.AutoNumberedBullet AutoNum, int nNumber)
{
    // A missing type is treated as arabicPeriod, which gives "1." style numbers.
    string Scheme = AutoNum.Type != null ? AutoNum.Type.InnerText : "arabicPeriod";
    string Text = nNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
    if (Scheme.StartsWith("alpha"))
    {
        // Letters repeat past z: 28 gives (27 % 26) = 1, so 'b', repeated 27 / 26 + 1 = 2 times,
        // which is "bb".
        Text = new string((char)('a' + (nNumber - 1) % 26), (nNumber - 1) / 26 + 1);
    }
    else if (Scheme.StartsWith("roman"))
    {
        string[] Numerals = { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
        int[] Values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        Text = "";
        // Greedy subtraction from the largest value, with the subtractive pairs in the table: 14
        // takes x, then iv, giving "xiv". A number of 0 or less yields an empty string.
        for (int i = 0; i < Values.Length; i++)
        {
            for (; nNumber >= Values[i]; nNumber -= Values[i])
                Text += Numerals[i];
        }
    }
    // Case is applied before the punctuation, so romanUcPeriod with 14 gives "XIV." and
    // arabicParenR with 3 gives "3)".
    if (Scheme.Contains("Uc"))
        Text = Text.ToUpperInvariant();
    if (Scheme.EndsWith("ParenBoth"))
        return "(" + Text + ")";
    if (Scheme.EndsWith("ParenR"))
        return Text + ")";
    return Scheme.EndsWith("Period") ? Text + "." : Text;
}

/// <summary>
/// The run defaults of a shape: 18 points in the theme's minor font (major when the style's font
/// reference says so), coloured as text 1, or as the font reference's colour when it has one.
/// </summary>
internal static unsafe PptxWindows._MYRUNPROPERTIES GetDefaultRunProperties(PptxWindows.Pptx Pptx, D.FontReference FontRef)
{
    PptxWindows._MYRUNPROPERTIES RunProp = default(PptxWindows._MYRUNPROPERTIES);
    PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
    // Text1 is passed as both arguments so the default colour resolves through the scheme, even
    // when no font reference follows.
    D.SchemeColor Text1 = new D.SchemeColor() { Val = D.SchemeColorValues.Text1 };

    // Sizes are in hundredths of a point, so 1800 is 18 points.
    RunProp.nFontSize = 1800;
    ((uint*)&MyPptxBrush)[2] = GetRGBFromSchemeColorName(Pptx, Text1, Text1);
    if (FontRef != null)
        DrawFromSolidFilling(Pptx, FontRef, null, &MyPptxBrush);
    RunProp.clrText = ((uint*)&MyPptxBrush)[2];
    SetFaceName(Pptx, &RunProp, FontRef != null && FontRef.Index != null && FontRef.Index.Value == D.FontCollectionIndexValues.Major ? "+mj-lt" : "+mn-lt");
    return RunProp;
}

/// <summary>
/// Only the properties the source sets overwrite the run's.
/// </summary>
internal static unsafe void ApplyRunProperties(PptxWindows.Pptx Pptx, PptxWindows._MYRUNPROPERTIES* pRunProp, D.TextCharacterPropertiesType RunProperties)
{
    if (RunProperties == null)
        return;
    // Each attribute is copied only when present, so an inherited value survives when a run leaves
    // it out.
    if (RunProperties.FontSize != null)
        pRunProp->nFontSize = RunProperties.FontSize.Value;
    if (RunProperties.Bold != null)
        pRunProp->bBold = RunProperties.Bold.Value ? 1 : 0;
    if (RunProperties.Italic != null)
        pRunProp->bItalic = RunProperties.Italic.Value ? 1 : 0;
    // Any underline style other than none counts as underlined, and any strike other than noStrike
    // counts as struck, since the run record keeps only on/off flags.
    if (RunProperties.Underline != null)
        pRunProp->bUnderline = RunProperties.Underline.Value != D.TextUnderlineValues.None ? 1 : 0;
    if (RunProperties.Strike != null)
        pRunProp->bStrike = RunProperties.Strike.Value != D.TextStrikeValues.NoStrike ? 1 : 0;
    if (RunProperties.GetFirstChild<D.SolidFill>() != null)
    {
        PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
        // A fresh brush is used here, so the run's colour is replaced only when the run has its
        // own solid fill.
        DrawFromSolidFilling(Pptx, RunProperties.GetFirstChild<D.SolidFill>(), null, &MyPptxBrush);
        pRunProp->clrText = ((uint*)&MyPptxBrush)[2];
    }
    if (RunProperties.GetFirstChild<D.LatinFont>() != null && RunProperties.GetFirstChild<D.LatinFont>().Typeface != null)
        SetFaceName(Pptx, pRunProp, RunProperties.GetFirstChild<D.LatinFont>().Typeface.Value);
}

/// <summary>
/// The theme names +mj-lt and +mn-lt stand for the theme's major and minor Latin fonts.
/// </summary>
internal static unsafe void SetFaceName(PptxWindows.Pptx Pptx, PptxWindows._MYRUNPROPERTIES* pRunProp, string FaceName)
{
    // The face name is resolved through the current slide master's theme, so theme fonts follow
    // whichever master MyPptxSlide refers to.
    D.FontScheme Fonts = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FontScheme;
    if (FaceName == "+mj-lt")
        FaceName = Fonts.MajorFont.LatinFont.Typeface.Value;
    else if (FaceName == "+mn-lt")
        FaceName = Fonts.MinorFont.LatinFont.Typeface.Value;
    // The face name is written into the run's fixed 32-character buffer, the same size as a
    // LOGFONT face name.
    ConvertToWideChars(pRunProp->szFaceName, 32, FaceName, FaceName.Length);
}

/// <summary>
/// Builds a Windows LOGFONTW from a run: the size comes from the run's hundredths of a point, the
/// autofit scale and the vertical resolution, and weight, style flags and face name come from the
/// run.
/// </summary>
internal static unsafe void SetLogFont(PptxWindows.Pptx Pptx, PptxWindows._MYRUNPROPERTIES* pRunProp, double dFontScale, tagLOGFONTW* pLogFont)
{
    *pLogFont = default(tagLOGFONTW);
    // A negative height asks for the character height in pixels.
    pLogFont->lfHeight = -(int)(pRunProp->nFontSize / 100.0 * dFontScale * (int)Pptx.Options.uYResolution / 72.0 + 0.5);
    // 700 and 400 are the standard bold and normal font weights.
    pLogFont->lfWeight = pRunProp->bBold != 0 ? 700 : 400;
    pLogFont->lfItalic = (sbyte)pRunProp->bItalic;
    pLogFont->lfUnderline = (sbyte)pRunProp->bUnderline;
    pLogFont->lfStrikeOut = (sbyte)pRunProp->bStrike;
    // The face name is read back as a string from the run's buffer, then copied into the LOGFONT's
    // own face-name field.
    string FaceName = new string(pRunProp->szFaceName);
    ConvertToWideChars(pLogFont->lfFaceName, 32, FaceName, FaceName.Length);
}

/// <summary>
/// A picture is decoded by the host's codec, given its effects by ProcessPicture, flipped as its
/// transform says, cropped by its source rectangle and drawn into its box. Picture placeholders of
/// the master and the layout are skipped, and so is a picture whose image cannot be decoded.
/// </summary>
internal static unsafe void DrawPicture(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, P.Picture Pict, PptxWindows._MYSHAPE* pMyShape, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    P.PlaceholderShape Ph = Pict.NonVisualPictureProperties != null && Pict.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties != null
        ? Pict.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape : null;
    // Placeholder pictures are drawn only while the slide itself is rendered, so prompt pictures
    // from the master or layout do not show.
    if (Ph != null && Pptx.CurrentPart != PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_SLIDE)
        return;
    if (Pict.BlipFill == null || Pict.BlipFill.Blip == null || Pict.BlipFill.Blip.Embed == null)
        return;
    // A zero result from SetShapeGeometry means the picture has no usable geometry, so nothing is
    // loaded.
    if (SetShapeGeometry(Pptx, pMyShape, Pict.ShapeProperties, Ph, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 0)
        return;

    DocumentFormat.OpenXml.Packaging.ImagePart ImgPart = GetCurrentPart(Pptx).GetPartById(Pict.BlipFill.Blip.Embed.Value) as DocumentFormat.OpenXml.Packaging.ImagePart;
    if (ImgPart == null)
        return;
    // The part stream is copied into memory so the decoder gets one contiguous byte array, which
    // is pinned only for the load call.
    System.IO.MemoryStream Mem = new System.IO.MemoryStream();
    using (System.IO.Stream Strm = ImgPart.GetStream())
    {
        Strm.CopyTo(Mem);
    }
    byte[] Bytes = Mem.ToArray();

    _BITMAPHANDLE Bitmap = default(_BITMAPHANDLE);
    int nRet;
    fixed (byte* pBytes = Bytes)
    {
        // Decoding the image is the host codec's work.
        nRet = HostKernel.L_LoadBitmapMemory(pBytes, Bytes.Length, &Bitmap);
    }
    // A negative return means decoding failed, and the picture is skipped before any bitmap needs
    // freeing.
    if (nRet < 0)
        return;

    if (ProcessPicture(Pict, &Bitmap) >= 0)
    {
        // The shape record's flags, set along with its geometry, decide whether the bitmap is
        // reversed and flipped before cropping.
        if (((int*)pMyShape)[1] != 0)
            L_ReverseBitmap(&Bitmap);
        if (((int*)pMyShape)[2] != 0)
            L_FlipBitmap(&Bitmap);

        // The source rectangle crops each edge by thousandths of a percent of the image.
        D.SourceRectangle SrcRect = Pict.BlipFill.SourceRectangle;
        // Crop edges are in thousandths of a percent of the decoded size; Left 10000 on a
        // 500-pixel-wide image crops 50 pixels. The long cast keeps the product from overflowing.
        int nSrcLeft = SrcRect != null && SrcRect.Left != null ? (int)((long)Bitmap.Width * SrcRect.Left.Value / 100000) : 0;
        int nSrcTop = SrcRect != null && SrcRect.Top != null ? (int)((long)Bitmap.Height * SrcRect.Top.Value / 100000) : 0;
        int nSrcRight = SrcRect != null && SrcRect.Right != null ? (int)((long)Bitmap.Width * SrcRect.Right.Value / 100000) : 0;
        int nSrcBottom = SrcRect != null && SrcRect.Bottom != null ? (int)((long)Bitmap.Height * SrcRect.Bottom.Value / 100000) : 0;
        // The destination comes from the shape record's doubles rounded to whole pixels. The
        // source rectangle is the image minus the four cropped edges.
        AddDrawImage(engineDispatch, &Bitmap,
            (int)Math.Round(((double*)pMyShape)[5]), (int)Math.Round(((double*)pMyShape)[6]), (int)Math.Round(((double*)pMyShape)[7]), (int)Math.Round(((double*)pMyShape)[8]),
            nSrcLeft, nSrcTop, Bitmap.Width - nSrcLeft - nSrcRight, Bitmap.Height - nSrcTop - nSrcBottom);
    }
    // The bitmap is freed whether or not ProcessPicture succeeded, once loading has succeeded.
    L_FreeBitmap(&Bitmap);
}

/// <summary>
/// A table in a graphic frame: cells laid out on the grid, merged cells spanning their columns and
/// rows, each filled and outlined from the table style parts its position selects and then from its
/// own properties, with its text inside the cell margins.
/// </summary>
internal static unsafe void DrawTable(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, P.GraphicFrame Frame, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    D.Table Tbl = Frame.Graphic != null && Frame.Graphic.GraphicData != null ? Frame.Graphic.GraphicData.GetFirstChild<D.Table>() : null;
    if (Tbl == null || Frame.Transform == null || Frame.Transform.Offset == null || Tbl.TableGrid == null)
        return;

    // The frame's offset is converted from EMU, 914400 to the inch, into pixels: 1828800 EMU at 96
    // dpi is 192. Width and height stay 0 because the grid supplies the cell sizes.
    PptxWindows._PPTXRECT2 rcDimensions;
    ((double*)&rcDimensions)[0] = (int)Pptx.Options.uXResolution * Frame.Transform.Offset.X.Value / 914400.0;
    ((double*)&rcDimensions)[1] = (int)Pptx.Options.uYResolution * Frame.Transform.Offset.Y.Value / 914400.0;
    ((double*)&rcDimensions)[2] = 0;
    ((double*)&rcDimensions)[3] = 0;
    if (bIsGroupShape != 0)
        GetRect2DimensionsFromGrpSpPr(&rcDimensions, GrpSpDimensions, GrpSpChDimensions);
    // Placeholder state is cleared so that the cell text does not inherit a placeholder's
    // formatting.
    Pptx.bIsPlaceholder = 0;
    Pptx.CurrentPlaceholder = null;

    D.TableProperties TblPr = Tbl.TableProperties;
    D.TableStyleId StyleId = TblPr != null ? TblPr.GetFirstChild<D.TableStyleId>() : null;
    D.TableStyleEntry TblStyle = null;
    // The style is looked up by the tableStyleId text in the presentation's table styles part.
    // Without a match, cells use only their own properties.
    if (StyleId != null && Pptx.PptxDoc.PresentationPart.TableStylesPart != null)
        TblStyle = Pptx.PptxDoc.PresentationPart.TableStylesPart.TableStyleList.Elements<D.TableStyleEntry>().FirstOrDefault(Entry => Entry.StyleId != null && Entry.StyleId.Value == StyleId.Text);

    // Column widths and row heights are converted from EMU once, so the span sums below are in
    // pixels.
    List<double> ColWidths = Tbl.TableGrid.Elements<D.GridColumn>().Select(Col => (int)Pptx.Options.uXResolution * Col.Width.Value / 914400.0).ToList();
    List<D.TableRow> Rows = Tbl.Elements<D.TableRow>().ToList();
    List<double> RowHeights = Rows.Select(Row => (int)Pptx.Options.uYResolution * Row.Height.Value / 914400.0).ToList();
    double y = ((double*)&rcDimensions)[1];
    for (int nRow = 0; nRow < Rows.Count; nRow++)
    {
        List<D.TableCell> Cells = Rows[nRow].Elements<D.TableCell>().ToList();
        double x = ((double*)&rcDimensions)[0];
        // Cells beyond the grid are ignored, so a row with extra cells cannot index past
        // ColWidths.
        for (int nCol = 0; nCol < Cells.Count && nCol < ColWidths.Count; nCol++)
        {
            D.TableCell Cell = Cells[nCol];
            // Continuation cells of a merge are not drawn, but x still advances past them, so
            // later cells stay on their grid columns.
            if (!(Cell.HorizontalMerge != null && Cell.HorizontalMerge.Value) && !(Cell.VerticalMerge != null && Cell.VerticalMerge.Value))
            {
                // A spanning cell's size is the sum of the columns and rows it covers. GridSpan 2
                // at column 1 adds the widths of columns 1 and 2.
                int nColSpan = Cell.GridSpan != null ? Cell.GridSpan.Value : 1, nRowSpan = Cell.RowSpan != null ? Cell.RowSpan.Value : 1;
                DrawTableCell(Pptx, engineDispatch, Cell, TblPr, TblStyle, x, y,
                    ColWidths.Skip(nCol).Take(nColSpan).Sum(), RowHeights.Skip(nRow).Take(nRowSpan).Sum(),
                    GetTableMatrixCellBorders(Cell, nRow, nCol, Rows.Count, ColWidths.Count));
            }
            x += ColWidths[nCol];
        }
        y += RowHeights[nRow];
    }
}

/// <summary>
/// The style parts apply from the whole table through the bands and the first and last columns to
/// the first and last rows, each where the table's flags enable it and the cell's border bits
/// select it. With a header row the bands start below it.
/// </summary>
internal static unsafe void DrawTableCell(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, D.TableCell Cell, D.TableProperties TblPr, D.TableStyleEntry TblStyle, double dLeft, double dTop, double dWidth, double dHeight, uint dwBorders)
{
    PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
    PptxWindows._MYRUNPROPERTIES RunProp = GetDefaultRunProperties(Pptx, null);
    D.LinePropertiesType Border = null;
    ((int*)&MyPptxBrush)[1] = 1;

    if (TblStyle != null && TblPr != null)
    {
        bool bFirstRow = TblPr.FirstRow != null && TblPr.FirstRow.Value, bFirstColumn = TblPr.FirstColumn != null && TblPr.FirstColumn.Value;
        // Parts are applied from the whole table up to the first row, so later parts overwrite
        // fill, border and text settings from earlier ones, and the header row wins.
        ApplyTablePartStyle(Pptx, TblStyle.WholeTable, &MyPptxBrush, &RunProp, ref Border);
        if (TblPr.BandRow != null && TblPr.BandRow.Value)
            ApplyTablePartStyle(Pptx, ((dwBorders & 2) != 0) != bFirstRow ? (D.TablePartStyleType)TblStyle.Band1Horizontal : TblStyle.Band2Horizontal, &MyPptxBrush, &RunProp, ref Border);
        if (TblPr.BandColumn != null && TblPr.BandColumn.Value)
            ApplyTablePartStyle(Pptx, ((dwBorders & 1) != 0) != bFirstColumn ? (D.TablePartStyleType)TblStyle.Band1Vertical : TblStyle.Band2Vertical, &MyPptxBrush, &RunProp, ref Border);
        if (bFirstColumn && (dwBorders & 32) != 0)
            ApplyTablePartStyle(Pptx, TblStyle.FirstColumn, &MyPptxBrush, &RunProp, ref Border);
        if (TblPr.LastColumn != null && TblPr.LastColumn.Value && (dwBorders & 128) != 0)
            ApplyTablePartStyle(Pptx, TblStyle.LastColumn, &MyPptxBrush, &RunProp, ref Border);
        if (TblPr.LastRow != null && TblPr.LastRow.Value && (dwBorders & 256) != 0)
            ApplyTablePartStyle(Pptx, TblStyle.LastRow, &MyPptxBrush, &RunProp, ref Border);
        if (bFirstRow && (dwBorders & 64) != 0)
            ApplyTablePartStyle(Pptx, TblStyle.FirstRow, &MyPptxBrush, &RunProp, ref Border);
    }

    D.TableCellProperties TcPr = Cell.TableCellProperties;
    if (TcPr != null)
    {
        // The cell's own fill overrides every style part: noFill clears the fill, and a solid fill
        // replaces its colour.
        if (TcPr.GetFirstChild<D.NoFill>() != null)
            ((int*)&MyPptxBrush)[1] = 1;
        else if (TcPr.GetFirstChild<D.SolidFill>() != null)
            DrawFromSolidFilling(Pptx, TcPr.GetFirstChild<D.SolidFill>(), null, &MyPptxBrush);
        // One border is used for all four edges: the first edge the cell defines, in left, top,
        // right, bottom order, else the style's.
        Border = (D.LinePropertiesType)TcPr.LeftBorderLineProperties ?? (D.LinePropertiesType)TcPr.TopBorderLineProperties
            ?? (D.LinePropertiesType)TcPr.RightBorderLineProperties ?? (D.LinePropertiesType)TcPr.BottomBorderLineProperties ?? Border;
    }

    // A brush is created only when a fill is set, and the rectangle is queued only if there is a
    // brush or a pen; both are freed right after queueing.
    ltdrw.Brush* pBrush = ((int*)&MyPptxBrush)[1] != 1 ? SetDrawBrush(engineDispatch, ((uint*)&MyPptxBrush)[2], 0, 0, null) : null;
    ltdrw.Pen* pPen = GetPenFromOutline(Pptx, engineDispatch, Border, null);
    if (pBrush != null || pPen != null)
        AddDrawRectangle(engineDispatch, pPen, pBrush, dLeft, dTop, dLeft + dWidth, dTop + dHeight);
    if (pPen != null)
        FreeDrawPen(engineDispatch, pPen, null);
    if (pBrush != null)
        FreeDrawBrush(engineDispatch, pBrush, null);

    if (Cell.TextBody != null)
    {
        // Missing margins default to 91440 EMU left and right and 45720 EMU top and bottom, a
        // tenth and a twentieth of an inch.
        double dMarL = GetEmuPixels(Pptx, TcPr != null ? TcPr.LeftMargin : null, 91440, 1);
        double dMarR = GetEmuPixels(Pptx, TcPr != null ? TcPr.RightMargin : null, 91440, 1);
        double dMarT = GetEmuPixels(Pptx, TcPr != null ? TcPr.TopMargin : null, 45720, 0);
        double dMarB = GetEmuPixels(Pptx, TcPr != null ? TcPr.BottomMargin : null, 45720, 0);
        // The cell text is laid out inside the margins, using the run defaults the table style
        // produced. The -1 makes DrawTextBody read each run's own text.
        DrawTextBody(Pptx, engineDispatch, null, Cell.TextBody, dLeft + dMarL, dTop + dMarT, dWidth - dMarL - dMarR, dHeight - dMarT - dMarB,
            TcPr != null && TcPr.Anchor != null ? TcPr.Anchor.Value : D.TextAnchoringTypeValues.Top, &RunProp, -1);
    }
}

/// <summary>
/// Lays one table style part over the current cell state. A solid fill or noFill replaces the fill,
/// and a border outline or text style replaces what earlier parts set.
/// </summary>
internal static unsafe void ApplyTablePartStyle(PptxWindows.Pptx Pptx, D.TablePartStyleType Part, PptxWindows._MYPPTXBRUSH* pMyPptxBrush, PptxWindows._MYRUNPROPERTIES* pRunProp, ref D.LinePropertiesType Border)
{
    if (Part == null)
        return;

    D.TableCellStyle TcStyle = Part.TableCellStyle;
    D.FillProperties Fill = TcStyle != null ? TcStyle.GetFirstChild<D.FillProperties>() : null;
    if (Fill != null && Fill.SolidFill != null)
        DrawFromSolidFilling(Pptx, Fill.SolidFill, null, pMyPptxBrush);
    else if (Fill != null && Fill.NoFill != null)
        ((int*)pMyPptxBrush)[1] = 1;
    // Only the first outline found anywhere in the part's borders is kept, and it stands for every
    // edge of the cell.
    if (TcStyle != null && TcStyle.TableCellBorders != null && TcStyle.TableCellBorders.Descendants<D.Outline>().Any())
        Border = TcStyle.TableCellBorders.Descendants<D.Outline>().First();

    D.TableCellTextStyle TxStyle = Part.TableCellTextStyle;
    if (TxStyle != null)
    {
        PptxWindows._MYPPTXBRUSH MyTextBrush = default(PptxWindows._MYPPTXBRUSH);
        // Bold and italic change only when the style sets them, and only the value on turns them
        // on.
        if (TxStyle.Bold != null)
            pRunProp->bBold = TxStyle.Bold.Value == D.BooleanStyleValues.On ? 1 : 0;
        if (TxStyle.Italic != null)
            pRunProp->bItalic = TxStyle.Italic.Value == D.BooleanStyleValues.On ? 1 : 0;
        ((uint*)&MyTextBrush)[2] = pRunProp->clrText;
        DrawFromSolidFilling(Pptx, TxStyle, null, &MyTextBrush);
        pRunProp->clrText = ((uint*)&MyTextBrush)[2];
    }
}
}
