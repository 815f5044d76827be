extern alias xlsx;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using M = xlsx::Module1;
using X = xlsx::XlsxWindows;

namespace Tests
{
    public unsafe class XlsxTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        string Workbook(Action<SpreadsheetDocument> edit = null)
        {
            string path = Path.Combine(dir, Guid.NewGuid() + ".xlsx");
            SampleWorkbook.Create(path);
            if (edit != null)
                using (var doc = SpreadsheetDocument.Open(path, true))
                    edit(doc);
            return path;
        }

        static X._XLSXOPTIONS Options(uint page, uint flags, double width = 8.5, double height = 11) =>
            new X._XLSXOPTIONS { dWidth = width, dHeight = height, uPageNumber = page, uXResolution = 96, uYResolution = 96, uLoadFlags = flags };

        static int Info(string path, X._XLSXOPTIONS options, out int width, out int height, out int pages, X.NativeFilterData* filterData)
        {
            int w, h, n, bpp;
            int ret;
            fixed (char* pszFileName = path)
                ret = M.GetInformation(null, pszFileName, &options, &w, &h, &n, &bpp, filterData);
            if (ret == 1)
                Assert.Equal(24, bpp);
            (width, height, pages) = (w, h, n);
            return ret;
        }

        // The reader as the info pass loads it, on a document the test keeps open.
        static X.XlsxReader Load(SpreadsheetDocument doc, uint flags, uint page = 1)
        {
            var reader = new X.XlsxReader { XlsxDoc = doc };
            var options = Options(page, flags);
            M.CopyLoadOptions(reader.Options, &options);
            Assert.Equal(1, M.LoadWorkbook(reader));
            return reader;
        }

        static int CellIndex(X.XlsxReader reader, string reference) =>
            reader.MySheets[reader.nCurrWorksheet].SortedCells.FindIndex(c => ((Cell)c.Element).CellReference == reference);

