/*
 * Turns the picture and shape data of the document model into layout values: horizontal positions,
 * arc points, image type codes, sizes, colours and parsed style settings. GetPictureLeft uses the
 * margins and page width of the current section in docxInfo, along with the paragraph position.
 * ArcToBezier calls ToEllipseAngle on elliptical arcs, then writes curve points into a
 * caller-supplied buffer. ParsePictureStyle fills a DocxPictureStyle one style entry at a time,
 * and for positioned shapes it registers entries in DocxPrgShapes. It does this in two passes: the
 * first counts the entries and the second fills them in the same order.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocxWindows;

internal partial class Module1
{
    /// <summary>
    /// Computes the left edge of a floating picture from its horizontal alignment and the frame
    /// that alignment refers to, using the current section's page width and margins. Any alignment
    /// other than right, center or left leaves the result at 0. Example: right aligned to the page
    /// with pageWidth 816 and width 200 gives 816 - 200 = 616.
    /// </summary>
    internal static double GetPictureLeft(DocxInfo docxInfo, DocxPictureStyle pictStyle)
    {
        double x = 0d;
        DocxSectPr docxSectPr;
        MsoPositionRelative msoPositionRelative;
        DocxBodyType bodyType;
        MsoPositionRelative msoPositionRelative2;
        MsoPositionRelative msoPositionRelative3;
        switch (pictStyle.positionHor)
        {
            case MsoPositionHorizontal.msoPositionRight:
                msoPositionRelative3 = pictStyle.positionHorRel;
                // A relative frame of 0 or character places the picture against the paragraph
                // position xPrgPos. The page-area frame places it against the whole page width.
                // Every other frame falls back to the section margins.
                if (msoPositionRelative3 != 0 && msoPositionRelative3 != MsoPositionRelative.msoRelativePositionCharacter)
                {
                    if (msoPositionRelative3 == MsoPositionRelative.msoRelativePositionPageArea)
                    {
                        x = docxInfo.curSectPr.pageWidth - pictStyle.width;
                    }
                    else
                    {
                        docxSectPr = docxInfo.curSectPr;
                        // With pageWidth 816, marginRight 96 and width 200 the picture's right
                        // edge meets the right margin: 816 - (96 + 200) = 520.
                        x = docxSectPr.pageWidth - (docxSectPr.marginRight + pictStyle.width);
                    }
                }
                else
                {
                    // Here the picture ends at xPrgPos instead of starting there, shifted by the
                    // left margin like the other paragraph-based cases.
                    x = docxInfo.controls.xPrgPos - pictStyle.width + docxInfo.curSectPr.marginLeft;
                }
                break;
            case MsoPositionHorizontal.msoPositionCenter:
                msoPositionRelative2 = pictStyle.positionHorRel;
                if (msoPositionRelative2 != 0 && msoPositionRelative2 != MsoPositionRelative.msoRelativePositionCharacter)
                {
                    if (msoPositionRelative2 == MsoPositionRelative.msoRelativePositionPageArea)
                    {
                        x = docxInfo.curSectPr.pageWidth * 0.5 - pictStyle.width * 0.5;
                        break;
                    }
                    bodyType = docxInfo.bodyType;
                    // In headers and footers the margin-relative center uses the full page width,
                    // the same as the page-area case. In the body it centers within
                    // pageLogicalWidth and then adds the left margin.
                    if (bodyType != DocxBodyType.type_Header && bodyType != DocxBodyType.type_Footer)
                    {
                        x = docxInfo.controls.pageLogicalWidth * 0.5 - pictStyle.width * 0.5 + docxInfo.curSectPr.marginLeft;
                    }
                    else
                    {
                        x = docxInfo.curSectPr.pageWidth * 0.5 - pictStyle.width * 0.5;
                    }
                }
                else
                {
                    x = docxInfo.controls.xPrgPos - pictStyle.width * 0.5 + docxInfo.curSectPr.marginLeft;
                }
                break;
            case MsoPositionHorizontal.msoPositionLeft:
                msoPositionRelative = pictStyle.positionHorRel;
                if (msoPositionRelative != 0 && msoPositionRelative != MsoPositionRelative.msoRelativePositionCharacter)
                {
                    if (msoPositionRelative == MsoPositionRelative.msoRelativePositionPageArea)
                    {
                        x = 0.0;
                        // In a table a page-relative left alignment still starts at the left
                        // margin and not at 0.
                        if (docxInfo.flags.isTable == 1)
                        {
                            x = docxInfo.curSectPr.marginLeft;
                        }
                    }
                    else
                    {
                        x = docxInfo.curSectPr.marginLeft;
                    }
                }
                else
                {
                    x = docxInfo.curSectPr.marginLeft + docxInfo.controls.xPrgPos;
                }
                break;
        }
        return x;
    }

    /// <summary>
    /// Converts an angle measured from the ellipse centre into the parametric angle t. At that t,
    /// the point (xRadius·cos t, yRadius·sin t) lies on the ray at dAngle. Whole turns are kept, so
    /// the result stays in the same revolution as the input.
    /// </summary>
    internal static double ToEllipseAngle(double xRadius, double yRadius, double dAngle)
    {
        double num = dAngle;
        double num2 = 0.0;
        // Brings the angle into the range [0, 360) and records the removed whole turns in num2 so
        // they can be added back at the end. Example: -45 becomes 315 with num2 = -360.
        if (dAngle < 0.0)
        {
            do
            {
                num += 360.0;
                num2 -= 360.0;
            }
            while (num < 0.0);
        }
        if (num >= 360.0)
        {
            do
            {
                num -= 360.0;
                num2 += 360.0;
            }
            while (num >= 360.0);
        }
        // On the axes (0, 90, 180, 270 within 0.0001) the parametric angle equals the ray angle,
        // and tan would be zero or unbounded there. So those angles skip the formula.
        if (Math.Abs(num) > 0.0001 && Math.Abs(num - 90.0) > 0.0001 && Math.Abs(num - 180.0) > 0.0001 && Math.Abs(num - 270.0) > 0.0001)
        {
            double num3 = num;
            // 0.0174532925 converts degrees to radians. Example with xRadius 2 and yRadius 1 at
            // 45°: atan(tan 45° · 2) = atan 2 ≈ 63.43°.
            num = Math.Atan(Math.Tan((num * 0.0174532925)) * (xRadius / yRadius)) / 0.0174532925;
            // Atan only returns values in (-90, 90), so the quadrant is rebuilt from the original
            // angle num3. Example: 315° gives atan(-2) ≈ -63.43. Adding 90 gives 26.57, adding 270
            // gives 296.57, and num2 = -360 then gives -63.43.
            if (num < 0.0)
            {
                num += 90.0;
            }

            if (num3 > 270.0)
            {
                num += 270.0;
            }
            else if (num3 > 180.0)
            {
                num += 180.0;
            }
            else if (num3 > 90.0)
            {
                num += 90.0;
            }
            num = num2 + num;
        }
        else
        {
            // Axis angles are returned exactly as passed in, including any whole turns outside [0,
            // 360).
            num = dAngle;
        }
        return num;
    }

    /// <summary>
    /// Approximates an elliptical arc with cubic Bezier segments of at most 90° each. It writes the
    /// start point, then three points per segment (two control points and an end point), and
    /// returns the number of points written. At most four segments are produced, so the buffer
    /// needs room for up to 13 points.
    /// </summary>
    internal unsafe static int ArcToBezier(_VECTORPOINT* pCenter, double xRadius, double yRadius, double StartAngle,
    double SweepAngle, _DOCXARCPOINT* pPoint)
    {
        double num;
        double num2;
        // A negative sweep is turned into the same arc traced with increasing angle, so the loop
        // below always walks from the smaller angle to the larger. A sweep of 0 takes the else
        // branch with equal angles.
        if (SweepAngle > 0.0)
        {
            num = StartAngle;
            num2 = StartAngle + SweepAngle;
        }
        else
        {
            num = StartAngle + SweepAngle;
            num2 = StartAngle;
        }
        // On a true ellipse the angles are converted by ToEllipseAngle so they land where a ray at that angle
        // meets the ellipse. A circle needs no conversion.
        if (xRadius != yRadius)
        {
            num = ToEllipseAngle(xRadius, yRadius, num);
            num2 = ToEllipseAngle(xRadius, yRadius, num2);
        }
        // The start point is written first whether or not any segment follows. With equal start
        // and end angles the function returns 1.
        double num3 = num * 0.0174532925;
        double num4 = xRadius * Math.Cos(num3) + pCenter->X;
        double num5 = yRadius * Math.Sin(num3) + pCenter->Y;
        pPoint->X = num4;
        pPoint->Y = num5;
        int num6 = 1;
        if (num < num2)
        {
            int num7 = 3;
            // The buffer is written as consecutive pairs of doubles: ptr-2 and ptr-1 take the
            // first control point, ptr and ptr+1 the second, and ptr+2 and ptr+3 the segment end.
            // Each pass then moves ptr forward by six doubles.
            double* ptr = (double*)pPoint + 4;
            // The counter allows passes at 3, 6, 9 and 12, so a sweep over 360° stops after four
            // 90° segments. Example: start 0 with sweep 200 gives segments 0–90, 90–180 and
            // 180–200, and returns 10.
            while (13 > num7)
            {
                double num8 = num2 - num;
                if (num8 > 90.0)
                {
                    num8 = 90.0;
                }
                num8 += num;
                double num9 = num8 * 0.0174532925;
                double x = pCenter->X;
                double num10 = xRadius * Math.Cos(num9) + x;
                double y = pCenter->Y;
                double num11 = yRadius * Math.Sin(num9) + y;
                double num12 = num8 - num;
                // The arc is sampled at one quarter and three quarters of the segment's angle. The
                // two control points are then solved so that the cubic passes through those
                // samples at t = 1/4 and t = 3/4.
                double num13 = (num12 * 0.25 + num) * 0.0174532925;
                double num14 = xRadius * Math.Cos(num13) + x;
                double num15 = yRadius * Math.Sin(num13) + y;
                double num16 = (num12 * 3.0 * 0.25 + num) * 0.0174532925;
                double num17 = num14 * 64.0;
                // From B(1/4) and B(3/4) of a cubic, the second control point is (192·Q2 + 24·P0 −
                // 80·P3 − 64·Q1) / 72. The first control point below is (64·Q1 − 27·P0 − 9·P2 −
                // P3) / 27.
                double num18 = ((xRadius * Math.Cos(num16) + x) * 192.0 + num4 * 24.0 - num10 * 80.0 - num17) / 72.0;
                double num19 = num15 * 64.0;
                double num20 = ((yRadius * Math.Sin(num16) + y) * 192.0 + num5 * 24.0 - num11 * 80.0 - num19) / 72.0;
                *(ptr - 2) = (num17 - num4 * 27.0 - num18 * 9.0 - num10) / 27.0;
                *(ptr - 1) = (num19 - num5 * 27.0 - num20 * 9.0 - num11) / 27.0;
                *ptr = num18;
                *(ptr + 1) = num20;
                *(ptr + 2) = num10;
                *(ptr + 3) = num11;
                // This segment's end point becomes the next segment's start point, so the segments
                // join without a gap.
                num4 = num10;
                num5 = num11;
                num6 += 3;
                num7 += 3;
                ptr += 6;
                num = num8;
                if (num >= num2)
                {
                    break;
                }
            }
        }
        return num6;
    }

    /// <summary>
    /// Identifies the image type by comparing the leading bytes with fixed signatures in a set
    /// order and returns a numeric code for the first match, or 0 when none matches. Most checks
    /// read bytes up to index 10 directly, so the buffer must hold at least eleven bytes.
    /// </summary>
    internal unsafe static int GetImageFormat(byte* pImageData, int nImageDataSize)
    {
        byte b = *pImageData;
        if (b == 71 && *(pImageData + 1) == 73 && *(pImageData + 2) == 70 && *(pImageData + 3) == 56 && *(pImageData + 4) == 57 && *(pImageData + 5) == 97)
        {
            return 2;
        }
        if (b == 66 && *(pImageData + 1) == 77)
        {
            return 6;
        }
        byte b2 = *(pImageData + 1);
        if (b2 == 80 && *(pImageData + 2) == 78 && *(pImageData + 3) == 71)
        {
            return 75;
        }
        byte b3 = *(pImageData + 7);
        if (b3 == 74 && *(pImageData + 8) == 70 && *(pImageData + 9) == 73 && *(pImageData + 10) == 70)
        {
            return 10;
        }
        // The same four-byte signature is also accepted one byte earlier, starting at index 6, and
        // gives the same code.
        if (*(pImageData + 6) == 74 && b3 == 70 && *(pImageData + 8) == 73 && *(pImageData + 9) == 70)
        {
            return 10;
        }
        // This is the only check that consults nImageDataSize; the data must be longer than 45
        // bytes.
        if (nImageDataSize > 45 && b == 1 && b2 == 0 && *(pImageData + 2) == 0 && *(pImageData + 3) == 0)
        {
            return 116;
        }
        if (b == 215 && b2 == 205 && *(pImageData + 2) == 198 && *(pImageData + 3) == 154)
        {
            return 15;
        }
        return 0;
    }

    /// <summary>
    /// Sets the drawing's width and height from the extent's EMU values converted at the page DPI.
    /// A missing Cx or Cy leaves that field unchanged. The cast throws if element is not an Extent.
    /// </summary>
    internal static void ReadExtent(DocxInfo docxInfo, OpenXmlElement element, DocxDrawing docxDrawing)
    {
        Extent extent = (Extent)element;
        if (extent.Cx != null)
        {
            docxDrawing.width = EmuToPixels(docxInfo.pageDPI, extent.Cx.Value);
        }
        if (extent.Cy != null)
        {
            docxDrawing.height = EmuToPixels(docxInfo.pageDPI, extent.Cy.Value);
        }
    }

    /// <summary>
    /// Looks up a colour name among the first 12 theme colour entries and returns the stored hex
    /// value on the first name match. Only three names have fixed fallbacks when the theme has no
    /// match. Any other unknown name returns a single space, not null.
    /// </summary>
    internal static string GetThemeColorHex(DocxInfo docxInfo, string sColor)
    {
        for (int i = 0; i < 12; i++)
        {
            if (docxInfo.themeColor[i].clrName == sColor)
            {
                return docxInfo.themeColor[i].clrValue;
            }
        }
        if (sColor == "black")
        {
            return "000000";
        }
        if (sColor == "bg1")
        {
            return "FFFFFF";
        }
        if (sColor == "tx1")
        {
            return "000000";
        }
        return " ";
    }

    /// <summary>
    /// Resolves a solid fill to a colour, checking hex RGB, scheme, percentage RGB and system
    /// colour in that order; the first one present decides. baseColor must box a uint, or the
    /// unboxing cast throws.
    /// </summary>
    internal static uint GetSolidFillColor(DocxInfo docxInfo, SolidFill solidFill, ValueType baseColor)
    {
        if (solidFill.RgbColorModelHex != null)
        {
            return GetRgbHexColor(solidFill.RgbColorModelHex, (uint)baseColor);
        }
        if (solidFill.SchemeColor != null)
        {
            SchemeColor schemeColor = solidFill.SchemeColor;
            return GetSchemeColor(docxInfo, schemeColor, (uint)baseColor);
        }
        if (solidFill.RgbColorModelPercentage != null)
        {
            return GetRgbPercentageColor(solidFill.RgbColorModelPercentage);
        }
        // A system colour is not returned. Instead it is written into the current run properties,
        // and the function falls through to return baseColor.
        if (solidFill.SystemColor != null)
        {
            SystemColor systemColor = solidFill.SystemColor;
            docxInfo.docxRunPr.color = HexColorToUInt(systemColor.LastColor, 0u);
        }
        return (uint)baseColor;
    }

    /// <summary>
    /// Walks element and each following sibling, looking for shape guides named "adj" whose formula
    /// starts with "val". When several match, the value parsed from the last one wins. Siblings
    /// that are not shape guides are skipped.
    /// </summary>
    internal static void ReadAdjustValue(OpenXmlElement element, DocxDrawing shapeDraw)
    {
        if (element != null)
        {
            do
            {
                if (element is ShapeGuide)
                {
                    ShapeGuide shapeGuide = (ShapeGuide)element;
                    if (shapeGuide.Name.Value == "adj")
                    {
                        // A formula such as "val 50000" splits into "val" and "50000", and the
                        // second token is stored as 50000.0.
                        string[] array = SplitValue(shapeGuide.Formula.Value, " ");
                        if (array[0] == "val")
                        {
                            shapeDraw.adjustValue = Convert.ToDouble(array[1]);
                        }
                    }
                }
                element = element.NextSibling();
            }
            while (element != null);
        }
    }

    /// <summary>
    /// Copies the character, paragraph and table levels of bold, bold complex script, italic and
    /// italic complex script into des. Both objects and their toggle members must already exist,
    /// since only the values are assigned.
    /// </summary>
    internal static void CopyToggle(DocxToggle des, DocxToggle src)
    {
        des.bold.character = src.bold.character;
        des.boldCs.character = src.boldCs.character;
        des.italic.character = src.italic.character;
        des.italicCs.character = src.italicCs.character;
        des.bold.paragraph = src.bold.paragraph;
        des.boldCs.paragraph = src.boldCs.paragraph;
        des.italic.paragraph = src.italic.paragraph;
        des.italicCs.paragraph = src.italicCs.paragraph;
        des.bold.table = src.bold.table;
        des.boldCs.table = src.boldCs.table;
        des.italic.table = src.italic.table;
        des.italicCs.table = src.italicCs.table;
    }

    internal static int ReadGraphic(DocxInfo docxInfo, OpenXmlElement element, DocxDrawing docxDrawing)
    {
        Graphic graphic = (Graphic)element;
        if (graphic.GraphicData != null)
        {
            // Only the first child of GraphicData is handed on. A Graphic without GraphicData
            // returns 1 without reading anything.
            OpenXmlElement item = graphic.GraphicData.GetFirstChild<OpenXmlElement>();
            int num = ReadGraphicData(docxInfo, item, docxDrawing);
            // Any result other than 1 from ReadGraphicData is passed on; otherwise 1 is returned.
            if (num != 1)
            {
                return num;
            }
        }
        return 1;
    }

    /// <summary>
    /// Records a behind-text drawing in a list, but only while isInfo is set; otherwise nothing is
    /// added. The list is passed by ref so the new list created for the first entry reaches the
    /// caller. The count is not updated here, so the caller must keep it equal to the list length.
    /// </summary>
    internal static int AddImageBehindDoc(DocxInfo docxInfo, ref List<DocxDrawing> imageBehindDoc, int nImageBehindDoc, DocxDrawing docxDrawing)
    {
        if (docxInfo.flags.isInfo != 0)
        {
            // A count of 0 replaces the list with a new empty one, so any entries already in it
            // are discarded.
            if (nImageBehindDoc == 0)
            {
                imageBehindDoc = new List<DocxDrawing>();
            }
            imageBehindDoc.Add(new DocxDrawing());
            imageBehindDoc[nImageBehindDoc].height = docxDrawing.height;
            imageBehindDoc[nImageBehindDoc].width = docxDrawing.width;
            imageBehindDoc[nImageBehindDoc].x = docxDrawing.x;
            imageBehindDoc[nImageBehindDoc].y = docxDrawing.y;
            imageBehindDoc[nImageBehindDoc].xSimple = docxDrawing.xSimple;
            imageBehindDoc[nImageBehindDoc].ySimple = docxDrawing.ySimple;
            imageBehindDoc[nImageBehindDoc].bodyType = docxInfo.bodyType;
            imageBehindDoc[nImageBehindDoc].useSimple = docxDrawing.useSimple;
            imageBehindDoc[nImageBehindDoc].bShape = docxDrawing.bShape;
            imageBehindDoc[nImageBehindDoc].shapeInTable = docxInfo.flags.isTable;
            imageBehindDoc[nImageBehindDoc].currSection = docxInfo.curSectPr.secId;
            // A shape keeps its element and a picture keeps its picture id; the other field is
            // left at its default.
            if (docxDrawing.bShape == 1)
            {
                imageBehindDoc[nImageBehindDoc].shapeElement = docxDrawing.shapeElement;
            }
            else
            {
                imageBehindDoc[nImageBehindDoc].picId = docxDrawing.picId;
            }
        }
        // Always returns 1, including when isInfo is clear and nothing is added.
        return 1;
    }

    /// <summary>
    /// Same copy as AddImageBehindDoc, but without the isInfo check and without table or section data.
    /// inFrontImagesCount must equal the list's length.
    /// </summary>
    internal static void AddInFrontImage(DocxInfo docxInfo, ref List<DocxDrawing> inFrontImages, int inFrontImagesCount, DocxDrawing docxDrawing)
    {
        // A count of 0 replaces the list with a new empty one, dropping any entries the caller's
        // list still held.
        if (inFrontImagesCount == 0)
        {
            inFrontImages = new List<DocxDrawing>();
        }
        inFrontImages.Add(new DocxDrawing());
        inFrontImages[inFrontImagesCount].height = docxDrawing.height;
        inFrontImages[inFrontImagesCount].width = docxDrawing.width;
        inFrontImages[inFrontImagesCount].x = docxDrawing.x;
        inFrontImages[inFrontImagesCount].y = docxDrawing.y;
        inFrontImages[inFrontImagesCount].xSimple = docxDrawing.xSimple;
        inFrontImages[inFrontImagesCount].ySimple = docxDrawing.ySimple;
        inFrontImages[inFrontImagesCount].bodyType = docxInfo.bodyType;
        inFrontImages[inFrontImagesCount].useSimple = docxDrawing.useSimple;
        inFrontImages[inFrontImagesCount].bShape = docxDrawing.bShape;
        if (docxDrawing.bShape == 1)
        {
            inFrontImages[inFrontImagesCount].shapeElement = docxDrawing.shapeElement;
        }
        else
        {
            inFrontImages[inFrontImagesCount].picId = docxDrawing.picId;
        }
    }

    /// <summary>
    /// Lays out element and its following siblings, handling at most childLast − childFirst
    /// elements and stopping early at the end of the siblings. Inline drawings go to LayoutInline
    /// and anchored drawings to LayoutAnchor, while other elements are skipped. The return value is
    /// the result from the last drawing laid out, or 1 if none was.
    /// </summary>
    internal static int LayoutDrawing(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, bool isParent, int childFirst, int childLast)
    {
        int result = 1;
        for (int i = childFirst; i < childLast; i++)
        {
            if (element == null)
            {
                break;
            }
            // Each sibling gets a fresh, cleared DocxDrawing, so nothing carries over from one
            // element to the next.
            DocxDrawing docxDrawing = new DocxDrawing();
            ClearDrawing(docxDrawing);
            if (element is DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline)
            {
                result = LayoutInline(docxInfo, element, docxDrawing, docxPrgShapes);
            }
            else if (element is DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor)
            {
                result = LayoutAnchor(docxInfo, element, docxDrawing, docxPrgShapes);
            }
            // The child counter goes up for every sibling visited, including ones that are neither
            // inline nor anchor.
            if (isParent)
            {
                docxInfo.childElementsCount++;
            }
            element = element.NextSibling();
        }
        return result;
    }

    /// <summary>
    /// Parses a style string of "name:value" pairs separated by ";" into pictStyle. Entries are
    /// applied in order, so later entries overwrite earlier ones. Some entries read fields set by
    /// earlier ones: z-index reads position, and the percent sizes read the relative frames and
    /// wrap style. For positioned shapes it also counts or fills DocxPrgShapes entries, and it
    /// always returns 1.
    /// </summary>
    internal static int ParsePictureStyle(DocxInfo docxInfo, DocxPrgShapes docxPrgShapes, string styleValue, OpenXmlElement element, DocxPictureStyle pictStyle, int fGroup)
    {
        string[] array = SplitValue(styleValue, ";");
        for (int i = 0; i < array.Length; i++)
        {
            string[] array2 = SplitValue(array[i], ":");
            // Only the name is lowercased; values are compared case-sensitively, so "Hidden" does
            // not hide the picture.
            array2[0] = array2[0].ToLower();
            if (array2[0].Equals("height"))
            {
                pictStyle.height = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("width"))
            {
                pictStyle.width = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("visibility"))
            {
                if (array2[1] == "hidden")
                {
                    pictStyle.visibility = false;
                }
                else
                {
                    pictStyle.visibility = true;
                }
            }
            else if (array2[0].Equals("position"))
            {
                // Any position value other than the three listed falls back to static.
                pictStyle.position = MsoPosition.msoPositionStatic;
                if (array2[1] == "static")
                {
                    pictStyle.position = MsoPosition.msoPositionStatic;
                }
                else if (array2[1] == "absolute")
                {
                    pictStyle.position = MsoPosition.msoPositionAbsolute;
                }
                else if (array2[1] == "relative")
                {
                    pictStyle.position = MsoPosition.msoPositionRelative;
                }
            }
            else if (array2[0].Equals("mso-position-horizontal"))
            {
                if (array2[1] == "absolute")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionAbsolute;
                }
                else if (array2[1] == "left")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionLeft;
                }
                else if (array2[1] == "center")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionCenter;
                }
                else if (array2[1] == "right")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionRight;
                }
                else if (array2[1] == "inside")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionInside;
                }
                else if (array2[1] == "outside")
                {
                    pictStyle.positionHor = MsoPositionHorizontal.msoPositionOutside;
                }
            }
            else if (array2[0].Equals("mso-position-horizontal-relative"))
            {
                if (array2[1] == "margin")
                {
                    pictStyle.positionHorRel = MsoPositionRelative.msoRelativePositionMargin;
                }
                else if (array2[1] == "page")
                {
                    pictStyle.positionHorRel = MsoPositionRelative.msoRelativePositionPageArea;
                }
                else if (array2[1] == "text")
                {
                    pictStyle.positionHorRel = MsoPositionRelative.msoRelativePositionText;
                }
                else if (array2[1] == "char")
                {
                    pictStyle.positionHorRel = MsoPositionRelative.msoRelativePositionCharacter;
                }
            }
            else if (array2[0].Equals("mso-position-vertical"))
            {
                // The vertical alignment is stored in positionVerRel and the vertical frame in
                // positionVer.
                if (array2[1] == "absolute")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionAbsolute;
                }
                else if (array2[1] == "top")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionTop;
                }
                else if (array2[1] == "center")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionCenter;
                }
                else if (array2[1] == "bottom")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionBottom;
                }
                else if (array2[1] == "inside")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionInside;
                }
                else if (array2[1] == "outside")
                {
                    pictStyle.positionVerRel = MsoPositionVertical.msoPositionOutside;
                }
            }
            else if (array2[0].Equals("mso-position-vertical-relative"))
            {
                if (array2[1] == "margin")
                {
                    pictStyle.positionVer = MsoPositionRelative.msoRelativePositionMargin;
                }
                else if (array2[1] == "page")
                {
                    pictStyle.positionVer = MsoPositionRelative.msoRelativePositionPageArea;
                }
                else if (array2[1] == "text")
                {
                    pictStyle.positionVer = MsoPositionRelative.msoRelativePositionText;
                }
                else if (array2[1] == "line")
                {
                    pictStyle.positionVer = MsoPositionRelative.msoRelativePositionCharacter;
                }
            }
            else if (array2[0].Equals("mso-next-textbox"))
            {
                // The first character of the value is dropped, so "#a" is stored as "a".
                pictStyle.nextTextbox = array2[1].Remove(0, 1);
            }
            else if (array2[0].Equals("mso-fit-shape-to-text"))
            {
                // This only ever sets the flag to true; a false value leaves any earlier setting
                // in place.
                if (array2[1] == "t" || array2[1] == "L_TRUE" || array2[1] == "1")
                {
                    pictStyle.fitShapeToText = true;
                }
            }
            else if (array2[0].Equals("rotation"))
            {
                pictStyle.rotation = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("flip"))
            {
                if (array2[1] == "x")
                {
                    pictStyle.flipX = true;
                }
                else if (array2[1] == "y")
                {
                    pictStyle.flipY = true;
                }
            }
            else if (array2[0].Equals("z-index"))
            {
                pictStyle.zIndex = StringToInt(array2[1]);
                // Registration happens only while loading, with a shapes object that is not
                // drawing, and for a non-zero position. The position must appear earlier in the
                // string than z-index to be seen here.
                if (docxInfo.flags.isLoad != 0 && docxPrgShapes != null && !docxPrgShapes.drawShapes && pictStyle.position != 0)
                {
                    // First pass: only count the shape. Second pass: fill the next slot in the
                    // same order, up to the counted total. Shapes beyond the count are ignored.
                    if (!docxPrgShapes.getPrgShapes)
                    {
                        docxPrgShapes.shapesCount++;
                    }
                    else
                    {
                        uint curIndex;
                        if ((curIndex = docxPrgShapes.curIndex) < docxPrgShapes.shapesCount)
                        {
                            int num = (int)curIndex;
                            docxPrgShapes.curIndex = curIndex + 1;
                            docxPrgShapes.docxShapes[num] = new DocxShape();
                            docxPrgShapes.docxShapes[num].zIndex = pictStyle.zIndex;
                            // When the picture sits two levels below a Run, the Run is stored as
                            // the shape's element; otherwise the direct parent is.
                            if (element.Parent.Parent is DocumentFormat.OpenXml.Wordprocessing.Run)
                            {
                                docxPrgShapes.docxShapes[num].element = element.Parent.Parent;
                            }
                            else
                            {
                                docxPrgShapes.docxShapes[num].element = element.Parent;
                            }
                        }
                    }
                }
            }
            else if (array2[0].Equals("top"))
            {
                pictStyle.top = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("left"))
            {
                pictStyle.left = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("margin-top"))
            {
                pictStyle.marginTop = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("margin-left"))
            {
                pictStyle.marginLeft = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("mso-wrap-distance-left"))
            {
                pictStyle.wrapDistanceLeft = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("mso-wrap-distance-right"))
            {
                pictStyle.wrapDistanceRight = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("mso-wrap-distance-top"))
            {
                pictStyle.wrapDistanceTop = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("mso-wrap-distance-bottom"))
            {
                pictStyle.wrapDistanceBottom = MeasureToPixels(docxInfo, array2[1]);
            }
            else if (array2[0].Equals("mso-wrap-style"))
            {
                if (array2[1].Equals("none"))
                {
                    pictStyle.wrapTextInTextBox = 1;
                }
                else
                {
                    pictStyle.wrapTextInTextBox = 0;
                }
            }
            else if (array2[0].Equals("mso-left-percent"))
            {
                // The percent value goes through MeasureToPixels and is then divided by 1000, so
                // 500 becomes 0.5. The flag marks that a percent was given.
                pictStyle.leftPercent = MeasureToPixels(docxInfo, array2[1]) / 1000.0;
                pictStyle.bLeftPercent = 1;
            }
            else if (array2[0].Equals("mso-top-percent"))
            {
                pictStyle.topPercent = MeasureToPixels(docxInfo, array2[1]) / 1000.0;
                pictStyle.bTopPercent = 1;
            }
            else if (array2[0].Equals("v-text-anchor"))
            {
                pictStyle.textBoxAnchor = array2[1];
            }
            else if (array2[0].Equals("mso-width-percent"))
            {
                // Percent widths apply only in the main body, outside tables and without the
                // "none" wrap style. That wrap style must come earlier in the string to count.
                if (docxInfo.bodyType != DocxBodyType.type_Header && docxInfo.bodyType != DocxBodyType.type_Footer && docxInfo.flags.isTable == 0 && pictStyle.wrapTextInTextBox == 0)
                {
                    double num2 = Convert.ToDouble(array2[1]) / 1000.0;
                    pictStyle.percentWidth = num2;
                    // Only a positive percent relative to the page sets a width, for example 0.5 ×
                    // pageWidth 816 = 408. Any other case resets percentWidth to 0 and keeps the
                    // width already parsed.
                    if (num2 > 0.0)
                    {
                        if (pictStyle.positionHorRel == MsoPositionRelative.msoRelativePositionPageArea)
                        {
                            pictStyle.width = docxInfo.curSectPr.pageWidth * num2;
                        }
                        else
                        {
                            pictStyle.percentWidth = 0.0;
                        }
                    }
                    else
                    {
                        pictStyle.percentWidth = 0.0;
                    }
                }
            }
            else if (array2[0].Equals("mso-height-percent"))
            {
                if (docxInfo.bodyType != DocxBodyType.type_Header && docxInfo.bodyType != DocxBodyType.type_Footer && docxInfo.flags.isTable == 0 && pictStyle.wrapTextInTextBox == 0)
                {
                    double num3 = Convert.ToDouble(array2[1]) / 1000.0;
                    pictStyle.percentHeight = num3;
                    if (num3 > 0.0)
                    {
                        if (pictStyle.positionVer == MsoPositionRelative.msoRelativePositionPageArea)
                        {
                            pictStyle.height = docxInfo.curSectPr.pageHeight * num3;
                        }
                        else
                        {
                            pictStyle.percentHeight = 0.0;
                        }
                    }
                    else
                    {
                        pictStyle.percentHeight = 0.0;
                    }
                }
            }
        }
        // After all entries are parsed, a shape without a z-index, or with a z-index of 0, is
        // still registered through the same count-then-fill scheme, unless fGroup is 1.
        if (pictStyle.zIndex == 0L && fGroup != 1 && pictStyle.position != 0 && docxInfo.flags.isLoad != 0 && docxPrgShapes != null && !docxPrgShapes.drawShapes)
        {
            if (!docxPrgShapes.getPrgShapes)
            {
                docxPrgShapes.shapesCount++;
            }
            else
            {
                uint curIndex2;
                if ((curIndex2 = docxPrgShapes.curIndex) < docxPrgShapes.shapesCount)
                {
                    int num4 = (int)curIndex2;
                    docxPrgShapes.curIndex = curIndex2 + 1;
                    docxPrgShapes.docxShapes[num4] = new DocxShape();
                    docxPrgShapes.docxShapes[num4].zIndex = pictStyle.zIndex;
                    if (element.Parent.Parent is DocumentFormat.OpenXml.Wordprocessing.Run)
                    {
                        docxPrgShapes.docxShapes[num4].element = element.Parent.Parent;
                    }
                    else
                    {
                        docxPrgShapes.docxShapes[num4].element = element.Parent;
                    }
                }
            }
        }
        // Always returns 1; parsing results are only reported through pictStyle and docxPrgShapes.
        return 1;
    }
}
