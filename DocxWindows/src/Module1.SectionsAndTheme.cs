/*
 * Reads section layout and theme data from a Word document's Open XML tree into the parser's own
 * caches. Column settings and page borders are copied into a section record, and section records
 * are chained in document order as sectPr elements turn up inside paragraph properties, each new
 * record starting from the header and footer ids of the one before. The refresh routine turns the
 * current section's margins, header and footer heights and last column width into the page's
 * usable width and height and the footer start position, so the columns must be filled first.
 * Theme routines read the font and color schemes, and the table style routine files each
 * conditional table format under its override type.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Drawing;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;
using TableStyleProperties = DocumentFormat.OpenXml.Wordprocessing.TableStyleProperties;

internal partial class Module1 {
/*********************************************
 * 函数名：BrabeRioSectcolsOpenXmlParser		 *
 * 描  述：分栏属性解析函数			     	 *
 * 输  入：1)Open-XML文档解析上下文指针	     *
 *       2)Open-XML文档节点           		 *
 *     3)section Page缓存				     *
 * 输  出： ？ 						         *
 * 返回值： 运行结果指示码	     	         *
 *********************************************/
    internal static int BrabeRioSectcolsOpenXmlParser(DocxWindows.DocxInfo docxInfo, OpenXmlElement element, DocxWindows.DocxSectPr docxSectPr) {
        // Fills docxSectPr.columns from a cols element, either by splitting the text width evenly
        // or by reading widths from the Column children, and always returns 1. A null element
        // still works and yields one column as wide as the page minus both margins.
        bool trueValue = true;
        DocxWindows.DocxSectCols cols;
        int colIndex;
        Columns columnsElement;
        OpenXmlElement child;
        int index;
        Column column;
        int space, count;
        // Stays true when the element or its equalWidth attribute is absent, so the evenly split
        // layout is the default.
        bool equalWidth = true;
        // These three resets run on every call, so a section parsed again without a num attribute
        // falls back to one column, starting at the first column and horizontal position 0.
        docxSectPr.columns.count = 1;
        docxSectPr.columns.curCol = 1;
        docxSectPr.columns.curPosX = 0;
        // Casting a null element gives a null reference without throwing, and every later use of
        // columnsElement is guarded by the element null check.
        columnsElement = (Columns)element;
        double spaceValue, widthValue, colWidth;
// Check cols Count
        if( element != null) {
            if( columnsElement.ColumnCount != null) {
                int colCount = columnsElement.ColumnCount.Value;
// Word lays out between 1 and 45 columns per section
                if( colCount < 1) {
                    // Example: a num of 0 or below becomes 1 and a num of 60 becomes 45, so the
                    // count stored here is always between 1 and 45.
                    colCount = 1;
                } else if( colCount > 45) {
                    colCount = 45;
                }
                docxSectPr.columns.count = colCount;
            }
            // The separator is written only when the attribute is present, so an absent one leaves
            // whatever an earlier parse stored.
            if( columnsElement.Separator != null) {
                docxSectPr.columns.separator = columnsElement.Separator.Value;
            }
            if( columnsElement.EqualWidth != null) {
                equalWidth = columnsElement.EqualWidth.Value;
            }
        }
// Alloc Columns Cache
        cols = docxSectPr.columns;
        // The array is created only when none exists yet. An array already attached to this record
        // is reused as it is.
        if( cols.col == null) {
            cols.col = new DocxWindows.DocxSectCol[cols.count];
        }
        // The default gap is 0 unless the cols element gives a space, which is converted to pixels
        // with the document's DPI and culture.
        space = 0;
        if( element != null) {
            if( columnsElement.Space != null) {
// Alloc Columns default Space
                space = (int)TwipsOrPointsToPixels( columnsElement.Space.Value, docxInfo.pageDPI, docxInfo.culture);
            }
        }
        if( equalWidth == trueValue) {
// All Columns set width default
            cols = docxSectPr.columns;
            count = cols.count;
            // The text width is the page width minus both margins minus the count - 1 gaps between
            // columns, split evenly. Example: page 816, margins 96 and 96, two columns and space
            // 48 give (816 - 192 - 48) / 2 = 288 per column.
            colWidth = (docxSectPr.pageWidth - docxSectPr.marginLeft - docxSectPr.marginRight - (count - 1) * space) / count;
            index = 0;
            if( 0 < count) {
                // The width is truncated to a whole number before it is stored, and every column
                // gets the same width and the same trailing space.
                widthValue = (int)colWidth;
                spaceValue = space;
                do{
                    // Slots are created only when empty, so an array reused from an earlier parse
                    // keeps its objects and only has their values overwritten.
                    if( cols.col[index] == null) {
// Alloc Column Cache
                        docxSectPr.columns.col[index] = new DocxWindows.DocxSectCol();
                    }
                    docxSectPr.columns.col[index].width = widthValue;
                    docxSectPr.columns.col[index].space = spaceValue;
                    index = index + 1;
                    cols = docxSectPr.columns;
                } while(index < cols.count);
            }
        } else {
            colIndex = 0;
            child = null;
            if( element != null) {
                // Only direct children are visited, and any child that is not a Column is skipped
                // without using up a slot.
                child = columnsElement.GetFirstChild<OpenXmlElement>();
            }
            if( child != null) {
// Traversing Columns Node
                do{
                    int isColumn;
                    if( (child as Column) == null) {
                        isColumn = 0;
                    } else {
                        isColumn = 1;
                    }
                    if( (byte)isColumn != 0) {
                        cols = docxSectPr.columns;
                        // Column elements beyond count are ignored. When there are fewer Column
                        // elements than count, the remaining slots keep what they held, which is
                        // null in a freshly created array.
                        if( colIndex < cols.count) {
// reset Column Cache
                            column = (Column)child;
                            if( cols.col[colIndex] == null) {
// Alloc Column Cache
                                docxSectPr.columns.col[colIndex] = new DocxWindows.DocxSectCol();
                            }
                            // Each filled slot starts at width 0 and the cols-level default space,
                            // and only the attributes present on this Column override them. A
                            // Column without a width attribute therefore ends up with width 0.
                            docxSectPr.columns.col[colIndex].width = 0;
                            docxSectPr.columns.col[colIndex].space = space;
                            if( column.Width != null) {
                                docxSectPr.columns.col[colIndex].width = TwipsOrPointsToPixels( column.Width.Value, docxInfo.pageDPI, docxInfo.culture);
                            }
                            if( column.Space != null) {
                                docxSectPr.columns.col[colIndex].space = TwipsOrPointsToPixels( column.Space.Value, docxInfo.pageDPI, docxInfo.culture);
                            }
                            colIndex = colIndex + 1;
                        }
                    }
                    child = child.NextSibling();
                } while(child != null);
            }
        }
        return 1;
    }