        [Fact]
        public void HookDomain_AttachesAndDetachesTheResolver()
        {
            M.HookDomain(1);
            try
            {
                Assembly sdk = Assembly.Load("DocumentFormat.OpenXml.Unshipped3");
                Assert.Equal(Path.Combine(AppContext.BaseDirectory, "DocumentFormat.OpenXml.dll"), sdk.Location);
            }
            finally
            {
                M.HookDomain(0);
            }
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("DocumentFormat.OpenXml.Unshipped4"));
        }

        [Fact]
        public void VerifyFileFormat_TellsAWorkbookFromOtherFilesAndAMissingOne()
        {
            string text = Path.Combine(dir, "notes.xlsx");
            File.WriteAllText(text, "not a package");
            string deck = Path.Combine(dir, "deck.xlsx");
            SampleDeck.Create(deck);

            foreach (var (path, expected) in new[] { (Workbook(), 1), (text, 0), (deck, 0), (Path.Combine(dir, "missing.xlsx"), -14) })
                fixed (char* pszFileName = path)
                    Assert.Equal(expected, M.VerifyFileFormat(pszFileName));
        }

        [Fact]
        public void GetInformation_CountsPagesAndHandsOverTheFilterDataUntilFreed()
        {
            string path = Workbook();
            X.NativeFilterData filterData = default;
            Assert.Equal(1, Info(path, Options(2, 0), out int width, out int height, out int pages, &filterData));
            // One page per sheet, at the size of the page's sheet but never under a letter page:
            // 120 rows of 20 pixels.
            Assert.Equal((2, 816, 2400), (pages, width, height));

            var reader = new X.XlsxReader();
            var options = Options(5, 0);
            M.CopyLoadOptions(reader.Options, &options);
            Assert.Equal(1, M.LoadFromFilterData(reader, &options, &filterData));
            Assert.Equal((2u, 1), (options.uPageNumber, reader.nCurrWorksheet));
            Assert.Equal(new[] { "Summary", "Data" }, reader.sheetNames.Keys);
            Assert.Equal("Summary!$D$3", reader.definedNames["Rate"]);
            Assert.Equal(2, reader.XlsxDoc.WorkbookPart.WorksheetParts.Count());

            M.FreeFilterData(&filterData);
            Assert.Equal(IntPtr.Zero, filterData.hXlsxDoc);
            Assert.ThrowsAny<Exception>(() => reader.XlsxDoc.WorkbookPart);

            // All pages: every printed page of every sheet, at the option size.
            Assert.Equal(1, Info(path, Options(3, 2), out width, out height, out pages, &filterData));
            Assert.Equal((4, 816, 1056), (pages, width, height));
            Assert.Equal(2, M.GetSheetFromPageData(&filterData, 2, 3));
            Assert.Equal(1, M.GetPagesBeforeSheetFromData(&filterData, 2));
            M.FreeFilterData(&filterData);

            // One page per sheet at the caller's size.
            Assert.Equal(1, Info(path, Options(1, 1, 11, 8.5), out width, out height, out pages, &filterData));
            Assert.Equal((2, 1056, 816), (pages, width, height));
            M.FreeFilterData(&filterData);

            File.WriteAllText(path, "not a package");
            Assert.Equal(-9, Info(path, Options(1, 0), out _, out _, out _, &filterData));
        }

        [Fact]
        public void ReadMetadata_CopiesTheStoredProperties()
        {
            X._METADATA metadata = default;
            Assert.Equal(1, M.ReadMetadata(&metadata, Workbook()));
            Assert.Equal("Quarterly report", new string(metadata.Title));
            Assert.Equal("Sales", new string(metadata.Subject));
            Assert.Equal("A. Author", new string(metadata.Creator));
            Assert.Equal("sales;quarterly", new string(metadata.Keywords));
            Assert.Equal("3", new string(metadata.Revision));
            Assert.Equal("B. Editor", new string(metadata.LastModifiedBy));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Created));
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Modified));
        }

        [Fact]
        public void CopyLoadOptions_ReadsTheBlockByOffsetAndDefaultsWithoutOne()
        {
            var options = new X.XlsxOptions();
            var block = Options(3, 2, 8.5, 14);
            block.uXResolution = 300;
            block.uSizeMode = (RASTERIZEDOC_SIZEMODE)1;
            M.CopyLoadOptions(options, &block);
            Assert.Equal((8.5, 14.0, 3u, 300u, 96u, 2u, 1), (options.dPageWidth, options.dPageHeight, options.uPageNumber, options.uXResolution, options.uYResolution, options.uFlags, (int)options.uSizeMode));

            M.CopyLoadOptions(options, null);
            Assert.Equal((11.0, 8.5, 1u, 96u, 96u, 0u, RASTERIZEDOC_SIZEMODE.SIZEMODE_FIXED), (options.dPageWidth, options.dPageHeight, options.uPageNumber, options.uXResolution, options.uYResolution, options.uFlags, options.uSizeMode));
        }

        [Fact]
        public void Pagination_BreaksBetweenRowsAndColumnsDownThenAcross()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                // One page per sheet: the page is the whole sheet. Column A is 20 characters (140
                // pixels), B to D 12 (84); row 1 is 24 points (32 pixels), the others 15 (20).
                X.XlsxReader reader = Load(doc, 0);
                X.MyWorksheet summary = reader.MySheets[0];
                Assert.Equal((392.0, 152.0), (summary.rcSheetSize.Width, summary.rcSheetSize.Height));
                Assert.Equal(1, summary.nNumPages);
                Assert.Equal((0, 0, 392, 152), (summary.pPages->fHdr, summary.pPages->fVer, summary.pPages->fWidth, summary.pPages->fHeight));
                M.FreeSheetPages(reader.MySheets);

                // Letter pages: 52 rows of 20 pixels fit in 1056, so 120 rows take three pages.
                reader = Load(doc, 2, 3);
                X.MyWorksheet data = reader.MySheets[1];
                Assert.Equal((4, 1, 3), (reader.nTotalPages, reader.nCurrWorksheet, data.nNumPages));
                Assert.Equal((0, -1040, 168, 1040), (data.pPages[1].fHdr, data.pPages[1].fVer, data.pPages[1].fWidth, data.pPages[1].fHeight));
                Assert.Equal(320, data.pPages[2].fHeight);

                // The clipping code reads the current page: row 60 lies on the second page only.
                tagPOINT topLeft = new tagPOINT { x = 10, y = 59 * 20 + 2 }, bottomRight = new tagPOINT { x = 50, y = 60 * 20 - 2 };
                data.nCurrPage = 0;
                Assert.Equal(0, M.IsRectOnPage(reader, &topLeft, &bottomRight));
                data.nCurrPage = 1;
                Assert.Equal(1, M.IsRectOnPage(reader, &topLeft, &bottomRight));
                M.FreeSheetPages(reader.MySheets);
            }

            // Columns of 100 characters (700 pixels) put each column on its own band of pages.
            using (var doc = SpreadsheetDocument.Open(Workbook(d => AddColumns(d, "<x:col min=\"1\" max=\"3\" width=\"100\" customWidth=\"1\"/>")), false))
            {
                X.XlsxReader reader = Load(doc, 2);
                X.MyWorksheet data = reader.MySheets[1];
                Assert.Equal(9, data.nNumPages);
                Assert.Equal((0, -1040), (data.pPages[1].fHdr, data.pPages[1].fVer));
                Assert.Equal((-700, 0, 700), (data.pPages[3].fHdr, data.pPages[3].fVer, data.pPages[3].fWidth));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        static void AddColumns(SpreadsheetDocument doc, string cols)
        {
            Worksheet sheet = doc.WorkbookPart.WorksheetParts.Last().Worksheet;
            sheet.InsertAt(new Columns("<x:cols xmlns:x=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" + cols + "</x:cols>"), 0);
            sheet.Save();
        }

        [Fact]
        public void ConvertToDateTime_ReadsSerialDatesAndTimes()
        {
            foreach (var (serial, expected) in new[]
            {
                (1.0, (1900, 1, 1, 0, 0)), (60.0, (1900, 2, 29, 0, 0)), (61.0, (1900, 3, 1, 0, 0)),
                (44926.0, (2022, 12, 31, 0, 0)), (45000.0, (2023, 3, 15, 0, 0)), (45031.75, (2023, 4, 15, 18, 0)), (45351.5, (2024, 2, 29, 12, 0)),
            })
            {
                X._XLSDATETIME date;
                M.ConvertToDateTime(serial, 0, &date);
                Assert.Equal(expected, (date._wYear, date._bMonth, date._bDay, date._bHour, date._bMinute));
            }
        }

        [Fact]
        public void NumberFormats_ComeFromTheCustomListThenTheBuiltInTable()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                X.MyWorksheet summary = reader.MySheets[0];
                foreach (var (cell, format) in new[] { ("B3", "#,##0.00"), ("C3", "M/d/yyyy"), ("D3", "0.00%"), ("B5", "# ?/?"), ("B7", "0.0 \"kg\""), ("A3", "General") })
                    Assert.Equal(format, M.GetNumberFormatCode(reader, summary, CellIndex(reader, cell)));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void Colours_ResolveRgbThemeIndexedTintAndDrawingColours()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                foreach (var (xml, expected) in new[]
                {
                    ("rgb=\"FFFFFF00\"", 0xFF00FFFFu), ("theme=\"4\"", 0xFFC47244u), ("theme=\"4\" tint=\"0.6\"", 0xFFE7C6B4u),
                    ("theme=\"4\" tint=\"-0.5\"", 0xFF623922u), ("theme=\"0\"", 0xFFFFFFFFu), ("theme=\"1\"", 0xFF000000u),
                    ("indexed=\"2\"", 0xFF0000FFu), ("indexed=\"64\"", 0xFF000000u), ("auto=\"1\"", 0xFF000000u),
                })
                    Assert.Equal(expected, M.GetSpreadsheetColorValue(reader, new Font($"<x:font xmlns:x=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><x:color {xml}/></x:font>").Color));
                Assert.Equal(reader.MySheets[0].clBackColor, M.GetSpreadsheetColorValue(reader, null));

                // The solid fill of the tinted header cell, as the renderer asks for it.
                X.NativeBrush brush = default;
                var fill = (Fill)doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.ElementAt(3);
                M.ApplyFillToBrush(reader, fill, &brush);
                Assert.Equal((0, unchecked((int)0xFFE7C6B4)), (brush.dwFillType, brush.dwColourOrHatchStyle));

                const string a = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
                Assert.Equal(0xFF006400u, M.PresetColorToArgb(new A.PresetColor($"<a:prstClr {a} val=\"dkGreen\"/>")));
                Assert.Equal(0xFF7F7F7Fu, M.PresetColorToArgb(new A.PresetColor($"<a:prstClr {a} val=\"white\"><a:shade val=\"50000\"/></a:prstClr>")));
                Assert.Equal(0xFF96542Fu, M.SchemeColorToArgb(reader, new A.SchemeColor($"<a:schemeClr {a} val=\"accent1\"><a:lumMod val=\"75000\"/></a:schemeClr>")));
                Assert.Equal(0xFF6A5444u, M.SchemeColorToArgb(reader, new A.SchemeColor($"<a:schemeClr {a} val=\"tx2\"/>")));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void Formulas_EvaluateReferencesOperatorsFunctionsAndErrors()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                int b6 = CellIndex(reader, "B6");
                string res = null;
                foreach (var (formula, expected) in new[]
                {
                    ("SUM(B3:B4)", 3734.5), ("SUM(B3,B4,10)", 3744.5), ("MAX(B3:B5)", 2500), ("MIN(B3,B5)", 1.25),
                    ("B3*2+B4/4", 3094), ("(1+2)*3-4", 5), ("-B5*2", -2.5), ("10-2-3", 5), ("1E+2/4", 25),
                    ("IF(B3>B4,1,2)", 2), ("AND(B3<B4,B5=1.25)", 1), ("MEDIAN(B3,B4,B5)", 1234.5),
                    ("INT(B5)+MOD(7,3)", 2), ("MOD(-7,3)", 2), ("Rate*100", 25), ("D6", 1), ("C4-C3", 31.5),
                    ("DATEDIF(C3,C4,\"D\")", 31), ("DATEDIF(C3,C4,\"M\")", 1), ("COLUMN(D3)", 4), ("IFERROR(B3/0,-1)", -1),
                })
                    Assert.Equal(expected, M.EvaluateFormula(reader, formula, 0, 0, ref res, b6));

                // The offsets of a shared formula move its relative references.
                Assert.Equal(2500, M.EvaluateFormula(reader, "B3", 0, 1, ref res, b6));

                res = null;
                M.EvaluateFormula(reader, "CONCATENATE(\"Total \",B5)", 0, 0, ref res, b6);
                Assert.Equal("Total 1.25", res);
                M.EvaluateFormula(reader, "VLOOKUP(1,A1:B2,2)", 0, 0, ref res, b6);
                Assert.Equal("Error", res);
                Assert.Throws<DivideByZeroException>(() => M.EvaluateFormula(reader, "B3/(B5-1.25)", 0, 0, ref res, b6));
                M.FreeSheetPages(reader.MySheets);
            }
        }
    }
}
