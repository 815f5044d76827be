using System.Collections.Generic;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;

namespace PptxWindows
{
    /// <summary>
    /// The per-document state of one call. The constructor creates the options and the slide, since
    /// the entry functions write into them right after creating the object.
    /// </summary>
    class Pptx
    {
        public PresentationDocument PptxDoc;
        public PptxOptions Options;
        public MySlide MyPptxSlide;

        public unsafe _INFODISPATCH* pInfoDispatch;
        public unsafe _LOADDISPATCH* pLoadDispatch;
        public int bFromInfo = 0;

        public _PPTXCURRENTPART CurrentPart;
        public DocumentFormat.OpenXml.Presentation.PlaceholderShape CurrentPlaceholder;
        public int bIsPlaceholder;
        /// <summary>
        /// 1-based: a paragraph with no level attribute is level 1.
        /// </summary>
        public int nCurrentParagraphLevel;
        /// <summary>
        /// The run texts of the part being drawn, from GetAllTextValue; nRunText is the next one to
        /// draw.
        /// </summary>
        public List<string> AllRunTexts;
        public int nRunText;

        public Pptx()
        {
            Options = new PptxOptions();
            MyPptxSlide = new MySlide();
            AllRunTexts = new List<string>();
            nCurrentParagraphLevel = 1;
        }
    }

    class PptxOptions
    {
        public int bEnabled;
        public double dPageWidth, dPageHeight;
        public uint uPageNumber;
        public uint uXResolution, uYResolution;
    }

    /// <summary>
    /// The caller's option block, read by offset: 0 enable flag, 8 and 16 page width and height in
    /// inches, 24 page number, 28 and 32 resolutions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct _PPTXOPTIONS
    {
        public int bEnabled;
        public double dPageWidth;
        public double dPageHeight;
        public uint uPageNumber;
        public uint uXResolution;
        public uint uYResolution;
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
    /// The printer-settings part and the relationship that PPTRemovePrinterPart removes.
    /// </summary>
    static class PptxOfficeResource
    {
        public const string PrinterBinPart = "/ppt/printerSettings/printerSettings1.bin";
        public const string PrinterPart = "/ppt/presentation.xml";
        public const string PrinterRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings";
    }

    enum _PPTXCURRENTPART
    {
        PPTXCURRENTPART_SLIDE = 0,
        PPTXCURRENTPART_LAYOUT = 1,
        PPTXCURRENTPART_MASTER = 2
    }

    enum _PPTX_ELEMENT_TYPE
    {
        PPTX_ELEMENT_SHAPE = 0,
        PPTX_ELEMENT_CONNECTOR = 1
    }

    /// <summary>
    /// Left, top, width and height in pixels, read as doubles 0 to 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct _PPTXRECT2
    {
        public double dLeft;
        public double dTop;
        public double dWidth;
        public double dHeight;
    }

    class PptxManagedRect
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;
    }

    /// <summary>
    /// One shape being drawn, read by slot: int 0 element type, ints 1 and 2 horizontal and vertical
    /// flip, int 8 the fill came from the shape style, doubles 5 to 8 left, top, width and height,
    /// float 35 rotation in degrees, double 89 the linear gradient angle in degrees.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 720)]
    struct _MYSHAPE
    {
        [FieldOffset(0)] public _PPTX_ELEMENT_TYPE ElementType;
        [FieldOffset(4)] public int bFlipH;
        [FieldOffset(8)] public int bFlipV;
        [FieldOffset(32)] public int bStyleFill;
        [FieldOffset(40)] public double dLeft;
        [FieldOffset(48)] public double dTop;
        [FieldOffset(56)] public double dWidth;
        [FieldOffset(64)] public double dHeight;
        [FieldOffset(140)] public float fRotation;
        [FieldOffset(712)] public double dGradientAngle;
    }

    /// <summary>
    /// A fill, read by int slot: 0 pattern background colour, 1 fill type (0 solid, 1 none, 2
    /// hatch), 2 colour (-1 unset), 3 hatch style, 4 the fill came from the shape style, 5 gradient.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct _MYPPTXBRUSH
    {
        public uint clrBack;
        public int nFillType;
        public uint clrFill;
        public int nHatchStyle;
        public int bStyleFill;
        public int bGradient;
    }

    /// <summary>
    /// The character properties of a run, copied whole from the paragraph defaults with memcpy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    unsafe struct _MYRUNPROPERTIES
    {
        public int nFontSize;           // hundredths of a point
        public int bBold;
        public int bItalic;
        public int bUnderline;
        public int bStrike;
        public uint clrText;
        public fixed char szFaceName[32];
    }

    class MySlide
    {
        public SlidePart PptxSlidePart;
        public SlideMasterPart PptxSlideMasterPart;
        public int nWidth, nHeight;
        public uint clBackColor;
        /// <summary>
        /// Placeholders holds the layout's placeholders, MasterPlaceholders the master's.
        /// </summary>
        public MyPlaceholders Placeholders;
        public MyPlaceholders MasterPlaceholders;

        public MySlide()
        {
            clBackColor = 0xFFFFFFFF;
            Placeholders = new MyPlaceholders();
            MasterPlaceholders = new MyPlaceholders();
        }
    }

    /// <summary>
    /// Every typed entry exists from the start, so readers can test its LayoutShape and bSizeFound
    /// without a null check. Placeholders with no type are matched by index in phOthers.
    /// </summary>
    class MyPlaceholders
    {
        public MyPlaceholder PhTitle = new MyPlaceholder();
        public MyPlaceholder PhBody = new MyPlaceholder();
        public MyPlaceholder PhCenterTitle = new MyPlaceholder();
        public MyPlaceholder PhSubTitle = new MyPlaceholder();
        public MyPlaceholder PhDateTime = new MyPlaceholder();
        public MyPlaceholder PhSlideNumber = new MyPlaceholder();
        public MyPlaceholder PhFooter = new MyPlaceholder();
        public MyPlaceholder phHeader = new MyPlaceholder();
        public List<MyPlaceholder> phOthers = new List<MyPlaceholder>();
    }

    class MyPlaceholder
    {
        public int bSizeFound;
        public double Left, Top, Width, Height;
        public DocumentFormat.OpenXml.Presentation.Shape LayoutShape;
        public DocumentFormat.OpenXml.Presentation.PlaceholderShape Placeholder;
    }

    class MyParagraphProperties
    {
        public DocumentFormat.OpenXml.Drawing.ParagraphProperties ParagProp = new DocumentFormat.OpenXml.Drawing.ParagraphProperties();
        public DocumentFormat.OpenXml.Drawing.DefaultRunProperties DefRunProp;
        public DocumentFormat.OpenXml.Drawing.NoBullet NoBullet;
        public DocumentFormat.OpenXml.Drawing.CharacterBullet CharacterBullet;
        public DocumentFormat.OpenXml.Drawing.BulletFont BulletFont;
        public DocumentFormat.OpenXml.Drawing.BulletFontText BulletFontText;
        public DocumentFormat.OpenXml.Drawing.BulletColor BulletColor;
        public DocumentFormat.OpenXml.Drawing.BulletColorText BulletColorText;
        public DocumentFormat.OpenXml.Drawing.BulletSizePoints BulletSizePoints;
        public DocumentFormat.OpenXml.Drawing.BulletSizePercentage BulletSizePercentage;
        public DocumentFormat.OpenXml.Drawing.AutoNumberedBullet BulletAutoNum;
    }
}