/*********************************************
 * 函数名：BrabeRioPageBorderOpenXmlParser	 *
 * 描  述：页面边框设置解析函数		     	 *
 * 输  入：1)Open-XML文档解析上下文指针	     *
 *       2)Open-XML文档节点          		 *
 *     3)页面边框设置 
 * 输  出： ？ 						         *
 * 返回值： 运行结果指示码	     	         *
 *********************************************/
    internal static int BrabeRioPageBorderOpenXmlParser(DocxWindows.DocxInfo docxInfo, OpenXmlElement element, DocxWindows.DocxPrBorders pgBorders) {
/// 页面边框属性解析代码
        PageBorders pageBorders = (PageBorders)element;
        // Records whether border distances are measured from the text (0) or from the page edge
        // (1). Any offsetFrom value other than the literal text maps to 1, and a missing attribute
        // maps to 0.
        if( pageBorders.OffsetFrom != null) {
// __在WORD里，对齐文字和对齐页边不能同时选择，没有意义__
            if( pageBorders.OffsetFrom.InnerText.Equals("text") ) {
// 相对正文
                pgBorders.pageSpace = 0;
            } else {
/// 相对页面边缘
                pgBorders.pageSpace = 1;
            }
        } else {
// 默认为相对正文
            pgBorders.pageSpace = 0;
        }
        // Each side is written only when its element exists, so absent sides keep whatever their
        // pgBorders slot already held. LfDocx_Set_BorderType_Style receives the border element and
        // the matching slot object, and the method always returns 1.
        if( pageBorders.TopBorder != null) {
// 顶部线条
            LfDocx_Set_BorderType_Style( pageBorders.TopBorder, pgBorders.top);
        }
        if( pageBorders.LeftBorder != null) {
// 左边线条
            LfDocx_Set_BorderType_Style( pageBorders.LeftBorder, pgBorders.left);
        }
        if( pageBorders.RightBorder != null) {
// 右边线条
            LfDocx_Set_BorderType_Style( pageBorders.RightBorder, pgBorders.right);
        }
        if( pageBorders.BottomBorder != null) {
// 底部线条
            LfDocx_Set_BorderType_Style( pageBorders.BottomBorder, pgBorders.bottom);
        }
/// 页面边框属性解析代码
        return 1;
    }
