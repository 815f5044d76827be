/*
 * Copies Word paragraph formatting read through the Open XML SDK into the program's own style
 * objects, and turns field codes into display text. The setters cast the incoming element to one
 * expected type and copy only the attributes that are present, so passing any other element type
 * throws InvalidCastException. The sibling walkers start at one element, follow NextSibling to the
 * end of the chain, and hand run properties, content-control contents and fallback pictures to the
 * LfDocx_Set_Att_Style_Paragraph overloads and lf_pDocx_Set_Att_Style_Paragraph. The walkers that
 * check for -100 stop as soon as a callee returns it. Page fields read the page counters and the
 * current section kept in DocxInfo, so those must describe the page being laid out. The remaining
 * helpers draw paragraph borders through the engine, and set up or release native redirect blocks
 * and GCHandle-backed user data.
 */
using System;
using System.Runtime.InteropServices;

using DocumentFormat.OpenXml;

using DocxWindows;

internal partial class Module1
{
    /*********** 单样式处理函数 *******************/

    //cnfStyle - If Present, conditional formatting of this element based on the conditional flags present
    //5.3.1.10 cnfStyle

    //CT_CnfStyle对象表示指定文档元素(段落、范围等)的条件格式样式。
    //https://msdn.microsoft.com/zh-cn/library/documentformat.openxml.wordprocessing.cnfstyle.aspx

    internal static int LfDocx_Set_CNFStyle_Style(DocxInfo docxInfo, OpenXmlElement element, DocxConditionalFormatStyle docxCnfStyle)
    {
        DocumentFormat.OpenXml.Wordprocessing.ConditionalFormatStyle cnfStyle;
        cnfStyle = (DocumentFormat.OpenXml.Wordprocessing.ConditionalFormatStyle)element;

        // The packed Val string takes priority over the separate attributes. When Val is present,
        // all twelve flags are rewritten, and any position missing from a short string becomes
        // false. For example, "100000000001" sets only firstRow and swCell.
        if (cnfStyle.Val != null)
        {
            char[] bits;
            String strBits;
            // ToLower does not change the result, because cnfStyleBit only compares each character
            // with '0'.
            strBits = cnfStyle.Val.Value.ToLower();
            bits = strBits.ToCharArray();
            docxCnfStyle.firstRow = cnfStyleBit(bits, 0);
            docxCnfStyle.lastRow = cnfStyleBit(bits, 1);
            docxCnfStyle.firstCol = cnfStyleBit(bits, 2);
            docxCnfStyle.lastCol = cnfStyleBit(bits, 3);
            docxCnfStyle.band1Vert = cnfStyleBit(bits, 4);
            docxCnfStyle.band2Vert = cnfStyleBit(bits, 5);
            docxCnfStyle.band1Horz = cnfStyleBit(bits, 6);
            docxCnfStyle.band2Horz = cnfStyleBit(bits, 7);
            // Positions 8 to 11 go to neCell, nwCell, seCell and swCell in that order. The
            // attribute branch below maps the same four cells by their row and column names
            // instead.
            docxCnfStyle.neCell = cnfStyleBit(bits, 8);
            docxCnfStyle.nwCell = cnfStyleBit(bits, 9);
            docxCnfStyle.seCell = cnfStyleBit(bits, 10);
            docxCnfStyle.swCell = cnfStyleBit(bits, 11);
        }
        else
        {
            // Without Val, each flag is overwritten only if its attribute exists, so absent
            // attributes keep whatever docxCnfStyle already held from earlier calls.
            if (cnfStyle.FirstRow != null)
            {
                docxCnfStyle.firstRow = cnfStyle.FirstRow.Value;
            }

            if (cnfStyle.LastRow != null)
            {
                docxCnfStyle.lastRow = cnfStyle.LastRow.Value;
            }

            if (cnfStyle.FirstColumn != null)
            {
                docxCnfStyle.firstCol = cnfStyle.FirstColumn.Value;
            }

            if (cnfStyle.LastColumn != null)
            {
                docxCnfStyle.lastCol = cnfStyle.LastColumn.Value;
            }

            if (cnfStyle.OddVerticalBand != null)
            {
                docxCnfStyle.band1Vert = cnfStyle.OddVerticalBand.Value;
            }

            if (cnfStyle.EvenVerticalBand != null)
            {
                docxCnfStyle.band2Vert = cnfStyle.EvenVerticalBand.Value;
            }

            if (cnfStyle.OddHorizontalBand != null)
            {
                docxCnfStyle.band1Horz = cnfStyle.OddHorizontalBand.Value;
            }

            if (cnfStyle.EvenHorizontalBand != null)
            {
                docxCnfStyle.band2Horz = cnfStyle.EvenHorizontalBand.Value;
            }

            if (cnfStyle.FirstRowFirstColumn != null)
            {
                docxCnfStyle.nwCell = cnfStyle.FirstRowFirstColumn.Value;
            }

            if (cnfStyle.FirstRowLastColumn != null)
            {
                docxCnfStyle.neCell = cnfStyle.FirstRowLastColumn.Value;
            }

            if (cnfStyle.LastRowFirstColumn != null)
            {
                docxCnfStyle.swCell = cnfStyle.LastRowFirstColumn.Value;
            }

            if (cnfStyle.LastRowLastColumn != null)
            {
                docxCnfStyle.seCell = cnfStyle.LastRowLastColumn.Value;
            }
        }

        return 1;
    }

