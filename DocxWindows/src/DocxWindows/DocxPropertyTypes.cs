/*
 * Plain data holders for parsed Word document properties: paragraph frames, tab stops, borders,
 * drawings with their crop and colour settings, headers and footers, section layout and columns,
 * fonts, numbering, indentation and table formatting. Tab stops, sections and fonts are chained
 * through next references (tabs also through prev), and DocxPrTabs and DocxSectPrList hold the
 * ends and a count of a chain. Nested objects declared readonly are created with their owner, so
 * they are never null, though their fields stay writable. Only the two CopyTo methods carry
 * behaviour; the other types are fields filled and read by layout code such as GetNextTabPos and
 * CompareRunPr.
 */
namespace DocxWindows
{
    using System.Collections.Generic;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using wpi = DocumentFormat.OpenXml.Drawing.Wordprocessing;

    class DocxPrFrameProp
    {
        public int isFrame;
        public double height;
        public double width;
        public double x;
        public double y;
        public HorizontalAlignmentValues xAlign;
        public VerticalAlignmentValues yAlign;
        public VerticalAnchorValues verPosType;
        public HorizontalAnchorValues horPosType;
        public HeightRuleValues heightType;
        public TextWrappingValues widthType;
    }

    /// <summary>
    /// One stop in a doubly linked tab list. GetNextTabPos follows only next from DocxPrTabs.first
    /// and takes the first stop whose tabPos is greater than the current position, so the order in
    /// which stops are linked decides which one is chosen.
    /// </summary>
    class DocxTab
    {
        public TabStopLeaderCharValues tabLeader;
        public double tabPos;
        public TabStopValues tabType;
        public DocxTab next;
        public DocxTab prev;
    }

    /// <summary>
    /// GetNextTabPos walks the chain from first only when count is above zero, so count must be
    /// kept in step with the links or every stop is ignored.
    /// </summary>
    class DocxPrTabs
    {
        public DocxTab first;
        public DocxTab last;
        public int count;
    }

    /// <summary>
    /// CompareRunPr compares all seven fields of a run's boxText border, so a field added here is
    /// left out of that equality test unless it is added there as well.
    /// </summary>
    class DocxPrBorder
    {
        public int haveBorder;
        public uint color;
        public BorderValues type;
        public int width;
        public int space;

        public bool isFrame;
        public bool isShadow;

        public DocxPrBorder()
        {
        }
    }

    class DocxRectF
    {
        public float top;
        public float left;
        public float right;
        public float bottom;
    }

    class DuotoneColors
    {
        public string prstClrName;
        public string prstClrValue;
        public string schemeClrName;
        public string schemeClrValue;
    }

    /// <summary>
    /// Placement, wrapping, crop, outline and effect settings for one picture or shape; srcRect and
    /// duotoneClrs are created with it and can only be filled in, not replaced.
    /// </summary>
    class DocxDrawing
    {
        public double height;
        public double width;
        public string picId;
        public double xSimple, ySimple;
        public double x, y;
        public wpi::VerticalRelativePositionValues vPosType;
        public wpi::HorizontalRelativePositionValues hPosType;
        public wpi::WrapTextValues anchorWrapText;
        public double distLeft;
        public double distTop;
        public double distRight;
        public double distBottom;
        public bool cropped;
        public DocxBodyType bodyType;
        public int useSimple;
        public MsoPosition position;
        public long zIndex;
        public OpenXmlElement shapeElement;
        public int bShape;
        public int bWrapStyle;
        public MsoWrapStyle wrapStyle;
        public double wrapDistanceTop;
        public double wrapDistanceBottom;
        public double wrapDistanceLeft;
        public double wrapDistanceRight;

        public double rotation;
        public double adjustValue;

        public int shapeInTable;

        public int currSection;

        public readonly DocxRectF srcRect = new DocxRectF();
        public readonly DuotoneColors duotoneClrs = new DuotoneColors();

        public int bPicOutline;
        public double lineWidth;
        public uint lineColor;

        public int hasEffect;
    }

    /// <summary>
    /// imageBehindDoc is not created here and stays null until assigned, and nImageBehindDoc is a
    /// separate field that nothing here ties to that list's size.
    /// </summary>
    class DocxHeaderFooterRef
    {
        public string id;
        public double height;
        public OpenXmlElement element;
        public HeaderPart headerPart;
        public FooterPart footerPart;
        public List<DocxDrawing> imageBehindDoc;
        public int nImageBehindDoc;
    }

    class DocxHeaderFooter
    {
        public readonly DocxHeaderFooterRef first = new DocxHeaderFooterRef();
        public readonly DocxHeaderFooterRef @default = new DocxHeaderFooterRef();
        public readonly DocxHeaderFooterRef even = new DocxHeaderFooterRef();
    };

    class DocxSectCol
    {
        public double space;
        public double width;
    };