/*********************************************
 * 函数名：BrabeRioRefreshSectionLogicalInfo	 *
 * 描  述：视图定位信息刷新函数		     	 *
 * 输  入：1)Open-XML文档解析上下文指针	     *
 *       2)页码	          		 *
 * 输  出： ？ 						         *
 * 返回值： 运行结果指示码	     	         *
 *********************************************/
    internal static int BrabeRioRefreshSectionLogicalInfo(DocxWindows.DocxInfo docxInfo, int curPageNum) {
        // Recomputes, for the page numbered curPageNum, the current section's header and footer
        // bands, the footer start and the page's logical width and height. It writes into
        // docxInfo.curSectPr and docxInfo.controls and always returns 1.
        bool trueValue = true;
        DocxWindows.DocxSectPr sectPr;
        DocxWindows.DocxControls controls;
        DocxWindows.DocxSectCols columns;
        double footerRefHeight = 0; 
// 全局Section缓存位置
        sectPr = docxInfo.curSectPr;
        // Both heights start from the header and footer distances. When the section has headers or
        // footers, the height of the chosen reference is added on top of that distance.
        sectPr.headerHeight = sectPr.marginHeader;
        sectPr.footerHeight = sectPr.marginFooter;
        if( sectPr.haveHeaderFooter) {
// 有页眉页脚
            DocxWindows.DocxHeaderFooterRef defaultFooter, evenFooter;
            // The first-page reference is used only when titlePage is set and this is page 1.
            // Otherwise the even reference is used on even pages when the setting for different
            // odd and even headers is on, and every other page uses the default reference.
            // Example: page 2 with that setting off uses the default reference.
            if( sectPr.titlePage && curPageNum == 1) {
                sectPr.headerHeight = sectPr.headerRef.first.height + sectPr.headerHeight;
                DocxWindows.DocxHeaderFooterRef firstFooter = sectPr.footerRef.first;
                sectPr.footerHeight = firstFooter.height + sectPr.footerHeight;
                // footerRefHeight keeps the bare footer height, without the distance, for the
                // footer start limit worked out below.
                footerRefHeight = firstFooter.height;
            } else if( docxInfo.docxDocSettings.isEvenAndOddHeaders && curPageNum % 2 == 0) {
// 奇偶不同
                sectPr.headerHeight = sectPr.headerRef.even.height + sectPr.headerHeight;
                evenFooter = sectPr.footerRef.even;
                sectPr.footerHeight = evenFooter.height + sectPr.footerHeight;
                footerRefHeight = evenFooter.height;
            } else {
// 都相同
                sectPr.headerHeight = sectPr.headerRef.@default.height + sectPr.headerHeight;
                defaultFooter = sectPr.footerRef.@default;
                sectPr.footerHeight = defaultFooter.height + sectPr.footerHeight;
                footerRefHeight = defaultFooter.height;
            }
        }
        if( sectPr.haveHeaderFooter == trueValue) {
            // The header and footer bands are never smaller than the top and bottom margins.
            // Example: a distance of 48 plus a header of 20 gives 68, which a top margin of 96
            // raises to 96, while a header of 70 gives 118, which stays.
            double minHeaderHeight = sectPr.marginTop;
            if( sectPr.headerHeight < minHeaderHeight) {
                sectPr.headerHeight = minHeaderHeight;
            }
            double minFooterHeight;
            minFooterHeight = sectPr.marginBottom;
            if( sectPr.footerHeight < minFooterHeight) {
                sectPr.footerHeight = minFooterHeight;
            }
            // The header always starts at its distance from the top edge, whatever its height.
            sectPr.headerStartingPos = sectPr.marginHeader;
            double footerLimit;
            // The footer height was raised to the bottom margin above, so it can exceed the
            // footer's own extent. The limit is the footer distance plus the chosen footer height,
            // so a footer shorter than the bottom margin starts at that limit instead of at the
            // margin. Example: page 1100, footer distance 48, footer 30, bottom margin 96 gives a
            // limit of 78, a footerHeight of 96 and a start of 1100 - 78 = 1022.
            footerLimit = sectPr.marginFooter + footerRefHeight;
            double footerHeight;
            footerHeight = sectPr.footerHeight;
            // footerHeight is either exactly the limit or has been raised above it to the bottom
            // margin. The else branch therefore only runs when the two are equal, and both
            // branches then give the same start.
            if( footerHeight > footerLimit) {
                sectPr.footerStartingPos = sectPr.pageHeight - footerLimit;
            } else {
                sectPr.footerStartingPos = sectPr.pageHeight - footerHeight;
            }
            columns = sectPr.columns;
            controls = docxInfo.controls;
            // The logical width is taken from the last column only, so the columns array must
            // already hold count entries with the last one set, as the cols parser leaves it. With
            // equal widths this is the width of any column.
            controls.pageLogicalWidth = columns.col[columns.count - 1].width;
            // The logical height is the page height minus the header and footer bands. Example: a
            // page of 1100 with bands of 96 and 96 leaves 908.
            controls.pageLogicalHeight = sectPr.pageHeight - (sectPr.footerHeight + sectPr.headerHeight);
        } else {
// 无页眉页脚
            sectPr.headerHeight = sectPr.marginTop;
            sectPr.footerHeight = sectPr.marginBottom;
            sectPr.headerStartingPos = sectPr.marginHeader;
            sectPr.footerStartingPos = sectPr.pageHeight - sectPr.marginBottom;
            columns = sectPr.columns;
            controls = docxInfo.controls;
            controls.pageLogicalWidth = columns.col[columns.count - 1].width;
            controls.pageLogicalHeight = sectPr.pageHeight - (sectPr.marginBottom + sectPr.marginTop);
        }
        return 1;
    }
