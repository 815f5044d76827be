using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using XlsxWindows;

partial class Module1
{
    /// <summary>
    /// The info pass: page count, page size and depth for the options, and the filter data that
    /// LoadFromFilterData reads on the following calls. The document stays open in the filter data
    /// until FreeFilterData. Returns 1, or -9 when the file cannot be opened or read.
    /// </summary>
    internal static unsafe int GetInformation(_INFODISPATCH* pDispatch, char* pszFileName, _XLSXOPTIONS* pLoadOptions, int* pnWidth, int* pnHeight, int* pnTotalPages, int* pnBitsPerPixel, NativeFilterData* pfltData)
    {
        XlsxReader Xlsx = new XlsxReader();

        try
        {
            Xlsx.XlsxDoc = SpreadsheetDocument.Open(new string(pszFileName), false);
        }
        catch (Exception)
        {
            return -9;
        }

        Xlsx.bFromInfo = 1;
        Xlsx.pInfoDispatch = pDispatch;

        try
        {
            CopyLoadOptions(Xlsx.Options, pLoadOptions);
            if (LoadWorkbook(Xlsx) != 1)
            {
                throw new InvalidDataException();
            }

            // One page per sheet, or every printed page when the load flags are 2.
            *pnTotalPages = Xlsx.nTotalPages;
            GetPageSize(Xlsx, Xlsx.MySheets[Xlsx.nCurrWorksheet], pnWidth, pnHeight);
            if (pnBitsPerPixel != null)
            {
                *pnBitsPerPixel = 24;
            }

            // The host keeps these between calls and hands them back to FreeFilterData.
            pfltData->hMySheets = GCHandle.ToIntPtr(GCHandle.Alloc(Xlsx.MySheets));
            pfltData->hDefinedNames = GCHandle.ToIntPtr(GCHandle.Alloc(Xlsx.definedNames));
            pfltData->hSheetNames = GCHandle.ToIntPtr(GCHandle.Alloc(Xlsx.sheetNames));
            pfltData->hXlsxDoc = GCHandle.ToIntPtr(GCHandle.Alloc(Xlsx.XlsxDoc));
            pfltData->nWorkSheetCount = Xlsx.nTotalPages;
        }
        catch (Exception)
        {
            FreeSheetPages(Xlsx.MySheets);
            Xlsx.XlsxDoc.Close();
            return -9;
        }

        return 1;
    }

    /// <summary>
    /// Releases what GetInformation handed the host: the sheets' page arrays, the four handles and
    /// the open document. The block is zeroed afterwards, so a second call does nothing.
    /// </summary>
    internal static unsafe void FreeFilterData(NativeFilterData* pfltData)
    {
        if (IntPtr.Zero != pfltData->hMySheets)
        {
            GCHandle sheetsHandle = GCHandle.FromIntPtr(pfltData->hMySheets);
            FreeSheetPages((MyWorksheet[])sheetsHandle.Target);
            sheetsHandle.Free();
        }

        if (IntPtr.Zero != pfltData->hDefinedNames)
        {
            GCHandle.FromIntPtr(pfltData->hDefinedNames).Free();
        }

        if (IntPtr.Zero != pfltData->hSheetNames)
        {
            GCHandle.FromIntPtr(pfltData->hSheetNames).Free();
        }

        if (IntPtr.Zero != pfltData->hXlsxDoc)
        {
            GCHandle docHandle = GCHandle.FromIntPtr(pfltData->hXlsxDoc);
            ((SpreadsheetDocument)docHandle.Target).Close();
            docHandle.Free();
        }

        L_MemorySet(pfltData, 0, (uint)sizeof(NativeFilterData));
    }

    /// <summary>
    /// Frees the page array that ComputeSheetPages allocated for each loaded sheet.
    /// </summary>
    internal static unsafe void FreeSheetPages(MyWorksheet[] MySheets)
    {
        if (null == MySheets)
        {
            return;
        }

        foreach (MyWorksheet MySheet in MySheets)
        {
            if (null != MySheet && null != MySheet.pPages)
            {
                L_LocalFree(MySheet.pPages, 0, null);
                MySheet.pPages = null;
                MySheet.nNumPages = 0;
            }
        }
    }