    /// <summary>
    /// The col array is not allocated here, so it is null until assigned, and nothing here ties its
    /// length to count.
    /// </summary>
    class DocxSectCols
    {
        public int count;
        public bool separator;
        public DocxSectCol[] col;
        public int curCol;
        public double curPosX, curPosY;
        public double colStartPos;
        public int colBreak;
        public int colBreakExist;
        public OpenXmlElement firstColumnChild;
        public int firstColumnChildCount;
    }

    class DocxPrBorders
    {
        public readonly DocxPrBorder top = new DocxPrBorder();
        public readonly DocxPrBorder left = new DocxPrBorder();
        public readonly DocxPrBorder right = new DocxPrBorder();
        public readonly DocxPrBorder bottom = new DocxPrBorder();
        public int pageSpace;
    }

    /// <summary>
    /// Sections chain through next, with DocxSectPrList holding the head, tail and count;
    /// footerRef, headerRef, columns and pageBorders are created with each section.
    /// </summary>
    class DocxSectPr
    {
        public double pageHeight;
        public double pageWidth;
        public PageOrientationValues pageOrient;

        public double marginTop;
        public double marginBottom;
        public double marginLeft;
        public double marginRight;
        public double marginHeader;
        public double marginFooter;
        public double marginGutter;
        public int numberStart;
        public int bNumberStart;
        public NumberFormatValues numberFormat;

        public bool haveHeaderFooter;
        public readonly DocxHeaderFooter footerRef = new DocxHeaderFooter();
        public readonly DocxHeaderFooter headerRef = new DocxHeaderFooter();
        public SectionMarkValues sectionType;

        public bool gutterOnRight;
        public bool titlePage;
        public double widthScaleFactor;
        public double headerHeight;
        public double footerHeight;
        public double headerStartingPos;
        public double footerStartingPos;
        public readonly DocxSectCols columns = new DocxSectCols();
        public DocxSectPr next;

        public int secFirstPageNumbering;
        public int secFirstPage;
        public int bSamePrevFooter;
        public int secId;

        public readonly DocxPrBorders pageBorders = new DocxPrBorders();
        public int havePageBorders;

        public double sectHeight;
        public int recalculation;
    };

    class DocxSectPrList
    {
        public DocxSectPr first;
        public DocxSectPr last;
        public int sectCount;
    }

    class DocxFont
    {
        public string name;
        public string altName;
        public byte[] panose1;
        public byte pitch;
        public byte charSet;
        public byte fontFamily;
        public string pszEmbedRegularFont;
        public string pszEmbedBoldFont;
        public string pszEmbedItalicFont;
        public string pszEmbedBoldItalicFont;
        public DocxFont next;
    };

    class DocxLevel
    {
        public int curNum;
        public Level lvl;
    };

    class DocxAbstractNumbering
    {
        public int abstractNumId;
        public int numId;
        public DocxLevel[] levels;
        public string numStyleLink;
        public int bOverLoadUpdated;
    };

    class DocxLevelOverride
    {
        public int lvlIndex;
        public int startOverride;
        public int updated;
    }

    class DocxNumbering
    {
        public int abstractNumId;
        public int numId;
        public DocxAbstractNumbering abstractNum;
        public DocxLevelOverride[] lvlOverride;
    };

    /// <summary>
    /// GetNextTabPos reads hanging and firstLine as positions that can take the place of a tab stop
    /// lying beyond them.
    /// </summary>
    class DocxPrIndentation
    {
        public double left, right, firstLine, hanging;

        public int indentType;
    }

    class DocxConditionalFormatStyle
    {
        public bool band1Horz;
        public bool band1Vert;
        public bool band2Horz;
        public bool band2Vert;

        public bool firstCol;
        public bool firstRow;
        public bool lastCol;
        public bool lastRow;

        public bool neCell;
        public bool nwCell;
        public bool seCell;
        public bool swCell;

        /// <summary>
        /// Copies all twelve flags onto des, overwriting its values; des must not be null, and
        /// since bools are values the two objects stay independent afterwards.
        /// </summary>
        public void CopyTo(DocxConditionalFormatStyle des)
        {
            des.band1Horz = this.band1Horz;
            des.band1Vert = this.band1Vert;
            des.band2Horz = this.band2Horz;
            des.band2Vert = this.band2Vert;

            des.firstCol = this.firstCol;
            des.firstRow = this.firstRow;
            des.lastCol = this.lastCol;
            des.lastRow = this.lastRow;

            des.neCell = this.neCell;
            des.nwCell = this.nwCell;
            des.seCell = this.seCell;
            des.swCell = this.swCell;
        }
    };

    class DocxTableBorderValues
    {
        public bool haveBorder;
        public BorderValues value;
        public int size;
        public uint color;
        public int space;

        /// <summary>
        /// Copies the five fields onto des the same way; des must not be null.
        /// </summary>
        public void CopyTo(DocxTableBorderValues des)
        {
            des.haveBorder = this.haveBorder;
            des.value = this.value;
            des.size = this.size;
            des.color = this.color;
            des.space = this.space;
        }
    };
}