/*********************************************
 * 函数名：BrabeRioSectionPropertiesOpenXmlParser	 *
 * 描  述：段落中节属性解析函数			     *
 * 输  入：1)Open-XML文档解析上下文指针	     *
 *       2)Open-XML文档段落节点          		 *
 *     3)页缓存			     *
 * 输  出： ？ 						         *
 * 返回值： 无	     	         *
 *********************************************/
    internal unsafe static void BrabeRioSectionPropertiesOpenXmlParser(DocxWindows.DocxInfo docxInfo, DocxWindows._PAGEINFO* pPageInfo, OpenXmlElement element, DocxWindows.DocxHeaderFooter tempHeaderRef, DocxWindows.DocxHeaderFooter tempFooterRef, int* bHaveSection, int* sectionHdrFtrFlag) {
        // Scans the paragraph's direct children for pPr elements and each pPr's direct children
        // for sectPr elements, appending one section record per sectPr to docxInfo.sectPrList. It
        // reports back through the two pointer arguments, and the caller owns those ints and the
        // temp header and footer buffers, which carry ids from one section to the next.
        DocxWindows.DocxSectPrList sectPrList;
        OpenXmlElement propertyChild;
        OpenXmlElement child = element.GetFirstChild<OpenXmlElement>();
        if( child != null) {
            do{
                int isParagraphProperties;
                if( (child as ParagraphProperties) == null) {
                    isParagraphProperties = 0;
                } else {
                    isParagraphProperties = 1;
                }
                if( (byte)isParagraphProperties != 0) {
                    propertyChild = child.GetFirstChild<OpenXmlElement>();
                    if( propertyChild != null) {
                        do{
                            int isSectionProperties;
                            if( (propertyChild as SectionProperties) == null) {
                                isSectionProperties = 0;
                            } else {
                                isSectionProperties = 1;
                            }
                            if( (byte)isSectionProperties != 0) {
                                DocxWindows.DocxSectPr prevSectPr, newSectPr;
                                bool prevHaveHeaderFooter = false;
                                // The first section found creates the list with first and last on
                                // the same record. No ids are handed on along this path unless the
                                // caller passed in *sectionHdrFtrFlag as 1.
                                if( docxInfo.sectPrList == null) {
                                    docxInfo.sectPrList = new DocxWindows.DocxSectPrList();
                                    newSectPr = new DocxWindows.DocxSectPr();
                                    docxInfo.sectPrList.first = newSectPr;
                                    docxInfo.sectPrList.last = newSectPr;
                                } else {
                                    // The new record is linked after the current last one, but
                                    // last is not moved yet so that the previous record can still
                                    // be read.
                                    docxInfo.sectPrList.last.next = new DocxWindows.DocxSectPr();
                                    // The ids are saved before last moves on. This way
                                    // tempHeaderRef and tempFooterRef hold the previous section's
                                    // references for the copy below and for the comparison after
                                    // ReadSectionProperties.
                                    tempHeaderRef.@default.id = docxInfo.sectPrList.last.headerRef.@default.id;
                                    tempHeaderRef.even.id = docxInfo.sectPrList.last.headerRef.even.id;
                                    tempHeaderRef.first.id = docxInfo.sectPrList.last.headerRef.first.id;
                                    tempFooterRef.@default.id = docxInfo.sectPrList.last.footerRef.@default.id;
                                    tempFooterRef.even.id = docxInfo.sectPrList.last.footerRef.even.id;
                                    tempFooterRef.first.id = docxInfo.sectPrList.last.footerRef.first.id;
                                    *sectionHdrFtrFlag = 1;
                                    prevSectPr = docxInfo.sectPrList.last;
                                    prevHaveHeaderFooter = prevSectPr.haveHeaderFooter;
                                    // The title-page flag of the previous section becomes the new
                                    // record's starting value before ReadSectionProperties runs.
                                    prevSectPr.next.titlePage = prevSectPr.titlePage;
                                    sectPrList = docxInfo.sectPrList;
                                    sectPrList.last = sectPrList.last.next;
                                }
                                // Copying before ReadSectionProperties gives the new section its
                                // predecessor's header and footer ids and its haveHeaderFooter
                                // flag as starting values, and haveHeaderFooter is false for a
                                // first section. The flag is then cleared so that a later sectPr
                                // copies again only after a new link is made.
                                if( *sectionHdrFtrFlag == 1) {
                                    docxInfo.sectPrList.last.headerRef.@default.id = tempHeaderRef.@default.id;
                                    docxInfo.sectPrList.last.headerRef.even.id = tempHeaderRef.even.id;
                                    docxInfo.sectPrList.last.headerRef.first.id = tempHeaderRef.first.id;
                                    docxInfo.sectPrList.last.footerRef.@default.id = tempFooterRef.@default.id;
                                    docxInfo.sectPrList.last.footerRef.even.id = tempFooterRef.even.id;
                                    docxInfo.sectPrList.last.footerRef.first.id = tempFooterRef.first.id;
                                    docxInfo.sectPrList.last.haveHeaderFooter = prevHaveHeaderFooter;
                                    *sectionHdrFtrFlag = 0;
                                }
                                // Both markers are set to 1 on every new record before its
                                // properties are read.
                                docxInfo.sectPrList.last.secFirstPageNumbering = 1;
                                docxInfo.sectPrList.last.secFirstPage = 1;
                                sectPrList = docxInfo.sectPrList;
                                // secId takes the count before the increment below, so ids follow
                                // document order.
                                sectPrList.last.secId = sectPrList.sectCount;
                                SectionProperties sectionProperties = (SectionProperties)propertyChild;
                                // pPageInfo is passed through unchanged to ReadSectionProperties,
                                // which reads the sectPr element into the new last record.
                                ReadSectionProperties(docxInfo, sectionProperties, docxInfo.sectPrList.last, pPageInfo);
                                // This runs after ReadSectionProperties, so bSamePrevFooter is set when the default
                                // footer id still equals the value held in tempFooterRef. For the
                                // first section, tempFooterRef holds whatever the caller passed
                                // in.
                                if( docxInfo.sectPrList.last.footerRef.@default.id == tempFooterRef.@default.id) {
                                    docxInfo.sectPrList.last.bSamePrevFooter = 1;
                                }
                                *bHaveSection = 1;
                                sectPrList = docxInfo.sectPrList;
                                // sectCount goes up only after the record is complete. After n
                                // sectPr elements it equals n, and the secId values run from 0 to
                                // n - 1.
                                sectPrList.sectCount = sectPrList.sectCount + 1;
                            }
                            // Scanning goes on past a sectPr, so several sectPr elements in one
                            // pPr each add their own record.
                            propertyChild = propertyChild.NextSibling();
                        } while(propertyChild != null);
                    }
                }
                child = child.NextSibling();
            } while(child != null);
        }
    }