    /// <summary>
    /// Reads the opened file through the host's handle and returns 1 when it is a workbook
    /// package, that is a package whose main part is a workbook, and 0 otherwise. nFlags is not
    /// read.
    /// </summary>
    internal static unsafe int CheckFileFormat(L_HFILE__* hFile, int nFlags)
    {
        MemoryStream stream = new MemoryStream();
        byte[] buffer = new byte[0x10000];
        int nRead;

        fixed (byte* pBuffer = buffer)
        {
            while ((nRead = L_RedirectedRead(hFile, pBuffer, (uint)buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, nRead);
            }
        }

        stream.Position = 0;
        try
        {
            using (SpreadsheetDocument xlDoc = SpreadsheetDocument.Open(stream, false))
            {
                return null != xlDoc.WorkbookPart ? 1 : 0;
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Copies at most uCount characters, stopping after the source's terminator. When the source
    /// is uCount characters or longer, no terminator is written.
    /// </summary>
    internal static unsafe void CopyWideText(char* pszDest, uint uCount, char* pszSource)
    {
        for (uint i = 0; i < uCount; i++)
        {
            pszDest[i] = pszSource[i];
            if ('\0' == pszSource[i])
            {
                break;
            }
        }
    }

    /// <summary>
    /// Resizes a block of the host's local memory; a null block is allocated anew.
    /// </summary>
    internal static unsafe void* ResizeMemoryBlock(void* pItems, uint uNewSize)
    {
        return L_LocalRealloc(pItems, uNewSize, 0, null);
    }

    /// <summary>
    /// The month, 1 to 12, of a 1-based day of the year. Every fourth year is a leap year, as in
    /// ConvertToDateTime, so 1900 has a 29 February as spreadsheets count it.
    /// </summary>
    internal static int GetMonthFromDayOfYear(int nYear, int nDayOfYear)
    {
        int nMonth = 1;
        while (nMonth < 12 && nDayOfYear > DaysInMonth(nYear, nMonth))
        {
            nDayOfYear -= DaysInMonth(nYear, nMonth);
            nMonth++;
        }

        return nMonth;
    }

    /// <summary>
    /// The day of the month of a 1-based day of the year; see GetMonthFromDayOfYear.
    /// </summary>
    internal static int GetDayFromDayOfYear(int nYear, int nDayOfYear)
    {
        int nLastMonth = GetMonthFromDayOfYear(nYear, nDayOfYear);
        for (int nMonth = 1; nMonth < nLastMonth; nMonth++)
        {
            nDayOfYear -= DaysInMonth(nYear, nMonth);
        }

        return nDayOfYear;
    }

    internal static int DaysInMonth(int nYear, int nMonth)
    {
        if (2 == nMonth)
        {
            return (nYear % 4 == 0) ? 29 : 28;
        }

        return (4 == nMonth || 6 == nMonth || 9 == nMonth || 11 == nMonth) ? 30 : 31;
    }

    /// <summary>
    /// Sheet defaults from the workbook: the built-in number formats, the default cell format (the
    /// first cellXfs entry) and a white background.
    /// </summary>
    internal static void LoadSheetDefaults(XlsxReader Xlsx, MyWorksheet MySheet)
    {
        MySheet.DefaultCellFormats = CreateBuiltInCellFormats();
        MySheet.clBackColor = 0xFFFFFFFF;

        Stylesheet stylesheet = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart?.Stylesheet;
        if (null != stylesheet?.CellFormats)
        {
            MySheet.DefaultCellXf = stylesheet.CellFormats.GetFirstChild<CellFormat>();
        }
    }

    /// <summary>
    /// The sheet's size in pixels: the columns and rows from the first to the last that hold
    /// cells, pictures or tables, from a top-left of 0,0.
    /// </summary>
    internal static void ComputeSheetSize(XlsxReader Xlsx, MyWorksheet MySheet)
    {
        MyCellBounds Bounds = MySheet.MySheetBounds.TotalSheetBounds;

        MySheet.rcSheetSize.Left = 0;
        MySheet.rcSheetSize.Top = 0;
        MySheet.rcSheetSize.Width = 0;
        MySheet.rcSheetSize.Height = 0;
        for (uint uCol = Bounds.ColFirst; uCol <= Bounds.ColLast; uCol++)
        {
            MySheet.rcSheetSize.Width += GetColumnWidthPoints(Xlsx, MySheet, uCol);
        }

        for (uint uRow = Bounds.RowFirst; uRow <= Bounds.RowLast; uRow++)
        {
            MySheet.rcSheetSize.Height += GetRowHeightPoints(Xlsx, MySheet, uRow);
        }
    }

    /// <summary>
    /// Splits the sheet into printed pages of the page size that GetPageSize gives, breaking only
    /// between columns and between rows, and numbers them down the rows first, then across, as a
    /// spreadsheet prints by default. The pages go to the sheet's page array (freed by
    /// FreeSheetPages): each holds its offset and the extent of the columns and rows on it.
    /// </summary>
    internal static unsafe void ComputeSheetPages(XlsxReader Xlsx, int nSheetNo, MyWorksheet MySheet)
    {
        int nPageWidth, nPageHeight;
        MyCellBounds Bounds = MySheet.MySheetBounds.TotalSheetBounds;
        List<double> ColumnWidths = new List<double>();
        List<double> RowHeights = new List<double>();

        GetPageSize(Xlsx, MySheet, &nPageWidth, &nPageHeight);
        for (uint uCol = Bounds.ColFirst; uCol <= Bounds.ColLast; uCol++)
        {
            ColumnWidths.Add(GetColumnWidthPoints(Xlsx, MySheet, uCol));
        }

        for (uint uRow = Bounds.RowFirst; uRow <= Bounds.RowLast; uRow++)
        {
            RowHeights.Add(GetRowHeightPoints(Xlsx, MySheet, uRow));
        }

        _PAGEINFO PageInfo;
        int nNumPages = 0;
        _PAGEINFO* pPages = (_PAGEINFO*)ResizeMemoryBlock(null, (uint)sizeof(_PAGEINFO));
        foreach (double[] Columns in SplitIntoBands(ColumnWidths, nPageWidth))
        {
            foreach (double[] Rows in SplitIntoBands(RowHeights, nPageHeight))
            {
                PageInfo.fHdr = -(int)(Columns[0] + .5);
                PageInfo.fVer = -(int)(Rows[0] + .5);
                PageInfo.fWidth = (int)(Columns[1] + .5);
                PageInfo.fHeight = (int)(Rows[1] + .5);
                pPages = (_PAGEINFO*)AppendArrayItem(pPages, nNumPages, &PageInfo, (uint)sizeof(_PAGEINFO), &nNumPages);
            }
        }

        MySheet.pPages = pPages;
        MySheet.nNumPages = nNumPages;
    }

    /// <summary>
    /// Groups consecutive sizes into bands no larger than the page (allowing for the page size's
    /// rounding to whole pixels); a size larger than the page gets a band of its own. Each band is
    /// its start and its extent.
    /// </summary>
    internal static List<double[]> SplitIntoBands(List<double> Sizes, double dPageSize)
    {
        List<double[]> Bands = new List<double[]>();
        double dStart = 0, dExtent = 0;

        foreach (double dSize in Sizes)
        {
            if (dExtent > 0 && dExtent + dSize > dPageSize + .5)
            {
                Bands.Add(new double[] { dStart, dExtent });
                dStart += dExtent;
                dExtent = 0;
            }
            dExtent += dSize;
        }
        Bands.Add(new double[] { dStart, dExtent });

        return Bands;
    }

    /// <summary>
    /// The twin of GetRowHeightPoints for columns, also in pixels: a column width counts
    /// characters of the Normal font's digit width, 7 pixels at 96 dpi, with the cell padding
    /// included, and is truncated to whole pixels as a spreadsheet shows it. A column without a
    /// width takes the sheet default; a hidden column is 0 unless hidden parts are shown.
    /// </summary>
    internal static double GetColumnWidthPoints(XlsxReader Xlsx, MyWorksheet MySheet, uint uColIndex)
    {
        double dWidth = MySheet.dDefColWidth;

        if (Xlsx.bShowHidden != 1 && IsColumnHidden(Xlsx, MySheet, uColIndex) != 0)
        {
            return 0.0;
        }

        Column column = MySheet.WrkSheet.GetFirstChild<Columns>()?.GetFirstChild<Column>();
        while (null != column)
        {
            if (uColIndex >= (uint)column.Min && uColIndex <= (uint)column.Max && null != column.Width)
            {
                dWidth = column.Width;
                break;
            }
            column = column.NextSibling<Column>();
        }

        double dPixels = Math.Truncate((256 * dWidth + Math.Truncate(128 / 7.0)) / 256 * 7);
        return dPixels * Xlsx.Options.uXResolution / 96.0 * MySheet.dPrintScale;
    }

    /// <summary>
    /// The spreadsheet's default indexed palette, 0xRRGGBB, for workbooks without their own.
    /// </summary>
    internal static readonly uint[] DefaultIndexedColors =
    {
        0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
        0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
        0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
        0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
        0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
        0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
        0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
        0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333
    };

    /// <summary>
    /// Resolves a SpreadsheetML colour to 0xFFBBGGRR: an ARGB rgb value, a theme colour, an entry
    /// of the indexed palette (the workbook's own or the default one, with 64 and 65 the system
    /// window text and window colours) or auto (window text), then lightened or darkened by its
    /// tint. A missing colour is the sheet's background.
    /// </summary>
    internal static uint GetSpreadsheetColorValue(XlsxReader Xlsx, ColorType Clr)
    {
        uint uColor;

        if (null == Clr)
        {
            return Xlsx.MySheets[Xlsx.nCurrWorksheet].clBackColor;
        }

        if (null != Clr.Rgb)
        {
            uColor = RgbToColorRef(uint.Parse(Clr.Rgb.Value, NumberStyles.AllowHexSpecifier));
        }
        else if (null != Clr.Theme)
        {
            uColor = GetThemeColor(Xlsx, (int)Clr.Theme.Value);
        }
        else if (null != Clr.Indexed)
        {
            uint uIndex = Clr.Indexed.Value;
            var Custom = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart?.Stylesheet?.Colors?.IndexedColors;
            if (null != Custom && uIndex < Custom.ChildElements.Count)
            {
                uColor = RgbToColorRef(uint.Parse(((RgbColor)Custom.ChildElements[(int)uIndex]).Rgb.Value, NumberStyles.AllowHexSpecifier));
            }
            else if (uIndex < DefaultIndexedColors.Length)
            {
                uColor = RgbToColorRef(DefaultIndexedColors[uIndex]);
            }
            else
            {
                uColor = 0xFF000000 | GetSysColor(65 == uIndex ? 5 : 8);
            }
        }
        else if (null != Clr.Auto && Clr.Auto.Value)
        {
            uColor = 0xFF000000 | GetSysColor(8);
        }
        else
        {
            return Xlsx.MySheets[Xlsx.nCurrWorksheet].clBackColor;
        }

        // A positive tint moves toward white and a negative one toward black, by that fraction.
        if (null != Clr.Tint && 0 != Clr.Tint.Value)
        {
            double dTint = Clr.Tint.Value;
            uColor = dTint > 0 ? LightenColor(uColor, dTint * 255) : DarkenColor(uColor, -dTint * 255);
        }

        return uColor;
    }

    /// <summary>
    /// 0x..RRGGBB to 0xFFBBGGRR.
    /// </summary>
    internal static uint RgbToColorRef(uint uRgb)
    {
        return 0xFF000000 | (uRgb & 0xFF) << 16 | (uRgb & 0xFF00) | (uRgb >> 16 & 0xFF);
    }

    /// <summary>
    /// A DrawingML preset colour as 0xFFBBGGRR, with its colour transforms applied. The preset
    /// names are the CSS colour names; the older spellings shorten dark, light and medium to dk,
    /// lt and med.
    /// </summary>
    internal static uint PresetColorToArgb(DocumentFormat.OpenXml.Drawing.PresetColor PresetClr)
    {
        string strName = PresetClr.Val.InnerText;

        if (strName.StartsWith("dk"))
        {
            strName = "dark" + strName.Substring(2);
        }
        else if (strName.StartsWith("lt"))
        {
            strName = "light" + strName.Substring(2);
        }
        else if (strName.StartsWith("med"))
        {
            strName = "medium" + strName.Substring(3);
        }

        System.Drawing.Color Clr = System.Drawing.Color.FromName(strName);
        return ApplyColorTransforms(RgbToColorRef((uint)Clr.ToArgb()), PresetClr);
    }

    /// <summary>
    /// A DrawingML scheme colour from the workbook theme as 0xFFBBGGRR, with its colour transforms
    /// applied. A workbook has no colour map, so text and background colours 1 and 2 are the
    /// theme's dark and light colours 1 and 2. An unknown name gives black.
    /// </summary>
    internal static uint SchemeColorToArgb(XlsxReader Xlsx, DocumentFormat.OpenXml.Drawing.SchemeColor SchemeClr)
    {
        string[] SchemeNames = { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" };
        string strName = SchemeClr.Val.InnerText;
        uint uColor = 0xFF000000;

        switch (strName)
        {
            case "tx1": strName = "dk1"; break;
            case "bg1": strName = "lt1"; break;
            case "tx2": strName = "dk2"; break;
            case "bg2": strName = "lt2"; break;
        }

        int nIndex = Array.IndexOf(SchemeNames, strName);
        var ColorScheme = Xlsx.XlsxDoc.WorkbookPart.ThemePart?.Theme?.ThemeElements?.ColorScheme;
        if (nIndex >= 0 && null != ColorScheme && nIndex < ColorScheme.ChildElements.Count)
        {
            uColor = ColorTypeToArgb(Xlsx, (DocumentFormat.OpenXml.Drawing.Color2Type)ColorScheme.ChildElements[nIndex]);
        }

        return ApplyColorTransforms(uColor, SchemeClr);
    }

    /// <summary>
    /// Applies a DrawingML colour's tint, shade, luminance modulation and luminance offset, in
    /// the order they are written. Tint and shade mix with white and black (a 25% tint keeps a
    /// quarter of the colour); the luminance ones scale and shift lightness in HSL.
    /// </summary>
    internal static unsafe uint ApplyColorTransforms(uint uColor, OpenXmlElement Clr)
    {
        double dH, dS, dL;

        foreach (OpenXmlElement Transform in Clr.ChildElements)
        {
            if (Transform is DocumentFormat.OpenXml.Drawing.Tint Tint)
            {
                uColor = LightenColor(uColor, (1 - Tint.Val / 100000.0) * 255);
            }
            else if (Transform is DocumentFormat.OpenXml.Drawing.Shade Shade)
            {
                uColor = DarkenColor(uColor, (1 - Shade.Val / 100000.0) * 255);
            }
            else if (Transform is DocumentFormat.OpenXml.Drawing.LuminanceModulation LumMod)
            {
                ArgbToHsl(uColor, &dH, &dS, &dL);
                uColor = HslToArgb(dH, dS, Math.Min(1.0, dL * LumMod.Val / 100000.0), 1.0);
            }
            else if (Transform is DocumentFormat.OpenXml.Drawing.LuminanceOffset LumOff)
            {
                ArgbToHsl(uColor, &dH, &dS, &dL);
                uColor = HslToArgb(dH, dS, Math.Max(0.0, Math.Min(1.0, dL + LumOff.Val / 100000.0)), 1.0);
            }
        }

        return uColor;
    }

    /// <summary>
    /// The formula evaluator behind EvaluateFormula and the range and list helpers. It takes the
    /// text of a formula, without its '=', and returns its value; a text result goes to resStr,
    /// and a cell reference also leaves the cell's text there, or "CellNotExist". It reads
    /// numbers, text in quotes, TRUE and FALSE, cell references shifted by colOff and rowOff,
    /// defined names, + - * / with brackets, comparisons, and SUM, MIN, MAX, MEDIAN, INT, MOD,
    /// COLUMN, TODAY, NOW, DATEDIF, CONCATENATE, AND, OR, IF and IFERROR. Text it cannot read
    /// gives 0 with resStr "Error"; a division by zero throws, which IFERROR catches.
    /// </summary>
    internal static unsafe double EvaluateExpression(XlsxReader Xlsx, string strFormula, int colOff, int rowOff, ref string resStr, int nIndex)
    {
        string str = strFormula.Trim();
        string strLeft = null, strRight = null;
        double dValue;

        if (str.StartsWith("="))
        {
            str = str.Substring(1).Trim();
        }

        if (0 == str.Length)
        {
            return 0.0;
        }

        // An expression wholly in brackets is its inside; text wholly in quotes is a literal.
        if ('(' == str[0] && FindClosingBracket(str, 0) == str.Length - 1)
        {
            return EvaluateExpression(Xlsx, str.Substring(1, str.Length - 2), colOff, rowOff, ref resStr, nIndex);
        }

        if ('"' == str[0] && str.IndexOf('"', 1) == str.Length - 1)
        {
            resStr = str.Substring(1, str.Length - 2);
            return 0.0;
        }

        // A single function call.
        int nOpen = str.IndexOf('(');
        if (nOpen > 0 && FindClosingBracket(str, nOpen) == str.Length - 1 && System.Text.RegularExpressions.Regex.IsMatch(str.Substring(0, nOpen), "^[A-Za-z]+$"))
        {
            string strName = str.Substring(0, nOpen).ToUpperInvariant();
            List<string> Args = SplitArguments(str.Substring(nOpen + 1, str.Length - nOpen - 2));
            double[] Values;

            switch (strName)
            {
                case "SUM":
                case "MIN":
                case "MAX":
                    // A single row or column range goes to the range helpers, which read the
                    // range from the text after the four characters of the name and bracket.
                    if (1 == Args.Count && IsLineRange(Args[0]))
                    {
                        string strCall = strName + "(" + Args[0] + ")";
                        return "SUM" == strName ? SumRange(Xlsx, strCall) : "MIN" == strName ? MinRange(Xlsx, strCall) : MaxRange(Xlsx, strCall);
                    }
                    Values = CollectArgumentValues(Xlsx, Args, colOff, rowOff, nIndex);
                    dValue = 0.0;
                    for (int i = 0; i < Values.Length; i++)
                    {
                        dValue = ("SUM" == strName) ? dValue + Values[i] : (0 == i) ? Values[i] : ("MIN" == strName) ? Math.Min(dValue, Values[i]) : Math.Max(dValue, Values[i]);
                    }
                    return dValue;

                case "MEDIAN":
                    {
                        int nCount = 0;
                        Values = new double[(Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells.Count + 1) * Args.Count];
                        fixed (double* pValues = Values)
                        {
                            CollectValueList(Xlsx, "MEDIAN(" + string.Join(",", Args) + ")", colOff, rowOff, pValues, &nCount, nIndex);
                        }
                        if (0 == nCount)
                        {
                            return 0.0;
                        }
                        // CollectValueList sorts three values or more; the middle two of two
                        // need no order.
                        return (nCount % 2 != 0) ? Values[nCount / 2] : (Values[nCount / 2 - 1] + Values[nCount / 2]) / 2;
                    }

                case "INT":
                    return Math.Floor(EvaluateExpression(Xlsx, Args[0], colOff, rowOff, ref strLeft, nIndex));

                case "MOD":
                    {
                        double dNumber = EvaluateExpression(Xlsx, Args[0], colOff, rowOff, ref strLeft, nIndex);
                        double dDivisor = EvaluateExpression(Xlsx, Args[1], colOff, rowOff, ref strRight, nIndex);
                        if (0 == dDivisor)
                        {
                            throw new DivideByZeroException();
                        }
                        // The result takes the divisor's sign.
                        return dNumber - dDivisor * Math.Floor(dNumber / dDivisor);
                    }

                case "COLUMN":
                    if (0 == Args[0].Length)
                    {
                        return Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells[nIndex].uCol + colOff;
                    }
                    return GetColumnFromReference(Args[0]) + (Args[0].StartsWith("$") ? 0 : colOff);

                case "TODAY":
                case "NOW":
                    return EvaluateAddSubtractFormula(str);

                case "DATEDIF":
                    return EvaluateDateDif(EvaluateExpression(Xlsx, Args[0], colOff, rowOff, ref strLeft, nIndex), EvaluateExpression(Xlsx, Args[1], colOff, rowOff, ref strRight, nIndex), Args[2].Trim().Trim('"').ToUpperInvariant());

                case "CONCATENATE":
                    {
                        string strResult = "";
                        foreach (string strArg in Args)
                        {
                            string strPart = null;
                            dValue = EvaluateExpression(Xlsx, strArg, colOff, rowOff, ref strPart, nIndex);
                            strResult += (null == strPart) ? Convert.ToString(dValue, Xlsx.culture) : ("CellNotExist" == strPart) ? "" : strPart;
                        }
                        resStr = strResult;
                        return 0.0;
                    }

                case "AND":
                case "OR":
                    return EvaluateCondition(Xlsx, str, colOff, rowOff, nIndex);

                case "IF":
                case "IFERROR":
                    return EvaluateFormula(Xlsx, str, colOff, rowOff, ref resStr, nIndex);

                default:
                    resStr = "Error";
                    return 0.0;
            }
        }

        // A comparison gives 1 or 0.
        if (FindOperator(str, "<>=") > 0)
        {
            return EvaluateCondition(Xlsx, str, colOff, rowOff, nIndex);
        }

        // Inside sums and products, the functions that EvaluateNestedFunctions knows are first
        // replaced by their values.
        if (FindOperator(str, "+-*/") > 0)
        {
            EvaluateNestedFunctions(Xlsx, ref str, colOff, rowOff, ref strLeft, nIndex);
            int nOperator = FindOperator(str, "+-");
            if (nOperator <= 0)
            {
                nOperator = FindOperator(str, "*/");
            }
            if (nOperator > 0)
            {
                double dLeft = EvaluateExpression(Xlsx, str.Substring(0, nOperator), colOff, rowOff, ref strLeft, nIndex);
                double dRight = EvaluateExpression(Xlsx, str.Substring(nOperator + 1), colOff, rowOff, ref strRight, nIndex);
                switch (str[nOperator])
                {
                    case '+': return dLeft + dRight;
                    case '-': return dLeft - dRight;
                    case '*': return dLeft * dRight;
                    default:
                        if (0 == dRight)
                        {
                            throw new DivideByZeroException();
                        }
                        return dLeft / dRight;
                }
            }
        }

        if ('-' == str[0] || '+' == str[0])
        {
            dValue = EvaluateExpression(Xlsx, str.Substring(1), colOff, rowOff, ref resStr, nIndex);
            return ('-' == str[0]) ? -dValue : dValue;
        }

        if (double.TryParse(str, NumberStyles.Float, Xlsx.culture, out dValue))
        {
            return dValue;
        }

        if ("TRUE" == str.ToUpperInvariant() || "FALSE" == str.ToUpperInvariant())
        {
            return ("TRUE" == str.ToUpperInvariant()) ? 1.0 : 0.0;
        }

        if (Xlsx.definedNames.ContainsKey(str))
        {
            return EvaluateDefinedName(Xlsx, Xlsx.definedNames[str], ref resStr, nIndex);
        }

        if (LooksLikeReference(str) != 0)
        {
            return EvaluateCellReference(Xlsx, str, colOff, rowOff, ref resStr);
        }

        resStr = "Error";
        return 0.0;
    }

    /// <summary>
    /// DATEDIF of two serial dates: whole days (D), months (M) or years (Y), or the days (MD) or
    /// months (YM) left over. A day of the end date before the start's borrows the days of the
    /// month before it.
    /// </summary>
    internal static unsafe double EvaluateDateDif(double dStart, double dEnd, string strUnit)
    {
        _XLSDATETIME Start, End;
        ConvertToDateTime(dStart, 0, &Start);
        ConvertToDateTime(dEnd, 0, &End);

        int nYear = End._wYear, nMonth = End._bMonth, nDay = End._bDay;
        if (nDay < Start._bDay)
        {
            DecrementMonth(&nYear, &nMonth, &nDay);
        }
        if (nMonth < Start._bMonth)
        {
            nYear--;
            nMonth += 12;
        }

        switch (strUnit)
        {
            case "D": return Math.Floor(dEnd) - Math.Floor(dStart);
            case "M": return (nYear - Start._wYear) * 12 + nMonth - Start._bMonth;
            case "Y": return nYear - Start._wYear;
            case "MD": return nDay - Start._bDay;
            case "YM": return nMonth - Start._bMonth;
        }
        throw new ArgumentException(strUnit);
    }

    /// <summary>
    /// The index of the bracket that closes the one at nOpen, skipping quoted text, or -1.
    /// </summary>
    internal static int FindClosingBracket(string str, int nOpen)
    {
        int nDepth = 0;
        bool bQuoted = false;

        for (int i = nOpen; i < str.Length; i++)
        {
            if ('"' == str[i])
            {
                bQuoted = !bQuoted;
            }
            else if (!bQuoted && '(' == str[i])
            {
                nDepth++;
            }
            else if (!bQuoted && ')' == str[i] && 0 == --nDepth)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The index of the last of the given operators outside brackets and quotes, or -1. A + or -
    /// counts only as a binary operator: not after another operator, an opening bracket or a
    /// comma, nor as the sign of an exponent such as 1E+5.
    /// </summary>
    internal static int FindOperator(string str, string strOperators)
    {
        int nDepth = 0;
        bool bQuoted = false;

        for (int i = str.Length - 1; i > 0; i--)
        {
            char c = str[i];
            if ('"' == c)
            {
                bQuoted = !bQuoted;
            }
            else if (bQuoted)
            {
                continue;
            }
            else if (')' == c)
            {
                nDepth++;
            }
            else if ('(' == c)
            {
                nDepth--;
            }
            else if (0 == nDepth && strOperators.IndexOf(c) >= 0)
            {
                string strBefore = str.Substring(0, i).TrimEnd();
                if (('+' != c && '-' != c) || (strBefore.Length > 0 && "+-*/(,<>=".IndexOf(strBefore[strBefore.Length - 1]) < 0
                    && !System.Text.RegularExpressions.Regex.IsMatch(strBefore, "(^|[^A-Za-z$])[0-9.]+[Ee]$")))
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Splits a function's arguments at the commas outside brackets and quotes.
    /// </summary>
    internal static List<string> SplitArguments(string strArgs)
    {
        List<string> Args = new List<string>();
        int nDepth = 0, nStart = 0;
        bool bQuoted = false;

        for (int i = 0; i < strArgs.Length; i++)
        {
            char c = strArgs[i];
            if ('"' == c)
            {
                bQuoted = !bQuoted;
            }
            else if (!bQuoted && '(' == c)
            {
                nDepth++;
            }
            else if (!bQuoted && ')' == c)
            {
                nDepth--;
            }
            else if (!bQuoted && 0 == nDepth && ',' == c)
            {
                Args.Add(strArgs.Substring(nStart, i - nStart).Trim());
                nStart = i + 1;
            }
        }
        Args.Add(strArgs.Substring(nStart).Trim());

        return Args;
    }

    /// <summary>
    /// A range within one row or one column, such as B2:B9.
    /// </summary>
    internal static bool IsLineRange(string strRange)
    {
        int nPos = strRange.IndexOf(':');
        if (nPos <= 0 || LooksLikeReference(strRange.Substring(0, nPos)) == 0 || LooksLikeReference(strRange.Substring(nPos + 1)) == 0)
        {
            return false;
        }

        MyCellBounds Bounds = ParseRangeToBounds(strRange);
        return Bounds.RowFirst == Bounds.RowLast || Bounds.ColFirst == Bounds.ColLast;
    }

    /// <summary>
    /// The values of every argument, ranges and single expressions alike, in order.
    /// </summary>
    internal static unsafe double[] CollectArgumentValues(XlsxReader Xlsx, List<string> Args, int colOff, int rowOff, int nIndex)
    {
        int nCount = 0;
        double[] Values = new double[(Xlsx.MySheets[Xlsx.nCurrWorksheet].SortedCells.Count + 1) * Args.Count];

        fixed (double* pValues = Values)
        {
            foreach (string strArg in Args)
            {
                CollectRangeValues(Xlsx, strArg, colOff, rowOff, pValues, &nCount, nIndex);
            }
        }
        Array.Resize(ref Values, nCount);

        return Values;
    }
}
