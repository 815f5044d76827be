namespace DocxWindows
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;

    using DocumentFormat.OpenXml.Packaging;
    using ltdrw = RasterDrawing;

    /// <summary>
    /// The per-document state of one call. The constructor creates the parts that the layout code
    /// reads without a null check; the lists built from the document (sections, styles' defaults,
    /// numbering, page elements) stay null until the document is read.
    /// </summary>
    unsafe class DocxInfo
    {
        public WordprocessingDocument wordDoc;
        public MainDocumentPart docPart;
        /// <summary>
        /// The part whose relationships pictures are looked up in: the header or footer being
        /// laid out, or docPart when null.
        /// </summary>
        public OpenXmlPart curPart;
        public NumberingDefinitionsPart numPart;
        public CultureInfo culture;
        /// <summary>
        /// Pixels per inch of the page being laid out; ApplyPageZoom scales it in place.
        /// </summary>
        public double pageDPI;
        public _RASTERIZEDOCOPTIONS* pRasterizeDocOptions;
        /// <summary>
        /// The engine drawn into. bDestroyengineDispatch is nonzero when this object created it, so
        /// CloseDocument destroys it.
        /// </summary>
        public ltdrw.Engine* engineDispatch;
        public int bDestroyengineDispatch;

        public DocxFlags flags;
        public DocxControls controls;
        public DocxBodyType bodyType;
        public DocsDocSettings docxDocSettings;

        public DocxStyles docxStyles;
        public DocxThemeFonts docxThemeFonts;
        /// <summary>
        /// The theme's twelve colours by scheme name (accent1..6, dk1, dk2, lt1, lt2, hlink,
        /// folHlink), filled by BrabeRioThemeColor.
        /// </summary>
        public themeClr[] themeColor;
        public DocxFontTable fontTable;
        public DocxShapeTypeLinklist docxShapeTypes;
        public DocxTextBoxLinklist docxTextBox;

        /// <summary>
        /// Document defaults from the styles part, with the default styles layered on; the NoStyle
        /// pair holds the document defaults alone.
        /// </summary>
        public DocxPrgPr docxPrgPrDefault;
        public DocxRunPr docxRunPrDefault;
        public DocxPrgPr docxPrgPrDefaultNoStyle;
        public DocxRunPr docxRunPrDefaultNoStyle;
        /// <summary>
        /// The properties of the paragraph and run being laid out.
        /// </summary>
        public DocxPrgPr docxPrgPr;
        public DocxRunPr docxRunPr;
        public DocxPrgLinePrLinkList docxPrgLinePr;

        public DocxAbstractNumbering[] docxAbstractNumList;
        public DocxNumbering[] docxNumList;
        /// <summary>
        /// The abstract numbering id of the most recent LfDxu_GetLevel lookup.
        /// </summary>
        public int lastNumList;
        public DocxNum docxCurNum;
        /// <summary>
        /// The field being read across runs: its instruction while it is read, null once a
        /// computed result has replaced the stored one.
        /// </summary>
        public DocxFieldChar docxFieldChar;

        public DocxSectPrList sectPrList;
        public DocxSectPr curSectPr;
        public int secFirstPageNumNumbering;

        /// <summary>
        /// 1-based number of the page being laid out or drawn; docxPageElements[curPageNum - 1] is
        /// its record.
        /// </summary>
        public int curPageNum;
        public int totalPages;
        public DocxPageElements[] docxPageElements;
        /// <summary>
        /// Index of the body element being laid out, and of the child inside it.
        /// </summary>
        public int parentElementsCount;
        public int childElementsCount;

        /// <summary>
        /// Behind-text drawings of the body gathered for the current page; nImageBehindDoc counts
        /// them.
        /// </summary>
        public List<DocxDrawing> imageBehindDoc;
        public int nImageBehindDoc;
        /// <summary>
        /// Square-wrapped objects on the current page. Entries are reused from page to page;
        /// wrapSquareCount is the number in use.
        /// </summary>
        public List<DocxWrapSquare> wrapSquareArray;
        public int wrapSquareCount;
        public int bSquareWrap;
        public OverLappedTable tableOverLapped;
        public double sdtLastSpaceAfter;

        public DocxInfo()
        {
            this.flags = new DocxFlags();
            this.controls = new DocxControls();
            this.docxDocSettings = new DocsDocSettings();
            this.docxStyles = new DocxStyles();
            this.docxThemeFonts = new DocxThemeFonts();
            this.docxShapeTypes = new DocxShapeTypeLinklist();
            this.docxTextBox = new DocxTextBoxLinklist();
            this.docxPrgPr = new DocxPrgPr();
            this.docxRunPr = new DocxRunPr();
            this.docxPrgLinePr = new DocxPrgLinePrLinkList();
            this.wrapSquareArray = new List<DocxWrapSquare>();
            this.tableOverLapped = new OverLappedTable();
            this.docxFieldChar = new DocxFieldChar();
        }
    }

    /// <summary>
    /// The host's load options: the page to render (1-based), the resolution in dots per inch and
    /// the host's request to fit the page into a size (none when null), which ApplyPageZoom reads.
    /// </summary>
    unsafe struct _DOCXOPTIONS
    {
        public uint uPageNumber;
        public uint uXResolution;
        public uint uYResolution;
        public _RASTERIZEDOCOPTIONS* pRasterizeDocOptions;
    }

    /// <summary>
    /// The host's page-information block. Page i's record starts at byte 112 + i * 192; the host
    /// allocates nMaxPages records after the header, and page gives the first one.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 304)]
    struct _PAGEINFO
    {
        [FieldOffset(0)] public int ndxPageCount;
        [FieldOffset(4)] public int nBitsPerPixel;
        /// <summary>
        /// GCHandle of the DocxAbstractNumbering[] that LfDxu_GetNumbering reuses when loading (a
        /// page's m_closeLink); 0 when none.
        /// </summary>
        [FieldOffset(8)] public nint docxAbstractNumListPtr;
        [FieldOffset(16)] public int nMaxPages;
        [FieldOffset(112)] public _PAGEINFOPAGE page;
    }

    /// <summary>
    /// One page's record: its size in pixels and the two GCHandles that the info pass hands the
    /// host for the render pass: m_pageLink holds the page's DocxPageElements, m_closeLink the
    /// numbering state at the page's start (0 when the page has none). FreePageHandles frees both.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 192)]
    struct _PAGEINFOPAGE
    {
        [FieldOffset(8)] public int m_width;
        [FieldOffset(12)] public int m_height;
        [FieldOffset(56)] public nint m_pageLink;
        [FieldOffset(64)] public nint m_closeLink;
    }

    /// <summary>
    /// The metadata block: eight 128-character slots after a 4-byte field the filter leaves alone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    unsafe struct _METADATA
    {
        public int Reserved;
        public fixed char Title[128];
        public fixed char Subject[128];
        public fixed char Creator[128];
        public fixed char Keywords[128];
        public fixed char Revision[128];
        public fixed char LastModifiedBy[128];
        public fixed char Created[128];
        public fixed char Modified[128];
    }

    /// <summary>
    /// A redirect of the host's file I/O through a file, in pointer-sized slots: the five
    /// callbacks the host calls with the block first, the GCHandle of the FileStream the data
    /// goes through, four slots that CRedirectToFile_Init clears and nothing else uses, and
    /// bRedirect, nonzero while a redirect is active.
    /// </summary>
    struct CRedirectToFile
    {
        public nint outputFn;
        public nint exitFn;
        public nint inputBufferFn;
        public nint inputExitFn;
        public nint closeFn;
        public nint hFile;
        public nint hostData1;
        public nint hostData2;
        public nint hostData3;
        public nint hostData4;
        public nint bRedirect;
    }

    struct _DOCXARCPOINT
    {
        public double X;
        public double Y;
    }

    /// <summary>
    /// A resumption point in the layout; the default is the top left of the body.
    /// </summary>
    struct DocxCurrentPosition
    {
        public double xPos;
        public double yPos;
    }

    class themeClr
    {
        public string clrName;
        public string clrValue;
    }

    /// <summary>
    /// A VML group's coordinate space (origin and size) and its place on the page.
    /// </summary>
    class VmlGroupPrp
    {
        public int bCoordOrigin;
        public int bCoordSize;
        public double CoordX;
        public double CoordY;
        public double CoordWidth;
        public double CoordHeight;
        public double width;
        public double height;
        public double left;
        public double top;
    }

    /// <summary>
    /// The floating table that the following tables flow around.
    /// </summary>
    class OverLappedTable
    {
        public int bOverLapped;
        public double xPos;
        public double yPos;
        public double height;
    }

    /// <summary>
    /// An object with square wrapping on the current page, which narrows the text beside it.
    /// </summary>
    class DocxWrapSquare
    {
        public double xPos;
        public double yPos;
        public double width;
        public double height;
    }

    enum enumBoolean
    {
        enumFalse = 0,
        enumTrue = 1
    }

    enum DocxBodyType
    {
        type_Body = 0,
        type_Header = 1,
        type_Footer = 2
    }

    enum DocxTextType
    {
    }

    /// <summary>
    /// A paragraph's place in a run of paragraphs that share one border box.
    /// </summary>
    enum DocxParagraphBorderType
    {
        single = 0,
        start = 1,
        middle = 2,
        end = 3
    }

    enum BorderSide
    {
        BorderTop,
        BorderLeft,
        BorderRight,
        BorderBottom
    }

    enum MsoPosition
    {
        msoPositionStatic = 0,
        msoPositionAbsolute = 1,
        msoPositionRelative = 2
    }

    /// <summary>
    /// What a floating object's position is measured from; 0 means not set. Vertically, "text" is
    /// the paragraph and "line" the character's line.
    /// </summary>
    enum MsoPositionRelative
    {
        msoRelativePositionMargin = 1,
        msoRelativePositionPageArea = 2,
        msoRelativePositionText = 3,
        msoRelativePositionCharacter = 4
    }

    enum MsoPositionHorizontal
    {
        msoPositionAbsolute = 0,
        msoPositionLeft = 1,
        msoPositionCenter = 2,
        msoPositionRight = 3,
        msoPositionInside = 4,
        msoPositionOutside = 5
    }

    enum MsoPositionVertical
    {
        msoPositionAbsolute = 0,
        msoPositionTop = 1,
        msoPositionCenter = 2,
        msoPositionBottom = 3,
        msoPositionInside = 4,
        msoPositionOutside = 5
    }

    enum MsoWrapStyle
    {
        Square = 0
    }

    /// <summary>
    /// VML formula operations (the first word of a v:f equation).
    /// </summary>
    enum enumOperation
    {
        enumOperationVal,
        enumOperationSum,
        enumOperationProd,
        enumOperationMid,
        enumOperationAbs,
        enumOperationMin,
        enumOperationMax,
        enumOperationIf,
        enumOperationMod,
        enumOperationAtan2,
        enumOperationSin,
        enumOperationCos,
        enumOperationCosAtan2,
        enumOperationSinAtan2,
        enumOperationSqrt,
        enumOperationSumAngle,
        enumOperationEllipse,
        enumOperationTan,
        enumOperationUnknown
    }
}