/*********************************************
 * 函数名：BrabeRioThemFontOpenXmlParser		 *
 * 描  述：主题字体解析函数			     	 *
 * 输  入：1)主题字体缓存				     *
 *       2)Open-XML文档解析节点           	 *
 * 输  出： ？ 						         *
 * 返回值： 无	     	         *
 *********************************************/
    internal static void BrabeRioThemFontOpenXmlParser(OpenXmlElement element, DocxWindows.DocxThemeFont themFont) {
        // Walks element and each of its following siblings, so the caller passes the first child
        // of a major or minor font element. A null start leaves themFont untouched.
        if( element != null) {
            do{
                int isLatin;
                if( (element as LatinFont) == null) {
                    isLatin = 0;
                } else {
                    isLatin = 1;
                }
                SupplementalFont supplementalFont;
                ComplexScriptFont complexFont;
                // The latin and complex script typefaces overwrite any earlier value, so when one
                // appears twice the later element wins.
                if( (byte)isLatin != 0) {
//  Latin Theme's font typeface
                    LatinFont latinFont = (LatinFont) element;
                    themFont.latin = latinFont.Typeface.Value;
                } else {
                    int isComplex;
                    if( (element as ComplexScriptFont) == null) {
                        isComplex = 0;
                    } else {
                        isComplex = 1;
                    }
                    if( (byte)isComplex != 0) {
// Fcomplex Theme's font typeface
                        complexFont = (ComplexScriptFont) element;
                        themFont.cs = complexFont.Typeface.Value;
                    } else {
                        int isSupplemental;
                        if( (element as SupplementalFont) == null) {
                            isSupplemental = 0;
                        } else {
                            isSupplemental = 1;
                        }
                        if( (byte)isSupplemental != 0) {
                            // A supplemental font can fill cs only while cs is null or empty. The
                            // caller presets cs to a default name, so this applies only after an
                            // earlier complex script element has set an empty typeface, and a
                            // complex script element later in the list still overwrites it.
                            if( themFont.cs == null || themFont.cs == "") {
// Fcomplex Theme's font Script(Different Language)
                                supplementalFont = (SupplementalFont) element;
                                // Only the Arab script entry is taken, and all other scripts are
                                // passed over.
                                if( supplementalFont.Script.Value == "Arab" ) {
// The font typeface
                                    themFont.cs = supplementalFont.Typeface.Value;
                                }
                            }
                        }
                    }
                }
                element = element.NextSibling();
            } while(element != null);
        }
        return ;
    }
