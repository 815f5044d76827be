using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Xml;
using Path = System.Windows.Shapes.Path;

unsafe partial class CXPSReader
{
    /// <summary>
    /// Content types of the parts a repaired copy keeps, by file extension. Sequences are rebuilt and
    /// relationships are made anew, so neither is copied.
    /// </summary>
    private static readonly Dictionary<string, string> m_repairContentTypes = new Dictionary<string, string>
    {
        { ".fdoc", "application/vnd.ms-package.xps-fixeddocument+xml" },
        { ".fpage", "application/vnd.ms-package.xps-fixedpage+xml" },
        { ".dict", "application/vnd.ms-package.xps-resourcedictionary+xml" },
        { ".odttf", "application/vnd.ms-package.obfuscated-opentype" },
        { ".ttf", "application/vnd.ms-opentype" },
        { ".png", "image/png" },
        { ".jpg", "image/jpeg" },
        { ".jpeg", "image/jpeg" },
        { ".tif", "image/tiff" },
        { ".tiff", "image/tiff" },
        { ".wdp", "image/vnd.ms-photo" },
        { ".icc", "application/vnd.ms-color.iccprofile" },
        { ".psmdcp", "application/vnd.openxmlformats-package.core-properties+xml" },
    };

    /// <summary>
    /// The host's render call: hands page number (counted from 0) to the display list the host set in
    /// mCDLHandler. The engine's module is loaded by the first call that needs it (this one or
    /// GetMetadata's) and freed by CloseFile or Dispose.
    /// </summary>
    public bool ReadPage(int number, ushort* result)
    {
        if (!LoadCDLModule())
        {
            MakeErrorMessage("The display-list engine could not be loaded", result);
            return false;
        }
        return OpenDocReadPage(number, result);
    }

    private bool LoadCDLModule()
    {
        if (mCDLModule.Equals(IntPtr.Zero))
            mCDLModule = CDLImport.LoadLibrary(CDLImport.CDLModuleName);
        return !mCDLModule.Equals(IntPtr.Zero);
    }

    private void WriteSingleProperty(string name, string value)
    {
        if (LoadCDLModule())
        {
            fixed (char* pName = name, pValue = value)
                CDLImport.CDL_SetProperty(m_CDLHandler, (ushort*)pName, name.Length, (ushort*)pValue, value.Length);
        }
    }

    /// <summary>
    /// Starts the page's display list with its size, bleed box and language, then its background, if it
    /// has one. A solid background is also the colour painted under rasterized pens; white otherwise.
    /// </summary>
    private bool SetDLHeader(FixedPage page, Rect bleedBox)
    {
        m_pageSize = new Size(page.Width, page.Height);
        m_backgroundColor = Colors.White;
        if (page.Background != null && page.Background.GetType() == typeof(SolidColorBrush))
            m_backgroundColor = ((SolidColorBrush)page.Background).Color;

        double* box = stackalloc double[4];
        CopyRect(bleedBox, box);
        ushort* language = stackalloc ushort[m_pLanguageTag.Length + 1];
        ConvertToCharArray(m_pLanguageTag, language);
        bool ret = CDLImport.CDL_SetHeader(m_CDLHandler, page.Width, page.Height, box, language, m_pLanguageTag.Length) != 0;

        if (page.Background != null)
        {
            SetBrush(page.Background, false);
            PushElementType(ElementType.Geometry);
            ProcessPathGeometry(PathGeometry.CreateFromGeometry(new RectangleGeometry(new Rect(0, 0, page.Width, page.Height))), true, false);
            PopElementType();
        }
        return ret;
    }

