/*
 * Reads an XPS package through WPF and turns each fixed page into drawing output: page elements
 * are walked with running state for the current point, brush colour, opacity, accumulated
 * transforms and clips, and vector data is flattened into caller-supplied double buffers. Elements
 * that cannot go out as plain vectors, such as gradient or masked fills, visual brushes and some
 * glyph fills, are drawn with a DrawingVisual into a RenderTargetBitmap and handed on as rasters.
 * Text runs are sorted into font entries so that within one entry a character always maps to a
 * single glyph. The expected order is to set mFileName, call OpenXPSFile (which also counts pages
 * and builds link targets), read pages, then CloseFile or Dispose. Open and page-read errors come
 * back as zero-terminated UTF-16 text in a caller buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Controls;
using System.Globalization;

unsafe partial class CXPSReader : IDisposable
{    
    /// <summary>
    /// Tags the kind of element being processed; RenderTextToBitmap and ProcessTargetBitmap push
    /// Geometry around their ProcessPathGeometry calls and pop it straight after, leaving the stack
    /// as they found it.
    /// </summary>
    private enum ElementType { Geometry, Clip, Glyph};
    /// <summary>
    /// Values written through the pointer by GetBrushAttributes; SolidColor is the default for any
    /// brush type not matched there.
    /// </summary>
    private enum BrushType { SolidColor, Image, Visual, LinearGradient, RadialGradient, Block};
    
    /// <summary>
    /// Path of the package to open; set through mFileName before OpenXPSFile, and opened again by
    /// OpenDocReadPage whenever no package is held.
    /// </summary>
    private string m_hFileName;
    /// <summary>
    /// Path of a repaired copy: OpenXPSFile falls back to it when the first open fails,
    /// PageReadRepairXPSFile reopens from it, and ReleaseResources deletes the file when the name
    /// is non-empty.
    /// </summary>
    private string m_hRepairFilename;
    private XpsDocument m_mXPSDoc;
    private FixedDocumentSequence m_mFixedDocumentSequence;
    /// <summary>
    /// Set from outside through mCDLHandler; closing only resets it to zero and frees nothing
    /// behind it.
    /// </summary>
    private IntPtr m_CDLHandler;
	/// <summary>
	/// Library handle released with CDLImport.FreeLibrary by both CloseFile and ReleaseResources,
	/// then zeroed so whichever runs second skips the release.
	/// </summary>
	private IntPtr mCDLModule;	
    /// <summary>
    /// Start point of the next segment; ConvertToLinearPointList writes it as the first pair of
    /// every point list.
    /// </summary>
    private Point m_currentPoint;
    private Color m_currentBrushColor;
    /// <summary>
    /// Painted behind pen rasters in RenderPathToBitmap(Geometry...) and in the Canvas branch of
    /// RenderVisualBrushToBitmap, so those bitmaps get an opaque base instead of transparency.
    /// </summary>
    private Color m_backgroundColor;
    private int m_debugCounter;

    /// <summary>
    /// Link target name to zero-based page index across all documents of the sequence, filled by
    /// MakeLinkTargetCollection; a second target with the same name makes Add throw.
    /// </summary>
    private Dictionary<string, int> m_linkTargetCollectionDict;
    /// <summary>
    /// Name to a page-normalized rectangle, added only for targets that are Paths, so it can hold
    /// fewer entries than the page dictionary.
    /// </summary>
    private Dictionary<string, Rect> m_linkTargetRectCollectionDict;
    /// <summary>
    /// Pop and Peek on this stack throw when it is empty, so every push needs exactly one matching
    /// pop.
    /// </summary>
    private readonly Stack<ElementType> m_elementType = new Stack<ElementType>();   
    bool m_isTiledImageFill;
    Size m_pageSize;

    /// <summary>
    /// Each entry is a CloneCurrentValue copy, so later changes to the page geometry do not reach a
    /// stored clip; PopClip and GetCurrentClip return null when the stack is empty.
    /// </summary>
    private readonly Stack<PathGeometry> m_clipStack = new Stack<PathGeometry>();
    int m_numPages;
    double m_currentOpacity;
    Uri m_canvasHyperlink;
    Uri m_elementHyperlink;
    /// <summary>
    /// Each entry holds the product of all transforms pushed so far, not only the element's own, so
    /// the top alone maps the current element to page space.
    /// </summary>
    private readonly Stack<Transform> m_transform = new Stack<Transform>();
    /// <summary>
    /// Per-document font entries keyed by the font part's file name, each mapping characters to
    /// glyph indices; IsUniqueGlyphSet creates and extends the list, DetermineLongestSameFontString
    /// reads it, CloseFile clears it.
    /// </summary>
    private List<CUniqueGlyphFont> mUniqueFontList;
    /// <summary>
    /// When set, TryOpenFile keeps the document sequence only in a local and leaves
    /// m_mFixedDocumentSequence null.
    /// </summary>
    private bool m_bOptomizeProcessingFormemory;
    /// <summary>
    /// Image load errors from BitmapSourceFromImageSource are appended here; it is only reset
    /// through msError.
    /// </summary>
    private string m_sError;
    private string m_pLanguageTag;
    private double m_fontheight;
    /// <summary>
    /// Values below 19 switch on extra cases in MustRenderToBitmap that raster partly transparent
    /// content.
    /// </summary>
    private int m_InterfaceVersion;

    /// <summary>
    /// Only primes fields; no package is opened until mFileName is set and OpenXPSFile runs.
    /// mCDLModule keeps its default zero, so closing before a module is set frees nothing.
    /// </summary>
    public CXPSReader(int InterfaceVersion)
	{
        m_InterfaceVersion = InterfaceVersion;
        m_hFileName = "";
        m_bOptomizeProcessingFormemory = false;
        m_fontheight = 0.0;
        m_CDLHandler = IntPtr.Zero;        
        m_debugCounter = 0;
        m_isTiledImageFill = false;
        m_numPages = 0;
        m_currentOpacity = 0.0;
        
    }
        
    /// <summary>
    /// Reached only through Dispose(true). Errors from closing the package are swallowed, including
    /// the case where no package was ever opened.
    /// </summary>
    private void ReleaseResources()
    {    
        // Clean up managed code
        try { m_mXPSDoc.Close();
        }
        catch (Exception e) { }; // ignore error

        // Clean up non-managed code
        if (!m_CDLHandler.Equals(IntPtr.Zero))
            m_CDLHandler = IntPtr.Zero;
        if (!mCDLModule.Equals(IntPtr.Zero))
        {
            CDLImport.FreeLibrary(mCDLModule);
            mCDLModule = IntPtr.Zero;
        }
        // The repaired copy is deleted only after the package has been closed, since the package
        // may have been opened from that very file.
        if (m_hRepairFilename != null && m_hRepairFilename.Length > 0)
            System.IO.File.Delete(m_hRepairFilename);

        // A collect, a wait for pending finalizers and a second collect, so objects kept alive
        // only for their finalizers are reclaimed within this call.
        System.GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }                   
    
    /// <summary>
    /// Returns true when the main file or, failing that, the repaired copy opens. TryOpenFile
    /// writes result only on failure, so after a successful second attempt result still holds the
    /// text of the first failure.
    /// </summary>
    public bool OpenXPSFile(ushort* result)
    {
        bool ret = TryOpenFile(m_hFileName, result);
        if( ret == false && m_hRepairFilename != null && m_hRepairFilename.Length > 0 )
            ret = TryOpenFile(m_hRepairFilename, result);
        return ret;
    }
  
    /// <summary>
    /// A count below one, as left by a failed open, also writes an error message into result; the
    /// count itself is returned either way.
    /// </summary>
    public int GetNumPages(ushort* result)
    {
        if (m_numPages < 1)
            MakeErrorMessage("No valid pages or content on page is invalid", result);
        return m_numPages;
    }
  
    /// <summary>
    /// Requires an open package. Each core property that is present is passed by name to
    /// WriteSingleProperty in a fixed order; absent ones are skipped, not written as empty.
    /// </summary>
    public void GetMetadata()
    {

        System.IO.Packaging.PackageProperties docProperties = m_mXPSDoc.CoreDocumentProperties;

        if (docProperties.Category != null)
            WriteSingleProperty("Category", docProperties.Category.ToString());

        if (docProperties.ContentStatus != null)
            WriteSingleProperty("ContentStatus", docProperties.ContentStatus.ToString());

        if (docProperties.ContentType != null)
            WriteSingleProperty("ContentType", docProperties.ContentType.ToString());

        // The nullable date is formatted through ToString on the nullable, which formats the held
        // DateTime in the current culture.
        if (docProperties.Created.HasValue)
            WriteSingleProperty("CreateDate", docProperties.Created.ToString());

        // Creator goes out under the key Author, as Created did under CreateDate, so downstream
        // keys differ from the package property names.
        if (docProperties.Creator != null)
            WriteSingleProperty("Author", docProperties.Creator.ToString());

        if (docProperties.Description != null)
            WriteSingleProperty("Description", docProperties.Description.ToString());

        if (docProperties.Identifier != null)
            WriteSingleProperty("Identifier", docProperties.Identifier.ToString());

        if (docProperties.Keywords != null)
            WriteSingleProperty("Keywords", docProperties.Keywords.ToString());

        if (docProperties.Language != null)
            WriteSingleProperty("Language", docProperties.Language.ToString());

        if (docProperties.LastModifiedBy != null)
            WriteSingleProperty("LastModifiedBy", docProperties.LastModifiedBy.ToString());

        if (docProperties.LastPrinted.HasValue)
            WriteSingleProperty("LastPrinted", docProperties.LastPrinted.ToString());

        if (docProperties.Modified.HasValue)
            WriteSingleProperty("Modified", docProperties.Modified.ToString());

        if (docProperties.Revision != null)
            WriteSingleProperty("Revision", docProperties.Revision.ToString());

        if (docProperties.Subject != null)
            WriteSingleProperty("Subject", docProperties.Subject.ToString());

        if (docProperties.Title != null)
            WriteSingleProperty("Title", docProperties.Title.ToString());

        if (docProperties.Version != null)
            WriteSingleProperty("Version", docProperties.Version.ToString());
    }
        
    /// <summary>
    /// Always returns true. Per-document font and link state is cleared first so the next open
    /// starts naming fonts afresh; the package and library are then released as in
    /// ReleaseResources, but the repaired file stays on disk.
    /// </summary>
    public bool CloseFile()
    {
        if(mUniqueFontList != null)
            mUniqueFontList.Clear();

        if (m_linkTargetCollectionDict != null)        
            m_linkTargetCollectionDict.Clear();                            
        
        CleanUp();
        
        // With no package held, Close throws and the catch absorbs it, so a second CloseFile
        // passes straight through this block.
        try
        {
            m_mXPSDoc.Close();
            IDisposable objXPS = m_mXPSDoc;
            if (objXPS != null)
                objXPS.Dispose();
            m_mXPSDoc = null;
        }
        catch (Exception e) { } // ignore error

        if (!m_CDLHandler.Equals(IntPtr.Zero))
            m_CDLHandler = IntPtr.Zero;
        if (!mCDLModule.Equals(IntPtr.Zero))
        {
            CDLImport.FreeLibrary(mCDLModule);
            mCDLModule = IntPtr.Zero;
        }

        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        return true;
    }
    
    public void SetOptomizeProcessingForMemory(bool bOptomizeProcessingFormemory)
    {
        m_bOptomizeProcessingFormemory = bOptomizeProcessingFormemory;
    }

    /// <summary>
    /// Reads a zero-terminated UTF-16 string from the pointer. Relative and non-file URIs count as
    /// valid whenever they parse; absolute file URIs fail when the local path has 260 or more
    /// characters or more than one colon, as in C:\x\a:b.
    /// </summary>
    public bool ValidateUri(ushort* uriString)
    {
        bool isValid;
        Uri uriResult = null;
        string stringUri = new string((char*)uriString);
        uriResult = null;
        isValid = Uri.TryCreate(stringUri, UriKind.RelativeOrAbsolute, out uriResult);

        if (isValid && uriResult.IsAbsoluteUri && uriResult.IsFile)
        {
            string path = uriResult.LocalPath;
            if (path.Length >= 260)
                isValid = false;

            else if (path.IndexOf(':') != path.LastIndexOf(':'))
                isValid = false;
        }
       
        return isValid;
    }


    public string mFileName { get { return m_hFileName; } set { m_hFileName = value; } }

    public string msError { get { return m_sError; } set { m_sError = value; } }
    
    /// <summary>
    /// Renders one page by zero-based index: opens the package when none is held, resets per-page
    /// state, sets the page header from the bleed box, walks the page children, then clears the
    /// stacks. Returns the ProcessPageElements result; any exception closes and drops the package
    /// and writes its message into result.
    /// </summary>
    private bool OpenDocReadPage(int number, ushort* result)
    {
        FixedPage page;
        bool ret = false;

        m_numPages = 0;
        m_debugCounter = 0;

        try
        {
            if ( m_mXPSDoc == null)
                m_mXPSDoc = new System.Windows.Xps.Packaging.XpsDocument(m_hFileName, System.IO.FileAccess.Read);

            XpsDocument mXPSDoc;
            if ((mXPSDoc = m_mXPSDoc) != null)
            {
                FixedDocumentSequence fds;
                if ((fds = mXPSDoc.GetFixedDocumentSequence()) != null)
                {
                    DocumentPaginator mDocumentPaginator;
                    if ((mDocumentPaginator = fds.DocumentPaginator) != null)
                    {
                        // Must run before element processing so the current point, brush, opacity
                        // and transform stack start from their defaults on every page.
                        InitializePageProperties();
                        DocumentPage mDocumentPage;
                        if ((mDocumentPage = mDocumentPaginator.GetPage(number)) != null)
                        {
                            page = (FixedPage)mDocumentPage.Visual;
                            if (page != null)
                            {
                                ret = SetDLHeader(page, mDocumentPage.BleedBox);

                                UIElementCollection fixedPageElements = page.Children;
                                ret = ProcessPageElements(fixedPageElements, page);

                                page.UpdateLayout();
                                // Clears transform and clip entries whose pushes were not popped,
                                // so no state carries into the next page.
                                CleanUp();
                            }
                        }
                    }
                    else throw new Exception("Invalid document structure");
                }
                else throw new Exception("Invalid document structure - reader");
            }
            else throw new Exception("Invalid document structure - xpsDoc");
        }
        catch (Exception e)
        {
            if (m_mXPSDoc != null)
                m_mXPSDoc.Close(); // if error occurs - release the package.
            m_mXPSDoc = null; // so the next page read reopens the file
            ret = false;
            MakeErrorMessage(e.Message, result);
        }
        finally
        {
            // Same collect, wait, collect sequence as in ReleaseResources, run on success and
            // failure alike.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        return ret;
    }

    private string mRepairFileName { get { return m_hRepairFilename; } set { m_hRepairFilename = value; } }
    
    private XpsDocument mXPSDoc { get { return m_mXPSDoc; } set { m_mXPSDoc = value; } }
    
    private FixedDocumentSequence mFixedDocumentSequence { get { return m_mFixedDocumentSequence; } set { m_mFixedDocumentSequence = value; } }    

    private Point mCurrentPoint { get { return m_currentPoint; } set { m_currentPoint = value; } }
    
    private Color mCurrentBrushColor { get { return m_currentBrushColor; } set { m_currentBrushColor = value; } }

    private Color mBackgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
    
    public IntPtr mCDLHandler { get { return m_CDLHandler; } set { m_CDLHandler = value; } }

    private Dictionary<string, int> mLinkTargetCollectionDict { get { return m_linkTargetCollectionDict; } set { m_linkTargetCollectionDict = value; } }

    private Dictionary<string, Rect> mLinkTargetRectCollectionDict { get { return m_linkTargetRectCollectionDict; } set { m_linkTargetRectCollectionDict = value; } }    

    private bool mIsTiledImageFill { get { return m_isTiledImageFill; } set { m_isTiledImageFill = value; } }

    private Size mPageSize { get { return m_pageSize; } set { m_pageSize = value; } }
 
    private double mCurrentOpacity { get { return m_currentOpacity; } set { m_currentOpacity = value; } }

    private Uri mCanvasHyperlink { get { return m_canvasHyperlink; } set { m_canvasHyperlink = value; } }

    private Uri mElementHyperlink { get { return m_elementHyperlink; } set { m_elementHyperlink = value; } }    

    #region Utility
    /* Standard Utility Routines */
    private void InitializePageProperties()
    {
        // Page defaults: origin point, mid grey brush, full opacity and an empty transform stack;
        // the clip stack is left to CleanUp, which runs after each page.
        Point currentPoint = m_currentPoint;
        currentPoint.X = 0.0;
        currentPoint.Y = 0.0;
        m_currentPoint = currentPoint;
        Color defaultColor = Color.FromRgb(128, 128, 128);
        m_currentBrushColor = defaultColor;
        m_currentOpacity = 1.0;
        m_transform.Clear();

        // The language tag comes from the current culture of the process, not from the document.
        m_pLanguageTag = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;   
    }

    /// <summary>
    /// Runs after each page and from CloseFile; the element type stack is left as it is.
    /// </summary>
    private void CleanUp()
    {
        m_transform.Clear();
        m_clipStack.Clear();
    }

    /// <summary>
    /// Writes the current point as the first pair followed by each point's X and Y, so the buffer
    /// must hold 2*(Count+1) doubles; points (1,2) and (3,4) with current point (0,0) give
    /// 0,0,1,2,3,4.
    /// </summary>
    unsafe private void ConvertToLinearPointList(PointCollection points, double* pointList)
    {
        pointList[0] =  m_currentPoint.X;
        pointList[1] =  m_currentPoint.Y;
        for (int i = 0; i < points.Count; i++)
        {
            pointList[2 * (i + 1)] =  points[i].X;
            pointList[(2 * (i + 1)) + 1] =  points[i].Y;
        }
    }

    /// <summary>
    /// Fills six doubles: the two cubic control points and the end point; the start point is not
    /// written because it equals b0. For b0=(0,0), b1=(3,3), b2=(6,0) this gives (2,2), (4,2),
    /// (6,0).
    /// </summary>
    unsafe private void QuadraticToCubic(Point b0, Point b1, Point b2, double* pointList)
    {
        // Quadratic to Cubic Bezier formilas :
        // Q0 = P0
        // Q1 = 2/3 P1 + 1/3 P0
        // Q2 = 2/3 P1 + 1/3 P2
        // Q3 = P2
        pointList[0] =  (1.0 / 3.0) * b0.X + (2.0 / 3.0) * b1.X;
        pointList[1] =  (1.0 / 3.0) * b0.Y + (2.0 / 3.0) * b1.Y;
        pointList[2] =  (2.0 / 3.0) * b1.X + (1.0 / 3.0) * b2.X;
        pointList[3] =  (2.0 / 3.0) * b1.Y + (1.0 / 3.0) * b2.Y;
        pointList[4] =  b2.X;
        pointList[5] =  b2.Y;
    }


    /// <summary>
    /// Decides whether an element goes out as a raster instead of vector data. Paths raster for
    /// gradient fills, an opacity mask, some tiled image fills and unfilled strokes whose brush is
    /// neither solid nor visual; a Canvas for an opacity mask. Brush kinds are matched by exact
    /// type, so subclasses match none of the cases.
    /// </summary>
    private bool MustRenderToBitmap(UIElement element)
    {
        bool mustRender = false;
        if (element.GetType() == typeof(Path))
        {
            Path path = (Path)element;
            
            if (path.Fill != null)
            {
                if (path.Fill.GetType() == typeof(LinearGradientBrush) ||
                    path.Fill.GetType() == typeof(RadialGradientBrush))
                {
                    mustRender = true;
                }
                else if (path.OpacityMask == null && path.Opacity == 1.0 && path.Fill.GetType() == typeof(ImageBrush))
                { 
                    // Image fills are tested only on fully opaque, unmasked paths: a stroked path
                    // with any tiling, or an unstroked one with exactly TileMode.Tile, needs a
                    // raster, so FlipX or FlipY without a stroke stays vector.
                    ImageBrush ib = (ImageBrush)(path.Fill);
                    if (ib.TileMode != TileMode.None && path.Stroke != null)
                    {
                        mustRender = true;
                    }
                    else if (ib.TileMode == TileMode.Tile && path.Stroke == null)
                    {
                        mustRender = true;
                    }
                }
            }
            // An opacity mask forces a raster whatever the fill checks decided.
            mustRender = (path.OpacityMask != null) ? true : mustRender;
            // Below interface version 19 a translucent path with a visual brush fill is rastered
            // too; the stroke checks below add similar version-gated cases for translucent solid
            // strokes, solid fills with alpha 10 or less, and image fills whose opacity differs
            // from the stroke's.
            if (m_InterfaceVersion < 19 && path.Opacity < 1.0 && path.Fill != null)
            {
                if (path.Fill.GetType() == typeof(VisualBrush))
                    mustRender = true;
            }

            // A visual brush stroke skips every stroke case, keeping whatever was decided above.
            if (path.Stroke != null && path.Stroke.GetType() != typeof(VisualBrush))
            {
                if (path.Fill == null && (path.Stroke.GetType() == typeof(SolidColorBrush)))
                {
                    SolidColorBrush solidCol = (SolidColorBrush)path.Stroke;
                    if (m_InterfaceVersion < 19)
                    {
                        if (solidCol.Color.A < 255)
                            mustRender = true;
                    }
                }
                else if (path.Fill == null && path.Stroke.GetType() != typeof(SolidColorBrush))
                {
                    mustRender = true;
                }
                else if (path.Fill != null && path.Fill.GetType() == typeof(SolidColorBrush))
                {
                    SolidColorBrush solidCol = (SolidColorBrush)path.Fill;
                    if (m_InterfaceVersion < 19)
                    {
                        if (solidCol.Color.A <= 10)
                            mustRender = true;
                    }
                        
                }
                else if (m_InterfaceVersion < 19 && path.Fill != null && path.Fill.GetType() == typeof(ImageBrush) &&
                         path.OpacityMask == null && path.Opacity != path.Stroke.Opacity)
                {
                    mustRender = true;
                }
                
            }            
        }
        else if( element.GetType() == typeof(Canvas) )
        {            
            Canvas canvas = (Canvas)(element);
            // Canvas opacity below one counts only for interface versions below 19; an opacity
            // mask counts for all versions.
            if ((m_InterfaceVersion < 19 && canvas.Opacity < 1.0) || (canvas.OpacityMask != null))
                mustRender = true;            
        }
        else if (element.GetType() == typeof(Glyphs))
        {
            Glyphs  glyphs = (Glyphs)element;
            // For Glyphs, a visual brush mask keeps the earlier decision while any other mask type
            // forces a raster; likewise any fill other than a solid colour forces one.
            if( glyphs.OpacityMask != null )
                mustRender = (glyphs.OpacityMask.GetType() == typeof(VisualBrush)) ? mustRender : true;
        
            if( glyphs.Fill != null )
                mustRender = ( glyphs.Fill.GetType() == typeof(SolidColorBrush) ) ? mustRender : true;
        }

        return mustRender;
    }

    /// <summary>
    /// Returns the same object when it is already a PathGeometry, so callers may hold the element's
    /// own geometry; every other geometry kind is converted into a new PathGeometry.
    /// </summary>
    private PathGeometry GetPathGeometryFromGeometry(Geometry geometry)
    {
        PathGeometry toReturn;
        
        Type geometryType = geometry.GetType();
        if (typeof(PathGeometry) == geometryType)
            toReturn = (PathGeometry)geometry;
        else
            toReturn = System.Windows.Media.PathGeometry.CreateFromGeometry(geometry);

        return toReturn;
    }

    /// <summary>
    /// The clip stack gets a detached copy while ProcessPathGeometry receives the geometry itself,
    /// so the stored clip keeps the values it had when processed.
    /// </summary>
    private void ProcessClip(Geometry geometry)
    {
        PathGeometry clipPath = GetPathGeometryFromGeometry(geometry);
        PathGeometry clip = clipPath.CloneCurrentValue();
        m_clipStack.Push(clip);
        ProcessPathGeometry(clipPath, false, false);
    }

    /// <summary>
    /// Returns a FormatConvertedBitmap wrapping the source with the given destination format; the
    /// source is not modified.
    /// </summary>
    private BitmapSource BitmapSourceConversion(BitmapSource srcBitmap, PixelFormat format)
    {
        FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
        newFormatedBitmapSource.BeginInit();

        newFormatedBitmapSource.Source = srcBitmap;
        newFormatedBitmapSource.DestinationFormat = format;

        newFormatedBitmapSource.EndInit();

        return newFormatedBitmapSource;
    }


    /// <summary>
    /// Formats in the listed set map to Bgr24, and any other, such as Pbgra32 or Bgra32, maps to
    /// Bgra32, so the result is always one of those two.
    /// </summary>
    private PixelFormat MapPixelFormat(PixelFormat format)
    {
        PixelFormat formatToReturn = PixelFormats.Bgr24;

        if (format == PixelFormats.Bgr101010)
        {}
        else if (format == PixelFormats.Bgr24)
        {}
        else if (format == PixelFormats.Bgr32)
        {}
        else if (format == PixelFormats.Bgr555)
        {}
        else if (format == PixelFormats.Bgr565)
        {}
        else if (format == PixelFormats.Cmyk32)
        {}
        else if (format == PixelFormats.Gray16)
        {}
        else if (format == PixelFormats.Gray2)
        {}
        else if (format == PixelFormats.Gray8)
        {}
        else if (format == PixelFormats.Indexed1)
        {}
        else if (format == PixelFormats.Indexed2)
        {}
        else if (format == PixelFormats.Indexed4)
        {}
        else if (format == PixelFormats.Indexed8)
        {}
        else if (format == PixelFormats.Rgb128Float)
        {}
        else if (format == PixelFormats.Rgb24)
        {}
        else if (format == PixelFormats.Rgb48)
        {}
        else 
            formatToReturn = PixelFormats.Bgra32;

        return formatToReturn;
    }

    private void PushElementType(ElementType t)
    {
        m_elementType.Push(t);
    }

    /// <summary>
    /// Pop and Peek throw InvalidOperationException on an empty stack.
    /// </summary>
    private ElementType PopElementType()
    {
        return m_elementType.Pop();
    }

    private ElementType GetCurrentElementType()
    {
        return m_elementType.Peek();
    }

    /// <summary>
    /// A null transform pushes nothing, so the caller must skip the matching PopTransform in that
    /// case. Otherwise the new matrix applies t first and then the accumulated one: a translate of
    /// 10 pushed under a scale of 2 maps x=1 to (1+10)*2 = 22.
    /// </summary>
    private void PushTransform(Transform t)
    {
        if (t != null)
        {
            Transform currentTransform = GetCurrentTransform();
            if (currentTransform == null)
                m_transform.Push(t);
            else
            {
                Matrix newMatrix = Matrix.Multiply(t.Value, currentTransform.Value);
                m_transform.Push(new MatrixTransform(newMatrix));
            }
        }
    }

    /// <summary>
    /// Throws on an empty stack, unlike PopClip, which returns null.
    /// </summary>
    private Transform PopTransform()
    {
        return m_transform.Pop();
    }

    private Transform GetCurrentTransform()
    {
        if (m_transform.Count > 0)
            return m_transform.Peek();
        else
            return null;
    }

    /// <summary>
    /// Always returns true; its arguments are not inspected.
    /// </summary>
    private Boolean ValidateFixedPage(FixedPage fp, DocumentPage page, ushort* result)
    {
        return true;
    }

    /// <summary>
    /// Each push needs a matching PopClip; ProcessClip pushes onto the same stack without going
    /// through here.
    /// </summary>
    private void PushClip(PathGeometry p)
    {
        PathGeometry clip = p.CloneCurrentValue(); // more deep copy 
        m_clipStack.Push(clip);
    }

    private PathGeometry PopClip()
    {
        if (m_clipStack.Count > 0)
        {
            return m_clipStack.Pop();
        }

        return null;
    }

    private PathGeometry GetCurrentClip()
    {
        if (m_clipStack.Count > 0)
        {
            return m_clipStack.Peek();
        }
        return null;
    }

    private int GetClipStackSize()
    {
        return m_clipStack.Count;
    }

    /// <summary>
    /// viewBox and viewPort must each hold four doubles as left, top, right, bottom, written only
    /// for image and visual brushes; for any other brush tileMode is -1 and both arrays are left
    /// untouched.
    /// </summary>
    unsafe private void GetBrushAttributes(Brush brush, BrushType* brushType, double* viewBox, double* viewPort, int* tileMode)
    {
        *brushType = BrushType.SolidColor;

        if (brush.GetType() == typeof(ImageBrush))
            *brushType = BrushType.Image;
        else if (brush.GetType() == typeof(VisualBrush))
            *brushType = BrushType.Visual;
        else if (brush.GetType() == typeof(LinearGradientBrush))
            *brushType = BrushType.LinearGradient;
        else if (brush.GetType() == typeof(RadialGradientBrush))
            *brushType = BrushType.RadialGradient;
        *tileMode = -1;
        if (brush.GetType() == typeof(VisualBrush) || brush.GetType() == typeof(ImageBrush))
        {
            System.Windows.Media.TileBrush tb = (System.Windows.Media.TileBrush)(brush);
            Rect viewBoxRect = tb.Viewbox;
            Rect viewPortRect = tb.Viewport;
            *tileMode = (int)(tb.TileMode);
            viewBox[0] = viewBoxRect.Left;
            viewBox[1] = viewBoxRect.Top;
            viewBox[2] = viewBoxRect.Right;
            viewBox[3] = viewBoxRect.Bottom;

            viewPort[0] = viewPortRect.Left;
            viewPort[1] = viewPortRect.Top;
            viewPort[2] = viewPortRect.Right;
            viewPort[3] = viewPortRect.Bottom;
      
        }
    }

    /// <summary>
    /// Expands 1, 2, 4 or 8 bit palette indices into four bytes per pixel in B, G, R, A order.
    /// Source rows are padded to whole bytes and the high bits of each byte hold the leftmost
    /// pixel; destination needs width*height*4 bytes and every index must lie inside colors.
    /// </summary>
    unsafe private void ConvertPalettizedRaster(Byte[] source, int bitsPerPixel, int bitmapWidth, int bitmapHeight, System.Collections.Generic.IList<Color> colors, byte* destination)
    {
        int pDestPos = 0;
        int colorIndex;
        int pixelX;
        int pixelY;
        int srcRowOffset;
        byte sourceByte;
        byte mask = 0;
        int pixelsPerByte = 8 / bitsPerPixel;
        int shiftAmount = 8 - bitsPerPixel;

        // Switching on bitsPerPixel minus one picks the mask for the top pixel of a byte: 1 bit
        // gives 0x80, 2 bits 0xC0, 4 bits 0xF0, 8 bits 0xFF.
        switch (bitsPerPixel - 1)
        {
            case 0:
                mask = (byte)0x80;
                break;
            case 1:
                mask = (byte)0xc0;
                break;
            case 3:
                mask = (byte)0xf0;
                break;
            case 7:
                mask = (byte)0xff;
                break;
            default:
                break;
        }

        // Row stride rounded up to whole bytes: 2 bits per pixel at width 5 gives (10+7)/8 = 2
        // bytes, holding 8 slots of which the last 3 are skipped by the xPos check.
        int srcRowBytes = (bitsPerPixel * bitmapWidth + 7) / 8;
        for (pixelY = 0, srcRowOffset = 0; pixelY < bitmapHeight; pixelY++, srcRowOffset += srcRowBytes)
        {
            int xPos = 0;
            for (int byteNum = 0; byteNum < srcRowBytes; byteNum++)
            {
                sourceByte = source[srcRowOffset + byteNum];
                for (int pixelInByte = 0; pixelInByte < pixelsPerByte; pixelInByte++)
                {
                    if (xPos >= bitmapWidth)
                        break;
                    // Mask and shift turn the top bits into the index, then the byte is shifted
                    // left so the next pixel moves up; with 2 bits, byte 0x1B yields indices 0, 1,
                    // 2, 3.
                    colorIndex = (sourceByte & mask) >> shiftAmount;
                    Color c = colors[colorIndex];
                    destination[pDestPos] = c.B;
                    destination[pDestPos + 1] = c.G;
                    destination[pDestPos + 2] = c.R;
                    destination[pDestPos + 3] = c.A;
                    pDestPos += 4;
                    sourceByte = (byte)((uint)sourceByte << bitsPerPixel);
                    xPos++;
                }
            }
        }
    }

    /// <summary>
    /// Copies characters without a terminator; the buffer must hold at least text.Length entries.
    /// </summary>
    unsafe private void ConvertToCharArray(string text, ushort* charArray)
    {
        for (int i = 0; i < text.Length; i++)
            charArray[i] = text[i];
    }

    /// <summary>
    /// Rasters one Path at its own render bounds, shifted so the bounds' top-left lands at the
    /// bitmap origin, and hands the bitmap to ProcessTargetBitmap as a fill. Any exception drops
    /// the element without output.
    /// </summary>
    private void RenderPathToBitmap(Path path)
    {
        System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
        try
        {
            System.Windows.Media.DrawingContext tempContext = drawingVisual.RenderOpen();

            Pen pen = MakePenFromPath(path);

            System.Windows.Media.Geometry geom = path.Data;
            PathGeometry pathGeom = GetPathGeometryFromGeometry(geom);
            Rect renderBounds = new Rect();
            if (pen != null)
                renderBounds = pathGeom.GetRenderBounds(pen, 0.01, ToleranceType.Absolute);
            else
                renderBounds = pathGeom.Bounds;
            System.Windows.Media.TranslateTransform tr = new System.Windows.Media.TranslateTransform(-renderBounds.Left, -renderBounds.Top);
            tempContext.PushTransform(tr);
            if (path.OpacityMask != null)
                tempContext.PushOpacityMask(path.OpacityMask);

            tempContext.DrawGeometry(path.Fill, pen, pathGeom);
            tempContext.Close();

            // limit bitmap size to avoid unreasonably large bitmaps
            int iScaleFactor = ComputeBitmapScaler(renderBounds);
            PixelFormat pixelFormat = PixelFormats.Pbgra32;
            // Pixel size and DPI scale together, so the bitmap still covers the same area in
            // device-independent units: bounds of 100 by 50 with a factor of 2 give 200 by 100
            // pixels at 192 dpi.
            double dpi = iScaleFactor * 96.0;
            double fScaleFactor = (double)iScaleFactor;
            System.Windows.Media.Imaging.RenderTargetBitmap rtb = new System.Windows.Media.Imaging.RenderTargetBitmap((int)(renderBounds.Width * fScaleFactor), (int)(renderBounds.Height * fScaleFactor), dpi,
                                                                                                dpi, pixelFormat);
            rtb.Render(drawingVisual);

            // ProcessTargetBitmap takes a bitmap with various width and height and roster render to the rectangle that enclosed it
            ProcessTargetBitmap(rtb, renderBounds, false);
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Same rastering as the Path overload but from separate parts; with isPen the bounds are first
    /// painted in m_backgroundColor and the bitmap goes on as a pen raster, for which
    /// ProcessTargetBitmap emits no fill rectangle.
    /// </summary>
    private ImageBrush RenderPathToBitmap(Geometry pathGeometry, Brush opacityMask, Brush b, Pen p, bool isPen)
    {
        // write the element to a image, to ensure uniformity throughout the file.
        Rect renderBounds;
        ImageBrush toReturn = null;

        System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
        try
        {
            System.Windows.Media.DrawingContext tempContext = drawingVisual.RenderOpen();

            renderBounds = new Rect();
            if (p != null)
                renderBounds = pathGeometry.GetRenderBounds(p, 0.01, ToleranceType.Absolute);
            else
                renderBounds = pathGeometry.Bounds;
            System.Windows.Media.TranslateTransform tr = new System.Windows.Media.TranslateTransform(-renderBounds.Left, -renderBounds.Top);
            tempContext.PushTransform(tr);
            // The background is drawn before the opacity mask is pushed, so the mask does not
            // apply to it.
            if (isPen)
            {
                Color c = m_backgroundColor;
                tempContext.DrawRectangle(new SolidColorBrush(c), null, renderBounds);
            }
            if (opacityMask != null)
                tempContext.PushOpacityMask(opacityMask);
            GeometryDrawing pathGeometryDrawing = new GeometryDrawing(b, p, pathGeometry);
            tempContext.DrawDrawing(pathGeometryDrawing);
            tempContext.Close();

            // limit bitmap size to avoid unreasonably large bitmaps
            int iScaleFactor = ComputeBitmapScaler(renderBounds);
            PixelFormat pixelFormat = PixelFormats.Pbgra32;
            double dpi = iScaleFactor * 96.0;
            double fScaleFactor = (double)iScaleFactor;

            System.Windows.Media.Imaging.RenderTargetBitmap rtb = new System.Windows.Media.Imaging.RenderTargetBitmap((int)(renderBounds.Width * fScaleFactor), (int)(renderBounds.Height * fScaleFactor), dpi,
                                                                                                dpi, pixelFormat);
            rtb.Render(drawingVisual);

            // ProcessTargetBitmap takes a bitmap with various width and height and roster render to the rectangle that enclosed it
            ProcessTargetBitmap(rtb, renderBounds, isPen);
        }
        catch (Exception e)
        {
        }
        return toReturn;
    }

    /// <summary>
    /// Returns true when the brush visual was a Path, Canvas or Glyphs and went down a raster path;
    /// a null visual or any other type returns false with nothing emitted.
    /// </summary>
    private bool RenderVisualBrushToBitmap(VisualBrush brush, bool isPen)
    {
        Path path;
        bool rendered = false;
        Canvas currentCanvas;

        Visual v = brush.Visual;
        if (v != null)
        {
            if (v.GetType() == typeof(Path))
            {
                RenderPathToBitmap((Path)v);
                rendered = true;
            }
            else if (v.GetType() == typeof(Canvas))
            {
                // Only direct Path children of the Canvas are drawn, each shifted by its own
                // bounds' top-left, so every path is placed relative to its own corner rather than
                // the canvas origin.
                currentCanvas = (Canvas)(v);
                System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                DrawingContext newDrawingContext = drawingVisual.RenderOpen();

                SolidColorBrush bkBrush;
                if (!isPen)
                    bkBrush = new SolidColorBrush(Colors.Transparent);
                else
                    bkBrush = new SolidColorBrush(m_backgroundColor);

                // The background covers the brush Viewbox: transparent for fills, the background
                // colour for pens.
                newDrawingContext.DrawRectangle(bkBrush, null, brush.Viewbox);
                System.Collections.IEnumerator childEnumerator = currentCanvas.Children.GetEnumerator();
                while (childEnumerator.MoveNext())
                {
                    UIElement childElement = (UIElement)childEnumerator.Current;
                    if (childElement.GetType() == typeof(Path))
                    {
                        path = (Path)(childElement);

                        Geometry pathData = path.Data;
                        PathGeometry pathGeom = GetPathGeometryFromGeometry(pathData);
                        Pen p = MakePenFromPath(path);

                        Rect renderBounds = pathGeom.GetRenderBounds(p, 0.01, ToleranceType.Absolute);
                        System.Windows.Media.TranslateTransform tr =
                            new System.Windows.Media.TranslateTransform(-renderBounds.Left, -renderBounds.Top);
                        newDrawingContext.PushTransform(tr);
                        if (path.OpacityMask != null)
                            newDrawingContext.PushOpacityMask(path.OpacityMask);
                        GeometryDrawing pathGeometryDrawing = new GeometryDrawing(path.Fill, p, pathGeom);
                        newDrawingContext.DrawDrawing(pathGeometryDrawing);

                        // Pops run in reverse order of the pushes, the optional mask first and
                        // then the translate, so the next child starts from an untransformed
                        // context.
                        if (path.OpacityMask != null)
                            newDrawingContext.Pop();
                        newDrawingContext.Pop();
                    }
                }

                newDrawingContext.Close();

                // limit bitmap size to avoid unreasonably large bitmaps
                int iScaleFactor = ComputeBitmapScaler(brush.Viewport);
                // Unlike the path rasters, size and scale come from the brush Viewport, and the
                // brush TileMode is passed on with the bitmap.
                PixelFormat pixelFormat = PixelFormats.Pbgra32;
                double dpi = iScaleFactor * 96.0;
                double fScaleFactor = (double)iScaleFactor;

                System.Windows.Media.Imaging.RenderTargetBitmap rtb =
                    new System.Windows.Media.Imaging.RenderTargetBitmap(
                        (int)(brush.Viewport.Width * fScaleFactor), (int)(brush.Viewport.Height * fScaleFactor), dpi, dpi,
                        pixelFormat);
                rtb.Render(drawingVisual);

                SetRenderedTargetBitmap(rtb, brush.Viewport, brush.TileMode, isPen);
                rendered = true;
            }
            else if (v.GetType() == typeof(Glyphs))
            {
                Glyphs glyphs = (Glyphs)v;
                RenderTextToBitmap(glyphs, isPen);
                rendered = true;
            }
        }
        return rendered;
    }

    /// <summary>
    /// Rasters a Glyphs element by way of its outline geometry; Glyphs.Fill must be non-null. After
    /// a raster, fills but not pens also pass the outline to ProcessPathGeometry under a Geometry
    /// element type.
    /// </summary>
    private void RenderTextToBitmap(Glyphs glyphs, bool isPen)
    {
        Geometry renderGeom = glyphs.ToGlyphRun().BuildGeometry();
        PathGeometry pathGeom = GetPathGeometryFromGeometry(renderGeom);

        bool rastered;
        // A visual brush fill rasters the brush's own visual; any other fill rasters the outline
        // painted with that brush and the glyphs' opacity mask.
        if (glyphs.Fill.GetType() == typeof(VisualBrush))
            rastered = RenderVisualBrushToBitmap((VisualBrush)glyphs.Fill, isPen);
        else
        {
            RenderPathToBitmap(renderGeom, glyphs.OpacityMask, glyphs.Fill, null, isPen);
            rastered = true;
        }
        if (rastered)
        {
            if (!isPen && pathGeom != null)
            {
                m_elementType.Push(ElementType.Geometry);
                ProcessPathGeometry(pathGeom, true, false);
                m_elementType.Pop();
            }
        }
    }

    // ProcessTargetBitmap takes a bitmap with various width and height and roster render to the rectangle that enclosed it

    private void ProcessTargetBitmap(BitmapSource rtb, Rect bounds, bool isPen)
    {
        // Passes the bitmap with no tiling; for fills the bounds also go out as a rectangle
        // geometry so the raster has an area to occupy, while pen rasters emit no geometry.
        SetRenderedTargetBitmap(rtb, bounds, TileMode.None, isPen);
        if (!isPen)
        {
            PathGeometry pathGeom = PathGeometry.CreateFromGeometry(new RectangleGeometry(bounds));

            m_elementType.Push(ElementType.Geometry);
            ProcessPathGeometry(pathGeom, true, false);
            m_elementType.Pop();
        }
    }

    /// <summary>
    /// Unions one rectangle per non-Canvas element into totalGeometry, recursing into nested
    /// Canvases. Each rectangle sits at (0,0) with the element's RenderSize, so elements of 10 by
    /// 40 and 30 by 20 give a 30 by 40 union wherever they sit.
    /// </summary>
    private void DetermineBounds(UIElementCollection collection, ref PathGeometry totalGeometry)
    {
        foreach (UIElement current in collection)
        {
            if (current.GetType() == typeof(Canvas))
            {
                DetermineBounds(((Canvas)current).Children, ref totalGeometry);
            }
            else
            {
                RectangleGeometry boundsGeom =
                    new RectangleGeometry(new Rect(new Point(0.0, 0.0), new Size(current.RenderSize.Width, current.RenderSize.Height)));
                totalGeometry = Geometry.Combine(totalGeometry, boundsGeom, GeometryCombineMode.Union, Transform.Identity);
            }
        }
    }

    /// <summary>
    /// Copies every stroke setting of the Path, dashes included, into a new Pen; it never returns
    /// null, and a null Stroke gives a pen without a brush.
    /// </summary>
    private Pen MakePenFromPath(Path path)
    {
        Pen p = new Pen(path.Stroke, path.StrokeThickness);
        p.DashCap = path.StrokeDashCap;
        p.EndLineCap = path.StrokeEndLineCap;
        p.LineJoin = path.StrokeLineJoin;
        p.MiterLimit = path.StrokeMiterLimit;
        p.StartLineCap = path.StrokeStartLineCap;
        DashStyle dashStyle = new DashStyle(path.StrokeDashArray, path.StrokeDashOffset);
        p.DashStyle = dashStyle;

        return p;
    }

    // recursive function for rendering a Canvas to a DC

    private void RenderCanvasToDC(DrawingContext dc, Canvas canvas)
    {
        // Draws a Canvas subtree straight into dc. Each canvas pushes clip, mask and opacity, each
        // child pushes transform, clip, mask and opacity, and the pops below must match those
        // counts, since each Pop removes one push.
        if( canvas != null && dc != null )
        {
            dc.PushClip(canvas.Clip);
            dc.PushOpacityMask(canvas.OpacityMask);
            dc.PushOpacity(canvas.Opacity);

            System.Collections.IEnumerator childEnumerator = canvas.Children.GetEnumerator();
            while (childEnumerator.MoveNext())
            {
                UIElement childElement = (UIElement)childEnumerator.Current;
                Type  childType = childElement.GetType();                
                // All four are pushed for every child, even when a value is null, so the four pops
                // after each child always balance.
                dc.PushTransform(childElement.RenderTransform);
                dc.PushClip(childElement.Clip);                
                dc.PushOpacityMask(childElement.OpacityMask);
                dc.PushOpacity(childElement.Opacity);                               
                
                if (childType == typeof(Path))
                {
                    Path path = (Path)childElement;
                    Geometry geom = path.Data;
                    PathGeometry pathGeom = GetPathGeometryFromGeometry(geom);
                    Pen pen = MakePenFromPath(path);
                    GeometryDrawing drawing = new GeometryDrawing(path.Fill, pen, pathGeom);
                    dc.DrawDrawing(drawing);
                }
                else if (childType == typeof(Canvas))
                {
                    RenderCanvasToDC(dc, (Canvas)childElement);
                }
                else if (childType == typeof(Glyphs))
                {
                    Glyphs glyphs = (Glyphs)childElement;
                    // The text is rebuilt with FormattedText from the Unicode string, so the
                    // original glyph indices and advances are not kept.
                    string text = glyphs.UnicodeString; 
                    FlowDirection flow = FlowDirection.LeftToRight;
                    // An odd BidiLevel means right-to-left text.
                    flow = (glyphs.BidiLevel & 0x1) == 1 ? FlowDirection.RightToLeft : flow;

                    GlyphTypeface glyphTypeface = glyphs.ToGlyphRun().GlyphTypeface;
                    IDictionary<CultureInfo, string> familyNames = glyphTypeface.FamilyNames;
                    string fontFamilyName = null;
                    // Falls back to the first listed family name when none exists for the current
                    // culture.
                    if (!familyNames.TryGetValue(CultureInfo.CurrentCulture, out fontFamilyName))
                        fontFamilyName = new List<string>(familyNames.Values)[0];
                    FontFamily ff = new FontFamily(glyphTypeface.FontUri, fontFamilyName);

                    FontStyle fontStyle = FontStyles.Normal;
                    FontWeight fontWeight = FontWeights.Normal;
                    // Style simulations on the glyph typeface become italic and bold settings on
                    // the new typeface.
                    if (glyphTypeface.StyleSimulations == StyleSimulations.BoldItalicSimulation)
                    {
                        fontStyle = FontStyles.Italic;
                        fontWeight = FontWeights.Bold;
                    }
                    else if (glyphTypeface.StyleSimulations == StyleSimulations.ItalicSimulation)
                    {
                        fontStyle = FontStyles.Italic;
                    }
                    else if (glyphTypeface.StyleSimulations == StyleSimulations.BoldSimulation)
                    {
                        fontWeight = FontWeights.Bold;
                    }

                    FontStretch fontStretch = FontStretches.Normal;
                    Typeface typeface = new Typeface(ff, fontStyle, fontWeight, fontStretch);

                    FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, flow, typeface,
                                                                glyphs.FontRenderingEmSize, glyphs.Fill);
                    // DrawText places text by its top-left corner while Glyphs gives a baseline
                    // origin, so the point is raised by 0.9 of the em size.
                    Point point = new Point(glyphs.OriginX, glyphs.OriginY - glyphs.FontRenderingEmSize*0.9);

                    dc.DrawText(formattedText, point);
                }


                dc.Pop();
                dc.Pop();
                dc.Pop();
                dc.Pop();
            }

            dc.Pop();
            dc.Pop();
            dc.Pop();
        }
    }

    /// <summary>
    /// Picks an integer pixel multiplier for a raster: a side under one unit gives 2 divided by
    /// that side, truncated (0.25 gives 8, 0.3 gives 6), an area under 10 gives 6, under 10000
    /// gives 3, under 861696 gives 2, and anything larger gives 1.
    /// </summary>
    private int ComputeBitmapScaler(Rect bounds)
    {
        // must change input bounds size to thin boundary since there will be occasion
        // when the glyph is so thin that the collector draws nothing
        // but the scale factor will be infinitely large.

        double scaleFactor = 1.0;
        // The area is truncated to an integer before the thresholds, so bounds of 4.9 by 2 count
        // as 9.
        int iBoundArea = (int)(bounds.Width * bounds.Height);
        if( bounds.Width < 1.0 )
            scaleFactor = (2.0/bounds.Width);
        else if( bounds.Height < 1.0 )
            scaleFactor = (2.0/bounds.Height);
        else if( iBoundArea < 10 )
            scaleFactor = 6.0;
        else if (iBoundArea < 10000)
            scaleFactor = 3.0;
        else if( iBoundArea < 861696.0 )
            scaleFactor = 2.0;        
        return (int)scaleFactor;
    }

    /// <summary>
    /// Decides whether all characters of a run fit one font entry and returns that entry's name in
    /// fontNameToUse. Glyph indices are read by character position, so text must not be longer than
    /// run.GlyphIndices. A null text returns true and leaves fontNameToUse unchanged.
    /// </summary>
    unsafe private bool IsUniqueGlyphSet(GlyphRun run, string text, ref string fontNameToUse)
    {        
        int pos;
        int glyphIndex, i;
                                
        bool hasUnmatched = true;
        bool same = true;
        if (text == null)
            return true;

        IList<ushort> glyphNumerals = run.GlyphIndices;
        Uri fontUri = run.GlyphTypeface.FontUri;
        // Font identity is the last segment of the font URI, the font part's file name.
        string fontName = fontUri.Segments[fontUri.Segments.Length - 1];
        fontNameToUse = fontName;

        if (mUniqueFontList == null)
            mUniqueFontList = new List<CUniqueGlyphFont>();

        CUniqueGlyphFont fontMapResult = null;
        foreach (CUniqueGlyphFont f in mUniqueFontList)
            if (fontName.Equals(f.xpsFontName))
            {
                fontMapResult = f;
                break;
            }

        // Add new entry?
        if (fontMapResult == null)
        {
            // First run with this font: the entry keeps the plain file name and maps each
            // character to its glyph, a repeated character keeping its first glyph, and the method
            // returns true.
            CUniqueGlyphFont toAdd = new CUniqueGlyphFont();
            toAdd.xpsFontName = fontName;
            mUniqueFontList.Add(toAdd);
            toAdd.cdlFontName = fontName; // the first time no need to change the font name
            for (i = 0; i < text.Length; i++)
            {
                if (!toAdd.map.ContainsKey(text[i]))
                    toAdd.map.Add(text[i], (int)glyphNumerals[i]);
            }
        }
        else
        {
            // Space allocation
            int* resultList;
            uint allocationSize;
            // Each int entry takes four bytes; lengths beyond 1073741823 would exceed what that
            // product can hold, so the request is capped at uint.MaxValue.
            if (text.Length > 1073741823)
                allocationSize = uint.MaxValue;
            else
                allocationSize = (uint)(text.Length * 4);

            resultList = (int*)Marshal.AllocHGlobal(new IntPtr(allocationSize)).ToPointer();

            // -1 marks a character that no entry has taken yet.
            for (i = 0; i < text.Length; i++)
                resultList[i] = -1;

            // Process
            hasUnmatched = false;
            pos = -1;
            glyphIndex = 0;
            fontNameToUse = "";
            // Entries of the same font are tried in list order: a character already mapped to the
            // same glyph matches, one not yet mapped is added to that entry and matches, and one
            // mapped to a different glyph moves on to the next entry. The taking entry's list
            // index is recorded.
            for (i = 0; i < text.Length; i++)
            {
                fontMapResult = null;
                if (resultList[i] == -1)
                {
                    foreach (CUniqueGlyphFont f in mUniqueFontList)
                    {
                        fontMapResult = null; // reset, unnecessary but play safe
                        if (fontName == f.xpsFontName)
                            fontMapResult = f;
                        if (fontMapResult != null)
                        {
                            pos = mUniqueFontList.IndexOf(fontMapResult);
                            if (fontMapResult.map.ContainsKey(text[i]))
                            {
                                if ((fontMapResult.map.TryGetValue(text[i], out glyphIndex)) && (glyphIndex == glyphNumerals[i]))
                                    resultList[i] = pos;
                            }
                            else
                            {
                                fontMapResult.map.Add(text[i], (int)glyphNumerals[i]);
                                resultList[i] = pos;
                            }
                        }
                        if (resultList[i] != -1)
                            break;
                    }
                    // No entry of this font could take the character without a glyph conflict.
                    if (resultList[i] == -1)
                        hasUnmatched |= true;
                }
            }

            // Check equality (all of them has same unique id?)
            for (i = 1; i < text.Length; i++)
            {
                // same stays true only when every character landed on the same entry; when none
                // matched they all hold -1 and count as the same too.
                if (resultList[i] != resultList[0])
                {
                    same = false;
                    break;
                }
            }
            // All characters matched and all in one entry: that entry's name is used. All matched
            // but across entries: fontNameToUse stays empty and the result is false.
            if (!hasUnmatched)
            {

                if (same)
                {
                    fontNameToUse = mUniqueFontList[resultList[0]].cdlFontName;
                }
            }
            else
            {
                // no - create an entry for all unique ids (at least 1, so that the redisplay of same font, but different glyph set, can always be redisplayed
                CUniqueGlyphFont toAdd = new CUniqueGlyphFont();
                toAdd.xpsFontName = fontName;
                mUniqueFontList.Add(toAdd);
                // New entries are named by appending the list count after the add, so the second
                // entry for a.ttf becomes a.ttf2.
                string newCdlName = fontName + mUniqueFontList.Count.ToString();
                toAdd.cdlFontName = newCdlName;
                // The first entry created here supplies the name returned to the caller.
                if (fontNameToUse.Length == 0)
                    fontNameToUse = newCdlName;
                // Only unmatched characters go into the new entry; a character repeated in the
                // text with a different glyph gets a further entry of its own and makes the result
                // false.
                for (i = 0; i < text.Length; i++)
                {
                    if (resultList[i] != -1)
                        continue;
                    if (!toAdd.map.ContainsKey(text[i]))
                        toAdd.map.Add(text[i], (int)glyphNumerals[i]);
                    else if( toAdd.map.TryGetValue(text[i], out glyphIndex) && (glyphIndex != glyphNumerals[i]) )
                    {
                        CUniqueGlyphFont  toAddEl = new CUniqueGlyphFont();
                        toAddEl.xpsFontName = fontName;
                        mUniqueFontList.Add(toAddEl);
                        string toAddElName = fontName + mUniqueFontList.Count.ToString();
                        toAddEl.cdlFontName = toAddElName;
                        toAddEl.map.Add(text[i], (int)glyphNumerals[i]);
                        same = false;
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)resultList);
        }

        return same;
    }

    /// <summary>
    /// Copies X,Y offset pairs for glyphs startIndex through endIndex inclusive, so the buffer
    /// needs 2*(endIndex-startIndex+1) doubles. Returns true when every pair is (0,0); with no
    /// offsets list nothing is written and the result is true.
    /// </summary>
    unsafe private bool  MakeLinearGlyphOffsetArray(GlyphRun run, double* glyphOffsets, int startIndex, int endIndex)
    {
        bool linear = true;
        if (run.GlyphOffsets != null)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                *glyphOffsets = run.GlyphOffsets[i].X;
                glyphOffsets[1] = run.GlyphOffsets[i].Y;

                if (!((*glyphOffsets == 0 && glyphOffsets[1] == 0)))
                    linear = false;
                glyphOffsets = (glyphOffsets + 2);
            }
        }
        return linear;
    }
    
    /// <summary>
    /// True when the transform's 2 by 2 part has a negative determinant, meaning it flips
    /// orientation; ScaleTransform(-1, 1) gives -1. Null and identity transforms return false.
    /// </summary>
    private bool CheckTransformForMirror(Transform transform)
    {
        bool containsMirror = false;

        if (transform != null)
        {
            Matrix m;
            Matrix matTransform = transform.Value;
            if (!matTransform.IsIdentity)
            {
                m = transform.Value;
                double det = m.M11 * m.M22 - m.M12 * m.M21;
                if (det < 0) // if reflection matrix?
                    containsMirror = true;
            }
        }

        return containsMirror;
    }

    /// <summary>
    /// True when cluster entry i equals i at every position, so each character maps to its own
    /// glyph; an empty map returns true.
    /// </summary>
    private bool IsOneToOneMapping(IList<ushort> clusterMap)
    {
        bool retValue = true;

        for (int i = 0; i < clusterMap.Count; i++)
        {
            retValue = (clusterMap[i] == i) ? retValue : false;
        }
        return retValue;
    }

    /// <summary>
    /// True for a non-identity transform that has an inverse; a singular matrix such as a zero
    /// scale makes Transform.Inverse null and gives false.
    /// </summary>
    private bool ShouldTransformGlyphs(Transform transform)
    {
        bool shouldRotate = false;

        if (transform != null)
        {
            Matrix matTransform = transform.Value;
            if (!matTransform.IsIdentity)
            {
                shouldRotate = (transform.Inverse == null) ? shouldRotate : true;
            }
        }

        return shouldRotate;
    }

    /// <summary>
    /// From startIndex, finds the first entry of the run's font that maps text[startIndex] to its
    /// glyph, extends while later characters map to their glyphs in that same entry, and returns
    /// the last matching index inclusive with the entry name in fontName. Returns -1 past the end
    /// or with no match; mUniqueFontList must already exist.
    /// </summary>
    private int DetermineLongestSameFontString(string text, GlyphRun run, int startIndex, ref string fontName)
    {
        Uri fontUri = run.GlyphTypeface.FontUri;
        string xpsFName = fontUri.Segments[fontUri.Segments.Length - 1];

        int endIndex = -1;

        int glyphNum;
        System.Collections.IEnumerator enumerateMap;
        enumerateMap = mUniqueFontList.GetEnumerator();

        CUniqueGlyphFont currentMap;
        if (startIndex < text.Length)
        {
            glyphNum = 0;
            for (; ; )
            {
                if (!enumerateMap.MoveNext())
                    break;

                currentMap = (CUniqueGlyphFont)enumerateMap.Current;
                if (xpsFName.Equals(currentMap.xpsFontName) &&
                    currentMap.map.ContainsKey(text[startIndex])
                    && currentMap.map.TryGetValue(text[startIndex], out glyphNum)
                    && glyphNum == run.GlyphIndices[startIndex])
                {
                    fontName = currentMap.cdlFontName;

                    endIndex = startIndex + 1;
                    if (endIndex < text.Length)
                    {
                        for (; ; )
                        {
                            if (currentMap.map.ContainsKey(text[endIndex])
                                && currentMap.map.TryGetValue(text[endIndex], out glyphNum)
                                && glyphNum == run.GlyphIndices[endIndex])
                            {
                                endIndex++;
                                if (endIndex >= text.Length)
                                    break;
                            }
                            else
                                break;
                        }
                    }
                    // The loop leaves endIndex one past the last match; for text abc where a and b
                    // match, it stops at 2 and 1 is returned.
                    endIndex--;
                    break;
                }
            }
        }
        return endIndex;
    }

    /// <summary>
    /// Writes a zero-terminated UTF-16 message into result, which must hold at least 256 entries.
    /// Messages over 255 characters are cut to 251, followed by three dots and a terminator at
    /// index 254.
    /// </summary>
    unsafe private void MakeErrorMessage(string message, ushort* result)
    {
        int length = message.Length;

        if (length > 255)
        {
            message = message.Substring(0, 251);
            result[251] = '.';
            result[252] = '.';
            result[253] = '.';
            length = 254;
        }
        for (int i = 0; i < message.Length; i++)
            result[i] = message[i];
        
        result[length] = 0;
    }

    /// <summary>
    /// Builds both link target dictionaries for the whole sequence. Page numbers run on across
    /// documents, so the first page of the second document follows the last of the first. A
    /// repeated target name makes Add throw, which TryOpenFile turns into a failed open.
    /// </summary>
    private void MakeLinkTargetCollection(DocumentReferenceCollection drc)
    {
        if (drc != null)
        {
            m_linkTargetCollectionDict = new Dictionary<string, int>();
            m_linkTargetRectCollectionDict = new Dictionary<string, Rect>();

            int currentPageNumber = 0;
            DocumentPage page;
            FixedDocumentSequence fds = m_mFixedDocumentSequence;
            System.Collections.IEnumerator drcEnum = drc.GetEnumerator();
            while (drcEnum.MoveNext())
            {
                DocumentReference dr = (DocumentReference) drcEnum.Current;
                FixedDocument document = dr.GetDocument(false);
                System.Collections.IEnumerator  dEnum = document.Pages.GetEnumerator();

                while (dEnum.MoveNext())
                {
                    PageContent pageContent = (PageContent) dEnum.Current;
                    if (pageContent != null)
                    {
                        System.Collections.IEnumerator pEnum = pageContent.LinkTargets.GetEnumerator();
                        while (pEnum.MoveNext())
                        {
                            LinkTarget lt = (LinkTarget) pEnum.Current;
                            string name = lt.Name;
                            // Pages are fetched from the stored sequence; in memory mode none is
                            // stored, so from the document's own, as TryOpenFile gets it.
                            page = (fds ??= m_mXPSDoc.GetFixedDocumentSequence()).DocumentPaginator.GetPage(currentPageNumber);
                            if (page != null)
                            {
                                System.Windows.Documents.FixedPage fixedpage = (FixedPage)page.Visual;
                                if (fixedpage != null)
                                {
                                    object target = fixedpage.FindName(name);
                                    if (target != null && typeof(System.Windows.Shapes.Path) == (target.GetType()))
                                    {
                                        System.Windows.Shapes.Path targetPath = (Path)(target);
                                        GeneralTransform pathToPage = targetPath.TransformToAncestor(fixedpage);
                                        Point topLeft = pathToPage.Transform(targetPath.Data.Bounds.TopLeft);
                                        // The rectangle is normalized to the page: full width,
                                        // height 0.01, and a top measured from the bottom as a
                                        // fraction of the height; a target whose top is at y=250
                                        // on a 1000-unit page gives 0.75.
                                        double top = (page.Size.Height - topLeft.Y) / page.Size.Height;
                                        Rect targetrect = new Rect(0.0, top, 1.0, 0.01);
                                        m_linkTargetRectCollectionDict.Add(name, targetrect);
                                    }
                                }
                            }
                            m_linkTargetCollectionDict.Add(name, currentPageNumber);
                        }
                    }

                    currentPageNumber++;
                }
            }
        }
    }


    private bool IsOptomizeProcessingForMemory()
    {
        return m_bOptomizeProcessingFormemory;
    }

    /// <summary>
    /// Starts from the brush source cast to BitmapSource, which throws for any other ImageSource
    /// kind, then reloads from the source's string form as a URI into a BitmapImage. If that load
    /// fails, the cast source is returned and the message is appended to m_sError.
    /// </summary>
    private BitmapSource BitmapSourceFromImageSource(ImageBrush brush)
    {
        BitmapSource toReturn;

        ImageSource imgSource = brush.ImageSource;
        toReturn = (BitmapSource)imgSource;

        try
        {
            Uri imageSource = new Uri(imgSource.ToString(), UriKind.RelativeOrAbsolute);
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = imageSource;
            myBitmapImage.EndInit();
            // Freezing makes the image read-only and usable from other threads.
            myBitmapImage.Freeze();

            toReturn = myBitmapImage;
        }
        catch (Exception e)
        {
            m_sError += e.Message;
        } // invalid image 

        return toReturn;
    }

    /// <summary>
    /// Closes the current package, runs RepairXPSFile and reopens from m_hRepairFilename, storing
    /// its document sequence. Returns the RepairXPSFile result; any exception, including having no
    /// package to close, returns false.
    /// </summary>
    bool PageReadRepairXPSFile()
    {
        FixedDocumentSequence fds;
        bool extracted = false;
        try
        {
            m_mXPSDoc.Close();
            m_mXPSDoc = null;

            extracted = RepairXPSFile();
            // Reopen file
            System.Windows.Xps.Packaging.XpsDocument doc;
            if ((doc = new XpsDocument(m_hRepairFilename, System.IO.FileAccess.Read))!=null)
            {
                m_mXPSDoc = doc;
                if (m_mXPSDoc != null)
                {
                    fds = doc.GetFixedDocumentSequence();
                    m_mFixedDocumentSequence = fds;
                }
            }
        }
        catch (Exception e)
        {
            extracted = false;
        }

        return extracted;
    }

    /// <summary>
    /// Opens fname into m_mXPSDoc, counts pages, rejects sequences in which two references share a
    /// document source, and builds the link target dictionaries. On any failure the package is
    /// closed, the message goes into result and false is returned.
    /// </summary>
    unsafe private bool TryOpenFile(string fname, ushort* result)
    {        
        DocumentReferenceCollection drc;
        FixedDocumentSequence fds;
        DocumentPaginator paginator = null;        

        bool ret = false;
        m_numPages = 0;
        m_mXPSDoc = null;
        fds = null;
        m_mFixedDocumentSequence = null;
        m_fontheight = 1;
        // The memory setting is read once, so both branches below and the reference lookup see the
        // same value.
        bool TempOptomizeForMemory = m_bOptomizeProcessingFormemory;
        try
        {
            m_mXPSDoc = new XpsDocument(fname, System.IO.FileAccess.Read);            
            if( m_mXPSDoc != null )
            {                
                

                if (TempOptomizeForMemory)
                {
                    if (m_mXPSDoc != null)
                    {
                        if ((fds = m_mXPSDoc.GetFixedDocumentSequence()) != null)
                            paginator = fds.DocumentPaginator;
                    }
                }
                else
                {                    
                    try
                    {
                        m_mFixedDocumentSequence = m_mXPSDoc.GetFixedDocumentSequence();
                    }
                    catch (Exception e)
                    {
                        // The package is closed and RepairXPSFile run, but the paginator stays
                        // null, so this attempt still fails with Invalid document structure and
                        // OpenXPSFile goes on to the repaired name.
                        m_mFixedDocumentSequence = null;
                        m_mXPSDoc.Close();
                        RepairXPSFile();
                    }
                    FixedDocumentSequence fds2;
                    if ((fds2 = m_mFixedDocumentSequence) != null)
                        paginator = fds2.DocumentPaginator;
                }
                if (paginator != null)
                {
                    m_numPages = paginator.PageCount;
                    drc = null;
                    if (TempOptomizeForMemory)
                        drc = fds.References;
                    else
                        drc = m_mFixedDocumentSequence.References;
                    // Compares every pair of references, n(n-1)/2 checks; a duplicate source
                    // aborts the open through the catch below.
                    for (int i = 0; i < drc.Count; i++)
                    {
                        for (int j = i + 1; j < drc.Count; j++)
                        {
                            if (drc[i].Source == drc[j].Source)
                            {
                                throw new Exception("Document with multiple <DocumentReference> elements references the same fixed document");
                            }
                        }
                    }

                    MakeLinkTargetCollection(drc);

                    ret = true;
                }
                else throw new Exception("Invalid document structure");
            }
            else
                throw new Exception("Invalid document structure - xpsDoc");

        }
        catch (Exception e)
        {            
            if (m_mXPSDoc != null)
                m_mXPSDoc.Close(); // if error occurs - release the package.
            ret = false;
            MakeErrorMessage(e.Message, result);
        }
        finally
        {            
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        return ret;
    }
    #endregion
	
    /// <summary>
    /// Only the disposing path releases anything; called with false it does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            ReleaseResources();
    }

    /// <summary>
    /// Finalization is suppressed after releasing, following the standard dispose pattern.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


}