/*********************************************
 * 函数名：BrabeRioThemParser		     	     *
 * 描  述：主题字体解析函数			     	 *
 * 输  入：Open-XML文档解析上下文指针	     *
 * 输  出： ？ 						         *
 * 返回值： 无	     	         *
 *********************************************/
    internal static void BrabeRioThemParser(DocxWindows.DocxInfo docxInfo) {
        // Reads the major and minor font sets into docxInfo.docxThemeFonts. The theme part, theme
        // and theme elements are dereferenced without checks, so they must exist before this is
        // called.
        if( docxInfo.docPart.ThemePart.Theme.ThemeElements.FontScheme != null) {
            FontScheme fontScheme = docxInfo.docPart.ThemePart.Theme.ThemeElements.FontScheme;
            if( fontScheme != null) {
// Main or Major Theme's  Fonts
                string minorDefault;
                if( fontScheme.MajorFont != null) {
                    // A fresh record is created and both typefaces are preset before parsing, so
                    // any typeface the scheme leaves out keeps the default. When MajorFont is
                    // absent, the existing major record is left as it was.
                    docxInfo.docxThemeFonts.major = new DocxWindows.DocxThemeFont();
                    string majorDefault = "Times New Roman";
                    docxInfo.docxThemeFonts.major.cs = majorDefault;
                    docxInfo.docxThemeFonts.major.latin = majorDefault;
                    BrabeRioThemFontOpenXmlParser( fontScheme.MajorFont.GetFirstChild<OpenXmlElement>(), docxInfo.docxThemeFonts.major);
                }
// Subsidiary or Minor Theme's Fonts
                if( fontScheme.MinorFont != null) {
                    // Minor fonts follow the same pattern, with Arial preset for both the latin
                    // and the complex script typeface.
                    docxInfo.docxThemeFonts.minor = new DocxWindows.DocxThemeFont();
                    minorDefault = "Arial";
                    docxInfo.docxThemeFonts.minor.cs = minorDefault;
                    docxInfo.docxThemeFonts.minor.latin = minorDefault;
                    BrabeRioThemFontOpenXmlParser( fontScheme.MinorFont.GetFirstChild<OpenXmlElement>(), docxInfo.docxThemeFonts.minor);
                }
            }
        }
    }
