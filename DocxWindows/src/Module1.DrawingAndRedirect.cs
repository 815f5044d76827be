using System;
using System.IO;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocxWindows;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using V = DocumentFormat.OpenXml.Vml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WPS = DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
using ltdrw = RasterDrawing;

internal partial class Module1
{
    /// <summary>
    /// Draws one border line from (x1, y1) to (x2, y2) in the border's colour, style and width
    /// (eighths of a point). A double border is two thinner lines, the second moved in from side.
    /// Nil and none draw nothing. Returns 1, or -100 when the engine stopped drawing.
    /// </summary>
    internal static unsafe int LfDrawDmBorder(ltdrw.Engine* engineDispatch, DocxPrBorder border, double x1, double y1, double x2, double y2, DocxInfo docxInfo, BorderSide side)
    {
        if (border.haveBorder == 0 || border.type == W.BorderValues.Nil || border.type == W.BorderValues.None)
        {
            return 1;
        }
        double width = Math.Max(border.width / 8.0 * docxInfo.pageDPI / 72.0, 1.0);
        int style = 0;
        switch (border.type)
        {
            case W.BorderValues.Dotted:
                style = 2;
                break;
            case W.BorderValues.Dashed:
            case W.BorderValues.DashSmallGap:
                style = 1;
                break;
            case W.BorderValues.DotDash:
                style = 3;
                break;
            case W.BorderValues.DotDotDash:
                style = 4;
                break;
        }
        bool isDouble = border.type == W.BorderValues.Double;
        double lineWidth = isDouble ? Math.Max(width / 3.0, 1.0) : width;
        ltdrw.Pen* pen = SetDrawPen(engineDispatch, border.color != 0 ? border.color : 0xFF000000, (uint)Math.Round(lineWidth), style, null);
        int ret = AddDrawLine(engineDispatch, pen, x1, y1, x2, y2);
        if (isDouble && ret != -100)
        {
            double gap = lineWidth * 2.0;
            double dx = side == BorderSide.BorderLeft ? gap : side == BorderSide.BorderRight ? -gap : 0.0;
            double dy = side == BorderSide.BorderTop ? gap : side == BorderSide.BorderBottom ? -gap : 0.0;
            ret = AddDrawLine(engineDispatch, pen, x1 + dx, y1 + dy, x2 + dx, y2 + dy);
        }
        FreeDrawPen(engineDispatch, pen, null);
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// Fills a rectangle with a colour and no outline. Returns 1, or -100.
    /// </summary>
    internal static unsafe int LfDxu_FillRectangle(DocxInfo docxInfo, double x, double y, double width, double height, uint color)
    {
        ltdrw.Brush* brush = SetDrawBrush(docxInfo.engineDispatch, color, 0, 0, null);
        int ret = AddDrawRectangle(docxInfo.engineDispatch, null, brush, x, y, x + width, y + height);
        FreeDrawBrush(docxInfo.engineDispatch, brush, null);
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// Draws the picture of relationship picId (looked up in the part being laid out) into the
    /// box at x, y; a cropped drawing shows only its source rectangle, and an outline is drawn
    /// round it. A missing or unreadable picture draws nothing. Returns 1, or -100.
    /// </summary>
    internal static unsafe int LfDxu_DrawPicture(DocxInfo docxInfo, string picId, double x, double y, double width, double height, DocxDrawing docxDrawing)
    {
        OpenXmlPart part = docxInfo.curPart ?? docxInfo.docPart;
        OpenXmlPart imagePart;
        if (picId == null || !part.TryGetPartById(picId, out imagePart))
        {
            return 1;
        }
        byte[] data;
        using (Stream stream = imagePart.GetStream(FileMode.Open, FileAccess.Read))
        using (MemoryStream memory = new MemoryStream())
        {
            stream.CopyTo(memory);
            data = memory.ToArray();
        }
        _BITMAPHANDLE bitmap = default(_BITMAPHANDLE);
        int loaded;
        fixed (byte* pData = data)
        {
            loaded = L_LoadBitmapMemory(pData, data.Length, &bitmap);
        }
        if (loaded != 1)
        {
            return 1;
        }
        int srcX = 0, srcY = 0, srcWidth = bitmap.Width, srcHeight = bitmap.Height;
        if (docxDrawing != null && docxDrawing.cropped)
        {
            DocxRectF srcRect = docxDrawing.srcRect;
            srcX = (int)(srcRect.left * bitmap.Width);
            srcY = (int)(srcRect.top * bitmap.Height);
            srcWidth = bitmap.Width - srcX - (int)(srcRect.right * bitmap.Width);
            srcHeight = bitmap.Height - srcY - (int)(srcRect.bottom * bitmap.Height);
        }
        int ret = AddDrawImage(docxInfo.engineDispatch, &bitmap, (int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(width), (int)Math.Round(height), srcX, srcY, srcWidth, srcHeight);
        L_FreeBitmap(&bitmap);
        if (ret != -100 && docxDrawing != null && docxDrawing.bPicOutline == 1)
        {
            ltdrw.Pen* pen = SetDrawPen(docxInfo.engineDispatch, docxDrawing.lineColor, (uint)Math.Max(Math.Round(docxDrawing.lineWidth), 1.0), 0, null);
            ret = AddDrawRectangle(docxInfo.engineDispatch, pen, null, x, y, x + width, y + height);
            FreeDrawPen(docxInfo.engineDispatch, pen, null);
        }
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// Draws a DrawingML drawing at x, y: a picture, or a shape (a rectangle, ellipse, rounded
    /// rectangle or line from its preset, in its fill and outline) with its text box content.
    /// </summary>
    internal static unsafe int LfDxu_DrawDrawing(DocxInfo docxInfo, DocxDrawing docxDrawing, double x, double y, DocxPrgShapes docxPrgShapes)
    {
        if (docxDrawing.bShape != 1)
        {
            return LfDxu_DrawPicture(docxInfo, docxDrawing.picId, x, y, docxDrawing.width, docxDrawing.height, docxDrawing);
        }
        WPS.WordprocessingShape shape = (WPS.WordprocessingShape)docxDrawing.shapeElement;
        WPS.ShapeProperties spPr = shape.GetFirstChild<WPS.ShapeProperties>();
        ltdrw.Engine* engine = docxInfo.engineDispatch;
        ltdrw.Brush* brush = null;
        ltdrw.Pen* pen = null;
        A.ShapeTypeValues preset = A.ShapeTypeValues.Rectangle;
        uint lineColor = 0xFF000000;
        double lineWidth = 1.0;
        bool haveLine = true;
        if (spPr != null)
        {
            A.PresetGeometry geometry = spPr.GetFirstChild<A.PresetGeometry>();
            if (geometry != null && geometry.Preset != null)
            {
                preset = geometry.Preset.Value;
            }
            A.SolidFill fill = spPr.GetFirstChild<A.SolidFill>();
            if (fill != null)
            {
                brush = SetDrawBrush(engine, GetSolidFillColor(docxInfo, fill, 0xFFFFFFFFu), 0, 0, null);
            }
            A.Outline outline = spPr.GetFirstChild<A.Outline>();
            if (outline != null)
            {
                haveLine = outline.GetFirstChild<A.NoFill>() == null;
                A.SolidFill outlineFill = outline.GetFirstChild<A.SolidFill>();
                if (outlineFill != null)
                {
                    lineColor = GetSolidFillColor(docxInfo, outlineFill, 0xFF000000u);
                }
                if (outline.Width != null)
                {
                    lineWidth = Math.Max(EmuToPixels(docxInfo.pageDPI, outline.Width.Value), 1.0);
                }
            }
        }
        if (haveLine)
        {
            pen = SetDrawPen(engine, lineColor, (uint)Math.Round(lineWidth), 0, null);
        }
        int ret;
        double right = x + docxDrawing.width, bottom = y + docxDrawing.height;
        if (preset == A.ShapeTypeValues.Ellipse)
        {
            ret = AddDrawEllipse(engine, pen, brush, x, y, right, bottom);
        }
        else if (preset == A.ShapeTypeValues.RoundRectangle)
        {
            double corner = Math.Min(docxDrawing.width, docxDrawing.height) / 3.0;
            ret = AddDrawRoundRect(engine, pen, brush, x, y, right, bottom, corner, corner);
        }
        else if (preset == A.ShapeTypeValues.Line || preset == A.ShapeTypeValues.StraightConnector1)
        {
            ret = AddDrawLine(engine, pen, x, y, right, bottom);
        }
        else
        {
            ret = AddDrawRectangle(engine, pen, brush, x, y, right, bottom);
        }
        if (pen != null)
        {
            FreeDrawPen(engine, pen, null);
        }
        if (brush != null)
        {
            FreeDrawBrush(engine, brush, null);
        }
        WPS.TextBoxInfo2 textBox = shape.GetFirstChild<WPS.TextBoxInfo2>();
        if (ret != -100 && textBox != null && textBox.TextBoxContent != null)
        {
            // The default insets: a tenth of an inch left and right, a twentieth top and bottom.
            double insetX = docxInfo.pageDPI * 0.1, insetY = docxInfo.pageDPI * 0.05;
            DocxPictureStyle boxStyle = new DocxPictureStyle();
            boxStyle.left = x + insetX;
            boxStyle.top = y + insetY;
            double contentHeight = 0.0;
            ret = LayoutTextBox(docxInfo, textBox.TextBoxContent.FirstChild, docxPrgShapes, docxDrawing.width - 2 * insetX, boxStyle, null, &contentHeight, 0);
        }
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// Lays out an inline drawing (wp:inline): its size and graphic, then the room it takes on
    /// the line, where it is drawn when rendering. Returns 1, or -100.
    /// </summary>
    internal static unsafe int LayoutInline(DocxInfo docxInfo, OpenXmlElement element, DocxDrawing docxDrawing, DocxPrgShapes docxPrgShapes)
    {
        int ret = 1;
        for (OpenXmlElement child = element.FirstChild; child != null; child = child.NextSibling())
        {
            if (child is DW.Extent)
            {
                ReadExtent(docxInfo, child, docxDrawing);
            }
            else if (child is A.Graphic)
            {
                ret = ReadGraphic(docxInfo, child, docxDrawing);
            }
        }
        docxDrawing.position = MsoPosition.msoPositionRelative;
        double x = 0.0, y = 0.0;
        if (LfDxu_AddObject(docxInfo, docxDrawing.width, docxDrawing.height, &x, &y) != 0)
        {
            ret = LfDxu_DrawDrawing(docxInfo, docxDrawing, x, y, docxPrgShapes);
        }
        return ret;
    }

    /// <summary>
    /// Lays out an anchored drawing (wp:anchor). Its page position comes from the simple
    /// position, or from each direction's offset or alignment against its reference (page,
    /// margin, column or character; page, margin, paragraph or line). A behind-text drawing is
    /// recorded for the page (AddImageBehindDoc) and drawn with the page's other behind-text images; a square
    /// wrap is recorded so that text and tables narrow beside it. The others are drawn when
    /// rendering. Returns 1, or -100.
    /// </summary>
    internal static unsafe int LayoutAnchor(DocxInfo docxInfo, OpenXmlElement element, DocxDrawing docxDrawing, DocxPrgShapes docxPrgShapes)
    {
        DW.Anchor anchor = (DW.Anchor)element;
        DocxSectPr sectPr = docxInfo.curSectPr;
        DocxControls controls = docxInfo.controls;
        double dpi = docxInfo.pageDPI;
        int ret = 1;
        string hAlign = null, vAlign = null;
        docxDrawing.distTop = EmuToPixels(dpi, anchor.DistanceFromTop != null ? anchor.DistanceFromTop.Value : 0);
        docxDrawing.distBottom = EmuToPixels(dpi, anchor.DistanceFromBottom != null ? anchor.DistanceFromBottom.Value : 0);
        docxDrawing.distLeft = EmuToPixels(dpi, anchor.DistanceFromLeft != null ? anchor.DistanceFromLeft.Value : 0);
        docxDrawing.distRight = EmuToPixels(dpi, anchor.DistanceFromRight != null ? anchor.DistanceFromRight.Value : 0);
        docxDrawing.useSimple = anchor.SimplePos != null && anchor.SimplePos.Value ? 1 : 0;
        for (OpenXmlElement child = anchor.FirstChild; child != null; child = child.NextSibling())
        {
            if (child is DW.SimplePosition simplePosition)
            {
                docxDrawing.xSimple = EmuToPixels(dpi, simplePosition.X != null ? simplePosition.X.Value : 0);
                docxDrawing.ySimple = EmuToPixels(dpi, simplePosition.Y != null ? simplePosition.Y.Value : 0);
            }
            else if (child is DW.HorizontalPosition horizontal)
            {
                docxDrawing.hPosType = horizontal.RelativeFrom != null ? horizontal.RelativeFrom.Value : DW.HorizontalRelativePositionValues.Column;
                docxDrawing.x = horizontal.PositionOffset != null ? EmuToPixels(dpi, StringToInt(horizontal.PositionOffset.Text)) : 0.0;
                hAlign = horizontal.HorizontalAlignment?.Text;
            }
            else if (child is DW.VerticalPosition vertical)
            {
                docxDrawing.vPosType = vertical.RelativeFrom != null ? vertical.RelativeFrom.Value : DW.VerticalRelativePositionValues.Paragraph;
                docxDrawing.y = vertical.PositionOffset != null ? EmuToPixels(dpi, StringToInt(vertical.PositionOffset.Text)) : 0.0;
                vAlign = vertical.VerticalAlignment?.Text;
            }
            else if (child is DW.Extent)
            {
                ReadExtent(docxInfo, child, docxDrawing);
            }
            else if (child is DW.WrapSquare wrapSquare)
            {
                docxDrawing.bWrapStyle = 1;
                docxDrawing.wrapStyle = MsoWrapStyle.Square;
                if (wrapSquare.WrapText != null)
                {
                    docxDrawing.anchorWrapText = wrapSquare.WrapText.Value;
                }
            }
            else if (child is A.Graphic)
            {
                ret = ReadGraphic(docxInfo, child, docxDrawing);
            }
        }

        // The reference frame of each direction: its origin and its extent on the page.
        double left, frameWidth, top, frameHeight;
        switch (docxDrawing.hPosType)
        {
            case DW.HorizontalRelativePositionValues.Page:
                left = 0.0;
                frameWidth = sectPr.pageWidth;
                break;
            case DW.HorizontalRelativePositionValues.Character:
                left = controls.xPrgPos + controls.xPos;
                frameWidth = 0.0;
                break;
            case DW.HorizontalRelativePositionValues.LeftMargin:
            case DW.HorizontalRelativePositionValues.InsideMargin:
                left = 0.0;
                frameWidth = sectPr.marginLeft;
                break;
            case DW.HorizontalRelativePositionValues.RightMargin:
            case DW.HorizontalRelativePositionValues.OutsideMargin:
                left = sectPr.pageWidth - sectPr.marginRight;
                frameWidth = sectPr.marginRight;
                break;
            case DW.HorizontalRelativePositionValues.Column:
                left = controls.xPrgPos;
                frameWidth = controls.pageLogicalWidth;
                break;
            default:
                left = sectPr.marginLeft;
                frameWidth = sectPr.pageWidth - sectPr.marginLeft - sectPr.marginRight;
                break;
        }
        switch (docxDrawing.vPosType)
        {
            case DW.VerticalRelativePositionValues.Page:
            case DW.VerticalRelativePositionValues.TopMargin:
                top = 0.0;
                frameHeight = docxDrawing.vPosType == DW.VerticalRelativePositionValues.Page ? sectPr.pageHeight : sectPr.marginTop;
                break;
            case DW.VerticalRelativePositionValues.BottomMargin:
                top = sectPr.pageHeight - sectPr.marginBottom;
                frameHeight = sectPr.marginBottom;
                break;
            case DW.VerticalRelativePositionValues.Margin:
                top = sectPr.marginTop;
                frameHeight = sectPr.pageHeight - sectPr.marginTop - sectPr.marginBottom;
                break;
            default:
                top = controls.yStartPos + controls.yPos;
                frameHeight = 0.0;
                break;
        }
        double x = hAlign == "center" ? left + (frameWidth - docxDrawing.width) * 0.5 : hAlign == "right" || hAlign == "outside" ? left + frameWidth - docxDrawing.width : left + docxDrawing.x;
        double y = vAlign == "center" ? top + (frameHeight - docxDrawing.height) * 0.5 : vAlign == "bottom" || vAlign == "outside" ? top + frameHeight - docxDrawing.height : top + docxDrawing.y;
        if (docxDrawing.useSimple == 1)
        {
            x = docxDrawing.xSimple;
            y = docxDrawing.ySimple;
        }
        docxDrawing.x = x;
        docxDrawing.y = y;
        docxDrawing.position = MsoPosition.msoPositionAbsolute;

        if (anchor.BehindDoc != null && anchor.BehindDoc.Value)
        {
            AddImageBehindDoc(docxInfo, ref docxInfo.imageBehindDoc, docxInfo.nImageBehindDoc, docxDrawing);
            if (docxInfo.flags.isInfo != 0)
            {
                docxInfo.nImageBehindDoc++;
            }
            return ret;
        }
        if (docxInfo.flags.isRender == 0 && docxDrawing.bWrapStyle == 1)
        {
            DocxWrapSquare wrap;
            if (docxInfo.wrapSquareCount < docxInfo.wrapSquareArray.Count)
            {
                wrap = docxInfo.wrapSquareArray[docxInfo.wrapSquareCount];
            }
            else
            {
                wrap = new DocxWrapSquare();
                docxInfo.wrapSquareArray.Add(wrap);
            }
            wrap.xPos = x - docxDrawing.distLeft;
            wrap.yPos = y - controls.yStartPos - docxDrawing.distTop;
            wrap.width = docxDrawing.width + docxDrawing.distLeft + docxDrawing.distRight;
            wrap.height = docxDrawing.height + docxDrawing.distTop + docxDrawing.distBottom;
            docxInfo.wrapSquareCount++;
            docxInfo.bSquareWrap = 1;
        }
        if (docxInfo.flags.isRender != 0 && ret != -100)
        {
            ret = LfDxu_DrawDrawing(docxInfo, docxDrawing, x, y, docxPrgShapes);
        }
        return ret;
    }

    /// <summary>
    /// Reads a graphic's content (the first child of a:graphicData): a picture's relationship
    /// id, crop (fractions of the image) and outline, or a Word shape, which is kept as the
    /// drawing's shape element. Returns 1.
    /// </summary>
    internal static int ReadGraphicData(DocxInfo docxInfo, OpenXmlElement item, DocxDrawing docxDrawing)
    {
        if (item is PIC.Picture picture)
        {
            PIC.BlipFill blipFill = picture.BlipFill;
            if (blipFill != null && blipFill.Blip != null && blipFill.Blip.Embed != null)
            {
                docxDrawing.picId = blipFill.Blip.Embed.Value;
            }
            A.SourceRectangle srcRect = blipFill?.SourceRectangle;
            if (srcRect != null)
            {
                docxDrawing.cropped = true;
                docxDrawing.srcRect.left = (srcRect.Left != null ? srcRect.Left.Value : 0) / 100000f;
                docxDrawing.srcRect.top = (srcRect.Top != null ? srcRect.Top.Value : 0) / 100000f;
                docxDrawing.srcRect.right = (srcRect.Right != null ? srcRect.Right.Value : 0) / 100000f;
                docxDrawing.srcRect.bottom = (srcRect.Bottom != null ? srcRect.Bottom.Value : 0) / 100000f;
            }
            A.Outline outline = picture.ShapeProperties?.GetFirstChild<A.Outline>();
            A.SolidFill outlineFill = outline?.GetFirstChild<A.SolidFill>();
            if (outlineFill != null)
            {
                docxDrawing.bPicOutline = 1;
                docxDrawing.lineColor = GetSolidFillColor(docxInfo, outlineFill, 0xFF000000u);
                docxDrawing.lineWidth = EmuToPixels(docxInfo.pageDPI, outline.Width != null ? outline.Width.Value : 9525);
            }
        }
        else if (item is WPS.WordprocessingShape)
        {
            docxDrawing.bShape = 1;
            docxDrawing.shapeElement = item;
        }
        return 1;
    }

    /// <summary>
    /// An RGB colour given in hex, packed as HexColorToUInt packs it; baseColor when it has no
    /// value.
    /// </summary>
    internal static uint GetRgbHexColor(A.RgbColorModelHex rgbColor, uint baseColor)
    {
        return rgbColor.Val != null ? HexColorToUInt(rgbColor.Val.Value, baseColor) : baseColor;
    }

    /// <summary>
    /// A scheme colour resolved through the theme (GetThemeColorHex); baseColor when the theme does not have it.
    /// </summary>
    internal static uint GetSchemeColor(DocxInfo docxInfo, A.SchemeColor schemeColor, uint baseColor)
    {
        if (docxInfo.themeColor == null || schemeColor.Val == null)
        {
            return baseColor;
        }
        string value = GetThemeColorHex(docxInfo, schemeColor.Val.InnerText);
        return value == " " ? baseColor : HexColorToUInt(value, baseColor);
    }

    /// <summary>
    /// An RGB colour given as percentages (thousandths of a percent per channel), packed like
    /// HexColorToUInt: red in the low byte, opaque. 100000, 50000, 0 gives 0xFF0080FF.
    /// </summary>
    internal static uint GetRgbPercentageColor(A.RgbColorModelPercentage rgbColor)
    {
        uint red = (uint)Math.Round(Math.Clamp(rgbColor.RedPortion != null ? rgbColor.RedPortion.Value : 0, 0, 100000) * 255 / 100000.0);
        uint green = (uint)Math.Round(Math.Clamp(rgbColor.GreenPortion != null ? rgbColor.GreenPortion.Value : 0, 0, 100000) * 255 / 100000.0);
        uint blue = (uint)Math.Round(Math.Clamp(rgbColor.BluePortion != null ? rgbColor.BluePortion.Value : 0, 0, 100000) * 255 / 100000.0);
        return 0xFF000000 | (blue << 16) | (green << 8) | red;
    }

    /// <summary>
    /// Draws a VML arc in the box left, top, width, height (style units, from the paragraph's top
    /// left) from adj1 to adj2 degrees clockwise from twelve o'clock, as Bézier segments (ArcToBezier), in
    /// a black pen. Returns 1, or -100.
    /// </summary>
    internal static unsafe int DrawVmlArc(DocxInfo docxInfo, double left, double top, double width, double height, int adj1, int adj2)
    {
        _VECTORPOINT center;
        center.X = docxInfo.controls.xPrgPos + left + width * 0.5;
        center.Y = docxInfo.controls.yStartPos + docxInfo.controls.yPos + top + height * 0.5;
        _DOCXARCPOINT* arc = stackalloc _DOCXARCPOINT[13];
        int count = ArcToBezier(&center, width * 0.5, height * 0.5, adj1 - 90.0, adj2 - adj1, arc);
        L_POINTD* points = stackalloc L_POINTD[count];
        byte* types = stackalloc byte[count];
        for (int i = 0; i < count; i++)
        {
            points[i].x = arc[i].X;
            points[i].y = arc[i].Y;
            types[i] = (byte)(i == 0 ? 6 : 4);
        }
        ltdrw.Pen* pen = SetDrawPen(docxInfo.engineDispatch, 0xFF000000, 1, 0, null);
        int ret = AddDrawPolyDraw(docxInfo.engineDispatch, pen, null, points, types, count, 1);
        FreeDrawPen(docxInfo.engineDispatch, pen, null);
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// The value of one VML formula operand: #n is adjust value n, @n the value of formula n, the
    /// shape's names (width, height, xcenter, ycenter, xrange, yrange, hasFill, hasStroke,
    /// lineDrawn, pixelLineWidth) are read from the shape, and anything else is a number.
    /// x and y are the coordinate origin, width and height the coordinate size.
    /// </summary>
    internal static int GetFormulaOperand(DocxInfo docxInfo, string operand, double width, double height, double x, double y, DocxShapeProp shapeProp, double[] adjustArray, DocxFormulas[] formulas)
    {
        if (operand.StartsWith("#"))
        {
            int index = StringToInt(operand.Substring(1));
            return index >= 0 && index < adjustArray.Length ? (int)adjustArray[index] : 0;
        }
        if (operand.StartsWith("@"))
        {
            int index = StringToInt(operand.Substring(1));
            return index >= 0 && index < formulas.Length ? formulas[index].formulaValue : 0;
        }
        switch (operand)
        {
            case "width":
            case "xrange":
                return (int)width;
            case "height":
            case "yrange":
                return (int)height;
            case "xcenter":
                return (int)(x + width * 0.5);
            case "ycenter":
                return (int)(y + height * 0.5);
            case "hasFill":
                return shapeProp.filled ? 1 : 0;
            case "hasStroke":
            case "lineDrawn":
                return shapeProp.stroked ? 1 : 0;
            case "pixelLineWidth":
                return shapeProp.weight;
            default:
                return StringToInt(operand);
        }
    }

    /// <summary>
    /// The value of a VML attribute by local name, or null.
    /// </summary>
    internal static string LfDxu_VmlAttribute(OpenXmlElement element, string localName)
    {
        foreach (OpenXmlAttribute attribute in element.GetAttributes())
        {
            if (attribute.LocalName == localName)
            {
                return attribute.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Lays out the VML children of a w:pict (or of a v:group), childLast - childFirst of them
    /// from element: arcs (LayoutVmlArc), groups (their children mapped through the group's coordinates,
    /// fGroup 1 with groupPrp) and shapes. Returns 1, or -100 when drawing was stopped.
    /// </summary>
    internal static unsafe int lf_pDocx_Set_Att_Style_Paragraph(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, bool isParent, int childFirst, int childLast, int fGroup, VmlGroupPrp groupPrp, DocxDrawing groupDrawing)
    {
        int ret = 1;
        for (int i = childFirst; i < childLast && element != null; i++, element = element.NextSibling())
        {
            DocxDrawing docxDrawing = new DocxDrawing();
            ClearDrawing(docxDrawing);
            if (element is V.Arc)
            {
                ret = LayoutVmlArc(docxInfo, element, docxPrgShapes ?? new DocxPrgShapes(), docxDrawing, 0);
            }
            else if (element is V.Shape || element is V.Rectangle || element is V.RoundRectangle || element is V.Oval || element is V.Line || element is V.Group)
            {
                ret = LfDxu_VmlShape(docxInfo, element, docxPrgShapes, fGroup, groupPrp, docxDrawing);
            }
            if (isParent)
            {
                docxInfo.childElementsCount++;
            }
            if (ret == -100)
            {
                return -100;
            }
        }
        return 1;
    }

    /// <summary>
    /// Lays out one VML shape or group from its style (ParsePictureStyle): inline (static or relative) it takes
    /// room on the line, absolute it is placed by GetPicturePosition, and inside a group its box is mapped
    /// through the group (MapGroupPoint). When rendering it is drawn: its image, or its outline and fill
    /// (rectangle, rounded rectangle, oval or line), then its text box content. A group lays out
    /// its children in its own coordinates.
    /// </summary>
    internal static unsafe int LfDxu_VmlShape(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, int fGroup, VmlGroupPrp groupPrp, DocxDrawing docxDrawing)
    {
        DocxPictureStyle pictStyle = new DocxPictureStyle();
        string style = LfDxu_VmlAttribute(element, "style");
        if (style != null)
        {
            ParsePictureStyle(docxInfo, docxPrgShapes, style, element, pictStyle, fGroup);
        }
        if (!pictStyle.visibility)
        {
            return 1;
        }
        double x = 0.0, y = 0.0, width = pictStyle.width, height = pictStyle.height;
        int drawn = docxInfo.flags.isRender;
        if (fGroup == 1 && groupPrp != null)
        {
            MapGroupPoint(&x, &y, pictStyle.left, pictStyle.top, groupPrp);
            if (groupPrp.bCoordSize == 1 && groupPrp.CoordWidth != 0.0 && groupPrp.CoordHeight != 0.0)
            {
                width = width / groupPrp.CoordWidth * groupPrp.width;
                height = height / groupPrp.CoordHeight * groupPrp.height;
            }
        }
        else if (pictStyle.position == MsoPosition.msoPositionAbsolute)
        {
            GetPicturePosition(docxInfo, pictStyle, docxPrgShapes ?? new DocxPrgShapes(), docxDrawing, &x, &y);
        }
        else
        {
            drawn = LfDxu_AddObject(docxInfo, width, height, &x, &y);
        }
        if (element is V.Group)
        {
            VmlGroupPrp innerGroup = new VmlGroupPrp();
            string origin = LfDxu_VmlAttribute(element, "coordorigin");
            string size = LfDxu_VmlAttribute(element, "coordsize");
            if (origin != null && SplitValue(origin, ",").Length == 2)
            {
                innerGroup.bCoordOrigin = 1;
                innerGroup.CoordX = StringToInt(SplitValue(origin, ",")[0]);
                innerGroup.CoordY = StringToInt(SplitValue(origin, ",")[1]);
            }
            if (size != null && SplitValue(size, ",").Length == 2)
            {
                innerGroup.bCoordSize = 1;
                innerGroup.CoordWidth = StringToInt(SplitValue(size, ",")[0]);
                innerGroup.CoordHeight = StringToInt(SplitValue(size, ",")[1]);
            }
            innerGroup.left = x;
            innerGroup.top = y;
            innerGroup.width = width;
            innerGroup.height = height;
            if (drawn == 0)
            {
                return 1;
            }
            return lf_pDocx_Set_Att_Style_Paragraph(docxInfo, element.FirstChild, docxPrgShapes, false, 0, element.ChildElements.Count, 1, innerGroup, docxDrawing);
        }
        if (drawn == 0)
        {
            return 1;
        }
        ltdrw.Engine* engine = docxInfo.engineDispatch;
        string fillColor = LfDxu_VmlAttribute(element, "fillcolor");
        string strokeColor = LfDxu_VmlAttribute(element, "strokecolor");
        string strokeWeight = LfDxu_VmlAttribute(element, "strokeweight");
        string filled = LfDxu_VmlAttribute(element, "filled");
        string stroked = LfDxu_VmlAttribute(element, "stroked");
        int ret = 1;
        V.ImageData imageData = element.GetFirstChild<V.ImageData>();
        if (imageData != null)
        {
            docxDrawing.picId = imageData.RelationshipId?.Value;
            ret = LfDxu_DrawPicture(docxInfo, docxDrawing.picId, x, y, width, height, null);
        }
        else
        {
            // VML fills white and strokes black at 0.75pt unless told otherwise.
            ltdrw.Brush* brush = filled == null || ParseVmlBool(filled) == 1 ? SetDrawBrush(engine, fillColor != null ? ParseColorValue(fillColor, 0xFFFFFFFF) : 0xFFFFFFFF, 0, 0, null) : null;
            ltdrw.Pen* pen = stroked == null || ParseVmlBool(stroked) == 1 ? SetDrawPen(engine, strokeColor != null ? ParseColorValue(strokeColor, 0xFF000000) : 0xFF000000, (uint)Math.Max(Math.Round(strokeWeight != null ? MeasureToPixels(docxInfo, strokeWeight) : docxInfo.pageDPI / 96.0), 1.0), 0, null) : null;
            if (element is V.Line)
            {
                string from = LfDxu_VmlAttribute(element, "from") ?? "0,0";
                string to = LfDxu_VmlAttribute(element, "to") ?? "0,0";
                string[] start = SplitValue(from, ",");
                string[] end = SplitValue(to, ",");
                double originX = docxInfo.controls.xPrgPos, originY = docxInfo.controls.yStartPos + docxInfo.controls.yPos;
                ret = AddDrawLine(engine, pen, originX + MeasureToPixels(docxInfo, start[0]), originY + MeasureToPixels(docxInfo, start.Length > 1 ? start[1] : "0"),
                    originX + MeasureToPixels(docxInfo, end[0]), originY + MeasureToPixels(docxInfo, end.Length > 1 ? end[1] : "0"));
            }
            else if (element is V.Oval)
            {
                ret = AddDrawEllipse(engine, pen, brush, x, y, x + width, y + height);
            }
            else if (element is V.RoundRectangle)
            {
                double corner = Math.Min(width, height) / 5.0;
                ret = AddDrawRoundRect(engine, pen, brush, x, y, x + width, y + height, corner, corner);
            }
            else
            {
                ret = AddDrawRectangle(engine, pen, brush, x, y, x + width, y + height);
            }
            if (pen != null)
            {
                FreeDrawPen(engine, pen, null);
            }
            if (brush != null)
            {
                FreeDrawBrush(engine, brush, null);
            }
        }
        V.TextBox textBox = element.GetFirstChild<V.TextBox>();
        W.TextBoxContent content = textBox?.GetFirstChild<W.TextBoxContent>();
        if (ret != -100 && content != null)
        {
            DocxPictureStyle boxStyle = new DocxPictureStyle();
            double insetX = docxInfo.pageDPI * 0.1, insetY = docxInfo.pageDPI * 0.05;
            boxStyle.left = x + insetX;
            boxStyle.top = y + insetY;
            double contentHeight = 0.0;
            ret = LayoutTextBox(docxInfo, content.FirstChild, docxPrgShapes, width - 2 * insetX, boxStyle, pictStyle.nextTextbox, &contentHeight, 0);
        }
        return ret == -100 ? -100 : 1;
    }

    /// <summary>
    /// The addresses of the callbacks CRedirectToFile_Init puts in a redirect block. The host
    /// calls each with the block first.
    /// </summary>
    internal static readonly unsafe nint redirectOutputFn = (nint)(delegate* unmanaged<CRedirectToFile*, byte*, int, int>)&RedirectOutput;
    internal static readonly unsafe nint redirectExitFn = (nint)(delegate* unmanaged<CRedirectToFile*, int>)&RedirectExit;
    internal static readonly unsafe nint redirectInputBufferFn = (nint)(delegate* unmanaged<CRedirectToFile*, byte*, int, int>)&RedirectInputBuffer;
    internal static readonly unsafe nint redirectInputExitFn = (nint)(delegate* unmanaged<CRedirectToFile*, int>)&RedirectExit;
    internal static readonly unsafe nint redirectCloseFn = (nint)(delegate* unmanaged<CRedirectToFile*, int>)&RedirectClose;

    /// <summary>
    /// The stream of an active redirect, or null.
    /// </summary>
    internal static unsafe FileStream RedirectStream(CRedirectToFile* redirect)
    {
        return redirect->bRedirect != 0 && redirect->hFile != 0 ? (FileStream)GCHandle.FromIntPtr(redirect->hFile).Target : null;
    }

    /// <summary>
    /// Writes size bytes of data to the redirect's file and returns the count, or -1 with no
    /// active redirect.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe int RedirectOutput(CRedirectToFile* redirect, byte* data, int size)
    {
        FileStream stream = RedirectStream(redirect);
        if (stream == null)
        {
            return -1;
        }
        stream.Write(new ReadOnlySpan<byte>(data, size));
        return size;
    }

    /// <summary>
    /// Reads up to size bytes from the redirect's file into buffer and returns the count, 0 at
    /// the end, or -1 with no active redirect.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe int RedirectInputBuffer(CRedirectToFile* redirect, byte* buffer, int size)
    {
        FileStream stream = RedirectStream(redirect);
        if (stream == null)
        {
            return -1;
        }
        return stream.Read(new Span<byte>(buffer, size));
    }

    /// <summary>
    /// Ends a stretch of writing or reading: what was written reaches the file.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static unsafe int RedirectExit(CRedirectToFile* redirect)
    {
        RedirectStream(redirect)?.Flush();
        return 1;
    }

    [UnmanagedCallersOnly]
    internal static unsafe int RedirectClose(CRedirectToFile* redirect)
    {
        CRedirectToFile_DropRedirect(redirect);
        return 1;
    }

    /// <summary>
    /// Ends a redirect: its file is closed, the stream's handle freed and the block marked
    /// inactive.
    /// </summary>
    internal static unsafe void CRedirectToFile_DropRedirect(CRedirectToFile* redirect)
    {
        if (redirect->hFile != 0)
        {
            GCHandle handle = GCHandle.FromIntPtr(redirect->hFile);
            ((FileStream)handle.Target).Dispose();
            handle.Free();
        }
        redirect->hFile = 0;
        redirect->bRedirect = 0;
    }
}