    /// <summary>
    /// The length test runs first and short-circuits, so a string shorter than twelve characters
    /// cannot cause an out-of-range read. Any character other than '0' counts as set, so bits "1x"
    /// give true at index 1, and index 5 gives false.
    /// </summary>
    private static bool cnfStyleBit(char[] bits, int index)
    {
        return index < bits.Length && bits[index] != '0';
    }

    /************** 有关边框的处理 *******************/
    // 5.3.1.24 pBdr
    //https://msdn.microsoft.com/zh-cn/library/documentformat.openxml.wordprocessing.paragraphborders.aspx
    internal static int LfDocx_Set_Run_Border(DocumentFormat.OpenXml.Wordprocessing.Border bdr, DocxWindows.DocxPrBorder RunBorder)
    {
        // The side is marked as having a border before any attribute is read, so a border element
        // with no attributes still counts as present and keeps the previous color, type, space and
        // width.
        RunBorder.haveBorder = 1;

        if (bdr.Color != null)
            RunBorder.color = HexColorToUInt(bdr.Color.Value, 0xFF000000);

        if (bdr.Val != null)
            RunBorder.type = (DocumentFormat.OpenXml.Wordprocessing.BorderValues)bdr.Val;

        // The unsigned values are cast to Int32. In an unchecked context, a value above
        // Int32.MaxValue would wrap to a negative number.
        if (bdr.Space != null)
            RunBorder.space = (Int32)(uint)bdr.Space;

        if (bdr.Size != null)
            RunBorder.width = (Int32)(uint)bdr.Size;

        return 1;
    }

    /// <summary>
    /// 处理边框细节
    /// </summary>
    /// <param name="borderType"></param>
    /// <param name="PrBorder"></param>
    /// <returns></returns>
    internal static int LfDocx_Set_BorderType_Style(DocumentFormat.OpenXml.Wordprocessing.BorderType borderType, DocxPrBorder PrBorder)
    {
        // Same rules as LfDocx_Set_Run_Border, plus the Frame and Shadow flags. haveBorder is set
        // even if every attribute is absent.
        PrBorder.haveBorder = 1;

        if (borderType.Color != null)
            PrBorder.color = HexColorToUInt(borderType.Color.Value, 0xFF000000);

        if (borderType.Val != null)
            PrBorder.type = (DocumentFormat.OpenXml.Wordprocessing.BorderValues)borderType.Val;

        // isFrame and isShadow change only when the attribute exists, so a reused DocxPrBorder
        // keeps the earlier flags otherwise.
        if (borderType.Frame != null)
        {
            PrBorder.isFrame = borderType.Frame.Value;
        }

        if (borderType.Shadow != null)
        {
            PrBorder.isShadow = borderType.Shadow.Value;
        }

        if (borderType.Space != null)
            PrBorder.space = (Int32)(uint)borderType.Space;

        if (borderType.Size != null)
            PrBorder.width = (Int32)(uint)borderType.Size;

        return 1;
    }