/*********************************************
 * 函数名：BrabeRioThemeColor		     	     *
 * 描  述：主题颜色处理函数			     	 *
 * 输  入：Open-XML文档解析上下文指针	     *
 * 输  出： ？ 						         *
 * 返回值： 无	     	         *
 *********************************************/
    internal static void BrabeRioThemeColor(DocxWindows.DocxInfo docxInfo) {
// 初始化, 给themeColor分配内存空间
        docxInfo.themeColor = new DocxWindows.themeClr[12];
        // A new 12-slot array replaces any earlier one on every call, one slot for each scheme
        // color. Each slot gets its own object so that the writes below never land on null.
        int i = 0;
        do{
            docxInfo.themeColor[i] = new DocxWindows.themeClr();
            i = i + 1;
        } while(i < 12);
// 处理 Color，并对缓存 themeColor 进行赋值
        int index = 0;
        // The color scheme is dereferenced without a check, so the theme part must exist. Present
        // colors are packed in a fixed order, accent1 to accent6, then dk1, dk2, lt1, lt2, hlink
        // and folHlink, with index pointing at the next free slot.
        ColorScheme colorScheme = docxInfo.docPart.ThemePart.Theme.ThemeElements.ColorScheme;
        // Absent colors are skipped without leaving a gap, so positions shift and readers must
        // match on clrName rather than slot number. Example: when accent2 is missing, accent3
        // lands in slot 1 and the last slot stays a blank themeClr.
        if( colorScheme.Accent1Color != null) {
            Color2Type accent1 = colorScheme.Accent1Color;
// Set Theme Color Name
            docxInfo.themeColor[0].clrName = "accent1";
            // For every entry the sRGB hex value is taken first, then the system color's last
            // computed color, and then a fixed fallback.
            if( accent1.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[0].clrValue = accent1.RgbColorModelHex.Val.Value;
            } else if( accent1.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[0].clrValue = accent1.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[0].clrValue = "000000";
            }
            // Slot 0 is written directly, so index becomes 1 only when accent1 is present and
            // otherwise stays 0.
            index = 1;
        }
        if( colorScheme.Accent2Color != null) {
            Color2Type accent2 = colorScheme.Accent2Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "accent2";
            if( accent2.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent2.RgbColorModelHex.Val.Value;
            } else if( accent2.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent2.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Accent3Color != null) {
            Color2Type accent3 = colorScheme.Accent3Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "accent3";
            if( accent3.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent3.RgbColorModelHex.Val.Value;
            } else if( accent3.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent3.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Accent4Color != null) {
            Color2Type accent4 = colorScheme.Accent4Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "accent4";
            if( accent4.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent4.RgbColorModelHex.Val.Value;
            } else if( accent4.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent4.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Accent5Color != null) {
            Color2Type accent5 = colorScheme.Accent5Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "accent5";
            if( accent5.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent5.RgbColorModelHex.Val.Value;
            } else if( accent5.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent5.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Accent6Color != null) {
            Color2Type accent6 = colorScheme.Accent6Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "accent6";
            if( accent6.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent6.RgbColorModelHex.Val.Value;
            } else if( accent6.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = accent6.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Dark1Color != null) {
            Color2Type dark1 = colorScheme.Dark1Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "dk1";
            if( dark1.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = dark1.RgbColorModelHex.Val.Value;
            } else if( dark1.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = dark1.SystemColor.LastColor.Value;
            } else { 
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Dark2Color != null) {
            Color2Type dark2 = colorScheme.Dark2Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "dk2";
            if( dark2.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = dark2.RgbColorModelHex.Val.Value;
            } else if( dark2.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = dark2.SystemColor.LastColor.Value;
            } else { 
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        if( colorScheme.Light1Color != null) {
            Color2Type light1 = colorScheme.Light1Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "lt1";
            // The two light colors fall back to FFFFFF, while every other entry falls back to
            // 000000.
            if( light1.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = light1.RgbColorModelHex.Val.Value;
            } else if( light1.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = light1.SystemColor.LastColor.Value;
            } else { 
// other NULL
                docxInfo.themeColor[index].clrValue = "FFFFFF";
            }
            index = index + 1;
        }
        if( colorScheme.Light2Color != null) {
            Color2Type light2 = colorScheme.Light2Color;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "lt2";
            if( light2.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = light2.RgbColorModelHex.Val.Value;
            } else if( light2.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = light2.SystemColor.LastColor.Value;
            } else { 
// other NULL
                docxInfo.themeColor[index].clrValue = "FFFFFF";
            }
            index = index + 1;
        }
        if( colorScheme.Hyperlink != null) {
            Color2Type hyperlink = colorScheme.Hyperlink;
//  Set Theme Color Name
            docxInfo.themeColor[index].clrName = "hlink";
            if( hyperlink.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = hyperlink.RgbColorModelHex.Val.Value;
            } else if( hyperlink.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = hyperlink.SystemColor.LastColor.Value;
            } else { 
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
            index = index + 1;
        }
        // folHlink is the last of the twelve, so index is not advanced after it. At most 12
        // entries are written, which matches the array size.
        if( colorScheme.FollowedHyperlinkColor != null) {
// Handle FollowedHyperlinkColor
            Color2Type followedHyperlink = colorScheme.FollowedHyperlinkColor;
// Set Theme Color Name
            docxInfo.themeColor[index].clrName = "folHlink";
            if( followedHyperlink.RgbColorModelHex != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = followedHyperlink.RgbColorModelHex.Val.Value;
            } else if( followedHyperlink.SystemColor != null) {
// Set Theme Color Value
                docxInfo.themeColor[index].clrValue = followedHyperlink.SystemColor.LastColor.Value;
            } else {
// other NULL
                docxInfo.themeColor[index].clrValue = "000000";
            }
        }
    }
/*********************************************
 * 函数名：BrabeRioStyleOpenXmlParser		     *
 * 描  述：样式节点属性解析函数			     *
 * 输  入：样式缓存		     *
 *       样式节点			     *
 * 输  出： ？ 						         *
 * 返回值： 无	     	         *
 *********************************************/
// 样式->表格->表格行属性, 表格->表格子样式属性, 样式->表格属性->表格子样式属性, 表格->表格行属性->表格子样式属性
    internal static void BrabeRioStyleOpenXmlParser(DocxWindows.DocxStyle docxStyle, OpenXmlElement styleElement) {
        // Files one table style override under its type in the style's conditional format cache.
        // styleElement must be a tblStylePr element, since the cast throws on any other element
        // type.
        TableStyleProperties styleProperties = (TableStyleProperties)styleElement;
        // The cache is created once per style and then shared by every later override of the same
        // style.
        if( docxStyle.tblStylePrElement == null) {
// Alloc Cache
            docxStyle.tblStylePrElement = new DocxWindows.DocxTableStylePropertitesList();
        }
// Set Table PROPERTIES、TABLE ROW PROPERTIES、TABLE CELL PROPERTIES
        switch((TableStyleOverrideValues)styleProperties.Type) {
        // Each case stores a reference to the override's first child element, not a copy, so
        // readers of the cache work on the live Open XML tree. A second override of the same type
        // replaces the first, and types without a case leave the cache unchanged.
        case TableStyleOverrideValues.WholeTable:
// Set Whole Table Cache
            docxStyle.tblStylePrElement.wholeTable = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.FirstRow:
// Set Whole Table First Row cache
            docxStyle.tblStylePrElement.firstRow = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.LastRow:
// Set Whole Table last Row cache
            docxStyle.tblStylePrElement.lastRow = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.FirstColumn:
// Set Whole Table First Column cache
            docxStyle.tblStylePrElement.firstCol = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.LastColumn:
// Set Whole Table Last Column
            docxStyle.tblStylePrElement.lastCol = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        // Vertical bands are the alternating column stripes and horizontal bands the alternating
        // row stripes of the table style.
        case TableStyleOverrideValues.Band1Vertical:
// Set Whole Table Vertical Band1
            docxStyle.tblStylePrElement.band1Vert = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.Band2Vertical:
// Set Whole Table Vertical Band2
            docxStyle.tblStylePrElement.band2Vert = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.Band1Horizontal:
// Set Whole Table Horizontal Band1
            docxStyle.tblStylePrElement.band1Horz = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.Band2Horizontal:
// Set Whole Table Horizontal Band2
            docxStyle.tblStylePrElement.band2Horz = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        // The four corner cases store the formats for the cells where the first or last row meets
        // the first or last column.
        case TableStyleOverrideValues.NorthEastCell:
// Set Whole Table northeast Cell
            docxStyle.tblStylePrElement.neCell = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.NorthWestCell:
// Set Whole Table northwest Cell
            docxStyle.tblStylePrElement.nwCell = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.SouthEastCell:
// Set Whole Table Southeast Cell
            docxStyle.tblStylePrElement.seCell = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        case TableStyleOverrideValues.SouthWestCell:
// Set Whole Table southwest Cell
            docxStyle.tblStylePrElement.swCell = styleProperties.GetFirstChild<OpenXmlElement>();
            break;
        }
    }
}
