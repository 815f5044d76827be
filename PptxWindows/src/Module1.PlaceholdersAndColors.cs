using System;
using System.Collections.Generic;
using System.Linq;
using ltdrw = RasterDrawing;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

internal partial class Module1
{
/// <summary>
/// Flag 0 records the layout's placeholders in Placeholders and flag 1 the master's in
/// MasterPlaceholders. Typed placeholders fill their fixed entry; untyped ones, and types with no
/// entry, go to phOthers to be matched by index.
/// </summary>
internal static unsafe void ParsePlaceholders(PptxWindows.Pptx Pptx, PptxWindows.MySlide MyPptxSlide, P.CommonSlideData commSldData, int isMaster)
{
    PptxWindows.MyPlaceholders Placeholders = isMaster != 0 ? MyPptxSlide.MasterPlaceholders : MyPptxSlide.Placeholders;

    if (commSldData == null || commSldData.ShapeTree == null)
        return;

    foreach (P.Shape Sp in commSldData.ShapeTree.Elements<P.Shape>())
    {
        P.PlaceholderShape Ph = GetPlaceholderShape(Sp);
        if (Ph == null)
            continue;

        PptxWindows.MyPlaceholder pMyPlaceholder = null;
        if (Ph.Type != null)
        {
            switch (Ph.Type.Value)
            {
                case P.PlaceholderValues.Title: pMyPlaceholder = Placeholders.PhTitle; break;
                case P.PlaceholderValues.Body: pMyPlaceholder = Placeholders.PhBody; break;
                case P.PlaceholderValues.CenteredTitle: pMyPlaceholder = Placeholders.PhCenterTitle; break;
                case P.PlaceholderValues.SubTitle: pMyPlaceholder = Placeholders.PhSubTitle; break;
                case P.PlaceholderValues.DateAndTime: pMyPlaceholder = Placeholders.PhDateTime; break;
                case P.PlaceholderValues.SlideNumber: pMyPlaceholder = Placeholders.PhSlideNumber; break;
                case P.PlaceholderValues.Footer: pMyPlaceholder = Placeholders.PhFooter; break;
                case P.PlaceholderValues.Header: pMyPlaceholder = Placeholders.phHeader; break;
            }
        }
        if (pMyPlaceholder == null)
        {
            pMyPlaceholder = new PptxWindows.MyPlaceholder();
            Placeholders.phOthers.Add(pMyPlaceholder);
        }

        pMyPlaceholder.LayoutShape = Sp;
        pMyPlaceholder.Placeholder = Ph;
        if (Sp.ShapeProperties != null && Sp.ShapeProperties.Transform2D != null)
        {
            PptxWindows._PPTXRECT2 rcDimensions;
            GetRect2DimensionsFromSpPr(Pptx, &rcDimensions, Sp.ShapeProperties);
            pMyPlaceholder.Left = ((double*)&rcDimensions)[0];
            pMyPlaceholder.Top = ((double*)&rcDimensions)[1];
            pMyPlaceholder.Width = ((double*)&rcDimensions)[2];
            pMyPlaceholder.Height = ((double*)&rcDimensions)[3];
            pMyPlaceholder.bSizeFound = 1;
        }
    }
}

internal static P.PlaceholderShape GetPlaceholderShape(P.Shape Sp)
{
    if (Sp.NonVisualShapeProperties == null || Sp.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties == null)
        return null;
    return Sp.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape;
}

/// <summary>
/// Geometry from the slide master, for a placeholder that its layout does not place: a title takes
/// the master's title, any other placeholder the master's body. It returns 1 when the master has
/// that geometry.
/// </summary>
internal static unsafe int GetSizeFromMaster(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    PptxWindows.MyPlaceholder pMyPlaceholder = Pptx.MyPptxSlide.MasterPlaceholders.PhBody;
    if (Pptx.CurrentPlaceholder.Type != null && Pptx.CurrentPlaceholder.Type.Value == P.PlaceholderValues.Title)
        pMyPlaceholder = Pptx.MyPptxSlide.MasterPlaceholders.PhTitle;

    if (pMyPlaceholder.bSizeFound == 0)
        return 0;

    ((double*)pMyShape)[5] = pMyPlaceholder.Left;
    ((double*)pMyShape)[6] = pMyPlaceholder.Top;
    ((double*)pMyShape)[7] = pMyPlaceholder.Width;
    ((double*)pMyShape)[8] = pMyPlaceholder.Height;
    return 1;
}

/// <summary>
/// A layout may hold several body placeholders, so the body is matched by index against the
/// layout's own shapes. It returns 1 when the layout shape with that index has its own geometry.
/// </summary>
internal static unsafe int GetSizeFromLayout(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
    P.Shape LayoutShape = GetLayoutShapeByIndex(Pptx, Pptx.CurrentPlaceholder);
    if (LayoutShape == null || LayoutShape.ShapeProperties == null || LayoutShape.ShapeProperties.Transform2D == null)
        return 0;

    GetRect2DimensionsFromSpPr(Pptx, (PptxWindows._PPTXRECT2*)&((double*)pMyShape)[5], LayoutShape.ShapeProperties);
    return 1;
}

internal static P.Shape GetLayoutShapeByIndex(PptxWindows.Pptx Pptx, P.PlaceholderShape Ph)
{
    if (Ph == null || Ph.Index == null)
        return null;

    foreach (P.Shape Sp in Pptx.MyPptxSlide.PptxSlidePart.SlideLayoutPart.SlideLayout.CommonSlideData.ShapeTree.Elements<P.Shape>())
    {
        P.PlaceholderShape LayoutPh = GetPlaceholderShape(Sp);
        if (LayoutPh != null && LayoutPh.Index != null && LayoutPh.Index.Value == Ph.Index.Value)
            return Sp;
    }
    return null;
}

/// <summary>
/// The list style of the layout placeholder that shares the shape's index, when it has an entry
/// for the current paragraph level; null otherwise, so the caller falls back to the general one.
/// </summary>
internal static D.ListStyle GetLayoutListStyleByIndex(PptxWindows.Pptx Pptx, P.Shape PptxShape)
{
    P.Shape LayoutShape = GetLayoutShapeByIndex(Pptx, PptxShape != null ? GetPlaceholderShape(PptxShape) : null);
    if (LayoutShape == null || LayoutShape.TextBody == null || LayoutShape.TextBody.ListStyle == null)
        return null;

    D.ListStyle ListStyl = LayoutShape.TextBody.ListStyle;
    if (!ListStyl.ChildElements.Any(e => e.LocalName == "lvl" + Pptx.nCurrentParagraphLevel + "pPr"))
        return null;
    return ListStyl;
}

// The preset colour names with their RGB values. Names are lower case, with the schema's dk, lt and
// med prefixes spelled out and grey spelled gray.
static readonly string PresetColorTable =
    "aliceblue F0F8FF antiquewhite FAEBD7 aqua 00FFFF aquamarine 7FFFD4 azure F0FFFF beige F5F5DC bisque FFE4C4 black 000000 " +
    "blanchedalmond FFEBCD blue 0000FF blueviolet 8A2BE2 brown A52A2A burlywood DEB887 cadetblue 5F9EA0 chartreuse 7FFF00 " +
    "chocolate D2691E coral FF7F50 cornflowerblue 6495ED cornsilk FFF8DC crimson DC143C cyan 00FFFF darkblue 00008B " +
    "darkcyan 008B8B darkgoldenrod B8860B darkgray A9A9A9 darkgreen 006400 darkkhaki BDB76B darkmagenta 8B008B " +
    "darkolivegreen 556B2F darkorange FF8C00 darkorchid 9932CC darkred 8B0000 darksalmon E9967A darkseagreen 8FBC8F " +
    "darkslateblue 483D8B darkslategray 2F4F4F darkturquoise 00CED1 darkviolet 9400D3 deeppink FF1493 deepskyblue 00BFFF " +
    "dimgray 696969 dodgerblue 1E90FF firebrick B22222 floralwhite FFFAF0 forestgreen 228B22 fuchsia FF00FF gainsboro DCDCDC " +
    "ghostwhite F8F8FF gold FFD700 goldenrod DAA520 gray 808080 green 008000 greenyellow ADFF2F honeydew F0FFF0 hotpink FF69B4 " +
    "indianred CD5C5C indigo 4B0082 ivory FFFFF0 khaki F0E68C lavender E6E6FA lavenderblush FFF0F5 lawngreen 7CFC00 " +
    "lemonchiffon FFFACD lightblue ADD8E6 lightcoral F08080 lightcyan E0FFFF lightgoldenrodyellow FAFAD2 lightgray D3D3D3 " +
    "lightgreen 90EE90 lightpink FFB6C1 lightsalmon FFA07A lightseagreen 20B2AA lightskyblue 87CEFA lightslategray 778899 " +
    "lightsteelblue B0C4DE lightyellow FFFFE0 lime 00FF00 limegreen 32CD32 linen FAF0E6 magenta FF00FF maroon 800000 " +
    "mediumaquamarine 66CDAA mediumblue 0000CD mediumorchid BA55D3 mediumpurple 9370DB mediumseagreen 3CB371 " +
    "mediumslateblue 7B68EE mediumspringgreen 00FA9A mediumturquoise 48D1CC mediumvioletred C71585 midnightblue 191970 " +
    "mintcream F5FFFA mistyrose FFE4E1 moccasin FFE4B5 navajowhite FFDEAD navy 000080 oldlace FDF5E6 olive 808000 " +
    "olivedrab 6B8E23 orange FFA500 orangered FF4500 orchid DA70D6 palegoldenrod EEE8AA palegreen 98FB98 " +
    "paleturquoise AFEEEE palevioletred DB7093 papayawhip FFEFD5 peachpuff FFDAB9 peru CD853F pink FFC0CB plum DDA0DD " +
    "powderblue B0E0E6 purple 800080 red FF0000 rosybrown BC8F8F royalblue 4169E1 saddlebrown 8B4513 salmon FA8072 " +
    "sandybrown F4A460 seagreen 2E8B57 seashell FFF5EE sienna A0522D silver C0C0C0 skyblue 87CEEB slateblue 6A5ACD " +
    "slategray 708090 snow FFFAFA springgreen 00FF7F steelblue 4682B4 tan D2B48C teal 008080 thistle D8BFD8 tomato FF6347 " +
    "turquoise 40E0D0 violet EE82EE wheat F5DEB3 white FFFFFF whitesmoke F5F5F5 yellow FFFF00 yellowgreen 9ACD32";

/// <summary>
/// A preset colour as red-low RGB with an opaque top byte, like the other colour helpers. An
/// unknown name gives opaque black.
/// </summary>
internal static uint GetColorFromPresetList(D.PresetColor PresetColor)
{
    string Name = PresetColor.Val.InnerText.ToLowerInvariant().Replace("grey", "gray");
    if (Name.StartsWith("dk"))
        Name = "dark" + Name.Substring(2);
    else if (Name.StartsWith("lt"))
        Name = "light" + Name.Substring(2);
    else if (Name.StartsWith("med") && !Name.StartsWith("medium"))
        Name = "medium" + Name.Substring(3);

    string[] Table = PresetColorTable.Split(' ');
    for (int i = 0; i + 1 < Table.Length; i += 2)
    {
        if (Table[i] == Name)
        {
            uint rgbHex = uint.Parse(Table[i + 1], System.Globalization.NumberStyles.AllowHexSpecifier);
            return 0xFF000000 | ((rgbHex & 0xFF) << 16) | (rgbHex & 0xFF00) | ((rgbHex >> 16) & 0xFF);
        }
    }
    return 0xFF000000;
}

/// <summary>
/// The scheme colour is mapped through the master's colour map to a theme colour, and the
/// luminance, tint and shade changes of the style colour and then of the own colour are applied. A
/// name the theme does not hold gives the slide background colour.
/// </summary>
internal static uint GetRGBFromSchemeColorName(PptxWindows.Pptx Pptx, D.SchemeColor SchemColor, D.SchemeColor StyleSchemeColor)
{
    D.ColorScheme ClrScheme = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.ColorScheme;
    D.Color2Type Clr2Type;

    switch (GetActualSchemeColorValue(Pptx, SchemColor, StyleSchemeColor))
    {
        // GetSchemeColorValue gives Text1 for "dk1", so the text names stand for the dark ones.
        case D.SchemeColorValues.Dark1: case D.SchemeColorValues.Text1: Clr2Type = ClrScheme.Dark1Color; break;
        case D.SchemeColorValues.Light1: case D.SchemeColorValues.Background1: Clr2Type = ClrScheme.Light1Color; break;
        case D.SchemeColorValues.Dark2: case D.SchemeColorValues.Text2: Clr2Type = ClrScheme.Dark2Color; break;
        case D.SchemeColorValues.Light2: case D.SchemeColorValues.Background2: Clr2Type = ClrScheme.Light2Color; break;
        case D.SchemeColorValues.Accent1: Clr2Type = ClrScheme.Accent1Color; break;
        case D.SchemeColorValues.Accent2: Clr2Type = ClrScheme.Accent2Color; break;
        case D.SchemeColorValues.Accent3: Clr2Type = ClrScheme.Accent3Color; break;
        case D.SchemeColorValues.Accent4: Clr2Type = ClrScheme.Accent4Color; break;
        case D.SchemeColorValues.Accent5: Clr2Type = ClrScheme.Accent5Color; break;
        case D.SchemeColorValues.Accent6: Clr2Type = ClrScheme.Accent6Color; break;
        case D.SchemeColorValues.Hyperlink: Clr2Type = ClrScheme.Hyperlink; break;
        case D.SchemeColorValues.FollowedHyperlink: Clr2Type = ClrScheme.FollowedHyperlinkColor; break;
        default: return Pptx.MyPptxSlide.clBackColor;
    }

    uint rgb = GetRGBFromThemeColor(Pptx, Clr2Type);
    if (StyleSchemeColor != null && StyleSchemeColor != SchemColor)
        rgb = GetModifiedColor(rgb, StyleSchemeColor);
    return GetModifiedColor(rgb, SchemColor);
}

/// <summary>
/// This applies lumMod, lumOff, tint and shade, in document order, on the lightness of the colour.
/// Percentages are in thousandths, so 75000 is 75%.
/// </summary>
internal static unsafe uint GetModifiedColor(uint rgb, DocumentFormat.OpenXml.OpenXmlElement ColorElement)
{
    if (!ColorElement.HasChildren)
        return rgb;

    double H, S, L;
    ConvertRGBtoHSL(rgb, &H, &S, &L);
    foreach (DocumentFormat.OpenXml.OpenXmlElement Modifier in ColorElement.ChildElements)
    {
        if (Modifier is D.LuminanceModulation)
            L = L * ((D.LuminanceModulation)Modifier).Val.Value / 100000.0;
        else if (Modifier is D.LuminanceOffset)
            L = L + ((D.LuminanceOffset)Modifier).Val.Value / 100000.0;
        else if (Modifier is D.Tint)
            L = L * ((D.Tint)Modifier).Val.Value / 100000.0 + (1 - ((D.Tint)Modifier).Val.Value / 100000.0);
        else if (Modifier is D.Shade)
            L = L * ((D.Shade)Modifier).Val.Value / 100000.0;
    }
    L = Math.Min(1, Math.Max(0, L));
    // GetRGBFromHSLValues takes the hue in 60000ths of a degree, the rest in thousandths.
    return GetRGBFromHSLValues(H * 21600000, S * 100000, L * 100000, 1);
}

/// <summary>
/// The gradient is drawn as bands across the shape's rectangle, four per pair of stops, at the
/// angle in double slot 89 (0 runs left to right, 90 top to bottom). Each band takes the colour
/// interpolated at its middle. It returns 0 when there are no stops.
/// </summary>
internal static unsafe int DrawGradientStops(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, PptxWindows._MYSHAPE* pMyShape, DocumentFormat.OpenXml.OpenXmlElementList gradStops, D.SchemeColor schColor)
{
    List<double> Positions = new List<double>();
    List<uint> Colors = new List<uint>();
    foreach (D.GradientStop gradStop in gradStops.OfType<D.GradientStop>())
    {
        PptxWindows._MYPPTXBRUSH MyPptxBrush = default(PptxWindows._MYPPTXBRUSH);
        DrawFromSolidFilling(Pptx, gradStop, schColor, &MyPptxBrush);
        Positions.Add(gradStop.Position.Value / 100000.0);
        Colors.Add(((uint*)&MyPptxBrush)[2]);
    }
    if (Colors.Count == 0)
        return 0;

    double dLeft = ((double*)pMyShape)[5], dTop = ((double*)pMyShape)[6];
    double dWidth = ((double*)pMyShape)[7], dHeight = ((double*)pMyShape)[8];
    double dAngle = ((double*)pMyShape)[89] * Math.PI / 180.0;
    double cs = Math.Cos(dAngle), sn = Math.Sin(dAngle);
    double dLength = Math.Abs(dWidth * cs) + Math.Abs(dHeight * sn);
    double dAcross = dWidth + dHeight;
    double cx = dLeft + dWidth / 2, cy = dTop + dHeight / 2;
    int nBands = 4 * Math.Max(1, Colors.Count - 1);

    SetDrawClipRgn(engineDispatch, dLeft, dTop, dLeft + dWidth, dTop + dHeight);
    L_POINTD* points = stackalloc L_POINTD[4];
    for (int i = 0; i < nBands; i++)
    {
        double s0 = -dLength / 2 + dLength * i / nBands, s1 = -dLength / 2 + dLength * (i + 1) / nBands;
        ((double*)points)[0] = cx + cs * s0 + sn * dAcross; ((double*)points)[1] = cy + sn * s0 - cs * dAcross;
        ((double*)points)[2] = cx + cs * s1 + sn * dAcross; ((double*)points)[3] = cy + sn * s1 - cs * dAcross;
        ((double*)points)[4] = cx + cs * s1 - sn * dAcross; ((double*)points)[5] = cy + sn * s1 + cs * dAcross;
        ((double*)points)[6] = cx + cs * s0 - sn * dAcross; ((double*)points)[7] = cy + sn * s0 + cs * dAcross;

        ltdrw.Brush* pBrush = SetDrawBrush(engineDispatch, GetGradientColor(Positions, Colors, (i + 0.5) / nBands), 0, 0, null);
        AddDrawPolygon(engineDispatch, null, pBrush, points, 4, 1);
        FreeDrawBrush(engineDispatch, pBrush, null);
    }
    FreeDrawClipRgn(engineDispatch, 0);
    return 1;
}

internal static uint GetGradientColor(List<double> Positions, List<uint> Colors, double dPos)
{
    if (dPos <= Positions[0])
        return Colors[0];
    for (int i = 1; i < Colors.Count; i++)
    {
        if (dPos <= Positions[i])
        {
            double f = (dPos - Positions[i - 1]) / Math.Max(1e-9, Positions[i] - Positions[i - 1]);
            uint rgb = 0;
            for (int nShift = 0; nShift < 32; nShift += 8)
            {
                double c0 = (Colors[i - 1] >> nShift) & 0xFF, c1 = (Colors[i] >> nShift) & 0xFF;
                rgb |= (uint)(c0 + (c1 - c0) * f + 0.5) << nShift;
            }
            return rgb;
        }
    }
    return Colors[Colors.Count - 1];
}
}