    internal static int LfDocx_Set_Att_Style_Paragraph_Border(DocxInfo docxInfo, OpenXmlElement element, DocxPrBorders prgBorders)
    {
        //5.3.1.24 pBdr - Paragraph Borders
        //CT_PBdr
        //https://msdn.microsoft.com/zh-cn/library/documentformat.openxml.wordprocessing.paragraphborders.aspx

        DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders pgrBorders;
        // Only the top, left, right and bottom sides are copied, each into its own DocxPrBorder. A
        // side missing from the element leaves that side's earlier state untouched, including a
        // haveBorder of 1 from an earlier call.
        pgrBorders = (DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders)element;

        if (pgrBorders.TopBorder != null)
            LfDocx_Set_BorderType_Style(pgrBorders.TopBorder, prgBorders.top);

        if (pgrBorders.LeftBorder != null)
            LfDocx_Set_BorderType_Style(pgrBorders.LeftBorder, prgBorders.left);

        if (pgrBorders.RightBorder != null)
            LfDocx_Set_BorderType_Style(pgrBorders.RightBorder, prgBorders.right);

        if (pgrBorders.BottomBorder != null)
            LfDocx_Set_BorderType_Style(pgrBorders.BottomBorder, prgBorders.bottom);

        return 1;
    }

    /**************有关段落底纹的处理********************/
    // 5.3.1.37 shd Shading  
    //底纹(背景颜色)。属于CT_Shd 类型
    //https://msdn.microsoft.com/zh-cn/library/documentformat.openxml.wordprocessing.shading.aspx
    internal static int LfDocx_Set_Att_Style_Paragraph_Shading(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxPrgPr docxPrs)
    {
        // The flag is set before the cast, so if element is not a Shading, haveShading is already
        // true when the cast throws.
        docxPrs.shading.haveShading = true;

        DocumentFormat.OpenXml.Wordprocessing.Shading shading;
        shading = (DocumentFormat.OpenXml.Wordprocessing.Shading)element;

        // Only Fill is read. Without it, fill keeps its previous value while haveShading is still
        // true.
        if (shading.Fill != null) docxPrs.shading.fill = HexColorToUInt(shading.Fill.Value, 0xFFFFFFFF);

        return 1;
    }

