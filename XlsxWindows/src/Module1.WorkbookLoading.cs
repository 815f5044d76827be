/*
 * Loads XLSX workbooks through the Open XML SDK into an XlsxReader, and supplies the page, sheet,
 * date, color and memory helpers that loading and rendering share. LoadWorkbook fills the
 * defined-name and sheet-name dictionaries, then builds the MySheets array by running
 * LoadWorksheetInfo for each counted sheet. With flag 2, sheets are numbered in one running page
 * sequence; otherwise each sheet is one page. Page-to-sheet lookups either walk the MySheets page
 * counts or use the page number as the sheet number. The FromData variants do the same on state
 * handed over as GCHandles in NativeFilterData, which LoadFromFilterData restores into the reader.
 * HookDomain registers ResolveOpenXmlAssembly, so a failed lookup of the SDK assembly is answered
 * from the resource directory.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using XlsxWindows;

partial class Module1
{
    /// <summary>
    /// Answers the runtime's AssemblyResolve event. A request whose name starts with
    /// "DocumentFormat.OpenXml" is answered by loading DocumentFormat.OpenXml.dll from the resource
    /// directory. Every other request, or a null directory, returns null, so the runtime carries on
    /// with its usual failure.
    /// </summary>
    internal static unsafe Assembly ResolveOpenXmlAssembly(object sender, ResolveEventArgs args)
    {
        if (args.Name.StartsWith("DocumentFormat.OpenXml"))
        {
            char* pszResourceDir = Module1.L_IntGetResourceDirectory(default);
            if (null != pszResourceDir)
            {
                // The file name is fixed, so any assembly whose name merely shares the prefix is
                // answered with this same DLL.
                return Assembly.LoadFrom(Path.Combine(new string(pszResourceDir), "DocumentFormat.OpenXml.dll"));
            }
        }

        return null;
    }

    /// <summary>
    /// A nonzero hook adds the resolver to the current AppDomain and zero removes it. Event
    /// subscriptions stack, so each add needs its own removal, or the handler runs once per extra
    /// add.
    /// </summary>
    internal static void HookDomain(int hook)
    {
        AppDomain currentDomain = AppDomain.CurrentDomain;
        if (0 != hook)
        {
            currentDomain.AssemblyResolve += ResolveOpenXmlAssembly;
        }
        else
        {
            currentDomain.AssemblyResolve -= ResolveOpenXmlAssembly;
        }
    }

    /// <summary>
    /// Finds a small denominator by adding dValue to itself until the running sum lands within 0.01
    /// of a whole number, then rounds that sum for the numerator. Example 0.25: the sums are 0.5,
    /// 0.75 and 1.0, so the loop stops at denominator 4 and the numerator is 1. A fraction part of
    /// 0.01 or less skips the loop and gives round(dValue)/1. This includes any negative input,
    /// since the cast truncates toward zero.
    /// </summary>
    internal static unsafe void ApproximateFraction(double dValue, int* pnNumerator, int* pnDenominator)
    {
        const double dPrecision = .01;

        double dFraction;
        double x;
        int lDenominator = 1;

        x = dValue;

        dFraction = dValue - (int)dValue;

        if (dFraction > dPrecision)
        {
            const double dMaxDeviation = .01;
            // The loop also stops when the fraction part reaches 0.99, that is, when the sum is
            // just under the next integer; the +.5 rounding below then lifts the numerator to that
            // integer. There is no count limit, so the loop ends only when one of these two
            // closeness tests is met.
            while (dFraction < (1 - dMaxDeviation))
            {
                x = x + dValue;
                dFraction = x - (int)x;
                lDenominator++;
                if (dFraction <= dPrecision)
                {
                    break;
                }
            }
        }

        /* Set the output variables. */

        *pnNumerator = (int)(x + .5);
        *pnDenominator = lDenominator;

        return;
    }

    /// <summary>
    /// Turns a spreadsheet serial day number into calendar fields: the whole part gives the year
    /// and day of year, and the fraction gives hours, minutes, seconds and tenths. nDateMode 1
    /// counts from 1904; 0 or any other value counts from 1900. The output struct is zeroed first,
    /// so any field not written stays 0.
    /// </summary>
    internal static unsafe void ConvertToDateTime(double dValue, int nDateMode, XlsxWindows._XLSDATETIME* pDateTime)
    {
        const double dPrecision = 4e-13;
        int nSec;
        int nBaseYear = 1900;
        L_MemorySet(pDateTime, 0, (uint)sizeof(XlsxWindows._XLSDATETIME));

        if (0 == nDateMode)
        {
            nBaseYear = 1900;
        }
        else if (1 == nDateMode)
        {
            nBaseYear = 1904;
        }

        /* Start at 1900 and increase the year by the number of
        ** days divided by 365.
        */

        int nDivisor = 365;
        int nDays = (int)dValue;
        int nUnusedDays;
        // Past the first year, one day is taken off per four elapsed years, plus one more, before
        // the days are split into whole 365-day years. Example, mode 0 with value 800: nYears is
        // 1, nUnusedDays is 799, nYear is 1902 and nRemainingDays is 69.
        if (((nDays - nDivisor) / nDivisor) > 0)
        {
            int nYears = (nDays - nDivisor) / nDivisor;
            nUnusedDays = nDays - nYears / 4 - 1;
        }
        else
        {
            nUnusedDays = nDays;
        }
        if (nUnusedDays < 0)
        {
            nUnusedDays = 0;
        }
        int nYear = nBaseYear + nUnusedDays / nDivisor;
        pDateTime->_wYear = nYear;

        // nRemainingDays is the day of year within nYear. When it comes out 0, the date moves to
        // the last day of the previous year: 366 when that year divides by 4, 365 otherwise. For
        // value 0.5 this gives day 365 of 1899.
        int nRemainingDays = (nBaseYear - nYear) * nDivisor + nUnusedDays;
        if (0 == nRemainingDays && nYear > 0)
        {
            pDateTime->_wYear = nYear - 1;
            nRemainingDays = ((pDateTime->_wYear % 4 != 0) ? 365 : 366);
        }

        pDateTime->_bMonth = GetMonthFromDayOfYear(pDateTime->_wYear, nRemainingDays);
        pDateTime->_bDay = GetDayFromDayOfYear(pDateTime->_wYear, nRemainingDays);

        // dPrecision is subtracted before scaling to seconds, tenths are rounded with +.499999,
        // and a tenths value of 10 carries into the seconds. Example 0.5: 43199.99999996 seconds
        // gives nSec 43199 and tenths 10, which carries to nSec 43200 and yields 12:00:00.0.
        double dSecRemainder = (dValue - nDays - dPrecision) * (24 * 60 * 60);
        nSec = (int)dSecRemainder;
        int n10ths = (int)((dSecRemainder - nSec) * 10 + .499999);
        pDateTime->_n10ths = n10ths;
        if (n10ths >= 10)
        {
            pDateTime->_n10ths = n10ths - 10;
            nSec++;
        }

        // Hours come straight from nSec with no modulo, so they stay below 24 only while the
        // fractional day is below 1.
        pDateTime->_bSecond = nSec - (nSec / 60) * 60;
        int nHours = nSec / (60 * 60);
        pDateTime->_bHour = nHours;
        pDateTime->_bMinute = (nSec - (nHours * 60 * 60)) / 60;

        return;
    }

    /// <summary>
    /// Moves each channel of a red-low, blue-high packed color toward 255 by (255 - c) / 255 *
    /// dGradVal, capped at 255 and truncated. Example: red 100 with dGradVal 51 gives 155/255*51 =
    /// 31, so red becomes 131. A dGradVal of 255 turns every channel to 255, and 0 leaves the color
    /// unchanged.
    /// </summary>
    internal static uint LightenColor(uint crBase, double dGradVal)
    {
        byte bRed = (byte)(crBase & 0xFF);
        byte bGreen = (byte)((crBase & 0xFF00) >> 8);
        byte bBlue = (byte)((crBase & 0xFF0000) >> 16);

        double dCross;
        double dBlueCross = (double)(255 - bBlue) / 255;
        double dGreenCross = (double)(255 - bGreen) / 255;
        double dRedCross = (double)(255 - bRed) / 255;

        dCross = dRedCross * dGradVal + bRed;

        double dTemp;

        if (dCross < 255)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 255;
        }

        byte bNewRed = (byte)((int)dTemp);

        dCross = dBlueCross * dGradVal + bBlue;

        if (dCross < 255)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 255;
        }

        byte bNewBlue = (byte)((int)dTemp);

        byte bNewGreen;

        dCross = dGreenCross * dGradVal + bGreen;

        if (dCross < 255)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 255;
        }

        bNewGreen = (byte)((int)dTemp);

        // The channels go back into the byte positions they were read from: blue is shifted up
        // twice, green once, and red stays in the low byte.
        return ((((uint)(bNewBlue | ~0xff) << 8 | (uint)bNewGreen) << 8 | bNewRed));
    }

    /// <summary>
    /// The mirror of LightenColor: each channel c loses c / 255 * dGradVal, floored at 0 and
    /// truncated. Example: red 200 with dGradVal 51 gives 200 - 40 = 160. A dGradVal of 255 gives
    /// black, and a zero channel stays zero.
    /// </summary>
    internal static uint DarkenColor(uint crBase, double dGradVal)
    {
        byte bRed = (byte)(crBase & 0xff);
        byte bGreen = (byte)((crBase & 0xff00) >> 8);
        byte bBlue = (byte)((crBase & 0xff0000) >> 16);

        double dRedCross = bRed / 255.0;
        double dGreenCross = bGreen / 255.0;
        double dBlueCross = bBlue / 255.0;

        double dCross = bRed - dRedCross * dGradVal;

        double dTemp;

        if (dCross > 0)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 0;
        }

        byte bNewRed = (byte)((int)dTemp);

        dCross = bBlue - dBlueCross * dGradVal;

        if (dCross > 0)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 0;
        }

        byte bNewBlue = (byte)((int)dTemp);
        byte bNewGreen;
        dCross = bGreen - dGreenCross * dGradVal;

        if (dCross > 0)
        {
            dTemp = dCross;
        }
        else
        {
            dTemp = 0;
        }

        bNewGreen = (byte)((int)dTemp);

        return ((((uint)(bNewBlue | ~0xff) << 8 | (uint)bNewGreen) << 8 | bNewRed));
    }

    /// <summary>
    /// Gives each pie section a point on the ellipse inscribed in the chart rectangle, at the angle
    /// where that section's sweep ends. Angles are in degrees and accumulate: each section starts
    /// where the previous one ended, beginning at _dOrigAngleStart. Example: origin (0,0), width
    /// 200, height 100, start 0 and a first sweep of 90 give cos 0 and sin 1, so the point is (100,
    /// 100).
    /// </summary>
    internal static unsafe void ComputePieSectionCenters(XlsxWindows._PIECHART* pPieChart)
    {
        int nSection;
        double dFromAngleRad;
        double dAngle;
        double dStartAngle = pPieChart->_dOrigAngleStart;

        for (nSection = 0; nSection < pPieChart->_nSectionCount; nSection++)
        {
            // Sections are addressed at a fixed stride of 0x48 bytes from _pPieChartSections, so
            // _nSectionCount entries of that size must exist there.
            XlsxWindows._PIECHART_SECTION* pSection = (XlsxWindows._PIECHART_SECTION*)((byte*)pPieChart->_pPieChartSections + nSection * 0x48);

            dAngle = pSection->_sAngleRng_dSweep + dStartAngle;
            dFromAngleRad = dAngle * 3.14159265 / 180.0;
            var x = pPieChart->_dHeight * 0.5;
            double y = Math.Sin(dFromAngleRad) * x + (x + pPieChart->_dOriginY);
            double midX = pPieChart->_dWidth * 0.5;
            pSection->_dCx = Math.Cos(dFromAngleRad) * midX + (pPieChart->_dOriginX + midX);
            pSection->_dCy = y;
            dStartAngle = dAngle;
        }

        return;
    }

    /// <summary>
    /// Grows a raw array by one element of uStrucSize bytes, copies the new item to the end and
    /// returns the block, which the caller must use in place of the old pointer. With nOldCount 0
    /// no resize happens, so pItems must already have room for one element. If the block pointer
    /// ends up null, nothing is copied, *pnNewCount is left unchanged and null is returned.
    /// pnNewCount may itself be null.
    /// </summary>
    internal static unsafe void* AppendArrayItem(void* pItems, int nOldCount, void* pItemToAdd, uint uStrucSize, int* pnNewCount)
    {
        /* Create a new array that hold one extra item than the existing one. */
        int nNewCount = nOldCount + 1;

        if (nNewCount > 1)
        {
            uint lNewSize = (uint)nNewCount * uStrucSize;
            pItems = ResizeMemoryBlock(pItems, lNewSize);
        }

        if (null != pItems)
        {
            /* Now copy the new data to the end of the list.*/
            L_MemoryCopy((byte*)pItems + nOldCount * uStrucSize, pItemToAdd, uStrucSize);

            if (null != pnNewCount)
            {
                *pnNewCount = nNewCount;
            }
        }

        return pItems;
    }

    /// <summary>
    /// Chooses the output page size in pixels. Flags 1 and 2 take the option page size in inches
    /// times the DPI, rounded; for example, 8.5 x 96 = 816. Otherwise the sheet's own extent is
    /// used, raised to at least 8.5 inches wide and 11 inches high at the option DPI.
    /// </summary>
    internal static unsafe void GetPageSize(XlsxWindows.XlsxReader Xlsx, XlsxWindows.MyWorksheet MySheet, int* pnWidth, int* pnHeight)
    {
        XlsxWindows.XlsxOptions pOptions = Xlsx.Options;

        /* Set the size based on the actual size of the worksheet. */
        switch (pOptions.uFlags)
        {
            case 1:
            case 2:
                /* Use the option size. */
                *pnWidth = (int)(pOptions.uXResolution * pOptions.dPageWidth + .5);
                *pnHeight = (int)(pOptions.uYResolution * pOptions.dPageHeight + .5);
                return;

            default:
                *pnWidth = (int)(MySheet.rcSheetSize.Width - MySheet.rcSheetSize.Left + .5);
                *pnHeight = (int)(MySheet.rcSheetSize.Height - MySheet.rcSheetSize.Top + .5);

                double dwRes = Xlsx.Options.uXResolution;
                // The minimum test divides by the print scale, while the replacement width is DPI
                // times 8.5 alone. Example: at 96 DPI, scale 1 and width 500, 500/96 is about 5.2,
                // below 8.5, so the width becomes 816.
                if (*pnWidth / (MySheet.dPrintScale * dwRes) < 8.5)
                {
                    *pnWidth = (int)(dwRes * 8.5);
                }

                uint duRes = Xlsx.Options.uYResolution;
                // Height works the same way: below 11 inches it becomes 11 times the DPI, for
                // example 1056 at 96 DPI; otherwise the measured height is kept.
                if (!(*pnHeight / (MySheet.dPrintScale * duRes) < 11.0))
                {
                    return;
                }
                *pnHeight = (int)duRes * 11;
                break;
        }

        return;
    }

    /// <summary>
    /// Opens the file, lets CheckFileFormat inspect the handle, and returns its result after
    /// closing. A failed open, signalled by a handle value of -1, returns -14 without running the
    /// check.
    /// </summary>
    internal static unsafe int VerifyFileFormat(char* pszFileName)
    {
        L_HFILE__* hFile = L_RedirectedOpen(pszFileName, 0, 0x100);
        if ((IntPtr)hFile == new IntPtr(-1))
        {
            return -14;
        }

        int nRet = CheckFileFormat(hFile, 1);

        L_RedirectedClose(hFile);
        return nRet;
    }

    /// <summary>
    /// Rebuilds the reader's state from the native filter data. Each handle field is turned back
    /// into its managed object with GCHandle.FromIntPtr, so the handles must still be allocated and
    /// hold objects of exactly these types. Any exception, such as a bad handle or a failed cast,
    /// returns 0 and keeps the fields assigned so far; success returns 1.
    /// </summary>
    internal static unsafe int LoadFromFilterData(XlsxWindows.XlsxReader XlsX, XlsxWindows._XLSXOPTIONS* pLoadOptions, XlsxWindows.NativeFilterData* pfltData)
    {
        try
        {
            IntPtr myworksheetArray = pfltData->hMySheets; // myworksheetArray
            GCHandle sheetsHandle = GCHandle.FromIntPtr(myworksheetArray);
            XlsX.MySheets = (XlsxWindows.MyWorksheet[])sheetsHandle.Target;

            IntPtr definedNamesPtr = pfltData->hDefinedNames; // definedNames
            GCHandle definedNamesHandle = GCHandle.FromIntPtr(definedNamesPtr);
            XlsX.definedNames = (Dictionary<string, string>)definedNamesHandle.Target;

            IntPtr sheetNamesPtr = pfltData->hSheetNames; // sheetNames
            GCHandle sheetNamesHandle = GCHandle.FromIntPtr(sheetNamesPtr);
            XlsX.sheetNames = (Dictionary<string, string>)sheetNamesHandle.Target;

            IntPtr spreadsheetDocPtr = pfltData->hXlsxDoc; // XlsxDoc
            GCHandle spreadsheetDocHandle = GCHandle.FromIntPtr(spreadsheetDocPtr);
            XlsX.XlsxDoc = (SpreadsheetDocument)spreadsheetDocHandle.Target;

            XlsX.nTotalPages = pfltData->nWorkSheetCount; // nWorkSheetCount

            int nWorkSheetCount = pfltData->nWorkSheetCount;

            // The requested page is clamped down to the sheet count and written back into the
            // caller's options; a page number of 0 is not raised. GetSheetFromPage returns a
            // 1-based sheet, hence the - 1.
            if (pLoadOptions->uPageNumber > (uint)nWorkSheetCount)
            {
                pLoadOptions->uPageNumber = (uint)nWorkSheetCount;
            }

            XlsX.nCurrWorksheet = GetSheetFromPage(XlsX, (int)pLoadOptions->uPageNumber) - 1;
        }
        catch (Exception)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Copies the package's core properties into the metadata struct, each truncated to 128
    /// characters; properties that are null or unset are not written. Created and Modified are
    /// converted to local time and formatted with the current culture's default DateTime format. A
    /// file that cannot be opened returns -9; success closes the document and returns 1.
    /// </summary>
    internal static unsafe int ReadMetadata(XlsxWindows._METADATA* pMetadata, string fileName)
    {
        SpreadsheetDocument xlDoc;
        /* open document for read only */
        try
        {
            xlDoc = SpreadsheetDocument.Open(fileName, false);
        }
        catch (Exception)
        {
            return -9;
        }
        if (null != xlDoc)
        {
            var xlPackageProperties = xlDoc.PackageProperties;
            if (null != xlPackageProperties)
            {
                if (null != xlPackageProperties.Title)
                {
                    int copyAmount = xlPackageProperties.Title.Length < 128 ? xlPackageProperties.Title.Length : 128;
                    CopyWideString(pMetadata->Title, copyAmount, xlPackageProperties.Title);
                }

                if (null != xlPackageProperties.Subject)
                {
                    int copyAmount = xlPackageProperties.Subject.Length < 128 ? xlPackageProperties.Subject.Length : 128;
                    CopyWideString(pMetadata->Subject, copyAmount, xlPackageProperties.Subject);
                }

                if (null != xlPackageProperties.Creator)
                {
                    int copyAmount = xlPackageProperties.Creator.Length < 128 ? xlPackageProperties.Creator.Length : 128;
                    CopyWideString(pMetadata->Creator, copyAmount, xlPackageProperties.Creator);
                }

                if (null != xlPackageProperties.Keywords)
                {
                    int copyAmount = xlPackageProperties.Keywords.Length < 128 ? xlPackageProperties.Keywords.Length : 128;
                    CopyWideString(pMetadata->Keywords, copyAmount, xlPackageProperties.Keywords);
                }

                if (null != xlPackageProperties.Revision)
                {
                    int copyAmount = xlPackageProperties.Revision.Length < 128 ? xlPackageProperties.Revision.Length : 128;
                    CopyWideString(pMetadata->Revision, copyAmount, xlPackageProperties.Revision);
                }

                if (null != xlPackageProperties.LastModifiedBy)
                {
                    int copyAmount = xlPackageProperties.LastModifiedBy.Length < 128 ? xlPackageProperties.LastModifiedBy.Length : 128;
                    CopyWideString(pMetadata->LastModifiedBy, copyAmount, xlPackageProperties.LastModifiedBy);
                }
                if (xlPackageProperties.Created.HasValue)
                {
                    string copyFrom = xlPackageProperties.Created.Value.ToLocalTime().ToString();
                    int copyAmount = copyFrom.Length < 128 ? copyFrom.Length : 128;
                    CopyWideString(pMetadata->Created, copyAmount, copyFrom);
                }
                if (xlPackageProperties.Modified.HasValue)
                {
                    string copyFrom = xlPackageProperties.Modified.Value.ToLocalTime().ToString();
                    int copyAmount = copyFrom.Length < 128 ? copyFrom.Length : 128;
                    CopyWideString(pMetadata->Modified, copyAmount, copyFrom);
                }
            }
            xlDoc.Close();
            return 1;
        }

        return -9;
    }

    /// <summary>
    /// Copies the caller's load options into the reader's options. Without options, the defaults
    /// are page 1, 96 DPI both ways, fixed size mode, flags 0, and a page 11 inches wide by 8.5
    /// high.
    /// </summary>
    internal static unsafe void CopyLoadOptions(XlsxWindows.XlsxOptions DestOptions, XlsxWindows._XLSXOPTIONS* pSrcOptions)
    {

        if (null != pSrcOptions)
        {
            DestOptions.dPageHeight = pSrcOptions->dHeight;
            DestOptions.dPageWidth = pSrcOptions->dWidth;
            DestOptions.uFlags = pSrcOptions->uLoadFlags;
            DestOptions.uPageNumber = pSrcOptions->uPageNumber;
            DestOptions.uXResolution = pSrcOptions->uXResolution;
            DestOptions.uYResolution = pSrcOptions->uYResolution;
            DestOptions.uSizeMode = pSrcOptions->uSizeMode;
        }
        else
        {
            DestOptions.dPageHeight = 8.5;
            DestOptions.dPageWidth = 11.0;
            DestOptions.uFlags = 0;
            DestOptions.uPageNumber = 1;
            DestOptions.uXResolution = DestOptions.uYResolution = 96;
            DestOptions.uSizeMode = RASTERIZEDOC_SIZEMODE.SIZEMODE_FIXED;
        }
    }

    /// <summary>
    /// Fills the defined-name and sheet-name dictionaries, keeping the first value for duplicate
    /// names, then loads per-sheet information. Flag 2 lets sheets span several pages. Any other
    /// value makes page N the Nth counted sheet, and an out-of-range page falls back to 1. A
    /// failure code from a sheet load is returned at once, leaving later sheets unloaded; success
    /// returns 1.
    /// </summary>
    internal static int LoadWorkbook(XlsxWindows.XlsxReader Xlsx)
    {
        var workbook = Xlsx.XlsxDoc.WorkbookPart.Workbook;
        if (null != workbook.DefinedNames)
        {
            var definedNames = Xlsx.XlsxDoc.WorkbookPart.Workbook.GetFirstChild<DefinedNames>();
            DefinedName definedName = definedNames?.GetFirstChild<DefinedName>();
            if (null != definedName)
            {
                do
                {
                    /* check for sheets with same name */
                    if (!Xlsx.definedNames.ContainsKey(definedName.Name))
                    {
                        Xlsx.definedNames.Add(definedName.Name, definedName.Text);
                    }
                    definedName = definedName.NextSibling<DefinedName>();
                }
                while (null != definedName);
            }
        }

        if (null != workbook.Sheets)
        {
            var sheets = Xlsx.XlsxDoc.WorkbookPart.Workbook.GetFirstChild<Sheets>();
            Sheet sheet = sheets?.GetFirstChild<Sheet>();
            if (null != sheet)
            {
                do
                {
                    /* check for sheets with same name */
                    if (!Xlsx.sheetNames.ContainsKey(sheet.Name))
                    {
                        Xlsx.sheetNames.Add(sheet.Name, sheet.Id);
                    }
                    sheet = sheet.NextSibling<Sheet>();
                }
                while (null != sheet);
            }
        }

        int i;
        int nRet;
        MyWorksheet[] mySheets;

        uint lLoadFlags = Xlsx.Options.uFlags;
        int nPageNumber = (int)Xlsx.Options.uPageNumber;

        /* We are going to build an array of information about the XLSX that
        ** we are loading. If the load options are set to load a specific
        ** page, then we only need one item in the array. However, if we load
        ** all the pages we need one entry per page.
        */
        if (lLoadFlags == 2)
        {
            // With flag 2, every sheet is loaded before the requested page is mapped, because the
            // mapping walks the page counts of all loaded sheets.
            nRet = LoadAllSheetPages(Xlsx);
            if (nRet != 1)
            {
                return nRet;
            }

            Xlsx.nCurrWorksheet = GetSheetFromPage(Xlsx, (int)Xlsx.Options.uPageNumber) - 1;
        }
        else
        {
            int nPage = nPageNumber;

            /* Get the number of sheets for this document.*/
            int nSheetsCnt = GetSheetCount(Xlsx);

            // In this mode each sheet counts as exactly one page, so the page total equals the
            // sheet count and nFirstPage below equals the sheet number.
            Xlsx.nTotalPages = nSheetsCnt;

            if (0 >= nPageNumber || nPageNumber > nSheetsCnt)
            {
                nPage = 1;
            }

            /* Allocate a temporary array to hold the information. */
            mySheets = new MyWorksheet[nSheetsCnt];
            Xlsx.MySheets = mySheets;
            if (null == mySheets)
            {
                return -1;
            }

            Xlsx.nCurrWorksheet = nPage - 1;

            for (i = 0; i < nSheetsCnt; i++)
            {
                int nSheetNo = i + 1;

                nRet = LoadWorksheetInfo(Xlsx, nSheetNo, ref Xlsx.MySheets[i]);
                if (nRet != 1)
                {
                    return nRet;
                }
                Xlsx.MySheets[i].nFirstPage = nSheetNo;

                if (nSheetNo >= Xlsx.nTotalPages)
                {
                    break;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Loads every counted sheet and numbers pages in one running sequence, where each sheet's
    /// nFirstPage is the total so far plus one. Example: page counts of 3 and 2 give first pages 1
    /// and 4 and a total of 5. With no sheets, nTotalPages is 0, MySheets is left as it was, and 1
    /// is returned.
    /// </summary>
    internal static int LoadAllSheetPages(XlsxWindows.XlsxReader Xlsx)
    {
        /* First get the number of worksheets in the workbook. */
        int nSheetsCnt = GetSheetCount(Xlsx);
        Xlsx.nTotalPages = 0;
        if (nSheetsCnt <= 0)
        {
            /* No worksheet in the document. */
            return 1;
        }

        /* Allocate a temporary array to hold the information. */
        var mySheets = new MyWorksheet[nSheetsCnt];
        Xlsx.MySheets = mySheets;
        if (null == mySheets)
        {
            return -1;
        }

        for (int i = 0; i < nSheetsCnt; i++)
        {
            var nRet = LoadWorksheetInfo(Xlsx, i + 1, ref Xlsx.MySheets[i]);

            if (nRet != 1)
            {
                return nRet;
            }

            Xlsx.MySheets[i].nFirstPage = Xlsx.nTotalPages + 1; /* +1 because page numbers are 1 based not 0 based */
            Xlsx.nTotalPages += Xlsx.MySheets[i].nNumPages;
        }
        return 1;
    }

    /// <summary>
    /// Maps a 1-based page to a 1-based sheet. With flag 2 it adds up page counts until they reach
    /// the page, so counts of 3 and 2 put page 4 on sheet 2. A page past the total returns the
    /// sheet count plus one, and a null MySheets returns 1. Other flags return the page number
    /// unchanged.
    /// </summary>
    internal static int GetSheetFromPage(XlsxWindows.XlsxReader Xlsx, int nPageNumber)
    {
        int nPageCount = 0;
        int nIndex;
        int nPage = 1;
        if (Xlsx.Options.uFlags == 2)
        {
            MyWorksheet[] MySheets = Xlsx.MySheets;
            if (MySheets != null)
            {
                for (nIndex = 0; nIndex < MySheets.Length; nIndex++)
                {
                    nPageCount += MySheets[nIndex].nNumPages;
                    if (nPageNumber <= nPageCount)
                    {
                        break;
                    }
                }

                nPage = nIndex + 1;
            }
        }
        else
        {
            nPage = nPageNumber;
        }

        return nPage;
    }

    /// <summary>
    /// Uses the same mapping as GetSheetFromPage, but reads the sheet array through the GCHandle in
    /// the native filter data and takes the flags as a parameter, so it needs no XlsxReader.
    /// </summary>
    internal static unsafe int GetSheetFromPageData(XlsxWindows.NativeFilterData* pfltData, uint uFlags, int nPageNumber)
    {
        int nPageCount = 0;
        int nIndex;
        int nPage = 1;
        if (uFlags == 2)
        {
            IntPtr myworksheetArray = pfltData->hMySheets; // myworksheetArray
            GCHandle gCHandle = GCHandle.FromIntPtr(myworksheetArray);
            MyWorksheet[] mySheets = (MyWorksheet[])gCHandle.Target;
            if (mySheets != null)
            {
                for (nIndex = 0; nIndex < mySheets.Length; nIndex++)
                {
                    nPageCount += mySheets[nIndex].nNumPages;
                    if (nPageNumber <= nPageCount)
                    {
                        break;
                    }
                }

                nPage = nIndex + 1;
            }
        }
        else
        {
            nPage = nPageNumber;
        }

        return nPage;
    }

    /// <summary>
    /// Counts the pages of all sheets before the 1-based nSheetNo; for example, sheet 3 gives 5
    /// when sheets 1 and 2 have 3 and 2 pages. The handle is resolved before nSheetNo is checked,
    /// so it must be valid even for sheet 1. nSheetNo - 1 must not exceed the array length.
    /// </summary>
    internal static unsafe int GetPagesBeforeSheetFromData(XlsxWindows.NativeFilterData* pfltData, int nSheetNo)
    {
        int nPageCount = 0;
        IntPtr myworksheetArray = pfltData->hMySheets; // myworksheetArray
        GCHandle gCHandle = GCHandle.FromIntPtr(myworksheetArray);
        MyWorksheet[] mySheets = (MyWorksheet[])gCHandle.Target;
        if (nSheetNo > 1 && mySheets != null)
        {
            for (int i = 0; i < nSheetNo - 1; i++)
            {
                nPageCount += mySheets[i].nNumPages;
            }
        }

        return nPageCount;
    }

    /// <summary>
    /// The reader-side version of GetPagesBeforeSheetFromData: it returns 0 for sheet 1 or a null
    /// MySheets, and otherwise the sum of the earlier sheets' page counts.
    /// </summary>
    internal static int GetPagesBeforeSheet(XlsxWindows.XlsxReader Xlsx, int nSheetNo)
    {
        int nPageCount = 0;
        if (nSheetNo > 1)
        {
            MyWorksheet[] mySheets = Xlsx.MySheets;
            if (mySheets != null)
            {
                for (int nIndex = 0; nIndex < nSheetNo - 1; nIndex++)
                {
                    nPageCount += mySheets[nIndex].nNumPages;
                }
            }
        }

        return nPageCount;
    }

    /// <summary>
    /// Replaces MySheet with a new record for the 1-based counted sheet nSheetNo. It reads the
    /// sheet's default sizes, zero display, print scale and extension-list presence before running
    /// the layout steps. Numbers are parsed with the reader's culture. Every path shown returns 1.
    /// </summary>
    internal static int LoadWorksheetInfo(XlsxWindows.XlsxReader Xlsx, int nSheetNo, ref XlsxWindows.MyWorksheet MySheet)
    {
        MySheet = new MyWorksheet();

        /* get a reference to sheet */
        MySheet.WrkSheet = GetWorksheet(Xlsx, nSheetNo);

        var SheetProperties = MySheet.WrkSheet.GetFirstChild<SheetFormatProperties>();
        if (null != SheetProperties)
        {
            if (null != SheetProperties.DefaultRowHeight)
            {
                MySheet.dDefRowHeight = Convert.ToDouble(SheetProperties.DefaultRowHeight.InnerText, Xlsx.culture);
            }

            if (null != SheetProperties.DefaultColumnWidth)
            {
                MySheet.dDefColWidth = Convert.ToDouble(SheetProperties.DefaultColumnWidth.InnerText, Xlsx.culture);
            }
        }

        /* Check the sheet view form zero values */
        var sheetViews = MySheet.WrkSheet.GetFirstChild<SheetViews>();
        if (null != sheetViews)
        {
            var sheetView = sheetViews.GetFirstChild<SheetView>();
            if (null != sheetView)
            {
                /* Check for ShowZeros */
                if (null != sheetView.ShowZeros && (bool)sheetView.ShowZeros != true)
                {
                    MySheet.bShowZeros = 0;
                }
            }
        }

        var pageSetup = MySheet.WrkSheet.GetFirstChild<PageSetup>();
        if (null != pageSetup)
        {
            if (null != pageSetup.Scale)
            {
                // The scale percentage becomes a factor, so 75 gives 0.75, but only when
                // usePrinterDefaults is absent or false.
                if (null == pageSetup.UsePrinterDefaults || false == pageSetup.UsePrinterDefaults)
                {
                    double nPrintScale = (uint)pageSetup.Scale / 100.0;
                    MySheet.dPrintScale = nPrintScale;
                }
            }
        }

        var extenionList = MySheet.WrkSheet.GetFirstChild<WorksheetExtensionList>();
        if (null != extenionList)
        {
            MySheet.bParseExtList = 1;
        }

        // The layout steps run in this order on the same record, ending with ComputeSheetPages,
        // which also receives the sheet number.
        LoadSheetDefaults(Xlsx, MySheet);

        LoadMergedCells(Xlsx, MySheet);

        ComputeSheetBounds(Xlsx, MySheet);

        ComputeSheetSize(Xlsx, MySheet);

        ComputeSheetPages(Xlsx, nSheetNo, MySheet);

        return 1;
    }

    /// <summary>
    /// Returns the worksheet at a 1-based position, counting only sheets with no state or a Visible
    /// state, or every sheet when bShowHidden is 1; this matches how GetSheetCount counts. Example:
    /// with sheets A visible, B hidden and C visible and bShowHidden 0, position 2 gives C. A
    /// position beyond the count returns null.
    /// </summary>
    internal static Worksheet GetWorksheet(XlsxWindows.XlsxReader Xlsx, int nPageNumber)
    {
        int nVisibleSheetCount = 1;
        var xlPackage = Xlsx.XlsxDoc.WorkbookPart;
        var workbookSheets = xlPackage.Workbook.Sheets;
        Sheet sheet = workbookSheets.GetFirstChild<Sheet>();
        if (null != sheet)
        {
            do
            {
                /* Do not count hidden sheets if show hidden option is not set. */
                if (nPageNumber == nVisibleSheetCount && (null == sheet.State || sheet.State == SheetStateValues.Visible || Xlsx.bShowHidden == 1))
                {
                    return ((WorksheetPart)xlPackage.GetPartById(sheet.Id)).Worksheet;
                }

                if (null == sheet.State || sheet.State == SheetStateValues.Visible || Xlsx.bShowHidden == 1)
                {
                    nVisibleSheetCount++;
                }

                sheet = (Sheet)sheet.NextSibling();
            }
            while (null != sheet);
        }

        return null;
    }

    /// <summary>
    /// With bShowHidden 1, every child element of Sheets is counted. Otherwise only sheets with no
    /// state or a Visible state count, so Hidden and VeryHidden sheets drop out.
    /// </summary>
    internal static int GetSheetCount(XlsxWindows.XlsxReader Xlsx)
    {
        int nSheetCount = 0;

        /* if bShowHidden is specified use the information from SpreadsheetML */
        if (Xlsx.bShowHidden == 1)
        {
            nSheetCount = Xlsx.XlsxDoc.WorkbookPart.Workbook.Sheets.ChildElements.Count;
        }
        else  /* check each sheet for visibility */
        {
            Sheet sheet = Xlsx.XlsxDoc.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>();

            if (null != sheet)
            {
                do
                {
                    /* Do not count hidden sheets if show hidden option is not set. */
                    if (null == sheet.State || sheet.State == SheetStateValues.Visible || Xlsx.bShowHidden == 1)
                    {
                        nSheetCount++;
                    }

                    sheet = (Sheet)sheet.NextSibling();
                }
                while (null != sheet);
            }
        }

        return nSheetCount;
    }

    /// <summary>
    /// Returns 1 when any Column entry whose inclusive Min..Max range holds uColIndex is marked
    /// hidden, else 0. uColIndex must use the same numbering as Min and Max, which SpreadsheetML
    /// keeps 1-based. Example: with Min 2, Max 4 and hidden set, column 3 gives 1.
    /// </summary>
    internal static int IsColumnHidden(XlsxWindows.XlsxReader Xlsx, XlsxWindows.MyWorksheet MySheet, uint uColIndex)
    {
        /* Get a reference to the sheet parts */
        var columns = MySheet.WrkSheet.GetFirstChild<Columns>();

        Column column = columns?.GetFirstChild<Column>();
        if (null != column)
        {
            do
            {
                if (uColIndex >= (uint)column.Min && uColIndex <= (uint)column.Max && null != column.Hidden && (bool)column.Hidden == true)
                {
                    /* This column is hidden. */
                    return 1;
                }
                column = (Column)column.NextSibling();
            }
            while (null != column);
        }

        /* This column is not hidden. */
        return 0;
    }

    /// <summary>
    /// Returns 1 when the cell lies inside any merged range, bounds inclusive, including the
    /// range's first cell. A null list or no match gives 0. The scan checks every range in order.
    /// </summary>
    internal static int IsCellMerged(XlsxWindows.MyWorksheet MySheet, XlsxWindows.XlsxObject CellObject)
    {
        if (null != MySheet.MyMergedCells)
        {
            for (int i = 0; i < MySheet.MyMergedCells.Count; i++)
            {
                XlsxWindows.MyCellBounds CellRef = MySheet.MyMergedCells[i].MergeCellsRef;
                if (CellObject.uRow >= CellRef.RowFirst && CellObject.uRow <= CellRef.RowLast
                    && CellObject.uCol >= CellRef.ColFirst && CellObject.uCol <= CellRef.ColLast)
                {
                    return 1;
                }
            }
        }

        return 0;
    }
}