    /// <summary>
    /// Walks the elements in drawing order and hands each to the engine under its render transform,
    /// clip, opacity and link: canvases by recursion, paths as geometry with their fill and stroke,
    /// glyph runs as text. What the engine cannot draw as vector data (MustRenderToBitmap) goes as a
    /// bitmap.
    /// </summary>
    private bool ProcessPageElements(UIElementCollection elements, FixedPage page)
    {
        bool ret = true;
        foreach (UIElement element in elements)
        {
            bool isCanvas = element.GetType() == typeof(Canvas);
            bool asBitmap = MustRenderToBitmap(element);
            Transform renderTransform = element.RenderTransform;
            PushTransform(renderTransform);
            if (element.Clip != null)
            {
                PushElementType(ElementType.Clip);
                ProcessClip(element.Clip);
                PopElementType();
            }
            double opacity = m_currentOpacity;
            // A canvas drawn as a bitmap carries its own opacity (RenderCanvasToDC).
            if (!(isCanvas && asBitmap))
                m_currentOpacity *= element.Opacity;
            Uri canvasHyperlink = m_canvasHyperlink;
            Uri navigateUri = FixedPage.GetNavigateUri(element);
            m_elementHyperlink = navigateUri != null ? navigateUri : m_canvasHyperlink;
            Uri hyperlink = (isCanvas && !asBitmap) ? null : m_elementHyperlink;
            if (hyperlink != null)
                SetHyperlink(hyperlink);

            if (asBitmap)
            {
                if (element.GetType() == typeof(Path))
                    RenderPathToBitmap((Path)element);
                else if (isCanvas)
                    RenderCanvasToBitmap((Canvas)element);
                else if (element.GetType() == typeof(Glyphs))
                    RenderTextToBitmap((Glyphs)element, false);
            }
            else if (isCanvas)
            {
                m_canvasHyperlink = m_elementHyperlink;
                ret = ProcessPageElements(((Canvas)element).Children, page) && ret;
            }
            else if (element.GetType() == typeof(Path))
                ProcessPath((Path)element);
            else if (element.GetType() == typeof(Glyphs))
                ProcessGlyphs((Glyphs)element);

            if (hyperlink != null)
                CDLImport.CDL_SetLink(m_CDLHandler, null, 0, -1, null);
            m_canvasHyperlink = canvasHyperlink;
            m_currentOpacity = opacity;
            if (element.Clip != null)
            {
                PopClip();
                CDLImport.CDL_PopClip(m_CDLHandler);
            }
            if (renderTransform != null)
                PopTransform();
        }
        return ret;
    }

    private void ProcessPath(Path path)
    {
        if (path.Data == null)
            return;
        PathGeometry pathGeom = GetPathGeometryFromGeometry(path.Data);
        if (path.Fill != null)
            SetBrush(path.Fill, false);
        if (path.Stroke != null)
            SetPen(MakePenFromPath(path));
        PushElementType(ElementType.Geometry);
        ProcessPathGeometry(pathGeom, path.Fill != null, path.Stroke != null);
        PopElementType();
    }

    /// <summary>
    /// Hands a glyph run to the engine as text: its characters and glyphs in pieces that one engine font
    /// maps alike (IsUniqueGlyphSet, DetermineLongestSameFontString), each at its origin with its advances
    /// and offsets, and the transform when it is not the identity. A run that is not one glyph per
    /// character, or is mirrored, goes as its glyph outline.
    /// </summary>
    private void ProcessGlyphs(Glyphs glyphs)
    {
        if (glyphs.Fill == null)
            return;
        GlyphRun run = glyphs.ToGlyphRun();
        if (run == null)
            return;
        string text = glyphs.UnicodeString;
        Transform transform = GetCurrentTransform();
        SetBrush(glyphs.Fill, false);
        if (string.IsNullOrEmpty(text) || run.GlyphIndices.Count != text.Length ||
            (run.ClusterMap != null && !IsOneToOneMapping(run.ClusterMap)) || CheckTransformForMirror(transform))
        {
            PushElementType(ElementType.Glyph);
            ProcessPathGeometry(GetPathGeometryFromGeometry(run.BuildGeometry()), true, false);
            PopElementType();
            return;
        }

        string fontName = null;
        bool same = IsUniqueGlyphSet(run, text, ref fontName);
        double* matrix = stackalloc double[6];
        bool transformGlyphs = ShouldTransformGlyphs(transform);
        if (transformGlyphs)
            CopyMatrix(transform.Value, matrix);
        string fontUri = run.GlyphTypeface.FontUri.ToString();
        // Odd bidi levels run right to left, so the origin of each piece moves left.
        double direction = (run.BidiLevel & 1) == 1 ? -1.0 : 1.0;
        double x = run.BaselineOrigin.X;

        ushort[] chars = new ushort[text.Length];
        ushort[] indices = new ushort[text.Length];
        double[] advances = new double[text.Length];
        double[] offsets = new double[2 * text.Length];
        for (int start = 0; start < text.Length; )
        {
            int end = same ? text.Length - 1 : DetermineLongestSameFontString(text, run, start, ref fontName);
            if (end < start)
                end = start;
            int count = end - start + 1;
            for (int i = 0; i < count; i++)
            {
                indices[i] = run.GlyphIndices[start + i];
                advances[i] = run.AdvanceWidths[start + i];
            }
            fixed (ushort* pChars = chars, pIndices = indices, pName = new ushort[fontName.Length + 1], pUri = new ushort[fontUri.Length + 1])
            fixed (double* pAdvances = advances, pOffsets = offsets)
            {
                ConvertToCharArray(text.Substring(start, count), pChars);
                bool linear = MakeLinearGlyphOffsetArray(run, pOffsets, start, end);
                ConvertToCharArray(fontName, pName);
                ConvertToCharArray(fontUri, pUri);
                CDLImport.CDL_SetFont(m_CDLHandler, pName, fontName.Length, pUri, fontUri.Length, run.FontRenderingEmSize, (int)run.GlyphTypeface.StyleSimulations);
                CDLImport.CDL_DrawText(m_CDLHandler, x, run.BaselineOrigin.Y, pChars, pIndices, count, pAdvances,
                                       linear ? null : pOffsets, transformGlyphs ? matrix : null, run.BidiLevel, run.IsSideways ? 1 : 0);
            }
            for (int i = 0; i < count; i++)
                x += direction * advances[i];
            start = end + 1;
        }
    }

