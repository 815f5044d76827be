/*
 * Renders one slide into a bitmap by drawing the master, layout and slide shape trees, in that
 * order, through a raster engine. ConvertSlideToBitmap sizes the bitmap, borrows or makes the
 * engine, draws the background and then sets Pptx.CurrentPart before each DrawPartShapes call,
 * which resets the shared run-text list and cursor and recurses through DrawShapeTree into
 * DrawShape, DrawPicture or DrawTable. A shape's geometry lives in a zeroed _MYSHAPE read by slot:
 * doubles 5 to 8 hold left, top, width and height in pixels, float 35 the rotation in degrees, and
 * ints 1 and 2 the horizontal and vertical flips. SetShapeGeometry fills those slots, and
 * DrawPresetGeometry, DrawCustomGeometry and SetShapePoint read them. Each pen and brush is made
 * for one shape and freed right after it is drawn.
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
/// This renders the slide: the bitmap is sized to the slide, then the background is drawn, then the
/// master's and the layout's own shapes (their placeholders are prompts and are not drawn) and the
/// slide's shapes, in that order. With bUseDispathEngine set and an engine in the load dispatch,
/// that engine is drawn into and left to the host; otherwise an engine is made on the bitmap and
/// destroyed afterwards. It returns 1, or the first negative host result.
/// </summary>
internal static unsafe int ConvertSlideToBitmap(PptxWindows.Pptx Pptx, _BITMAPHANDLE* pOutBitmap, int bUseDispathEngine)
{
    int nRet;
    ltdrw.Engine* engineDispatch = null;
    PptxWindows.MySlide MyPptxSlide = Pptx.MyPptxSlide;
    P.Slide Slide = MyPptxSlide.PptxSlidePart.Slide;
    P.SlideLayout SlideLayout = MyPptxSlide.PptxSlidePart.SlideLayoutPart.SlideLayout;
    P.SlideMaster SlideMaster = MyPptxSlide.PptxSlideMasterPart.SlideMaster;

    // The bitmap takes the slide's pixel size first; a negative result returns here, before any
    // engine exists, so nothing needs freeing.
    nRet = L_SizeBitmap(pOutBitmap, MyPptxSlide.nWidth, MyPptxSlide.nHeight, 0);
    if (nRet < 0)
        return nRet;

    // The host's engine is used only when the flag is set and both the load dispatch and its
    // engine are present.
    if (bUseDispathEngine != 0 && Pptx.pLoadDispatch != null && Pptx.pLoadDispatch->pEngine != null)
    {
        engineDispatch = Pptx.pLoadDispatch->pEngine;
    }
    else
    {
        // Clearing the flag is what makes the finally block destroy the engine made on the next
        // line, while a borrowed host engine is left alone.
        bUseDispathEngine = 0;
        nRet = L_Drw_FromBitmap(L_Drw_GetDefaultEngine(), &engineDispatch, pOutBitmap);
        if (nRet < 0)
            return nRet;
    }

    // InitEngine is paired with EndEngine in the finally block, so the engine is ended even when
    // drawing throws.
    InitEngine(engineDispatch);
    try
    {
        // The first background found on the slide, then the layout, then the master is used; when
        // all three are null DrawBackground paints white.
        DrawBackground(Pptx, engineDispatch, Slide.CommonSlideData.Background ?? SlideLayout.CommonSlideData.Background ?? SlideMaster.CommonSlideData.Background);

        // A missing ShowMasterShapes counts as true. Master shapes need both the slide and the
        // layout to allow them, layout shapes only the slide: with the slide true and the layout
        // false, the layout is drawn and the master is not.
        bool bShowMasterShapes = Slide.ShowMasterShapes == null || Slide.ShowMasterShapes.Value;
        if (bShowMasterShapes && (SlideLayout.ShowMasterShapes == null || SlideLayout.ShowMasterShapes.Value))
        {
            // CurrentPart is set before each part, because GetCurrentPart picks the part whose
            // texts are gathered, DrawShape skips placeholders unless the part is the slide, and
            // DrawShapeTree passes a part flag to GetGroupSpDimensions.
            Pptx.CurrentPart = PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_MASTER;
            DrawPartShapes(Pptx, engineDispatch, SlideMaster.CommonSlideData);
        }
        if (bShowMasterShapes)
        {
            Pptx.CurrentPart = PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_LAYOUT;
            DrawPartShapes(Pptx, engineDispatch, SlideLayout.CommonSlideData);
        }
        Pptx.CurrentPart = PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_SLIDE;
        DrawPartShapes(Pptx, engineDispatch, Slide.CommonSlideData);
    }
    finally
    {
        // EndEngine runs for both borrowed and owned engines; only an owned one is destroyed.
        EndEngine(engineDispatch);
        if (bUseDispathEngine == 0)
            L_Drw_Destroy(engineDispatch);
    }
    // Negative results come only from sizing or engine creation; once drawing finishes the result
    // is 1.
    return 1;
}

/// <summary>
/// The background fill, from the background properties or the theme reference, is drawn over the
/// whole slide and its colour becomes the slide background colour. No background draws white.
/// </summary>
internal static unsafe void DrawBackground(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, P.Background Bg)
{
    // The brush is read by slot: int 1 is the fill style, where 1 means no fill, uint 2 the colour
    // and int 3 a further brush argument. Its colour starts as opaque white, which is drawn when
    // no fill sets one.
    PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
    PptxWindows._MYSHAPE MyShape = default(PptxWindows._MYSHAPE);
    D.GradientFill GradFilling = null;
    ((uint*)&MyPptxBrush)[2] = 0xFFFFFFFF;

    // Explicit background properties win over a theme style reference; among them no fill, solid,
    // pattern and gradient are tried in that order.
    if (Bg != null && Bg.BackgroundProperties != null)
    {
        P.BackgroundProperties BgPr = Bg.BackgroundProperties;
        // The gradient is read before the chain, so the gradient branch further down draws it
        // whenever it is present, even when an earlier fill in the chain filled the brush.
        GradFilling = BgPr.GetFirstChild<D.GradientFill>();
        if (BgPr.GetFirstChild<D.NoFill>() != null)
            ((int*)&MyPptxBrush)[1] = 1;
        else if (BgPr.GetFirstChild<D.SolidFill>() != null)
            DrawFromSolidFilling(Pptx, BgPr.GetFirstChild<D.SolidFill>(), null, &MyPptxBrush);
        else if (BgPr.GetFirstChild<D.PatternFill>() != null)
            DrawFromPatFilling(Pptx, BgPr.GetFirstChild<D.PatternFill>(), &MyPptxBrush);
        else if (GradFilling != null)
            DrawFromGradFilling(Pptx, GradFilling, null, &MyPptxBrush);
    }
    else if (Bg != null && Bg.BackgroundStyleReference != null)
    {
        // A style reference fills the brush through GetBrushFromBGFillRef; GradFilling stays null,
        // so it is drawn as a flat rectangle.
        GetBrushFromBGFillRef(Pptx, Bg.BackgroundStyleReference, &MyPptxBrush);
    }

    // With no fill nothing is drawn and clBackColor keeps its earlier value.
    if (((int*)&MyPptxBrush)[1] == 1)
        return;
    // The colour is stored before drawing, so scheme colours that the theme lacks resolve to it
    // later in the slide.
    Pptx.MyPptxSlide.clBackColor = ((uint*)&MyPptxBrush)[2];

    ((double*)&MyShape)[7] = Pptx.MyPptxSlide.nWidth;
    ((double*)&MyShape)[8] = Pptx.MyPptxSlide.nHeight;
    // MyShape has left and top 0 and the slide's size, so the gradient bands cover the whole
    // slide.
    if (GradFilling != null)
    {
        D.LinearGradientFill linearFill = GradFilling.GetFirstChild<D.LinearGradientFill>();
        if (linearFill != null && linearFill.Angle != null)
            ((double*)&MyShape)[89] = linearFill.Angle.Value / 60000.0;
        DrawGradientStops(Pptx, engineDispatch, &MyShape, GradFilling.GradientStopList.ChildElements, null);
        return;
    }

    // A solid or pattern fill is drawn as one rectangle over the slide.
    ltdrw.Brush* pBrush = SetDrawBrush(engineDispatch, ((uint*)&MyPptxBrush)[2], (uint)((int*)&MyPptxBrush)[1], (uint)((int*)&MyPptxBrush)[3], null);
    AddDrawRectangle(engineDispatch, null, pBrush, 0, 0, Pptx.MyPptxSlide.nWidth, Pptx.MyPptxSlide.nHeight);
    FreeDrawBrush(engineDispatch, pBrush, null);
}

/// <summary>
/// The part's run texts are collected first: the texts of its top-level shapes are drawn from that
/// list, in the order GetAllTextValue found them.
/// </summary>
internal static unsafe void DrawPartShapes(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, P.CommonSlideData commSldData)
{
    // DrawShape advances nRunText by the runs of each top-level text shape, so the cursor must
    // restart at 0 together with the list gathered for this part.
    Pptx.AllRunTexts.Clear();
    Pptx.nRunText = 0;
    GetAllTextValue(Pptx, GetCurrentPart(Pptx));
    // The top level has no group, so the group rectangles are null and the group flag is 0.
    DrawShapeTree(Pptx, engineDispatch, commSldData.ShapeTree, null, null, null, 0);
}

/// <summary>
/// Shapes and connectors, groups (their children placed through the group's child frame), pictures
/// and tables are drawn in document order; other elements are skipped.
/// </summary>
internal static unsafe void DrawShapeTree(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, DocumentFormat.OpenXml.OpenXmlCompositeElement ShapeTree, P.GroupShapeProperties grpSpPr, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    // Elements are drawn in document order, so later ones paint over earlier ones.
    foreach (DocumentFormat.OpenXml.OpenXmlElement Element in ShapeTree.ChildElements)
    {
        // Each element gets a fresh zeroed shape, so no geometry, rotation or flip carries over
        // from the previous one.
        PptxWindows._MYSHAPE MyShape = default(PptxWindows._MYSHAPE);

        // A result of 1 marks an element that DrawShape handles; the call writes the element type
        // at the start of MyShape.
        if (GetLEADBaseElementType(Element, (PptxWindows._PPTX_ELEMENT_TYPE*)&MyShape) == 1)
        {
            DrawShape(Pptx, engineDispatch, Element, &MyShape, grpSpPr, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape);
        }
        else if (Element is P.GroupShape)
        {
            PptxWindows.PptxManagedRect GrpDimensions = new PptxWindows.PptxManagedRect();
            PptxWindows.PptxManagedRect GrpChDimensions = new PptxWindows.PptxManagedRect();
            // The last argument is 1 for master and layout groups and 0 for slide groups.
            int bIsGroup = GetGroupSpDimensions(Pptx, Element, GrpDimensions, GrpChDimensions, Pptx.CurrentPart != PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_SLIDE ? 1 : 0);
            if (bIsGroup == 0)
            {
                // Without a child frame of its own the group places its children as its parent does.
                GrpDimensions = GrpSpDimensions;
                GrpChDimensions = GrpSpChDimensions;
                bIsGroup = bIsGroupShape;
            }
            else if (bIsGroupShape != 0)
            {
                PptxWindows._PPTXRECT2 rcDimensions;
                ((double*)&rcDimensions)[0] = GrpDimensions.Left;
                ((double*)&rcDimensions)[1] = GrpDimensions.Top;
                ((double*)&rcDimensions)[2] = GrpDimensions.Width;
                ((double*)&rcDimensions)[3] = GrpDimensions.Height;
                GetRect2DimensionsFromGrpSpPr(&rcDimensions, GrpSpDimensions, GrpSpChDimensions);
                GrpDimensions.Left = ((double*)&rcDimensions)[0];
                GrpDimensions.Top = ((double*)&rcDimensions)[1];
                GrpDimensions.Width = ((double*)&rcDimensions)[2];
                GrpDimensions.Height = ((double*)&rcDimensions)[3];
            }
            // The group's own properties go down with the recursion, so the brush lookup of its
            // children gets the nearest group's properties.
            DrawShapeTree(Pptx, engineDispatch, (P.GroupShape)Element, ((P.GroupShape)Element).GroupShapeProperties, GrpDimensions, GrpChDimensions, bIsGroup);
        }
        else if (Element is P.Picture)
        {
            // Pictures and graphic frames are placed with the enclosing group's frames; every
            // graphic frame goes to DrawTable.
            DrawPicture(Pptx, engineDispatch, (P.Picture)Element, &MyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape);
        }
        else if (Element is P.GraphicFrame)
        {
            DrawTable(Pptx, engineDispatch, (P.GraphicFrame)Element, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape);
        }
    }
}

/// <summary>
/// The geometry comes from the element's own transform, mapped through the group when inside one,
/// or else, for a placeholder, from GetPlaceHolderAttributes. It returns 0 when neither gives one.
/// </summary>
internal static unsafe int SetShapeGeometry(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, P.ShapeProperties SpPr, P.PlaceholderShape Ph, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    // The current placeholder is recorded before anything else, since GetSizeFromLayout and
    // GetSizeFromMaster read Pptx.CurrentPlaceholder rather than a parameter.
    Pptx.bIsPlaceholder = Ph != null ? 1 : 0;
    Pptx.CurrentPlaceholder = Ph;

    // The own transform is used only with both offset and extents; a transform missing either
    // falls through to the placeholder path.
    if (SpPr != null && SpPr.Transform2D != null && SpPr.Transform2D.Offset != null && SpPr.Transform2D.Extents != null)
    {
        D.Transform2D Xfrm = SpPr.Transform2D;
        // The rectangle is written straight into double slots 5 to 8 and, inside a group, then
        // mapped through the group frames.
        GetRect2DimensionsFromSpPr(Pptx, (PptxWindows._PPTXRECT2*)&((double*)pMyShape)[5], SpPr);
        if (bIsGroupShape != 0)
            GetRect2DimensionsFromGrpSpPr((PptxWindows._PPTXRECT2*)&((double*)pMyShape)[5], GrpSpDimensions, GrpSpChDimensions);
        if (Xfrm.Rotation != null)
            ((float*)pMyShape)[35] = (float)(Xfrm.Rotation.Value / 60000.0);
        ((int*)pMyShape)[1] = Xfrm.HorizontalFlip != null && Xfrm.HorizontalFlip.Value ? 1 : 0;
        ((int*)pMyShape)[2] = Xfrm.VerticalFlip != null && Xfrm.VerticalFlip.Value ? 1 : 0;
        return 1;
    }
    // A shape that is neither positioned nor a placeholder gives 0, and DrawShape draws neither it
    // nor its text.
    if (Ph == null)
        return 0;

    // The result of GetPlaceHolderAttributes is not checked, so 1 is returned for every
    // placeholder.
    GetPlaceHolderAttributes(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape);
    return 1;
}

/// <summary>
/// A shape or connector: its fill (a gradient through DrawShapeGradient), its outline and its
/// geometry, then its text. Placeholders of the master and the layout are skipped.
/// </summary>
internal static unsafe void DrawShape(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, DocumentFormat.OpenXml.OpenXmlElement Element, PptxWindows._MYSHAPE* pMyShape, P.GroupShapeProperties grpSpPr, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    // Besides the style and colour slots, DrawShape reads brush int 4, copied into shape int slot
    // 8, and int 5, where nonzero sends the fill to DrawShapeGradient.
    PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
    P.ShapeProperties SpPr = Element.GetFirstChild<P.ShapeProperties>();
    P.ShapeStyle Style = Element.GetFirstChild<P.ShapeStyle>();
    P.Shape Sp = Element as P.Shape;
    P.PlaceholderShape Ph = Sp != null ? GetPlaceholderShape(Sp) : null;

    // GetAllTextValue lists the runs of top-level shapes only, drawn or not.
    int nFirstRunText = -1;
    // The runs are counted before the returns below, so a skipped shape still moves the cursor;
    // top-level shapes with 2 and 3 runs start at 0 and 2 and leave it at 5.
    if (Sp != null && Sp.TextBody != null && Element.Parent is P.ShapeTree)
    {
        nFirstRunText = Pptx.nRunText;
        Pptx.nRunText += Sp.TextBody.Elements<D.Paragraph>().Sum(Para => Para.Elements<D.Run>().Count());
    }

    // A shape without its own properties is skipped, as are master and layout placeholders, which
    // are only prompts.
    if (SpPr == null || (Ph != null && Pptx.CurrentPart != PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_SLIDE))
        return;
    if (SetShapeGeometry(Pptx, pMyShape, SpPr, Ph, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 0)
        return;

    // Any element that is not a shape is taken as a connector, the only other kind DrawShape is
    // given.
    if (Sp != null)
        GetBrushFromSpPr(Pptx, Sp, &MyPptxBrush, grpSpPr);
    else
        GetBrushFromSpPr(Pptx, (P.ConnectionShape)Element, &MyPptxBrush, grpSpPr);
    ((int*)pMyShape)[8] = ((int*)&MyPptxBrush)[4];

    D.SolidFill SolidFilling = SpPr.GetFirstChild<D.SolidFill>();
    // The alpha of an explicit solid fill is read only when the brush style is 0 and is placed
    // into the top byte of the colour.
    if (SolidFilling != null && ((int*)&MyPptxBrush)[1] == 0)
    {
        byte AlphaVal = 255;
        GetSolidFillAlpha(SolidFilling.FirstChild, &((uint*)&MyPptxBrush)[2], &AlphaVal);
        ((uint*)&MyPptxBrush)[2] |= (uint)AlphaVal << 24;
    }

    // A drawn gradient leaves only the outline to draw.
    ltdrw.Brush* pBrush = null;
    // A gradient is drawn at once, under the outline, and then no flat brush is made.
    int bGradient = ((int*)&MyPptxBrush)[5] != 0 ? DrawShapeGradient(Pptx, engineDispatch, Element, pMyShape) : 0;
    // Style 1 means no fill, so such a shape gets no brush and only an outline can be drawn.
    if (bGradient == 0 && ((int*)&MyPptxBrush)[1] != 1)
        pBrush = SetDrawBrush(engineDispatch, ((uint*)&MyPptxBrush)[2], (uint)((int*)&MyPptxBrush)[1], (uint)((int*)&MyPptxBrush)[3], null);
    ltdrw.Pen* pPen = GetPenFromOutline(Pptx, engineDispatch, SpPr.GetFirstChild<D.Outline>(), Style);

    // With neither a pen nor a brush no geometry is drawn; a shape with neither a preset nor a
    // custom geometry draws only its text.
    if (pPen != null || pBrush != null)
    {
        if (SpPr.GetFirstChild<D.PresetGeometry>() != null)
            DrawPresetGeometry(Pptx, engineDispatch, pPen, pBrush, SpPr.GetFirstChild<D.PresetGeometry>(), pMyShape);
        else if (SpPr.GetFirstChild<D.CustomGeometry>() != null)
            DrawCustomGeometry(Pptx, engineDispatch, pPen, pBrush, SpPr.GetFirstChild<D.CustomGeometry>(), pMyShape);
    }
    if (pPen != null)
        FreeDrawPen(engineDispatch, pPen, null);
    if (pBrush != null)
        FreeDrawBrush(engineDispatch, pBrush, null);

    // Text is drawn after fill and outline, so it lies on top of them.
    if (Sp != null && Sp.TextBody != null)
    {
        PptxWindows._MYRUNPROPERTIES DefRunProp = GetDefaultRunProperties(Pptx, Style != null ? Style.FontReference : null);
        D.BodyProperties BodyPr = Sp.TextBody.BodyProperties;
        // Insets default to 91440 EMU on the sides and 45720 at the top and bottom; at 96 dpi that
        // is 9.6 and 4.8 pixels, taken off the shape's box.
        double dLeftInset = GetEmuPixels(Pptx, BodyPr != null ? BodyPr.LeftInset : null, 91440, 1);
        double dTopInset = GetEmuPixels(Pptx, BodyPr != null ? BodyPr.TopInset : null, 45720, 0);
        double dRightInset = GetEmuPixels(Pptx, BodyPr != null ? BodyPr.RightInset : null, 91440, 1);
        double dBottomInset = GetEmuPixels(Pptx, BodyPr != null ? BodyPr.BottomInset : null, 45720, 0);
        // Shapes inside groups pass -1 as the first run index, since no runs were listed for them.
        DrawTextBody(Pptx, engineDispatch, Sp, Sp.TextBody,
            ((double*)pMyShape)[5] + dLeftInset, ((double*)pMyShape)[6] + dTopInset,
            ((double*)pMyShape)[7] - dLeftInset - dRightInset, ((double*)pMyShape)[8] - dTopInset - dBottomInset,
            BodyPr != null && BodyPr.Anchor != null ? BodyPr.Anchor.Value : D.TextAnchoringTypeValues.Top, &DefRunProp, nFirstRunText);
    }
}

/// <summary>
/// EMU become pixels at 914400 per inch through the horizontal or vertical resolution; 914400 EMU
/// at 96 dpi is 96 pixels.
/// </summary>
internal static double GetEmuPixels(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Int32Value Value, int nDefault, int bHorizontal)
{
    int nEmu = Value != null ? Value.Value : nDefault;
    return (bHorizontal != 0 ? (int)Pptx.Options.uXResolution : (int)Pptx.Options.uYResolution) * nEmu / 914400.0;
}

/// <summary>
/// The pen of an outline: its own solid colour, or else the style's line reference with the width
/// of that theme line. No line, or an outline with no fill, gives no pen. Widths are at least one
/// pixel, and preset dashes map to dash, dot, dash-dot and dash-dot-dot.
/// </summary>
internal static unsafe ltdrw.Pen* GetPenFromOutline(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, D.LinePropertiesType Line, P.ShapeStyle Style)
{
    PptxWindows._MYPPTXBRUSH MyLineBrush = default(PptxWindows._MYPPTXBRUSH);
    // The default width of 9525 EMU is exactly one pixel at 96 dpi.
    long lWidth = 9525;
    int nStyle = 0;

    // An explicit no-fill outline wins over any line reference of the style.
    if (Line != null && Line.GetFirstChild<D.NoFill>() != null)
        return null;
    if (Line != null && Line.GetFirstChild<D.SolidFill>() != null)
    {
        DrawFromSolidFilling(Pptx, Line.GetFirstChild<D.SolidFill>(), null, &MyLineBrush);
    }
    else if (Style != null && Style.LineReference != null && Style.LineReference.Index != null && Style.LineReference.Index.Value > 0)
    {
        DrawFromSolidFilling(Pptx, Style.LineReference, null, &MyLineBrush);
        D.Outline ThemeLine = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.LineStyleList.Elements<D.Outline>().ElementAtOrDefault((int)Style.LineReference.Index.Value - 1);
        if (ThemeLine != null && ThemeLine.Width != null)
            lWidth = ThemeLine.Width.Value;
    }
    else
    {
        return null;
    }

    // An explicit outline width overrides the theme line's width.
    if (Line != null && Line.Width != null)
        lWidth = Line.Width.Value;
    D.PresetDash Dash = Line != null ? Line.GetFirstChild<D.PresetDash>() : null;
    if (Dash != null && Dash.Val != null)
    {
        // Any other dash value leaves style 0, a solid line.
        switch (Dash.Val.Value)
        {
            case D.PresetLineDashValues.Dash: case D.PresetLineDashValues.LargeDash: case D.PresetLineDashValues.SystemDash: nStyle = 1; break;
            case D.PresetLineDashValues.Dot: case D.PresetLineDashValues.SystemDot: nStyle = 2; break;
            case D.PresetLineDashValues.DashDot: case D.PresetLineDashValues.LargeDashDot: case D.PresetLineDashValues.SystemDashDot: nStyle = 3; break;
            case D.PresetLineDashValues.LargeDashDotDot: case D.PresetLineDashValues.SystemDashDotDot: nStyle = 4; break;
        }
    }
    // Both directions use the horizontal resolution; 12700 EMU at 96 dpi gives 1.33, rounded to 1.
    uint uWidth = (uint)Math.Max(1, Math.Round((int)Pptx.Options.uXResolution * lWidth / 914400.0));
    return SetDrawPen(engineDispatch, ((uint*)&MyLineBrush)[2], uWidth, nStyle, null);
}

/// <summary>
/// Adjust value nIndex of a preset geometry, in thousandths of a percent, or nDefault when the
/// geometry does not set it.
/// </summary>
internal static unsafe double GetAdjustValue(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, D.PresetGeometry PrstGeom, int nIndex, int nDefault)
{
    // nIndex is the position in the adjust list, counted from 0, not a guide name. A missing
    // guide, or a formula giving a negative value, falls back to the default, so 25000 becomes
    // 0.25.
    D.ShapeGuide Guide = PrstGeom.AdjustValueList != null ? PrstGeom.AdjustValueList.Elements<D.ShapeGuide>().ElementAtOrDefault(nIndex) : null;
    int nValue = Guide != null && Guide.Formula != null ? ParseFormulaValue(Pptx, pMyShape, Guide.Formula.Value) : -1;
    return (nValue >= 0 ? nValue : nDefault) / 100000.0;
}

/// <summary>
/// Unrotated rectangles, rounded rectangles and ellipses use the engine's own calls, lines and
/// connectors are drawn as lines, and every other preset as a polygon of points given as fractions
/// of the shape's box, flipped and rotated with the shape. Unknown presets draw as rectangles.
/// </summary>
internal static unsafe void DrawPresetGeometry(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, ltdrw.Pen* pPen, ltdrw.Brush* pBrush, D.PresetGeometry PrstGeom, PptxWindows._MYSHAPE* pMyShape)
{
    double dLeft = ((double*)pMyShape)[5], dTop = ((double*)pMyShape)[6];
    double dWidth = ((double*)pMyShape)[7], dHeight = ((double*)pMyShape)[8];
    double dMin = Math.Min(dWidth, dHeight);
    // Any rotation forces the polygon path, since the engine's rectangle, rounded rectangle and
    // ellipse calls take only two corners.
    bool bRotated = ((float*)pMyShape)[35] != 0;
    double[] Pts;
    int bOpen = 0;

    // A geometry without a preset counts as a rectangle.
    switch (PrstGeom.Preset != null ? PrstGeom.Preset.Value : D.ShapeTypeValues.Rectangle)
    {
        case D.ShapeTypeValues.RoundRectangle:
            if (!bRotated)
            {
                // The corner radius is a fraction of the shorter side; in a 100 by 60 box the
                // default 16667 gives 10 pixels, passed as an ellipse size of 20.
                double dRadius = dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 16667);
                AddDrawRoundRect(engineDispatch, pPen, pBrush, dLeft, dTop, dLeft + dWidth, dTop + dHeight, 2 * dRadius, 2 * dRadius);
                return;
            }
            // A rotated rounded rectangle is drawn with square corners.
            Pts = new double[] { 0, 0, 1, 0, 1, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.Ellipse:
            if (!bRotated)
            {
                AddDrawEllipse(engineDispatch, pPen, pBrush, dLeft, dTop, dLeft + dWidth, dTop + dHeight);
                return;
            }
            // 36 points at 10 degree steps trace the ellipse in the unit box.
            Pts = new double[72];
            for (int i = 0; i < 36; i++)
            {
                Pts[2 * i] = 0.5 + 0.5 * Math.Cos(i * Math.PI / 18);
                Pts[2 * i + 1] = 0.5 + 0.5 * Math.Sin(i * Math.PI / 18);
            }
            break;
        case D.ShapeTypeValues.Line:
        case D.ShapeTypeValues.StraightConnector1:
            // The line runs from the top-left to the bottom-right corner; flips give the other
            // diagonals.
            Pts = new double[] { 0, 0, 1, 1 };
            bOpen = 1;
            break;
        case D.ShapeTypeValues.BentConnector2:
            Pts = new double[] { 0, 0, 1, 0, 1, 1 };
            bOpen = 1;
            break;
        case D.ShapeTypeValues.BentConnector3:
            // The vertical middle segment sits at the adjust fraction of the width, half by
            // default.
            double dMid = GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 50000);
            Pts = new double[] { 0, 0, dMid, 0, dMid, 1, 1, 1 };
            bOpen = 1;
            break;
        case D.ShapeTypeValues.Arc:
            DrawPresetArc(Pptx, engineDispatch, pPen, PrstGeom, pMyShape);
            return;
        case D.ShapeTypeValues.Triangle:
            // The apex lies at the adjust fraction of the width, the middle by default.
            Pts = new double[] { GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 50000), 0, 1, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.RightTriangle:
            Pts = new double[] { 0, 0, 1, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.Diamond:
            Pts = new double[] { 0.5, 0, 1, 0.5, 0.5, 1, 0, 0.5 };
            break;
        case D.ShapeTypeValues.Parallelogram:
            // The slant is a fraction of the shorter side turned into a fraction of the width: a
            // 200 by 100 box with the default 0.25 slants by 0.125 of the width.
            double dSlant = dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 25000) / dWidth;
            Pts = new double[] { dSlant, 0, 1, 0, 1 - dSlant, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.Trapezoid:
            double dInset = dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 25000) / dWidth;
            Pts = new double[] { dInset, 0, 1 - dInset, 0, 1, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.Pentagon:
            // The pentagon uses fixed fractions and reads no adjust values.
            Pts = new double[] { 0.5, 0, 1, 0.38, 0.81, 1, 0.19, 1, 0, 0.38 };
            break;
        case D.ShapeTypeValues.Hexagon:
            double dSide = dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 25000) / dWidth;
            Pts = new double[] { dSide, 0, 1 - dSide, 0, 1, 0.5, 1 - dSide, 1, dSide, 1, 0, 0.5 };
            break;
        case D.ShapeTypeValues.HomePlate:
        case D.ShapeTypeValues.Chevron:
            // Both presets share the point depth; the chevron adds a notch at the left edge.
            double dPoint = dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 50000) / dWidth;
            Pts = PrstGeom.Preset.Value == D.ShapeTypeValues.Chevron
                ? new double[] { 0, 0, 1 - dPoint, 0, 1, 0.5, 1 - dPoint, 1, 0, 1, dPoint, 0.5 }
                : new double[] { 0, 0, 1 - dPoint, 0, 1, 0.5, 1 - dPoint, 1, 0, 1 };
            break;
        case D.ShapeTypeValues.RightArrow:
        case D.ShapeTypeValues.LeftArrow:
        case D.ShapeTypeValues.UpArrow:
        case D.ShapeTypeValues.DownArrow:
            // Drawn as a right arrow along the shape's long axis, then turned to its direction.
            bool bVertical = PrstGeom.Preset.Value == D.ShapeTypeValues.UpArrow || PrstGeom.Preset.Value == D.ShapeTypeValues.DownArrow;
            bool bBackward = PrstGeom.Preset.Value == D.ShapeTypeValues.LeftArrow || PrstGeom.Preset.Value == D.ShapeTypeValues.UpArrow;
            // The first adjust is the shaft thickness, halved for each side of the centre line:
            // the default 0.5 spans 0.25 to 0.75. The head length is the second adjust times the
            // shorter side over the arrow's length, so a 200 by 100 right arrow gets its head at
            // 0.75.
            double dShaft = GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 50000) / 2;
            double dHead = 1 - dMin * GetAdjustValue(Pptx, pMyShape, PrstGeom, 1, 50000) / (bVertical ? dHeight : dWidth);
            Pts = new double[] { 0, 0.5 - dShaft, dHead, 0.5 - dShaft, dHead, 0, 1, 0.5, dHead, 1, dHead, 0.5 + dShaft, 0, 0.5 + dShaft };
            // Backward arrows mirror along the axis and vertical ones swap coordinates: for an up
            // arrow the tip at 1, 0.5 becomes 0.5, 0, the middle of the top edge.
            for (int i = 0; i < Pts.Length; i += 2)
            {
                double u = bBackward ? 1 - Pts[i] : Pts[i], v = Pts[i + 1];
                Pts[i] = bVertical ? v : u;
                Pts[i + 1] = bVertical ? u : v;
            }
            break;
        default:
            if (!bRotated)
            {
                AddDrawRectangle(engineDispatch, pPen, pBrush, dLeft, dTop, dLeft + dWidth, dTop + dHeight);
                return;
            }
            Pts = new double[] { 0, 0, 1, 0, 1, 1, 0, 1 };
            break;
    }

    // At most 36 points are needed, so the stack buffer stays small.
    int nCount = Pts.Length / 2;
    L_POINTD* points = stackalloc L_POINTD[nCount];
    // Fractions are scaled to pixels and then flipped and rotated with the shape.
    for (int i = 0; i < nCount; i++)
        SetShapePoint(pMyShape, Pts[2 * i] * dWidth, Pts[2 * i + 1] * dHeight, &points[i]);

    // Open shapes are drawn with the pen only, as a single line for two points and a polyline
    // otherwise.
    if (bOpen == 0)
        AddDrawPolygon(engineDispatch, pPen, pBrush, points, nCount, 1);
    else if (nCount == 2)
        AddDrawLine(engineDispatch, pPen, ((double*)points)[0], ((double*)points)[1], ((double*)points)[2], ((double*)points)[3]);
    else
        AddDrawPolyLine(engineDispatch, pPen, points, nCount);
}

/// <summary>
/// A point given in pixels from the shape's top-left corner, flipped in the shape's box and
/// rotated about its centre.
/// </summary>
internal static unsafe void SetShapePoint(PptxWindows._MYSHAPE* pMyShape, double x, double y, L_POINTD* point)
{
    // Flips mirror the point within the box before the rotation about the box centre, which is
    // turned from degrees into radians.
    double dLeft = ((double*)pMyShape)[5], dTop = ((double*)pMyShape)[6];
    double dWidth = ((double*)pMyShape)[7], dHeight = ((double*)pMyShape)[8];
    ((double*)point)[0] = dLeft + (((int*)pMyShape)[1] != 0 ? dWidth - x : x);
    ((double*)point)[1] = dTop + (((int*)pMyShape)[2] != 0 ? dHeight - y : y);
    if (((float*)pMyShape)[35] != 0)
        rotatePoint(dLeft + dWidth / 2, dTop + dHeight / 2, (float)(((float*)pMyShape)[35] * Math.PI / 180.0), point);
}

/// <summary>
/// The arc preset runs clockwise from adjust angle 1 (default 270 degrees) to adjust angle 2
/// (default 0) on the ellipse in the shape's box. The engine's arc runs the other way, so the end
/// point is passed first.
/// </summary>
internal static unsafe void DrawPresetArc(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, ltdrw.Pen* pPen, D.PresetGeometry PrstGeom, PptxWindows._MYSHAPE* pMyShape)
{
    // An arc is only stroked, so without a pen nothing is drawn.
    if (pPen == null)
        return;
    double dLeft = ((double*)pMyShape)[5], dTop = ((double*)pMyShape)[6];
    double xRadius = ((double*)pMyShape)[7] / 2, yRadius = ((double*)pMyShape)[8] / 2;
    // GetAdjustValue divides by 100000, so multiplying by 100000 restores the raw angle and 60000
    // per degree turns it into degrees: the default 16200000 is 270.
    double dStart = GetEllipseAngle(xRadius, yRadius, GetAdjustValue(Pptx, pMyShape, PrstGeom, 0, 16200000) * 100000 / 60000.0) * Math.PI / 180;
    double dEnd = GetEllipseAngle(xRadius, yRadius, GetAdjustValue(Pptx, pMyShape, PrstGeom, 1, 0) * 100000 / 60000.0) * Math.PI / 180;
    AddDrawArc(engineDispatch, pPen, dLeft, dTop, dLeft + 2 * xRadius, dTop + 2 * yRadius,
        dLeft + xRadius + xRadius * Math.Cos(dEnd), dTop + yRadius + yRadius * Math.Sin(dEnd),
        dLeft + xRadius + xRadius * Math.Cos(dStart), dTop + yRadius + yRadius * Math.Sin(dStart));
}

/// <summary>
/// Each path of a custom geometry is scaled from its own coordinate space to the shape's box and
/// drawn as one poly-draw: moves, lines and Bezier curves (quadratic ones raised to cubic), arcs as
/// lines of at most 15 degrees, and closes. Coordinates that name guides count as 0.
/// </summary>
internal static unsafe void DrawCustomGeometry(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, ltdrw.Pen* pPen, ltdrw.Brush* pBrush, D.CustomGeometry CustGeom, PptxWindows._MYSHAPE* pMyShape)
{
    if (CustGeom.PathList == null)
        return;

    foreach (D.Path Path in CustGeom.PathList.Elements<D.Path>())
    {
        // The scale maps path units to pixels; when the path gives no size, its units are taken as
        // EMU, so at 96 dpi the scale is 96 over 914400.
        double dScaleX = ((double*)pMyShape)[7] / (Path.Width != null && Path.Width.Value > 0 ? Path.Width.Value : ((double*)pMyShape)[7] * 914400.0 / (int)Pptx.Options.uXResolution);
        double dScaleY = ((double*)pMyShape)[8] / (Path.Height != null && Path.Height.Value > 0 ? Path.Height.Value : ((double*)pMyShape)[8] * 914400.0 / (int)Pptx.Options.uYResolution);
        List<double> Xs = new List<double>(), Ys = new List<double>();
        List<byte> Types = new List<byte>();
        // x and y track the current point in unflipped pixels; quadratic curves and arcs start
        // from it.
        double x = 0, y = 0;

        foreach (DocumentFormat.OpenXml.OpenXmlElement Command in Path.ChildElements)
        {
            D.Point[] PathPoints = Command.Elements<D.Point>().ToArray();
            if (Command is D.MoveTo || Command is D.LineTo)
            {
                // Point codes 6 and 2 mark moves and lines, 4 Bezier points, and a set low bit
                // closes the figure.
                x = GetPathCoordinate(PathPoints[0].X) * dScaleX;
                y = GetPathCoordinate(PathPoints[0].Y) * dScaleY;
                Xs.Add(x); Ys.Add(y); Types.Add((byte)(Command is D.MoveTo ? 6 : 2));
            }
            else if (Command is D.CubicBezierCurveTo || Command is D.QuadraticBezierCurveTo)
            {
                List<double> Cx = PathPoints.Select(Pt => GetPathCoordinate(Pt.X) * dScaleX).ToList();
                List<double> Cy = PathPoints.Select(Pt => GetPathCoordinate(Pt.Y) * dScaleY).ToList();
                // A quadratic curve is raised to a cubic with controls two thirds of the way to
                // its control point: from 0, 0 through 3, 3 to 6, 0 it gives 2, 2 and 4, 2.
                if (Command is D.QuadraticBezierCurveTo && Cx.Count == 2)
                {
                    Cx = new List<double> { x + 2 * (Cx[0] - x) / 3, Cx[1] + 2 * (Cx[0] - Cx[1]) / 3, Cx[1] };
                    Cy = new List<double> { y + 2 * (Cy[0] - y) / 3, Cy[1] + 2 * (Cy[0] - Cy[1]) / 3, Cy[1] };
                }
                for (int i = 0; i < Cx.Count; i++)
                {
                    Xs.Add(Cx[i]); Ys.Add(Cy[i]); Types.Add(4);
                }
                x = Cx[Cx.Count - 1];
                y = Cy[Cy.Count - 1];
            }
            else if (Command is D.ArcTo)
            {
                D.ArcTo Arc = (D.ArcTo)Command;
                // Radii are scaled like coordinates, while the start and swing angles are in
                // 60000ths of a degree.
                double xRadius = GetPathCoordinate(Arc.WidthRadius) * dScaleX, yRadius = GetPathCoordinate(Arc.HeightRadius) * dScaleY;
                double dStartAngle = GetPathCoordinate(Arc.StartAngle) / 60000.0, dSwingAngle = GetPathCoordinate(Arc.SwingAngle) / 60000.0;
                double dStart = GetEllipseAngle(xRadius, yRadius, dStartAngle) * Math.PI / 180;
                double dEnd = GetEllipseAngle(xRadius, yRadius, dStartAngle + dSwingAngle) * Math.PI / 180;
                // The centre is placed so that the current point lies on the ellipse at the start
                // angle.
                double cx = x - xRadius * Math.Cos(dStart), cy = y - yRadius * Math.Sin(dStart);
                // The arc is cut into steps of at most 15 degrees: a 90 degree swing takes 6, a
                // zero swing one.
                int nSteps = Math.Max(1, (int)Math.Ceiling(Math.Abs(dSwingAngle) / 15));
                for (int i = 1; i <= nSteps; i++)
                {
                    double t = dStart + (dEnd - dStart) * i / nSteps;
                    x = cx + xRadius * Math.Cos(t);
                    y = cy + yRadius * Math.Sin(t);
                    Xs.Add(x); Ys.Add(y); Types.Add(2);
                }
            }
            else if (Command is D.CloseShapePath && Types.Count > 0)
            {
                // The low bit is set on the last point, closing the figure there; a close before
                // any point is ignored.
                Types[Types.Count - 1] |= 1;
            }
        }

        // A path that added no points is skipped.
        if (Types.Count == 0)
            continue;
        L_POINTD[] Points = new L_POINTD[Types.Count];
        // Both arrays are pinned while the engine reads them.
        fixed (L_POINTD* points = Points)
        fixed (byte* types = Types.ToArray())
        {
            for (int i = 0; i < Types.Count; i++)
                SetShapePoint(pMyShape, Xs[i], Ys[i], &points[i]);
            // A path with stroke off gets no pen, and one with fill none gets no brush.
            AddDrawPolyDraw(engineDispatch,
                Path.Stroke != null && !Path.Stroke.Value ? null : pPen,
                Path.Fill != null && Path.Fill.Value == D.PathFillModeValues.None ? null : pBrush,
                points, types, Types.Count, 1);
        }
    }
}

internal static double GetPathCoordinate(DocumentFormat.OpenXml.StringValue Value)
{
    double dValue;
    // Values are read with the invariant culture; guide names do not parse and give 0.
    return Value != null && double.TryParse(Value.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue) ? dValue : 0;
}
}
