/*
 * Plain mutable records hold the state a DOCX layout and rendering pass reads and writes: styles,
 * paragraph, run and table properties, cursor positions, per-line layout, table and cell heights
 * with their split records, shapes and page bookkeeping. Nested property groups sit in readonly
 * fields that are allocated with their owner, so they are never null, and the CopyTo methods copy
 * into the destination's existing objects instead of swapping references. Several types are nodes
 * in singly linked lists, chained through a next field and paired with a holder that keeps first
 * and last. The unsafe modifier lets some records carry raw pointers to graphics rows, cells and
 * tables.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using RasterDrawing;
namespace DocxWindows
{
	/// <summary>
	/// Border set for a table or cell: a presence flag and six edge groups, each allocated with the
	/// object.
	/// </summary>
	unsafe internal class DocxTableBorder
	{
		/// <summary>
		/// Copies the flag directly, then has each edge copy itself into the matching edge of des.
		/// The edges are readonly, so des keeps its own edge objects and only their contents
		/// change. des must not be null.
		/// </summary>
		public void CopyTo(DocxTableBorder des)
		{
			des.haveBorders = this.haveBorders;
			this.top.CopyTo(des.top);
			this.left.CopyTo(des.left);
			this.bottom.CopyTo(des.bottom);
			this.right.CopyTo(des.right);
			this.insideHor.CopyTo(des.insideHor);
			this.insideVer.CopyTo(des.insideVer);
		}
		public bool haveBorders;
		public readonly DocxTableBorderValues top = new DocxTableBorderValues();
		public readonly DocxTableBorderValues left = new DocxTableBorderValues();
		public readonly DocxTableBorderValues bottom = new DocxTableBorderValues();
		public readonly DocxTableBorderValues right = new DocxTableBorderValues();
		public readonly DocxTableBorderValues insideHor = new DocxTableBorderValues();
		public readonly DocxTableBorderValues insideVer = new DocxTableBorderValues();
	}
	/// <summary>
	/// Holds one OpenXmlElement per conditional table region: horizontal and vertical bands, first
	/// and last row and column, the four corner cells and the whole table.
	/// </summary>
	unsafe internal class DocxTableStylePropertitesList
	{
		/// <summary>
		/// Copies references only, so afterwards both lists point at the same OpenXmlElement
		/// instances, and a change made to an element through one list shows through the other.
		/// </summary>
		public void CopyTo(DocxTableStylePropertitesList des)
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
			des.wholeTable = this.wholeTable;
		}
		public OpenXmlElement band1Horz;
		public OpenXmlElement band1Vert;
		public OpenXmlElement band2Horz;
		public OpenXmlElement band2Vert;
		public OpenXmlElement firstCol;
		public OpenXmlElement firstRow;
		public OpenXmlElement lastCol;
		public OpenXmlElement lastRow;
		public OpenXmlElement neCell;
		public OpenXmlElement nwCell;
		public OpenXmlElement seCell;
		public OpenXmlElement swCell;
		public OpenXmlElement wholeTable;
	}
	/// <summary>
	/// One style entry, chained to the following entry through next, with its raw property elements
	/// kept as OpenXmlElement references.
	/// </summary>
	unsafe internal class DocxStyle
	{
		public bool defaultStyle;
		public string styleId;
		public string styleName;
		public string basedOn;
		public string link;
		public StyleValues styleType;
		public OpenXmlElement pPrElement;
		public OpenXmlElement rPrElement;
		public OpenXmlElement tblPrElement;
		public OpenXmlElement tcPrElement;
		public OpenXmlElement trPrElement;
		public DocxTableStylePropertitesList tblStylePrElement;
		/// <summary>
		/// Following style in the chain; null on the last node.
		/// </summary>
		public DocxStyle next;
		public bool isBasedOnStyle;
	}
	/// <summary>
	/// Head and tail of the DocxStyle chain; keeping the tail lets a new style be linked in without
	/// walking the list. Both start null.
	/// </summary>
	unsafe internal class DocxStyles
	{
		public DocxStyle first;
		public DocxStyle last;
	}
	/// <summary>
	/// Head and tail of a font chain, using the same first/last pattern as DocxStyles.
	/// </summary>
	unsafe internal class DocxFontTable
	{
		public DocxFont first;
		public DocxFont last;
	}
	unsafe internal class DocxPrSpacing
	{
		public int after;
		public int afterLines;
		public int before;
		public int beforeLines;
		public int line;
		public LineSpacingRuleValues lineRule;
	}
	unsafe internal class DocxShading
	{
		public uint color;
		public uint fill;
		public bool haveShading;
	}
	/// <summary>
	/// Paragraph properties. The indentation, spacing, frame, tabs, borders and shading groups are
	/// allocated with the object and can be written to at once; the remaining fields start at their
	/// defaults.
	/// </summary>
	unsafe internal class DocxPrgPr
	{
		public readonly DocxPrIndentation indentation = new DocxPrIndentation();

		public readonly DocxPrSpacing spacing = new DocxPrSpacing();

		public JustificationValues justification;

		public readonly DocxPrFrameProp frameProp = new DocxPrFrameProp();

		public readonly DocxPrTabs tabs = new DocxPrTabs();

		public bool textDirection;

		public VerticalTextAlignmentValues textAlignment;

		public readonly DocxPrBorders prgBorders = new DocxPrBorders();

		public readonly DocxShading shading = new DocxShading();

		public bool contextualSpacing;

		public int prgStylesCount;

		public int prgStyleMax;

		/// <summary>
		/// Starts null, since no array is allocated here; prgStylesCount and prgStyleMax are
		/// separate counters and are not tied to its length by this class.
		/// </summary>
		public string[] prgStylesId;

		public string pStyle;

		public DocxConditionalFormatStyle cnfStyle;

		public bool windowControl;

		public JustificationValues defaultJustification;

		public bool hasSpacingAfter;

		public int hasAutoSpacingAfter;

		public int hasAutoSpacingBefore;
	}
	/// <summary>
	/// Current drawing positions and page extents used while laying out content, all as doubles.
	/// </summary>
	unsafe internal class DocxControls
	{
		public bool isFirstLine;

		public double xPos;

		public double yPos;

		public double xPrgPos;

		public double xFramePos;

		public double yFramePos;

		public double xTablePos;

		public double yStartPos;

		public double paragraphHeight;

		public double pageLogicalWidth;

		public double pageLogicalHeight;

		public DocxTextType TextType;

		public double tblXStartPos;

		public double tblYStartPos;

		public double tblInd;
	}
	/// <summary>
	/// Processing switches stored as ints; all start at zero.
	/// </summary>
	unsafe internal class DocxFlags
	{
		public int isInfo;
		public int isLoad;
		public int isRender;
		public int getDocxObjects;
		public int isNum;
		public int isRightTab;
		public int isCenterTab;
		public int getPrgLinePr;
		public int getNextSectPr;
		public int getNextSectPrLoad;
		public int isObjAfter;
		public int isTable;
		public int isTextBox;
		public int prevEmptyPrg;
		public int drawTabSpecialChar;
		public int isSdtBlock;
		public int isEmptyNewSectionPrg;
		public int prevListFlag;
		public int getHdrFtrHeight;
	}
	unsafe internal class DocxCellMargin
	{
		/// <summary>
		/// Copies the four margins by value; des must not be null.
		/// </summary>
		public void CopyTo(DocxCellMargin des)
		{
			des.top = this.top;
			des.left = this.left;
			des.right = this.right;
			des.bottom = this.bottom;
		}
		public double left;
		public double right;
		public double top;
		public double bottom;
	}
	unsafe internal class DocxRowHeightValue
	{
		/// <summary>
		/// Copies the height value and its rule.
		/// </summary>
		public void CopyTo(DocxRowHeightValue des)
		{
			des.value = this.value;
			des.rule = this.rule;
		}
		public double value;
		public HeightRuleValues rule;
	}
	/// <summary>
	/// Row properties, with the row height group allocated with the row.
	/// </summary>
	unsafe internal class DocxTableRow
	{
		/// <summary>
		/// Copies scalars by value and the height group into des.height.
		/// </summary>
		public void CopyTo(DocxTableRow des)
		{
			des.isCantSplit = this.isCantSplit;
			this.height.CopyTo(des.height);
			des.widthBefore = this.widthBefore;
			des.widthAfter = this.widthAfter;
			des.cellSpacing = this.cellSpacing;
			des.align = this.align;
			des.isHidden = this.isHidden;
			des.gridBefore = this.gridBefore;
			des.gridAfter = this.gridAfter;
			// cnfStyle is not allocated by this class, so both this.cnfStyle and des.cnfStyle must
			// be set before this call or it throws; the DocxTblPr constructor sets them for the
			// row it owns.
			this.cnfStyle.CopyTo(des.cnfStyle);
			des.bTableHeader = this.bTableHeader;
		}
		public bool isCantSplit;
		public readonly DocxRowHeightValue height = new DocxRowHeightValue();
		public double widthBefore;
		public double widthAfter;
		public double cellSpacing;
		public TableRowAlignmentValues align;
		public bool isHidden;
		public double gridBefore;
		public double gridAfter;
		public DocxConditionalFormatStyle cnfStyle;
		public int bTableHeader;
	}
	/// <summary>
	/// Cell properties: merge state, shading, borders, margins, span, alignment, width, text
	/// direction and content height.
	/// </summary>
	unsafe internal class DocxTableCell
	{
		/// <summary>
		/// Copies scalars directly and has borders and cellMargin copy into the destination's own
		/// instances.
		/// </summary>
		public void CopyTo(DocxTableCell des)
		{
			des.horMergedCell = this.horMergedCell;
			des.verMergedCell = this.verMergedCell;
			des.haveShading = this.haveShading;
			des.shadingBackgroundColor = this.shadingBackgroundColor;
			des.shadingPatternColor = this.shadingPatternColor;
			des.haveShadingText = this.haveShadingText;
			des.shadingTextColor = this.shadingTextColor;
			this.borders.CopyTo(des.borders);
			this.cellMargin.CopyTo(des.cellMargin);
			des.noWrap = this.noWrap;
			des.gridSpan = this.gridSpan;
			des.gridSpanIndex = this.gridSpanIndex;
			des.isFitText = this.isFitText;
			des.align = this.align;
			des.width = this.width;
			des.textDirection = this.textDirection;
			des.contentHeight = this.contentHeight;
			// As with the row, both cnfStyle references must be non-null here, because this class
			// never creates them.
			this.cnfStyle.CopyTo(des.cnfStyle);
			des.bVerMerge = this.bVerMerge;
		}
		public MergedCellValues horMergedCell;
		public MergedCellValues verMergedCell;
		public bool haveShading;
		public uint shadingBackgroundColor;
		public uint shadingPatternColor;
		public bool haveShadingText;
		public uint shadingTextColor;
		public readonly DocxTableBorder borders = new DocxTableBorder();
		public readonly DocxCellMargin cellMargin = new DocxCellMargin();
		public bool noWrap;
		public int gridSpan;
		public int gridSpanIndex;
		public bool isFitText;
		public TableVerticalAlignmentValues align;
		public double width;
		public TextDirectionValues textDirection;
		public double contentHeight;
		public DocxConditionalFormatStyle cnfStyle;
		public bool bVerMerge;
	}
	unsafe internal class DocxTableLook
	{
		/// <summary>
		/// Both band-suppression flags start true, while the four first/last flags keep their
		/// default of false.
		/// </summary>
		public DocxTableLook()
		{
			this.noHBand = true;
			this.noVBand = true;
		}
		public void CopyTo(DocxTableLook des)
		{
			des.firstRow = this.firstRow;
			des.lastRow = this.lastRow;
			des.firstColumn = this.firstColumn;
			des.lastColumn = this.lastColumn;
			des.noHBand = this.noHBand;
			des.noVBand = this.noVBand;
		}
		public bool firstRow;
		public bool lastRow;
		public bool firstColumn;
		public bool lastColumn;
		public bool noHBand;
		public bool noVBand;
	}
	/// <summary>
	/// Table properties, including nested border, look, default margin, row and cell groups and a
	/// fixed grid-column buffer.
	/// </summary>
	unsafe internal class DocxTblPr
	{
		public DocxTblPr()
		{
			// The grid buffer holds 64 column widths, and gridColumnCount is kept separately from
			// the array length.
			this.gridColumn = new double[64];
			// Creates the cnfStyle objects that DocxTableCell.CopyTo and DocxTableRow.CopyTo need,
			// so a DocxTblPr can be copied to another DocxTblPr right after construction.
			this.cell.cnfStyle = new DocxConditionalFormatStyle();
			this.row.cnfStyle = new DocxConditionalFormatStyle();
			this.tableJustification = "none";
			// The chained assignment gives both anchors the same starting string.
			this.verticalAnchor = (this.horizontalAnchor = "text");
		}
		/// <summary>
		/// Copies the grid element by element over this.gridColumn.Length, so des keeps a separate
		/// array, which must be at least as long as the source (both get 64 in the constructor).
		/// tblStylePr is copied as a reference and is shared afterwards. The ID, justification,
		/// text box, floating-position, anchor, alignment and percentTableWidth fields are not
		/// copied, so des keeps its own values for them.
		/// </summary>
		public void CopyTo(DocxTblPr des)
		{
			for (int cn = 0; cn < this.gridColumn.Length; cn++) {
				des.gridColumn[cn] = this.gridColumn[cn];
			}
			des.gridColumnCount = this.gridColumnCount;
			des.cellCount = this.cellCount;
			des.tableIndent = this.tableIndent;
			des.tableWidth = this.tableWidth;
			des.colBandSize = this.colBandSize;
			des.rowBandSize = this.rowBandSize;
			des.tblStylePr = this.tblStylePr;
			this.tableBorder.CopyTo(des.tableBorder);
			this.tableLook.CopyTo(des.tableLook);
			this.defCellMargin.CopyTo(des.defCellMargin);
			this.row.CopyTo(des.row);
			this.cell.CopyTo(des.cell);
			des.tableLayout = this.tableLayout;
		}
		public readonly DocxTableBorder tableBorder = new DocxTableBorder();

		public readonly DocxTableLook tableLook = new DocxTableLook();

		public readonly DocxCellMargin defCellMargin = new DocxCellMargin();

		public readonly DocxTableRow row = new DocxTableRow();

		public readonly DocxTableCell cell = new DocxTableCell();

		/// <summary>
		/// Fixed-capacity storage for column widths; only the first gridColumnCount entries are
		/// meant to be read.
		/// </summary>
		public double[] gridColumn;

		public int gridColumnCount;

		public int cellCount;

		public double tableIndent;

		public double tableWidth;

		public int rowBandSize;

		public int colBandSize;

		public DocxTableStylePropertitesList tblStylePr;

		public TableLayoutValues tableLayout;

		public string tblSyleID;

		public string tableJustification;

		public int bInTextBox;

		public double textboxWidth;

		public double textboxStartXPos;

		public int floatTable;

		public string verticalAnchor;

		public string horizontalAnchor;

		public double tblpX;

		public double tblpY;

		public string tblYAlighmnet;

		public string tblXAlighmnet;

		public int percentTableWidth;
	}
	unsafe internal class DocxFitText
	{
		public string text;

		public double val;

		public int id;
	}
	/// <summary>
	/// Four flags, one for each level at which a toggle property such as bold can be set: defaults,
	/// table, paragraph and character.
	/// </summary>
	unsafe internal class DocxToggleProperties
	{
		/// <summary>
		/// Clears all four level flags.
		/// </summary>
		public void SetAllFalse()
		{
			this.defaultpr = false;
			this.table = false;
			this.paragraph = false;
			this.character = false;
		}

		public bool defaultpr;

		public bool table;

		public bool paragraph;

		public bool character;
	}
	/// <summary>
	/// Level flags for bold, italic and their complex-script forms.
	/// </summary>
	unsafe internal class DocxToggle
	{
		/// <summary>
		/// Resets all four groups, so each of their sixteen flags ends up false.
		/// </summary>
		public void SetToFalse()
		{
			this.bold.SetAllFalse();
			this.italic.SetAllFalse();
			this.boldCs.SetAllFalse();
			this.italicCs.SetAllFalse();
		}

		public readonly DocxToggleProperties bold = new DocxToggleProperties();

		public readonly DocxToggleProperties italic = new DocxToggleProperties();

		public readonly DocxToggleProperties boldCs = new DocxToggleProperties();

		public readonly DocxToggleProperties italicCs = new DocxToggleProperties();
	}
	/// <summary>
	/// Run (character) properties. The empty constructor leaves every scalar at its default, so
	/// bold and italic start false and fontSize starts at 0; the fit-text, box-border and toggle
	/// groups are allocated with the object.
	/// </summary>
	unsafe internal class DocxRunPr
	{
		public DocxRunPr()
		{
		}
		public readonly DocxFitText fitText = new DocxFitText();
		public readonly DocxPrBorder boxText = new DocxPrBorder();
		/// <summary>
		/// Records, for each toggle property, the levels that have set it; it is separate from the
		/// resolved bold and italic values below.
		/// </summary>
		public readonly DocxToggle toggleProperties = new DocxToggle();
		public bool bold;
		public bool italic;
		public int fontSize;
		public UnderlineValues underline;
		public string fontAscii;
		public string fontHighAnsi;
		public string referenceFont;
		public bool RightToLeft;
		public string lang;
		public string bidi;
		public int kern;
		public uint color;
		public int autoClr;
		public HighlightColorValues highlight;
		public bool cs;
		public bool boldCs;
		public bool italicCs;
		public int fontSizeCs;
		public string fontCs;
		public bool outline;
		public bool emboss;
		public bool imprint;
		public bool shadow;
		public FontTypeHintValues fontHint;
		public bool caps;
		public bool smallCaps;
		public bool Doublestrike;
		public bool strike;
		public bool vanish;
		public VerticalPositionValues VerticalPosition;
		public int position;
		public long characterScale;
		public int spacing;
		public int textHeight;
		public bool shade;
		public uint shadeColor;
		public int defaultFontSize;
	}
	/// <summary>
	/// One numbering level: format, start value, suffix, linked paragraph style and raw run
	/// properties.
	/// </summary>
	unsafe internal class DocxLvl
	{
		public string text;
		public NumberFormatValues numFrm;
		public int start;
		public LevelSuffixValues suff;
		public string pStyle;
		public OpenXmlElement rPrElement;
	}
	/// <summary>
	/// Numbering details for one paragraph, identified by numId and ilvl.
	/// </summary>
	unsafe internal class DocxNum
	{
		public string text;

		public int numId;

		public int ilvl;

		public OpenXmlElement rPrElement;

		public LevelSuffixValues suff;

		public string pStyle;

		public int isRoman;

		public int firstWidth;
	}
	unsafe internal class DocxThemeFont
	{
		public string latin;

		public string cs;
	}

	unsafe internal class DocxThemeFonts
	{
		public DocxThemeFont major;

		public DocxThemeFont minor;
	}
	/// <summary>
	/// Document-wide settings, mixing bool switches with int flags.
	/// </summary>
	unsafe internal class DocsDocSettings
	{
		public double defaultTabStop;
		public bool isEvenAndOddHeaders;
		public bool isHeadersFooters;
		public bool doNotDisplayPageBoundaries;
		public int doNotShadeFormData;
		public int balanceSingleByteDoubleByteWidth;
		public int useFarEastLayOut;
		public int overrideTableStyleFontSizeAndJustification;
		public int setDefaultFontSizeToTableStyle;
		public int setDefaultJustificationToTableStyle;
	}
	unsafe internal class DocxFormFieldData
	{
		public string name;
		public int size;
		public bool @checked;
		public string DropListText;
	}
	/// <summary>
	/// Field state for a run; the form-field data is allocated with the object, so ffData is never
	/// null.
	/// </summary>
	unsafe internal class DocxFieldChar
	{
		public bool isFldChar;
		public bool isFormText;
		public string fldText;
		public bool inTOC;
		public readonly DocxFormFieldData ffData = new DocxFormFieldData();
	}
	/// <summary>
	/// Position marker: parent and child indexes, a paragraph line number, a row number and
	/// table-split details; DocxPageElements keeps one for the first element and one for the last.
	/// </summary>
	unsafe internal class DocxPageElementsFL
	{
		public int parent;
		public int child;
		public int prgLineNum;
		public int rowNum;
		public int stdNum;
		public double dTableStartPosition;
		public int splitedTable;
		public int firstTableHeaderIndex;
		public int lastTableHeaderIndex;
		public int hasTableHeader;
	}
	unsafe internal class DocxColumnLastParent
	{
		public int parent;
		public int child;
		public int line;
		public double remainigHeight;
		public double maxColumnHeight;
	}
	/// <summary>
	/// Per-page bookkeeping. first and last are always allocated, while the arrays, sectPr and
	/// columnLastParent start null.
	/// </summary>
	unsafe internal class DocxPageElements
	{
		public readonly DocxPageElementsFL first = new DocxPageElementsFL();
		public readonly DocxPageElementsFL last = new DocxPageElementsFL();
		public DocxSectPr sectPr;
		public DocxAbstractNumbering[] docxAbstractNumList;
		public DocxDrawing[] imageBehindDoc;
		/// <summary>
		/// Count of entries in imageBehindDoc that are in use, kept separately from the array
		/// length.
		/// </summary>
		public int nImageBehindDoc;
		public double footnoteHeight;
		public int pageHasFootnote;
		public double previousSpacingAfter;
		/// <summary>
		/// Jagged array with one inner array per outer index; both levels have to be allocated
		/// before use.
		/// </summary>
		public DocxColumnLastParent[][] columnLastParent;
	}
	/// <summary>
	/// Text box node holding its raw element, chained through next and collected in
	/// DocxTextBoxLinklist.
	/// </summary>
	unsafe internal class DocxTextBox
	{
		public string id;
		public OpenXmlElement element;
		public DocxTextBox next;
	}
	unsafe internal class DocxShapeCoordSize
	{
		public double width;

		public double height;

		public bool useCoordSize;
	}
	unsafe internal class DocxTextPathStyle
	{
		public string font;
		public string fontFamily;
		public int fontSize;
		public int italic;
		public int smallCaps;
		public int fontWeight;
		public int underLine;
		public string vTextAlign;

		public int vTextSpacing;
	}
	/// <summary>
	/// Text-path settings for a shape; the style group is allocated with the object.
	/// </summary>
	unsafe internal class DocxTextPath
	{
		/// <summary>
		/// The int switches are set to zero, the same as their defaults. textPath is only a local
		/// alias of the readonly textPathStyle, so writing through it changes the field's object.
		/// </summary>
		public DocxTextPath()
		{
			this.fitPath = 0;
			this.fitShape = 0;
			this.on = 0;
			this.trim = 0;
			DocxTextPathStyle textPath = this.textPathStyle;
			textPath.fontWeight = 400;
			textPath.vTextAlign = "left";
			textPath.vTextSpacing = 100;
		}
		public readonly DocxTextPathStyle textPathStyle = new DocxTextPathStyle();
		public int fitPath;
		public int fitShape;
		public string id;
		public int on;
		public string textPathString;
		public int trim;
	}
	unsafe internal class DocxFormulas
	{
		public int operation;
		public string v;
		public string p1;
		public string p2;
		public int formulaValue;
	}
	/// <summary>
	/// Integer rectangle given by its four edges, used for PdfObject bounds.
	/// </summary>
	unsafe internal class Rect
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
	/// <summary>
	/// Shape-type definition, chained through next in DocxShapeTypeLinklist.
	/// </summary>
	unsafe internal class DocxShapeType
	{
		public DocxShapeType(){
			// adjustArray always has 8 entries, while formulasStruct stays null until assigned and
			// formulasCount counts its used entries.
			this.adjustArray = new double[8];
		}
		public readonly DocxShapeCoordSize coordsize = new DocxShapeCoordSize();
		public string id;
		public string path;
		public bool formulas;
		public DocxTextPath textPath;
		public DocxShapeType next;
		public bool optionShapeNumber;
		public int optionNumber;
		public int adjust1;
		public int adjust2;
		public DocxFormulas[] formulasStruct;
		public int formulasCount;
		public double[] adjustArray;
		public char[] textBoxRect;
	}
	unsafe internal class DocxShapeTypeLinklist
	{
		public DocxShapeType first;
		public DocxShapeType last;
	}
	unsafe internal class DocxTextBoxLinklist
	{
		public DocxTextBox first;
		public DocxTextBox last;
	}
	/// <summary>
	/// Positional tab node, chained through next.
	/// </summary>
	unsafe internal class DocxPositionalTab{
		public bool enable;
		public AbsolutePositionTabAlignmentValues align;
		public AbsolutePositionTabLeaderCharValues leader;
		public AbsolutePositionTabPositioningBaseValues relativeTo;
		public double posStart;
		public double contentWidth;
		public double width;

		public DocxPositionalTab next;
	}
	unsafe internal class DocxPositionalTabs
	{
		/// <summary>
		/// Besides first and last, curr marks a node inside the chain, so code can move through the
		/// tabs without starting again from first.
		/// </summary>
		public DocxPositionalTab curr;
		public DocxPositionalTab first;
		public DocxPositionalTab last;
	}
	/// <summary>
	/// Layout record for one line of a paragraph: character range, widths, metrics, spacing and tab
	/// positions. Lines chain through next inside DocxPrgLinePrLinkList.
	/// </summary>
	unsafe internal class DocxPrgLinePr
	{
		public DocxPrgLinePr()
		{
			// posBeforeTab, tabCurrPos, tabLeader and wordWidth each hold 64 entries and are
			// parallel, indexed by tab or word position. tabCount and loadTabCount start at zero,
			// so no entry is in use at first.
			this.posBeforeTab = new double[64];
			this.tabCurrPos = new double[64];
			this.tabLeader = new TabStopLeaderCharValues[64];
			this.wordWidth = new double[64];
			this.tabCount = 0;
			this.loadTabCount = 0;
			this.hasMultiSpaces = 0;
			this.bordersHeight = 0.0;
		}
		public readonly DocxPositionalTabs positionalTabs = new DocxPositionalTabs();
		public int firstCharIndex;
		public int lastCharIndex;
		public int currCharIndex;
		public double curPos;
		public double lineWidth;
		public double textHeight;
		public double lineHeight;
		public double lineAscent;
		public double lineDescent;
		public double lineSpacing;
		public int lineNum;
		public DocxRunPr lineDocxRunPr;
		public double lineRim;
		public int lineTotalSpaces;
		public int lineIndex;

		public double[] posBeforeTab;

		public int tabCount;

		public int loadTabCount;

		public double[] tabCurrPos;

		public TabStopLeaderCharValues[] tabLeader;

		public double[] wordWidth;
		public DocxPrgLinePr next;
		public int lastNonSpaceindex;
		public double lastSpacesWidth;
		public int hasMultiSpaces;
		public double bordersHeight;
		public int isWrappedLine;
		public int inlineImageExceedsPage;
		/// <summary>
		/// Nonzero when a page or column break ends the line.
		/// </summary>
		public int pageBreak;
	}
	unsafe internal class DocxShape
	{
		public long zIndex;
		public OpenXmlElement element;
		public int adjust1;
		public int adjust2;
	}
	unsafe internal class DocxHyperlink
	{
		public string target;
		public string anchor;
	}
	/// <summary>
	/// Shape and hyperlink state for the current paragraph; docxShapes starts null, and shapesCount
	/// and curIndex index into it.
	/// </summary>
	unsafe internal class DocxPrgShapes
	{
		public readonly DocxHyperlink hyperlink = new DocxHyperlink();
		public bool getPrgShapes;
		public bool drawShapes;
		public bool updateDrawHW;
		public uint curIndex;
		public uint shapesCount;
		public DocxShape[] docxShapes;
		public bool useDrawCell;
		public bool useHyperlink;
		public bool haveShadingText;
		public uint ShadingTextColor;
		public uint cellBackClr;
		public bool haveCellBackClr;
		/// <summary>
		/// Raw pointer to a GraphicsCell, so this object holds no managed reference that keeps the
		/// cell alive; the pointed-to memory has to outlive every use of this field.
		/// </summary>
		public unsafe GraphicsCell* DrawCell;
	}
	unsafe internal class DocxFootnotePr
	{
		public int Id;
		public double height;
		public int lineNum;
	}
	unsafe internal class DocxPrgLinePrFlags
	{
		public bool havePageBreak;
		public bool inTable;
	}
	/// <summary>
	/// Holds a paragraph's line chain as first, last and curr, together with spacing, style,
	/// keep-lines, page-break and footnote state for the current and previous paragraphs.
	/// </summary>
	unsafe internal class DocxPrgLinePrLinkList
	{
		public readonly DocxPrgLinePrFlags flags = new DocxPrgLinePrFlags();
		public int firstPrgLineNum;
		public int lastPrgLineNum;
		public int linesCount;
		public int nextIndex;
		public int currPrgChildCount;
		public double prgHeight;
		public double prgWidth;
		public double currPrgSpacingBefore;
		public double currPrgSpacingAfter;
		public bool currPrgContextualSpacing;
		public double prevPrgSpacingAfter;
		public string prevPrgStyle;
		public string currPrgStyle;
		public bool prevPrgContextualSpacing;
		public DocxPrgLinePr first;
		public DocxPrgLinePr last;
		public DocxPrgLinePr curr;
		public int bKeepLines;
		public int bKeepLinesTemp;
		public int lastPageBreakLine;
		public int windowControl;
		public double lastLineLineSpacing;
		public int bIsEmptyParg;
		public int paragraphBreakBefore;
		/// <summary>
		/// Starts null; footNoteCount and totalFootnotesHeight are kept separately from this list.
		/// </summary>
		public System.Collections.Generic.List<DocxFootnotePr> docxFootNotes;
		public int footNoteCount;
		public double totalFootnotesHeight;
		public double footnoteSeperatorHeight;
		public int isListParagraph;
		public int bDontLoadPrg;
	}
	/// <summary>
	/// Band and first/last-row flags for a row; CellFlags adds column bands and the four corner
	/// cells.
	/// </summary>
	unsafe internal class RowFlags
	{
		public bool band1Hor;
		public bool band2Hor;
		public bool firstRow;
		public bool lastRow;
	}
	unsafe internal class CellFlags
	{
		public bool band1Ver;
		public bool band2Ver;
		public bool firstCol;
		public bool lastCol;
		public bool neCell;
		public bool nwCell;
		public bool seCell;
		public bool swCell;
	}
	/// <summary>
	/// One piece of a cell whose content is split across pages: child and line ranges, height, and
	/// whether the piece is the first or last part.
	/// </summary>
	unsafe internal class DocxCellSplit
	{
		public int nChildNumber;
		public int childFirst;
		public int childLast;
		public int firstLineNumber;
		public int lastLineNumber;
		public double ContentHeight;
		public int bFirstPart;
		public int bLastPart;
	}
	unsafe internal class DocxCellHeight
	{
		/// <summary>
		/// Creates 50 split records up front, each non-null; splitCount counts how many are in use,
		/// and nothing here lets it go past 50.
		/// </summary>
		public DocxCellHeight()
		{
			this.cellSplit = new DocxCellSplit[50];
			for (int i = 0; i < 50; i++) {
				this.cellSplit[i] = new DocxCellSplit();
			}
		}
		public readonly DocxConditionalFormatStyle cellCnfStyle = new DocxConditionalFormatStyle();
		/// <summary>
		/// borders and drawBorders are separate instances, so a cell can carry two border sets at
		/// the same time.
		/// </summary>
		public readonly DocxTableBorder borders = new DocxTableBorder();
		public readonly DocxTableBorder drawBorders = new DocxTableBorder();
		public readonly DocxCellMargin cellMargin = new DocxCellMargin();
		public readonly CellFlags cellFlags = new CellFlags();
		public readonly RowFlags rowFlags = new RowFlags();
		public double cellContentHeight;
		public double xCellPos;
		public double yCellPos;
		public double cellWidth;
		public double cellMaxContentWidth;
		public unsafe GraphicsCell* DrawCell;

		public DocxCellSplit[] cellSplit;

		public int splitCount;

		public int splittedCell;
	}
	unsafe internal class DocxRowSplit
	{
		public int nChildNumber;
		public int LineNumber;
		public double ContentHeight;
		public double splittedRowStartPostion;
	}
	/// <summary>
	/// Height and split state for one table row. The cells array starts null, and DrawRow is a raw
	/// pointer.
	/// </summary>
	unsafe internal class DocxRowHeight
	{
		public double rowHeight;
		public int cellsCount;
		public double gridBefore;
		public DocxCellHeight[] cells;
		public unsafe GraphicsRow* DrawRow;
		public DocxRowSplit[] rowsSplit;
		public int splitCount;
		public int splittedRow;
		public int bCannotSplit;
		public readonly DocxConditionalFormatStyle rowCnfStyle = new DocxConditionalFormatStyle();
		public readonly RowFlags rowFlags = new RowFlags();
		public DocxRowHeight()
		{
			// Creates 50 split records up front, each non-null, in the same way as DocxCellHeight.
			this.rowsSplit = new DocxRowSplit[50];
			for (int i = 0; i < 50; i++) {
				this.rowsSplit[i] = new DocxRowSplit();
			}
		}
	}
	/// <summary>
	/// Table-wide height state: position, size, rows, border sizes, nesting and header-row indexes.
	/// rows starts null, and rowsCount is kept separately from its length.
	/// </summary>
	unsafe internal class DocxTableHeight
	{
		public bool getTableHeight;
		public double xTableStartPos;
		public double yTableStartPos;
		public double tableHeight;
		public double tableWidth;
		public int rowsCount;
		public bool tableTextDirection;
		public DocxRowHeight[] rows;
		public double curRowsHeight;
		public unsafe GraphicsTable* DrawTable;
		public int haveTopBorder;
		public int haveBottomBorder;
		public double topBorderSize;
		public double bottomBorderSize;
		public double currPosition;
		public int isFirstRow;
		public int isLastRow;
		public int innerTable;
		public double outerTableCellWidth;
		public int hasTableHeader;
		public int tableHeaderFirstIndex;
		public int tableHeaderLastIndex;
		public double tableHeaderHeight;
	}
	/// <summary>
	/// Height of one piece of content inside a structured document tag, together with a
	/// next-section marker.
	/// </summary>
	unsafe internal class DocxSdtContHeight
	{
		public double height;
		public int nextSect;
	}
	unsafe internal class DocxSdtContentBlock
	{
		public double contHeight;

		public DocxSdtContHeight[] contents;
	}
	/// <summary>
	/// Height state for a structured document tag block; sdtConts starts null, and countStdCont is
	/// kept separately from its length.
	/// </summary>
	unsafe internal class DocxSdtBlockHeight
	{
		public bool getSdtHeight;
		public double sdtHeight;
		public int countStdCont;

		public DocxSdtContentBlock[] sdtConts;
	}
	unsafe internal class DocxPictureStyle
	{
		/// <summary>
		/// Starts visible, with static positioning, character-relative horizontal and
		/// margin-relative vertical placement, square wrapping and a top text box anchor; the other
		/// fields keep their defaults.
		/// </summary>
		public DocxPictureStyle()
		{
			this.visibility = true;
			this.position = MsoPosition.msoPositionStatic;
			this.positionHorRel = MsoPositionRelative.msoRelativePositionCharacter;
			this.positionVer = MsoPositionRelative.msoRelativePositionMargin;
			this.wrapStyle = MsoWrapStyle.Square;
			this.textBoxAnchor = "top";
		}
		public bool visibility;
		public double height;
		public double width;

		public double top;

		public double left;

		public double marginTop;

		public double marginLeft;
		public double rotation;
		public bool flipX;

		public bool flipY;
		public MsoPosition position;
		public MsoPositionHorizontal positionHor;
		public MsoPositionRelative positionHorRel;

		public MsoPositionRelative positionVer;
		public MsoPositionVertical positionVerRel;
		public string nextTextbox;
		public bool fitShapeToText;

		public long zIndex;
		public int bWrapStyle;
		public MsoWrapStyle wrapStyle;
		public double wrapDistanceTop;
		public double wrapDistanceBottom;
		public double wrapDistanceLeft;
		public double wrapDistanceRight;
		public double leftPercent;
		public int bLeftPercent;
		public double topPercent;
		public int bTopPercent;
		public string textBoxAnchor;
		public double percentHeight;
		public double percentWidth;
		public int wrapTextInTextBox;
	}
	/// <summary>
	/// Stroke, fill, gradient and border settings for a shape.
	/// </summary>
	unsafe internal class DocxShapeProp
	{
		/// <summary>
		/// Stroke and fill start enabled, with a 90.0 gradient angle and zero weight. All four
		/// border colors start at the same value as strokColor, and both gradient colors at the
		/// same value as fillColor.
		/// </summary>
		public DocxShapeProp()
		{
			this.stroked = true;
			this.filled = true;
			this.weight = 0;
			this.strokColor = 4278190080u;
			this.fillColor = 4294967295u;
			this.gradientColor1 = 4294967295u;
			this.gradientColor2 = 4294967295u;
			this.borderColorTop = 4278190080u;
			this.borderColorLeft = 4278190080u;
			this.borderColorRight = 4278190080u;
			this.borderColorBottom = 4278190080u;
			this.gradientAngle = 90.0;
			this.strokStyle = 0u;
		}
		public bool stroked;
		public bool filled;
		public bool isGradient;

		public int weight;
		public bool startArrow;
		public bool endArrow;

		public uint strokColor;
		public uint fillColor;
		public uint borderColorTop;

		public uint borderColorLeft;

		public uint borderColorRight;

		public uint borderColorBottom;

		public uint gradientColor1;

		public uint gradientColor2;

		public double gradientAngle;

		public uint strokStyle;
	}
	/// <summary>
	/// Groups table, paragraph and run properties, each allocated with the object.
	/// </summary>
	unsafe internal class DocxTableStylePropertites
	{
		public readonly DocxTblPr tblPr = new DocxTblPr();

		public readonly DocxPrgPr pPr = new DocxPrgPr();

		public readonly DocxRunPr rPr = new DocxRunPr();
	}
	unsafe internal class RectDimensions
	{
		public double x;
		public double y;
		public double width;
		public double height;
	}
	/// <summary>
	/// One output item with bounds, character code, font, color, position and type fields; Bounds
	/// is allocated with the object.
	/// </summary>
	unsafe internal class PdfObject
	{
		public PdfObject()
		{
		}

		public readonly Rect Bounds = new Rect();
		public char Code;
		public int FontHeight;
		public int CharWidth;
		public string FontFaceName;
		public uint Color;
		public uint uPosition;
		public uint uFontSyle;
		public PDFTOOLS_OBJECT_TYPE ObjectType;
	}
	/// <summary>
	/// One paragraph border entry: the border set, its type, height and position.
	/// </summary>
	unsafe internal class DocxPrgBdr
	{
		public readonly DocxPrBorders bdr = new DocxPrBorders();
		public bool havePrgBorders;
		public DocxParagraphBorderType type;
		public double bdrHeight;
		public double xPos;
		public double yPos;
	}
	/// <summary>
	/// Array of paragraph border entries; currElement indexes into prgBdrs, which starts null.
	/// </summary>
	unsafe internal class DocxParagraphBorderList
	{
		public DocxPrgBdr[] prgBdrs;
		public int currElement;
	}
	/// <summary>
	/// Counters, indexes and flags stored as ints, together with the accumulated height of the
	/// paragraphs grouped under keep-with-next.
	/// </summary>
	unsafe internal class KeepNext
	{
		public int nKeepNextCounter;
		public int nKeepNextParent;
		public int nKeepNextPrevChild;
		public int nKeepNextPrevLine;
		public int bKeepNextFlag;
		public int bKeepNextTableFlag;
		public int bTempFlag;
		public int bFirstTime;
		public int bLastParaNum;
		public double dKeepNextPrgsHeight;
		public int firstCurrNum;
		public int firstLvl;
	}
}