    /// <summary>
    /// Rasterizes a canvas with its children (RenderCanvasToDC) over the bounds DetermineBounds gives,
    /// and hands the bitmap with a covering rectangle to the engine. A failed render sends nothing.
    /// </summary>
    private void RenderCanvasToBitmap(Canvas canvas)
    {
        try
        {
            PathGeometry totalGeometry = new PathGeometry();
            DetermineBounds(canvas.Children, ref totalGeometry);
            Rect renderBounds = totalGeometry.Bounds;

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext tempContext = drawingVisual.RenderOpen();
            RenderCanvasToDC(tempContext, canvas);
            tempContext.Close();

            int iScaleFactor = ComputeBitmapScaler(renderBounds);
            double dpi = iScaleFactor * 96.0;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)(renderBounds.Width * iScaleFactor), (int)(renderBounds.Height * iScaleFactor), dpi,
                                                            dpi, PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            ProcessTargetBitmap(rtb, renderBounds, false);
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Hands the link of the elements that follow to the engine. A link to a named target of this
    /// document (#name) goes with the target's page and band from the link-target tables; any other
    /// with page -1.
    /// </summary>
    private void SetHyperlink(Uri hyperlink)
    {
        string uri = hyperlink.OriginalString;
        int hash = uri.LastIndexOf('#');
        string name = uri.Substring(hash + 1);
        int targetPage;
        Rect targetRect;
        double* rect = stackalloc double[4];
        if (hash < 0 || m_linkTargetCollectionDict == null || !m_linkTargetCollectionDict.TryGetValue(name, out targetPage))
            targetPage = -1;
        else if (m_linkTargetRectCollectionDict.TryGetValue(name, out targetRect))
            CopyRect(targetRect, rect);
        fixed (char* pUri = uri)
            CDLImport.CDL_SetLink(m_CDLHandler, (ushort*)pUri, uri.Length, targetPage, rect);
    }

    /// <summary>
    /// Sends a geometry to the engine in page space, through its own transform and the current one:
    /// each figure as a move, then polylines and cubic Beziers (quadratic ones raised, arcs flattened),
    /// and a close. The element type on top of the stack tells the engine whether the path is drawn, a
    /// clip or a glyph outline; a clip is neither filled nor stroked.
    /// </summary>
    private void ProcessPathGeometry(PathGeometry pathGeometry, bool isFilled, bool isStroked)
    {
        Matrix matrix = GetPageMatrix(pathGeometry.Transform);
        double* cubic = stackalloc double[6];
        CDLImport.CDL_BeginPath(m_CDLHandler, (int)GetCurrentElementType(), (int)pathGeometry.FillRule);
        foreach (PathFigure figure in pathGeometry.Figures)
        {
            Point lastPoint = figure.StartPoint;
            m_currentPoint = matrix.Transform(lastPoint);
            CDLImport.CDL_MoveTo(m_CDLHandler, m_currentPoint.X, m_currentPoint.Y);
            foreach (PathSegment segment in figure.Segments)
            {
                PointCollection points = new PointCollection();
                bool isBezier = true;
                bool isQuadratic = false;
                Type segmentType = segment.GetType();
                if (segmentType == typeof(LineSegment))
                {
                    points.Add(((LineSegment)segment).Point);
                    isBezier = false;
                }
                else if (segmentType == typeof(PolyLineSegment))
                {
                    points = ((PolyLineSegment)segment).Points;
                    isBezier = false;
                }
                else if (segmentType == typeof(BezierSegment))
                {
                    BezierSegment bezier = (BezierSegment)segment;
                    points.Add(bezier.Point1);
                    points.Add(bezier.Point2);
                    points.Add(bezier.Point3);
                }
                else if (segmentType == typeof(PolyBezierSegment))
                    points = ((PolyBezierSegment)segment).Points;
                else if (segmentType == typeof(QuadraticBezierSegment))
                {
                    points.Add(((QuadraticBezierSegment)segment).Point1);
                    points.Add(((QuadraticBezierSegment)segment).Point2);
                    isQuadratic = true;
                }
                else if (segmentType == typeof(PolyQuadraticBezierSegment))
                {
                    points = ((PolyQuadraticBezierSegment)segment).Points;
                    isQuadratic = true;
                }
                else if (segmentType == typeof(ArcSegment))
                {
                    PathGeometry arc = new PathGeometry();
                    arc.Figures.Add(new PathFigure(lastPoint, new PathSegment[] { (PathSegment)segment.CloneCurrentValue() }, false));
                    foreach (PathFigure flatFigure in arc.GetFlattenedPathGeometry().Figures)
                        foreach (PathSegment flatSegment in flatFigure.Segments)
                        {
                            if (flatSegment.GetType() == typeof(PolyLineSegment))
                                foreach (Point p in ((PolyLineSegment)flatSegment).Points)
                                    points.Add(p);
                            else if (flatSegment.GetType() == typeof(LineSegment))
                                points.Add(((LineSegment)flatSegment).Point);
                        }
                    isBezier = false;
                }
                if (points.Count == 0)
                    continue;
                lastPoint = points[points.Count - 1];

                Point[] pagePoints = new Point[points.Count];
                points.CopyTo(pagePoints, 0);
                matrix.Transform(pagePoints);
                if (isQuadratic)
                {
                    Point[] cubicPoints = new Point[pagePoints.Length / 2 * 3];
                    Point b0 = m_currentPoint;
                    for (int i = 0; i + 1 < pagePoints.Length; i += 2)
                    {
                        QuadraticToCubic(b0, pagePoints[i], pagePoints[i + 1], cubic);
                        cubicPoints[i / 2 * 3] = new Point(cubic[0], cubic[1]);
                        cubicPoints[i / 2 * 3 + 1] = new Point(cubic[2], cubic[3]);
                        cubicPoints[i / 2 * 3 + 2] = new Point(cubic[4], cubic[5]);
                        b0 = pagePoints[i + 1];
                    }
                    pagePoints = cubicPoints;
                }
                // The current point leads the list, so the engine gets each piece with its start.
                double[] pointList = new double[2 * (pagePoints.Length + 1)];
                fixed (double* pPointList = pointList)
                {
                    ConvertToLinearPointList(new PointCollection(pagePoints), pPointList);
                    if (isBezier)
                        CDLImport.CDL_PolyBezier(m_CDLHandler, pPointList, pagePoints.Length + 1);
                    else
                        CDLImport.CDL_PolyLine(m_CDLHandler, pPointList, pagePoints.Length + 1);
                }
                m_currentPoint = pagePoints[pagePoints.Length - 1];
            }
            if (figure.IsClosed)
                CDLImport.CDL_ClosePath(m_CDLHandler);
        }
        CDLImport.CDL_EndPath(m_CDLHandler, isFilled ? 1 : 0, isStroked ? 1 : 0);
    }

    /// <summary>
    /// Hands a brush to the engine as the current fill or pen brush: its kind, tiling and transform
    /// (GetBrushAttributes), the last solid colour, the opacity, and for an image brush its pixels. A
    /// visual brush is rasterized (RenderVisualBrushToBitmap).
    /// </summary>
    private void SetBrush(Brush brush, bool isPen)
    {
        if (brush.GetType() == typeof(VisualBrush))
        {
            RenderVisualBrushToBitmap((VisualBrush)brush, isPen);
            return;
        }
        BrushType brushType;
        int tileMode;
        double* viewBox = stackalloc double[4];
        double* viewPort = stackalloc double[4];
        double* matrix = stackalloc double[6];
        GetBrushAttributes(brush, &brushType, viewBox, viewPort, &tileMode);
        if (brush.GetType() == typeof(SolidColorBrush))
            m_currentBrushColor = ((SolidColorBrush)brush).Color;
        CopyMatrix(GetPageMatrix(brush.Transform), matrix);
        CDLImport.CDL_SetBrush(m_CDLHandler, isPen ? 1 : 0, (int)brushType, ColorToArgb(m_currentBrushColor), m_currentOpacity * brush.Opacity,
                               viewBox, viewPort, tileMode, matrix);
        if (brushType == BrushType.Image)
            SetBitmapBits(BitmapSourceFromImageSource((ImageBrush)brush), isPen);
    }

    /// <summary>
    /// Hands the pen to the engine, its width scaled into page space, then its brush.
    /// </summary>
    private void SetPen(Pen pen)
    {
        Matrix matrix = GetPageMatrix(null);
        double[] dashes = new double[pen.DashStyle.Dashes.Count];
        pen.DashStyle.Dashes.CopyTo(dashes, 0);
        fixed (double* pDashes = dashes)
            CDLImport.CDL_SetPen(m_CDLHandler, pen.Thickness * Math.Sqrt(Math.Abs(matrix.Determinant)), (int)pen.StartLineCap, (int)pen.EndLineCap,
                                 (int)pen.DashCap, (int)pen.LineJoin, pen.MiterLimit, pDashes, dashes.Length, pen.DashStyle.Offset);
        SetBrush(pen.Brush, true);
    }

    /// <summary>
    /// Hands a rendered bitmap to the engine as the current fill or pen: an image brush whose whole
    /// bitmap covers bounds, with the given tiling.
    /// </summary>
    private void SetRenderedTargetBitmap(BitmapSource bitmap, Rect bounds, TileMode tileMode, bool isPen)
    {
        double* viewBox = stackalloc double[4];
        double* viewPort = stackalloc double[4];
        double* matrix = stackalloc double[6];
        viewBox[2] = bitmap.Width;
        viewBox[3] = bitmap.Height;
        CopyRect(bounds, viewPort);
        CopyMatrix(GetPageMatrix(null), matrix);
        CDLImport.CDL_SetBrush(m_CDLHandler, isPen ? 1 : 0, (int)BrushType.Image, ColorToArgb(m_currentBrushColor), m_currentOpacity,
                               viewBox, viewPort, (int)tileMode, matrix);
        SetBitmapBits(bitmap, isPen);
    }

    /// <summary>
    /// Sends a bitmap's pixels: palette images expanded to BGRA (ConvertPalettizedRaster), so the
    /// palette's alpha stays; others converted to Bgr24 or Bgra32 (MapPixelFormat).
    /// </summary>
    private void SetBitmapBits(BitmapSource bitmap, bool isPen)
    {
        int width = bitmap.PixelWidth;
        int height = bitmap.PixelHeight;
        int bitsPerPixel = bitmap.Format.BitsPerPixel;
        int stride;
        byte[] bits;
        if (bitmap.Palette != null && bitsPerPixel <= 8)
        {
            int sourceStride = (bitsPerPixel * width + 7) / 8;
            byte[] source = new byte[sourceStride * height];
            bitmap.CopyPixels(source, sourceStride, 0);
            stride = width * 4;
            bits = new byte[stride * height];
            fixed (byte* destination = bits)
                ConvertPalettizedRaster(source, bitsPerPixel, width, height, bitmap.Palette.Colors, destination);
            bitsPerPixel = 32;
        }
        else
        {
            PixelFormat format = MapPixelFormat(bitmap.Format);
            if (format != bitmap.Format)
                bitmap = BitmapSourceConversion(bitmap, format);
            bitsPerPixel = format.BitsPerPixel;
            stride = (width * bitsPerPixel + 7) / 8;
            bits = new byte[stride * height];
            bitmap.CopyPixels(bits, stride, 0);
        }
        fixed (byte* pBits = bits)
            CDLImport.CDL_SetBitmap(m_CDLHandler, isPen ? 1 : 0, width, height, bitsPerPixel, stride, pBits);
    }

    /// <summary>
    /// The transform from an element's (or a brush's or geometry's) own space to the page: its own
    /// transform, then the current one.
    /// </summary>
    private Matrix GetPageMatrix(Transform transform)
    {
        Matrix matrix = transform != null ? transform.Value : Matrix.Identity;
        Transform currentTransform = GetCurrentTransform();
        if (currentTransform != null)
            matrix = Matrix.Multiply(matrix, currentTransform.Value);
        return matrix;
    }

    private static void CopyMatrix(Matrix m, double* matrix)
    {
        matrix[0] = m.M11;
        matrix[1] = m.M12;
        matrix[2] = m.M21;
        matrix[3] = m.M22;
        matrix[4] = m.OffsetX;
        matrix[5] = m.OffsetY;
    }

    private static void CopyRect(Rect r, double* rect)
    {
        rect[0] = r.Left;
        rect[1] = r.Top;
        rect[2] = r.Right;
        rect[3] = r.Bottom;
    }

    private static uint ColorToArgb(Color c)
    {
        return (uint)((c.A << 24) | (c.R << 16) | (c.G << 8) | c.B);
    }

    /// <summary>
    /// Writes a repaired copy of m_hFileName to a temporary file and sets it as m_hRepairFilename: every
    /// part the archive still yields whole, with the content type its extension gives, the core
    /// properties, and a new document sequence over the fixed documents found as the start part.
    /// Returns false, and sets no repair file, when no fixed document is left.
    /// </summary>
    private bool RepairXPSFile()
    {
        string repairFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".xps");
        List<string> documents = new List<string>();
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(m_hFileName))
            using (Package package = Package.Open(repairFilename, FileMode.Create))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string contentType;
                    string extension = System.IO.Path.GetExtension(entry.FullName).ToLowerInvariant();
                    if (!m_repairContentTypes.TryGetValue(extension, out contentType))
                        continue;
                    try
                    {
                        MemoryStream data = new MemoryStream();
                        using (Stream entryStream = entry.Open())
                            entryStream.CopyTo(data);
                        Uri partUri = PackUriHelper.CreatePartUri(new Uri(entry.FullName, UriKind.Relative));
                        PackagePart part = package.CreatePart(partUri, contentType, CompressionOption.Normal);
                        using (Stream partStream = part.GetStream())
                            data.WriteTo(partStream);
                        if (extension == ".fdoc")
                            documents.Add(partUri.ToString());
                        else if (extension == ".psmdcp")
                            package.CreateRelationship(partUri, TargetMode.Internal, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
                    }
                    catch (Exception e) { } // a damaged part is left out
                }

                documents.Sort(StringComparer.Ordinal);
                PackagePart sequence = package.CreatePart(new Uri("/FixedDocumentSequence.fdseq", UriKind.Relative),
                                                          "application/vnd.ms-package.xps-fixeddocumentsequence+xml", CompressionOption.Normal);
                using (XmlWriter writer = XmlWriter.Create(sequence.GetStream()))
                {
                    writer.WriteStartElement("FixedDocumentSequence", "http://schemas.microsoft.com/xps/2005/06");
                    foreach (string document in documents)
                    {
                        writer.WriteStartElement("DocumentReference", "http://schemas.microsoft.com/xps/2005/06");
                        writer.WriteAttributeString("Source", document);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                package.CreateRelationship(sequence.Uri, TargetMode.Internal, "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
            }
        }
        catch (Exception e)
        {
            documents.Clear();
        }

        if (documents.Count == 0)
        {
            System.IO.File.Delete(repairFilename);
            return false;
        }
        m_hRepairFilename = repairFilename;
        return true;
    }
}