    /**************有关域的处理**************************/
    /// <summary>
    /// 第二个参数fldType表示是域的类型
    /// 如果fldType为null，那么函数检查域类型是否为DATE、PAGE、FORMCHECKBOX、NUMPAGES或FORMDROPDOWN
    /// </summary>
    /// <param name="fldValue"></param>
    /// <param name="fldType"></param>
    /// <returns></returns>
    internal static bool is_rt_field(string fldValue, string fldType)
    {
        string stringDelimiter = " ";
        string[] words;

        if (fldValue == null) return false;

        // Splitting on single spaces with RemoveEmptyEntries drops leading, trailing and repeated
        // spaces, so "  PAGE   \* roman" yields the words "PAGE", "\*" and "roman".
        words = fldValue.Split(stringDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;

        if (fldType != null)
        {
            // The comparison is ordinal and case-sensitive: with fldType "PAGE", the text "page"
            // returns false.
            if (words[0].Equals(fldType)) return true; else return false;
        }
        else
        {
            // Only these five upper-case codes count when no type is given. For example, "NUMPAGES
            // \* ROMAN" returns true, while "TIME" returns false.
            if ((words[0].Equals("DATE") == true) ||
                (words[0].Equals("PAGE") == true) ||
                (words[0].Equals("FORMCHECKBOX") == true) ||
                (words[0].Equals("NUMPAGES") == true) ||
                (words[0].Equals("FORMDROPDOWN") == true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the field words for \* switch tokens and returns the last roman format found inside a
    /// switch, or defFormat if there is none.
    /// </summary>
    internal static DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues get_formats_from_fldValue(string[] arrayOfStrings, DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues defFormat)
    {
        int i;
        int flag_fmt = 0;
        DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues format = defFormat;
        for (i = 0; i < arrayOfStrings.Length; i++)
        {
            // Each \* token toggles the inside-switch state, so a second \* ends the first switch.
            if (arrayOfStrings[i].Equals("\\*"))
            {
                if (flag_fmt == 0)
                {
                    flag_fmt = 1;
                    continue;
                }
                else
                {
                    flag_fmt = 0;
                    continue;
                }
            }
            else
            {
                // Only the exact words "roman" and "ROMAN" change the result, and any other word
                // inside a switch leaves it as it is. Tracing "PAGE \* roman \* MERGEFORMAT": the
                // first \* turns the state on, "roman" gives LowerRoman, the second \* turns it
                // off, and MERGEFORMAT is ignored.
                if (flag_fmt == 1)
                {
                    if (arrayOfStrings[i].Equals("roman"))
                        format = DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.LowerRoman;
                    else
                        format = arrayOfStrings[i].Equals("ROMAN") ? DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.UpperRoman : format;
                }
            }
        }

        return format;
    }

    /// <summary>
    /// Returns the display text for DATE, PAGE and NUMPAGES fields, and returns fldText itself for
    /// any other first word.
    /// </summary>
    internal static string get_FldChar_Text(DocxWindows.DocxInfo docxInfo, string fldText)
    {
        string fldValue = fldText;
        string stringDelimiter = " ";
        // fldText must be non-null and contain at least one non-space character, because words[0]
        // is read without a length check.
        string[] words = fldText.Split(stringDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        if (words[0].Equals("DATE"))
        {
            // The whole field text, including switches, is passed on, not just the first word.
            fldValue = doc_WinGetTime(fldText);
        }
        else if ((words[0].Equals("PAGE")) || (words[0].Equals("NUMPAGES")))
        {
            int curPageNum = 0, secFirstPageNum, pageNumber;

            // These values come from shared DocxInfo state, so the result depends on the page and
            // section currently being processed.
            secFirstPageNum = docxInfo.secFirstPageNumNumbering;
            curPageNum = docxInfo.curPageNum;

            // 页码为当前页号与本节首页号之差加1
            pageNumber = curPageNum - secFirstPageNum + 1;

            DocxSectPr sectPr = docxInfo.curSectPr;

            // An explicit section start number replaces the base of 1. For example, curPageNum 7,
            // secFirstPageNum 5 and numberStart 10 give 12 instead of 3.
            if (sectPr.bNumberStart == 1) pageNumber = curPageNum - secFirstPageNum + sectPr.numberStart;

            if (words[0].Equals("NUMPAGES"))
            {
                // NUMPAGES ignores the page arithmetic above and takes the document total, but it
                // still goes through the same format switch.
                pageNumber = docxInfo.totalPages;
            }

            // Field switches can only choose the roman formats. The letter formats are reached
            // only when the section's own numberFormat is a letter format and the field has no
            // roman switch.
            switch ((int)(get_formats_from_fldValue(words, docxInfo.curSectPr.numberFormat)))
            {
                case (int)DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.UpperLetter:
                    fldValue = NumberToLetters(pageNumber, true); break;
                case (int)DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.LowerLetter:
                    fldValue = NumberToLetters(pageNumber, false); break;
                case (int)DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.UpperRoman:
                    fldValue = LfDxg_Roman(pageNumber, true); break;
                case (int)DocumentFormat.OpenXml.Wordprocessing.NumberFormatValues.LowerRoman:
                    fldValue = LfDxg_Roman(pageNumber, false); break;
                default:
                    // Every other format, including decimal, is written as a plain number using
                    // the document's culture.
                    fldValue = Convert.ToString(pageNumber, docxInfo.culture); break;
            }
        }

        return fldValue;
    }

    /****** 从指定位置的字段开始检查和设置样式 *****/
    internal static int LfDocx_Set_Style_Paragraph_RunProperties(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element)
    {
        // Stays 1 when the chain holds no RunProperties. Otherwise it holds the result of the last
        // RunProperties handled, because each call overwrites it.
        int ret = 1;

        if (element == null) return ret;

        do
        {
            if (element as DocumentFormat.OpenXml.Wordprocessing.RunProperties != null)
            {
                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = element.GetFirstChild<OpenXmlElement>();
                // The first child of the RunProperties is passed along, so
                // LfDocx_Set_Att_Style_Paragraph walks the property elements themselves. Results
                // go into the shared docxInfo.docxRunPr.
                ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, childElement, docxInfo.docxRunPr, 0);
            }

            element = element.NextSibling();
        } while (element != null);

        return ret;
    }

    internal static int LfDocx_Set_Style_Paragraph_SdtEndCharProperties(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element)
    {
        // Has the same body as LfDocx_Set_Style_Paragraph_RunProperties. Only RunProperties
        // siblings are handled, and their values go into docxInfo.docxRunPr.
        int ret = 1;

        if (element == null) return ret;

        do
        {
            if (element as DocumentFormat.OpenXml.Wordprocessing.RunProperties != null)
            {
                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = element.GetFirstChild<OpenXmlElement>();
                ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, childElement, docxInfo.docxRunPr, 0);
            }

            element = element.NextSibling();
        } while (element != null);

        return ret;
    }

    internal static int LfDocx_Set_Att_InlineContent_Style_Paragraph(DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxPrgShapes docxPrgShapes, bool isParent, bool isParentfirst, int sdtNum, int childFirst, int childLast, double logicalWidth)
    {
        int ret = 1;

        // Walks a content control's parts as siblings, so properties, end-character properties and
        // content are handled in document order.
        if (element == null) return ret;

        do
        {
            if (element as DocumentFormat.OpenXml.Wordprocessing.SdtProperties != null)
            {
                DocumentFormat.OpenXml.Wordprocessing.SdtProperties sdtPr;
                sdtPr = (DocumentFormat.OpenXml.Wordprocessing.SdtProperties)element;

                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = sdtPr.GetFirstChild<OpenXmlElement>();

                // The result of this call is not stored in ret.
                LfDocx_Set_Style_Paragraph_RunProperties(docxInfo, childElement);
            }
            else if (element as DocumentFormat.OpenXml.Wordprocessing.SdtEndCharProperties != null)
            {
                DocumentFormat.OpenXml.Wordprocessing.SdtEndCharProperties sdtEndCharPr;
                sdtEndCharPr = (DocumentFormat.OpenXml.Wordprocessing.SdtEndCharProperties)element;

                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = sdtEndCharPr.GetFirstChild<OpenXmlElement>();
                ret = LfDocx_Set_Style_Paragraph_SdtEndCharProperties(docxInfo, childElement);
            }
            else if (element as DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock != null)
            {
                DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock sdtContentBlock;
                sdtContentBlock = (DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock)element;

                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = sdtContentBlock.GetFirstChild<OpenXmlElement>();

                // A childLast of -1 stands for "up to the last child" and is replaced by the real
                // child count. Because the parameter itself is changed, later content siblings in
                // this loop see the new count rather than -1.
                if (childLast == -1)
                    childLast = sdtContentBlock.ChildElements.Count;

                ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, childElement, null, docxPrgShapes, isParent, isParentfirst, childFirst, childLast, logicalWidth);

                // While loading, the vertical position is advanced by the value left in
                // docxInfo.sdtLastSpaceAfter after the block's children have been processed.
                if (docxInfo.flags.isLoad != 0)
                {
                    docxInfo.controls.yPos += docxInfo.sdtLastSpaceAfter;
                }
            }
            else if (element as DocumentFormat.OpenXml.Wordprocessing.SdtContentRun != null)
            {
                DocumentFormat.OpenXml.Wordprocessing.SdtContentRun sdtContentRun;
                sdtContentRun = (DocumentFormat.OpenXml.Wordprocessing.SdtContentRun)element;

                DocumentFormat.OpenXml.OpenXmlElement childElement;
                childElement = sdtContentRun.GetFirstChild<OpenXmlElement>();

                if (childLast == -1)
                    childLast = sdtContentRun.ChildElements.Count;

                // Run-level content is handled like block content, but yPos is not adjusted
                // afterwards.
                ret = LfDocx_Set_Att_Style_Paragraph(docxInfo, childElement, null, docxPrgShapes, isParent, isParentfirst, childFirst, childLast, logicalWidth);
            }

            element = element.NextSibling();
        } while (element != null);

        return ret;
    }

    internal static int LfDocx_Set_Style_Paragraph_FieldChar(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxFieldChar docxFieldChar)
    {
        // The element is replaced by its first child, so element must not be null, and only its
        // direct children are examined.
        element = element.GetFirstChild<OpenXmlElement>();

        if (element != null)
        {
            do
            {
                if (element as DocumentFormat.OpenXml.Wordprocessing.FormFieldName != null)
                {
                    DocxWindows.DocxFormFieldData ffData = docxFieldChar.ffData;
                    DocumentFormat.OpenXml.Wordprocessing.FormFieldName name;
                    name = (DocumentFormat.OpenXml.Wordprocessing.FormFieldName)element;

                    // A FormFieldName without Val would make this ToString call throw
                    // NullReferenceException.
                    ffData.name = name.Val.ToString();
                }
                else if (element as DocumentFormat.OpenXml.Wordprocessing.CheckBox != null)
                {
                    DocumentFormat.OpenXml.Wordprocessing.CheckBox chb;
                    chb = (DocumentFormat.OpenXml.Wordprocessing.CheckBox)element;

                    DocumentFormat.OpenXml.OpenXmlElement child;
                    child = chb.GetFirstChild<OpenXmlElement>();

                    if (child != null)
                    {
                        do
                        {
                            if (child as DocumentFormat.OpenXml.Wordprocessing.FormFieldSize != null)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.FormFieldSize size;
                                size = (DocumentFormat.OpenXml.Wordprocessing.FormFieldSize)child;

                                DocxWindows.DocxFormFieldData ffData = docxFieldChar.ffData; ;

                                // The size is converted by docx_ConvertFromHpsMeasure before it is
                                // stored.
                                if (size.Val != null)
                                    ffData.size = docx_ConvertFromHpsMeasure(size.Val.Value);
                            }
                            else if (child as DocumentFormat.OpenXml.Wordprocessing.DefaultCheckBoxFormFieldState != null)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.DefaultCheckBoxFormFieldState ch;
                                ch = (DocumentFormat.OpenXml.Wordprocessing.DefaultCheckBoxFormFieldState)child;

                                DocxWindows.DocxFormFieldData ffData = docxFieldChar.ffData;
                                if (ch.Val != null)
                                    ffData.@checked = ch.Val.Value;
                            }
                            else if (child as DocumentFormat.OpenXml.Wordprocessing.Checked != null)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.Checked ch;
                                ch = (DocumentFormat.OpenXml.Wordprocessing.Checked)child;
                                DocxWindows.DocxFormFieldData ffData = docxFieldChar.ffData;

                                // A Checked element without Val means checked. Because it usually
                                // follows the default state, it overrides a default of false:
                                // default false followed by a bare Checked gives checked true.
                                if (ch.Val != null)
                                    ffData.@checked = ch.Val.Value;
                                else
                                    ffData.@checked = true;
                            }

                            child = child.NextSibling();
                        } while (child != null);
                    }
                }
                else if (element as DocumentFormat.OpenXml.Wordprocessing.DropDownListFormField != null)
                {
                    DocumentFormat.OpenXml.Wordprocessing.DropDownListFormField dr;
                    dr = (DocumentFormat.OpenXml.Wordprocessing.DropDownListFormField)element;

                    DocumentFormat.OpenXml.OpenXmlElement child;
                    child = dr.GetFirstChild<OpenXmlElement>();

                    // i counts list entries and sel is the selected index, which is 0 until a
                    // selection element is seen.
                    int i = 0, sel = 0;

                    if (child != null)
                    {
                        do
                        {
                            if (child as DocumentFormat.OpenXml.Wordprocessing.DropDownListSelection != null)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.DropDownListSelection sels;
                                sels = (DocumentFormat.OpenXml.Wordprocessing.DropDownListSelection)child;

                                // The selection is only applied to entries that come after it
                                // among the siblings. Val must be present, because .Value is read
                                // directly.
                                sel = sels.Val.Value;
                            }
                            else if (child as DocumentFormat.OpenXml.Wordprocessing.ListEntryFormField != null)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.ListEntryFormField drlist;
                                drlist = (DocumentFormat.OpenXml.Wordprocessing.ListEntryFormField)child;

                                // For a selection of 2 with entries "A", "B" and "C", only "C" is
                                // copied. If the index is out of range, DropListText is left
                                // unchanged.
                                if (i == sel)
                                {
                                    DocxWindows.DocxFormFieldData ffData = docxFieldChar.ffData;

                                    ffData.DropListText = drlist.Val.Value;
                                }
                                i++;
                            }

                            child = child.NextSibling();
                        } while (child != null);
                    }
                }
                element = element.NextSibling();
            } while (element != null);
        }

        return 1;
    }

    /// <summary>
    /// 设置文本或画布的绘制样式
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    internal static int LfDocx_Set_Att_Shape_Style_Paragraph(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.OpenXmlElement element, DocxWindows.DocxPrgShapes docxPrgShapes)
    {
        int ret = 1;

        if (element == null) return ret;

        do
        {
            // Only the Fallback branches of alternate content are examined, and siblings of any
            // other type are skipped.
            if (element as DocumentFormat.OpenXml.AlternateContentFallback != null)
            {
                DocumentFormat.OpenXml.AlternateContentFallback ach;
                ach = (DocumentFormat.OpenXml.AlternateContentFallback)element;

                DocumentFormat.OpenXml.OpenXmlElement child = ach.GetFirstChild<OpenXmlElement>();

                if (child != null)
                {
                    do
                    {
                        if (child as DocumentFormat.OpenXml.Wordprocessing.Picture != null)
                        {
                            DocumentFormat.OpenXml.Wordprocessing.Picture pict;
                            pict = (DocumentFormat.OpenXml.Wordprocessing.Picture)child;

                            DocumentFormat.OpenXml.OpenXmlElement grandsonElement;
                            grandsonElement = pict.GetFirstChild<OpenXmlElement>();

                            // The picture's first child and its child count are passed, so the
                            // callee handles every child of the picture.
                            if (lf_pDocx_Set_Att_Style_Paragraph(docxInfo, grandsonElement, docxPrgShapes, false, 0,
                                pict.ChildElements.Count, 0, null, null) == -100)
                            {
                                // -100 is passed up at once and skips any pictures and siblings
                                // not yet visited. Any other result is ignored, and the method
                                // returns 1.
                                return -100;
                            }
                        }
                        child = child.NextSibling();
                    } while (child != null);
                }
            }

            element = element.NextSibling();
        } while (element != null);

        return ret;
    }

    /// <summary>
    /// 绘制段落边框线
    /// </summary>
    /// <param name="xPos"></param>
    /// <param name="yPos"></param>
    /// <returns></returns>
    internal static unsafe int drawBorderLine(DocxWindows.DocxInfo docxInfo, DocxWindows.DocxPrgPr docxPrgPr, double xPos, double yPos, DocxWindows.DocxParagraphBorderList paragraphBorderList)
    {
        // Nothing is drawn while no line has been recorded for the paragraph.
        if (docxInfo.docxPrgLinePr.first == null) return 1;

        int ret = 1;

        // 取得绘制段落的坐标,宽度,高度
        DocxWindows.RectDimensions rc = new DocxWindows.RectDimensions();

        // rc is read after this call for the paragraph rectangle, and any result other than 1 is
        // returned unchanged before anything is drawn.
        ret = GetParagraphBorderRect(docxInfo, docxPrgPr, xPos, yPos, paragraphBorderList, rc);

        if (ret != 1) return ret;

        // Despite their names, y1 and x1 hold the left and right x, and y2 and x2 hold the top and
        // bottom y. For example, x 100, width 300, y 50 and height 20 give y1 = 100, x1 = 400, y2
        // = 50 and x2 = 70, so the top side runs from (100, 50) to (400, 50).
        double y1 = rc.x, x1 = rc.x + rc.width, y2 = rc.y, x2 = rc.y + rc.height;

        DocxPrBorder top = docxPrgPr.prgBorders.top;
        if (top.haveBorder != 0)
        {
            // Sides are drawn top, left, right, bottom, and each needs its haveBorder flag. Only
            // -100 stops the remaining sides. Any other result is overwritten, and the method
            // still returns 1.
            ret = LfDrawDmBorder(docxInfo.engineDispatch, top, y1, y2, x1, y2, docxInfo, BorderSide.BorderTop);

            if (ret == -100) return -100;
        }

        DocxPrBorder left = docxPrgPr.prgBorders.left;
        if (left.haveBorder != 0)
        {
            // The left side is the vertical line at y1 from y2 down to x2.
            ret = LfDrawDmBorder(docxInfo.engineDispatch, left, y1, y2, y1, x2, docxInfo, BorderSide.BorderLeft);

            if (ret == -100) return -100;
        }

        DocxPrBorder right = docxPrgPr.prgBorders.right;
        if (right.haveBorder != 0)
        {
            // The right side is the vertical line at x1 over the same span.
            ret = LfDrawDmBorder(docxInfo.engineDispatch, right, x1, y2, x1, x2, docxInfo, BorderSide.BorderRight);

            if (ret == -100) return -100;
        }

        DocxPrBorder bottom = docxPrgPr.prgBorders.bottom;
        if (bottom.haveBorder != 0)
        {
            // The bottom side runs from y1 to x1 at the bottom edge x2.
            ret = LfDrawDmBorder(docxInfo.engineDispatch, bottom, y1, x2, x1, x2, docxInfo, BorderSide.BorderBottom);

            if (ret == -100) return -100;
        }

        return 1;
    }
    ///<summary>
    ///	初始化CRedirectToFile结构:设置回调并清零其余字段
    ///</summary>
    ///<param name="a"></param>
    ///<returns></returns>
    internal static unsafe CRedirectToFile* CRedirectToFile_Init(CRedirectToFile* a)
    {
        *((nint*)a) = redirectOutputFn;
        *((nint*)((nint)a + 8)) = redirectExitFn;
        *((nint*)((nint)a + 16)) = redirectInputBufferFn;
        *((nint*)((nint)a + 24)) = redirectInputExitFn;
        *((nint*)((nint)a + 32)) = redirectCloseFn;
        *((nint*)((nint)a + 72)) = 0;
        *((nint*)((nint)a + 64)) = 0;
        *((nint*)((nint)a + 56)) = 0;
        *((nint*)((nint)a + 48)) = 0;
        *((nint*)((nint)a + 40)) = 0;
        *((nint*)((nint)a + 80)) = 0;
        // The block is treated as eleven pointer-sized slots. Callbacks go at offsets 0 to 32, and
        // offsets 40 to 80 are cleared. Offset 80 is the slot CRedirectToFile_Drop tests, so a
        // freshly initialised block drops nothing.
        return a;
    }
    ///<summary>
    ///	如果存在重定向,则释放它
    ///</summary>
    ///<param name="a"></param>
    ///<returns></returns>
    internal static unsafe void CRedirectToFile_Drop(CRedirectToFile* a)
    {

        // A nonzero value at offset 80 marks an active redirect. Zero makes this a no-op, which is
        // why Init clears that slot.
        if (*((nint*)((nint)a + 80)) != 0)
            CRedirectToFile_DropRedirect(a);
    }
    ///<summary>
    ///	释放用户数据句柄
    ///</summary>
    ///<param name="pFileIOInfo"></param>
    ///<returns></returns>
    internal static unsafe void FilterIOInfo_FreeUserData(_FILTERIOINFO* pFileIOInfo)
    {
        // The pointer-sized value at offset 8 must be a handle from GCHandle.ToIntPtr that has not been
        // freed yet. Call this once per handle: a zero value makes FromIntPtr throw, and a handle
        // must not be freed twice.
        IntPtr aholder = new IntPtr(*((nint*)((nint)pFileIOInfo + 8)));
        GCHandle hTU = GCHandle.FromIntPtr(aholder);
        // Free releases the handle, so it no longer keeps its target object reachable. The value
        // stored at offset 8 is not cleared by this method.
        hTU.Free();
    }
}
