/*
 * Tests the xlsx reader's exported functions with xUnit, building a fresh sample workbook for each
 * test and sometimes patching it first through the Open XML SDK. Render runs a page through
 * LoadFile with the drawing engine's output redirected to a string. Most assertions therefore
 * compare the recorded drawing calls, whose coordinates are pixels at 96 dpi and whose colours
 * print as 0xAABBGGRR, so yellow FFFF00 appears as 0xFF00FFFF. Load builds a reader on a document
 * the test keeps open and runs LoadWorkbook. The test then calls the reader functions directly and
 * must release the sheet pages with FreeSheetPages. Filter data from GetInformation serves later
 * calls until FreeFilterData releases it.
 */
extern alias xlsx;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using M = xlsx::Module1;
using X = xlsx::XlsxWindows;

namespace Tests
{
    /// <summary>
    /// The class is marked unsafe because the options, bitmap, filter data and metadata structures
    /// are passed by pointer. xUnit creates one instance per test, so each test gets its own
    /// temporary directory, which Dispose deletes recursively.
    /// </summary>
    public unsafe class XlsxTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Writes a new sample workbook under a unique name, so a test can hold several at once.
        /// The optional edit runs on the package opened for writing, and disposing the package
        /// saves the change before the path is returned.
        /// </summary>
        string Workbook(Action<SpreadsheetDocument> edit = null)
        {
            string path = Path.Combine(dir, Guid.NewGuid() + ".xlsx");
            SampleWorkbook.Create(path);
            if (edit != null)
                using (var doc = SpreadsheetDocument.Open(path, true))
                    edit(doc);
            return path;
        }

        /// <summary>
        /// Describes a letter page of 8.5 by 11 inches at 96 dpi, which is 816 by 1056 pixels. The
        /// page number is one-based. As the GetInformation test shows, flags 0 gives one page per
        /// sheet sized to the sheet, 1 gives one page per sheet at the option size, and 2 gives
        /// every printed page.
        /// </summary>
        static X._XLSXOPTIONS Options(uint page, uint flags, double width = 8.5, double height = 11) =>
            new X._XLSXOPTIONS { dWidth = width, dHeight = height, uPageNumber = page, uXResolution = 96, uYResolution = 96, uLoadFlags = flags };

        /// <summary>
        /// Pins the path for the call and copies the reported width, height and page count out even
        /// on failure. The bit depth is checked only on success, where it must be 24.
        /// </summary>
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
            // Passes the options through CopyLoadOptions to fill reader.Options. LoadWorkbook must
            // then return 1, or the test fails here.
            var reader = new X.XlsxReader { XlsxDoc = doc };
            var options = Options(page, flags);
            M.CopyLoadOptions(reader.Options, &options);
            Assert.Equal(1, M.LoadWorkbook(reader));
            return reader;
        }

        // Renders a page as the host does, from the file or from the filter data, and gives the
        // engine's lines, then the bitmap's size.
        static string Render(string path, X._XLSXOPTIONS options, out int ret, X.NativeFilterData* filterData = null, _LOADDISPATCH* dispatch = null)
        {
            // Redirects the engine's output before LoadFile so every drawing call is recorded,
            // then appends the bitmap's size as the last line.
            var output = new StringWriter();
            RasterDrawing.DrawingEngine.Output = output;
            _BITMAPHANDLE bitmap = default;
            try
            {
                fixed (char* pszFileName = path)
                    ret = M.LoadFile(dispatch, pszFileName, &options, &bitmap, dispatch != null ? 1 : 0, filterData);
                output.WriteLine($"bitmap={bitmap.Width}x{bitmap.Height}");
            }
            finally
            {
                // Resets the output and frees the bitmap even when LoadFile throws, so one test's
                // recording cannot leak into the next.
                RasterDrawing.DrawingEngine.Output = null;
                HostKernel.L_FreeBitmap(&bitmap);
            }
            return output.ToString();
        }

        /// <summary>
        /// Counts the lines that contain the text; a line that contains it twice still counts once.
        /// </summary>
        static int Count(string lines, string text) => lines.Split('\n').Count(line => line.Contains(text));

        /// <summary>
        /// Finds a cell's position in the current sheet's sorted cell list, which is the index the
        /// reader functions take alongside the cell. Returns -1 when the reference is absent.
        /// </summary>
        static int CellIndex(X.XlsxReader reader, string reference) =>
            reader.MySheets[reader.nCurrWorksheet].SortedCells.FindIndex(c => ((Cell)c.Element).CellReference == reference);

        [Fact]
        public void HookDomain_AttachesAndDetachesTheResolver()
        {
            // While hooked, an SDK assembly name the runtime cannot find resolves to the SDK file
            // in the test directory. After unhooking, a second name that was never resolved before
            // fails to load.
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

            // A workbook gives 1, plain text and the SampleDeck package saved under an xlsx
            // extension give 0, and a missing file gives -14.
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
            Assert.Equal((3, 816, 2400), (pages, width, height));

            // A fresh reader loads from the filter data instead of the file. Asking for page 5 of
            // 3 clamps the page to 3 and makes the zero-based Chart sheet, index 2, current. The
            // sheet names and defined names come from the workbook.
            var reader = new X.XlsxReader();
            var options = Options(5, 0);
            M.CopyLoadOptions(reader.Options, &options);
            Assert.Equal(1, M.LoadFromFilterData(reader, &options, &filterData));
            Assert.Equal((3u, 2), (options.uPageNumber, reader.nCurrWorksheet));
            Assert.Equal(new[] { "Summary", "Data", "Chart" }, reader.sheetNames.Keys);
            Assert.Equal("Summary!$D$3", reader.definedNames["Rate"]);
            Assert.Equal(3, reader.XlsxDoc.WorkbookPart.WorksheetParts.Count());

            // FreeFilterData zeroes the handle and disposes the shared document, so the reader
            // that borrowed it can no longer reach its parts.
            M.FreeFilterData(&filterData);
            Assert.Equal(IntPtr.Zero, filterData.hXlsxDoc);
            Assert.ThrowsAny<Exception>(() => reader.XlsxDoc.WorkbookPart);

            // All pages: every printed page of every sheet, at the option size.
            Assert.Equal(1, Info(path, Options(3, 2), out width, out height, out pages, &filterData));
            // With flags 2, Summary has 1 page, Data 3 and Chart 1, five in all. The data calls
            // then report that page 3 falls on the second sheet and that one page comes before the
            // second sheet.
            Assert.Equal((5, 816, 1056), (pages, width, height));
            Assert.Equal(2, M.GetSheetFromPageData(&filterData, 2, 3));
            Assert.Equal(1, M.GetPagesBeforeSheetFromData(&filterData, 2));
            M.FreeFilterData(&filterData);

            // One page per sheet at the caller's size.
            Assert.Equal(1, Info(path, Options(1, 1, 11, 8.5), out width, out height, out pages, &filterData));
            // With the page given as 11 by 8.5 inches, the size becomes 1056 by 816 pixels.
            Assert.Equal((3, 1056, 816), (pages, width, height));
            M.FreeFilterData(&filterData);

            File.WriteAllText(path, "not a package");
            // Overwriting the same path with text makes GetInformation fail with -9.
            Assert.Equal(-9, Info(path, Options(1, 0), out _, out _, out _, &filterData));
        }

        [Fact]
        public void LoadFile_DrawsThePageFromTheFile()
        {
            string path = Workbook();
            string lines = Render(path, Options(1, 0), out int ret);
            // B3 begins at x 140, after column A's 140 pixels, and its text sits 2 pixels inside
            // the 84-pixel cell, from 142 to 222. Row 3 starts at y 52, after row 1's 32 and row
            // 2's 20, and the 15-pixel text line ends at the row's bottom, 72. The 11-point font
            // is -15 pixels, since 11 × 96 / 72 ≈ 14.7.
            Assert.Equal(1, ret);
            // Each number as its format shows it, at its cell, with its fill and borders.
            Assert.Contains("AddDrawText \"1,234.50\" font=Calibri/-15/400 rect=(142,57,222,72) color=0xFF000000 back=0xFFFFFFFF align=Right", lines);
            // C3 starts at 224, so its text runs from 226; the serial 45000 passes through
            // built-in format 14.
            Assert.Contains("AddDrawText \"3/15/2023\" font=Calibri/-15/400 rect=(226,57,306,72)", lines);
            Assert.Contains("AddDrawText \"25.00%\" font=Calibri/-15/400 rect=(310,57,390,72)", lines);
            Assert.Contains("AddDrawText \"1 1/4\" font=Calibri/-15/400 rect=(142,97,222,112)", lines);
            // A4's yellow fill spans column A and row 4, from y 72 to 92.
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFF00FFFF) rect=(0,72,140,92)", lines);
            // The top border of B3 runs along y 52 from x 140 to 224.
            Assert.Contains("AddDrawLine pen=(0xFF000000,w=1,solid) from=(140,52) to=(224,52)", lines);
            // The merged title once across A1:D1, and D3+D4 worked out again over its stored 0.
            Assert.Equal(1, Count(lines, "Quarterly summary"));
            // The 14-point bold title is -19 pixels (14 × 96 / 72 ≈ 18.7) at weight 700. RGB
            // 1F3864 prints as 0xFF64381F, and the text spans the 392-pixel merged width less 2 at
            // each end.
            Assert.Contains("AddDrawText \"Quarterly summary\" font=Calibri/-19/700 rect=(2,13,390,32) color=0xFF64381F back=0xFFFFFFFF align=Center", lines);
            // Row 6 starts at y 112; D6 shows the recomputed 1 as 100.00%.
            Assert.Contains("AddDrawText \"100.00%\" font=Calibri/-15/400 rect=(310,117,390,132)", lines);
            // The run ends with the page's own engine finished and destroyed, and the bitmap is
            // the letter page's 816 by 1056.
            Assert.Matches("EndEngine engine=(\\d+)\nL_Drw_Destroy engine=\\1\nbitmap=816x1056\n$", lines.Replace("\r", ""));

            // The chart's columns up from its axis, the picture at its anchor.
            lines = Render(path, Options(3, 0), out ret);
            Assert.Equal(1, ret);
            // The 120 column, the tallest, fills the 208-pixel plot from 66 to 274 in accent1,
            // 4472C4.
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFFC47244) rect=(228.48,66,264.32,274)", lines);
            // The 4 by 3 picture is stretched to 64 by 48 pixels at A7, whose top lies 6 rows × 20
            // = 120 down.
            Assert.Contains("AddDrawImage bitmap=4x3x24 dst=(0,120,64,48) src=(0,0,4,3)", lines);
        }

        [Fact]
        public void LoadFile_WorksOutASharedFormulaFromTheFirstCellAndFillsEmptyCellsPastColumnZ()
        {
            // The long sheet's A1:A2 share A1's formula; the conditional fill also covers ZA3:ZA4.
            string path = Workbook(doc =>
            {
                Worksheet data = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId2")).Worksheet;
                Cell[] cells = data.Descendants<Cell>().ToArray();
                // Descendants come in document order with three cells per row. So cells[0] is A1,
                // the shared formula's master, and cells[3] is A2, which refers to it only by
                // index 0.
                cells[0].CellFormula = new CellFormula("B1*2") { FormulaType = CellFormulaValues.Shared, Reference = "A1:A2", SharedIndex = 0, CalculateCell = true };
                cells[3].CellFormula = new CellFormula { FormulaType = CellFormulaValues.Shared, SharedIndex = 0, CalculateCell = true };
                data.Save();
                Worksheet summary = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId1")).Worksheet;
                summary.GetFirstChild<ConditionalFormatting>().SequenceOfReferences.InnerText = "B3:B4 ZA3:ZA4";
                summary.Save();
            });
            string lines = Render(path, Options(2, 0), out int ret);
            // A1 evaluates B1*2 = 1.5 × 2 = 3, and A2 gets the reference moved down a row, B2*2 =
            // 3 × 2 = 6.
            Assert.Contains("AddDrawText \"3\" font=Calibri/-15/400 rect=(2,5,54,20)", lines);
            Assert.Contains("AddDrawText \"6\" font=Calibri/-15/400 rect=(2,25,54,40)", lines);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                X.XlsxReader reader = Load(doc, 0);
                // ZA4 has no cell in the file, yet the loaded sheet lists one because the rule's
                // range reaches it. GetCellFill returns a fill for it.
                int za4 = CellIndex(reader, "ZA4");
                Assert.NotNull(M.GetCellFill(reader, (Cell)reader.MySheets[0].SortedCells[za4].Element, za4));
                // Each Load in these tests ends by releasing the sheets' page arrays.
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void LoadFile_DrawsFromTheFilterDataAsFromTheFileUntilItIsFreed()
        {
            string path = Workbook();
            X.NativeFilterData filterData = default;
            Assert.Equal(1, Info(path, Options(1, 0), out _, out _, out _, &filterData));

            // Each render creates its own engine, so engine ids are masked before runs are
            // compared.
            string Lines(string text) => Regex.Replace(text, "engine=\\d+", "engine=n");
            string fromFile = Lines(Render(path, Options(1, 0), out int ret));
            // The same data draws its page again and again alike, merged title included.
            Assert.Equal(fromFile, Lines(Render(path, Options(1, 0), out ret, &filterData)));
            Assert.Equal(fromFile, Lines(Render(path, Options(1, 0), out ret, &filterData)));
            Assert.Equal(1, ret);

            // A host engine in the dispatch is drawn into and left to the host.
            RasterDrawing.Engine* engine;
            // The test creates the engine itself. The page is drawn into it without any L_Drw_
            // call, so the test destroys it afterwards.
            RasterDrawing.DrawingEngine.L_Drw_Create(RasterDrawing.EngineType.Raster, &engine);
            _LOADDISPATCH dispatch = new _LOADDISPATCH { pEngine = engine };
            string lines = Render(path, Options(3, 0), out ret, &filterData, &dispatch);
            Assert.Equal(1, ret);
            Assert.StartsWith("InitEngine engine=" + engine->Id, lines);
            Assert.DoesNotContain("L_Drw_", lines);
            RasterDrawing.DrawingEngine.L_Drw_Destroy(engine);

            M.FreeFilterData(&filterData);
            // After the data is freed, rendering from it fails with -9.
            Render(path, Options(1, 0), out ret, &filterData);
            Assert.Equal(-9, ret);
        }

        [Fact]
        public void LoadFile_WithAllPagesDrawsThePrintedPageAndRefusesOneThatIsNot()
        {
            // Page 3 is the long sheet's second: rows 53 to 104 moved up by the 52 rows of its
            // first and clipped to its own rows.
            string path = Workbook();
            string lines = Render(path, Options(3, 2), out int ret);
            Assert.Equal(1, ret);
            // The clip is three default columns of 56 pixels, 168 wide, by 52 rows of 20, 1040
            // tall. After the shift of -1040, row 53 lands at y 0 and row 104 ends at 1040.
            Assert.Contains("SetDrawClipRgn rect=(0,0,168,1040)", lines);
            Assert.Contains("AddDrawText \"53\" font=Calibri/-15/400 rect=(2,5,54,20)", lines);
            Assert.Contains("AddDrawText \"104\" font=Calibri/-15/400 rect=(2,1025,54,1040)", lines);
            Assert.DoesNotContain("\"51\"", lines);
            Assert.DoesNotContain("\"106\"", lines);

            // Page 0 and page 6 lie outside the five pages, and both fail with -9.
            foreach (uint page in new uint[] { 0, 6 })
            {
                Render(path, Options(page, 2), out ret);
                Assert.Equal(-9, ret);
            }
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
            // Both sides of each comparison use local time in the machine's default format, so the
            // strings follow the test machine's zone and culture.
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Created));
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Modified));
            // A missing file gives -9.
            Assert.Equal(-9, M.ReadMetadata(&metadata, Path.Combine(dir, "missing.xlsx")));
        }

        [Fact]
        public void CopyLoadOptions_ReadsTheBlockByOffsetAndDefaultsWithoutOne()
        {
            var options = new X.XlsxOptions();
            var block = Options(3, 2, 8.5, 14);
            block.uXResolution = 300;
            block.uSizeMode = (RASTERIZEDOC_SIZEMODE)1;
            M.CopyLoadOptions(options, &block);
            // Each field of the block lands in the reader's options, including 300 dpi across and
            // size mode 1.
            Assert.Equal((8.5, 14.0, 3u, 300u, 96u, 2u, 1), (options.dPageWidth, options.dPageHeight, options.uPageNumber, options.uXResolution, options.uYResolution, options.uFlags, (int)options.uSizeMode));

            // Without a block the defaults are 11 by 8.5 inches, page 1, 96 dpi both ways, flags 0
            // and the fixed size mode.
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
                // Summary is 140 + 3 × 84 = 392 wide and 32 + 6 × 20 = 152 tall, a single page at
                // offset 0, 0.
                Assert.Equal((392.0, 152.0), (summary.rcSheetSize.Width, summary.rcSheetSize.Height));
                Assert.Equal(1, summary.nNumPages);
                Assert.Equal((0, 0, 392, 152), (summary.pPages->fHdr, summary.pPages->fVer, summary.pPages->fWidth, summary.pPages->fHeight));
                M.FreeSheetPages(reader.MySheets);

                // Letter pages: 52 rows of 20 pixels fit in 1056, so 120 rows take three pages.
                reader = Load(doc, 2, 3);
                X.MyWorksheet data = reader.MySheets[1];
                // Page 3 with flags 2 is the Data sheet's second page, with five pages in all and
                // zero-based sheet 1 current. Each page's fVer is the shift that moves its rows to
                // the top: -52 × 20 = -1040 for the second page. The third page holds the last 16
                // rows, 320 pixels.
                Assert.Equal((5, 1, 3), (reader.nTotalPages, reader.nCurrWorksheet, data.nNumPages));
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
                // Three columns of 700 pixels make three column bands, each split into three row
                // bands, so there are 9 pages. Numbering runs down first: page 1 is the second
                // band of column A, and page 3 starts column B at fHdr -700.
                Assert.Equal(9, data.nNumPages);
                Assert.Equal((0, -1040), (data.pPages[1].fHdr, data.pPages[1].fVer));
                Assert.Equal((-700, 0, 700), (data.pPages[3].fHdr, data.pPages[3].fVer, data.pPages[3].fWidth));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        static void AddColumns(SpreadsheetDocument doc, string cols)
        {
            Worksheet sheet = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId2")).Worksheet;
            // The Data sheet has only sheetData, so putting cols first keeps the schema's element
            // order.
            sheet.InsertAt(new Columns("<x:cols xmlns:x=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" + cols + "</x:cols>"), 0);
            sheet.Save();
        }

        [Fact]
        public void ConvertToDateTime_ReadsSerialDatesAndTimes()
        {
            // Serial 60 is the leap day the 1900 date system counts though the calendar lacks it,
            // so 61 still maps to the first of March. The fraction is the time of day: .75 gives
            // 18:00 and .5 gives noon.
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
                // B3, C3, D3 and B5 use built-in ids 4, 14, 10 and 12, so their codes come from
                // the reader's table. B7 uses custom id 164 from the stylesheet, and A3, which has
                // no format, is General.
                foreach (var (cell, format) in new[] { ("B3", "#,##0.00"), ("C3", "M/d/yyyy"), ("D3", "0.00%"), ("B5", "# ?/?"), ("B7", "0.0 \"kg\""), ("A3", "General") })
                    Assert.Equal(format, M.GetNumberFormatCode(reader, summary, CellIndex(reader, cell)));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void PageClipping_ASheetsPageIsItsFirstPrintedPageUnlessTheSizeModeScales()
        {
            // Load flags 1: the long sheet's first letter page, clipped to its 52 rows.
            string path = Workbook();
            var options = Options(2, 1);
            string lines = Render(path, options, out int ret);
            // Flags 1 draws page 2, the Data sheet, clipped to its first letter page of 52 rows,
            // so row 52 ends at 1040 and row 54 is absent.
            Assert.Contains("SetDrawClipRgn rect=(0,0,168,1040)", lines);
            Assert.Contains("AddDrawText \"52\" font=Calibri/-15/400 rect=(2,1025,54,1040)", lines);
            Assert.DoesNotContain("\"54\"", lines);

            // Another size mode culls nothing.
            options.uSizeMode = (RASTERIZEDOC_SIZEMODE)1;
            lines = Render(path, options, out ret);
            // Row 120 is drawn at its own place, with the 15-pixel line ending at the row's
            // bottom, 2400.
            Assert.Contains("AddDrawText \"120\" font=Calibri/-15/400 rect=(2,2385,54,2400)", lines);
        }

        [Fact]
        public void MergedCells_DrawOnceAcrossTheRangeWithTheLastColumnsRightEdge()
        {
            // D1, the last cell of the merged title, takes the bordered format.
            string path = Workbook(doc =>
            {
                Worksheet summary = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId1")).Worksheet;
                // Style 2 has the thin border on all sides and the #,##0.00 format.
                summary.Descendants<Cell>().First(c => c.CellReference == "D1").StyleIndex = 2;
                summary.Save();
            });
            string lines = Render(path, Options(1, 0), out int ret);

            // One fill hides the grid inside the range; the right edge is D1's, its other edges
            // are not drawn at D1's own place.
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFFFFFFFF) rect=(0,0,392,32)", lines);
            Assert.Equal(1, Count(lines, "rect=(0,0,392,32)"));
            Assert.Contains("AddDrawLine pen=(0xFF000000,w=1,solid) from=(392,0) to=(392,32)", lines);
            // D1 starts at 140 + 2 × 84 = 308, so its own top edge from 308 to 392 must not
            // appear, while the range's right edge at x 392 does.
            Assert.DoesNotContain("from=(308,0) to=(392,0)", lines);
            Assert.Equal(1, Count(lines, "Quarterly summary"));
        }

        [Fact]
        public void CellText_AlignsWrapsIndentsAndShowsTruthValues()
        {
            // Beside the long sheet's first row: words wrapped at the top of D1, a truth value in
            // E1 and text indented two levels in F1.
            string path = Workbook(doc =>
            {
                Stylesheet styles = doc.WorkbookPart.WorkbookStylesPart.Stylesheet;
                // Appended after the nine existing formats, these become StyleIndex 9 (wrap, top)
                // and 10 (left, indent 2).
                styles.CellFormats.Append(new CellFormat(new Alignment { WrapText = true, Vertical = VerticalAlignmentValues.Top }) { NumberFormatId = 0, ApplyAlignment = true },
                    new CellFormat(new Alignment { Horizontal = HorizontalAlignmentValues.Left, Indent = 2 }) { NumberFormatId = 0, ApplyAlignment = true });
                styles.Save();
                Worksheet data = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId2")).Worksheet;
                // Adds D1 to F1 after the row's three cells. Each column here is 56 pixels wide,
                // so D starts at 168 and its text box runs from 170 to 222.
                data.Descendants<Row>().First().Append(new Cell { CellReference = "D1", DataType = CellValues.String, CellValue = new CellValue("one two three"), StyleIndex = 9 },
                    new Cell { CellReference = "E1", DataType = CellValues.Boolean, CellValue = new CellValue("1") },
                    new Cell { CellReference = "F1", DataType = CellValues.String, CellValue = new CellValue("Indented"), StyleIndex = 10 });
                data.Save();
            });
            string lines = Render(path, Options(2, 0), out int ret);
            // The wrapped lines stack down from the top of the row, 15 pixels each.
            Assert.Contains("AddDrawText \"one two\" font=Calibri/-15/400 rect=(170,0,222,15)", lines);
            Assert.Contains("AddDrawText \"three\" font=Calibri/-15/400 rect=(170,15,222,30)", lines);
            // E1 holds 1 as a truth value, shown as TRUE centred in E, which starts at 224.
            Assert.Contains("AddDrawText \"TRUE\" font=Calibri/-15/400 rect=(226,5,278,20) color=0xFF000000 back=0xFFFFFFFF align=Center", lines);
            // F starts at 280; with the indent its text begins at 300.
            Assert.Contains("AddDrawText \"Indented\" font=Calibri/-15/400 rect=(300,5,334,20) color=0xFF000000 back=0xFFFFFFFF align=Left", lines);
        }

        [Fact]
        public void Charts_ScaleTheirValuesToThePlot()
        {
            // South's sales turned negative: the value axis runs from -40 to 120, so zero sits a
            // quarter of the way up the 208-pixel plot.
            string path = Workbook(doc => SetChartXml(doc, xml => xml.Replace("<c:v>80</c:v>", "<c:v>-40</c:v>")));
            string lines = Render(path, Options(3, 0), out int ret);
            // The plot spans 274 − 66 = 208 pixels for 160 units, 1.3 pixels each. Zero therefore
            // sits 40 × 1.3 = 52 above the bottom, at y 222. North's 120 rises to 66 and South's
            // -40 hangs down to 274.
            Assert.Contains("AddDrawLine pen=(0xFF868686,w=1,solid) from=(201.6,222) to=(470.4,222)", lines);
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFFC47244) rect=(228.48,66,264.32,222)", lines);
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFFC47244) rect=(318.08,222,353.92,274)", lines);

            // As a 3-D pie the values share the turn: 144, 96 and 120 degrees, drawn rim first.
            path = Workbook(doc => SetChartXml(doc, xml => xml.Replace("c:barChart", "c:pie3DChart").Replace("<c:barDir val=\"col\"/><c:grouping val=\"clustered\"/>", "")
                .Replace("<c:gapWidth val=\"150\"/><c:axId val=\"1\"/><c:axId val=\"2\"/>", "")));
            lines = Render(path, Options(3, 0), out ret);
            // The three slices of 120, 80 and 100 out of 300 produce six pie calls.
            Assert.Equal(6, Count(lines, "AddDrawPie"));
        }

        /// <summary>
        /// Rewrites the first chart part through its XML text and replaces the whole ChartSpace,
        /// then Save writes it back into the package. An edit whose text finds no match leaves the
        /// chart as it was.
        /// </summary>
        static void SetChartXml(SpreadsheetDocument doc, Func<string, string> edit)
        {
            ChartPart chart = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId6")).DrawingsPart.ChartParts.First();
            chart.ChartSpace = new DocumentFormat.OpenXml.Drawing.Charts.ChartSpace(edit(chart.ChartSpace.OuterXml));
            chart.ChartSpace.Save();
        }

        [Fact]
        public void Shapes_AreFlippedThenTurnedAboutTheirCentre()
        {
            // The triangle over A11:B15 turned a quarter clockwise points right; flipped upside
            // down first, it points left.
            string path = Workbook();
            // The triangle's box over A11:B15 is 112 by 100 pixels, centred at (56, 250). Turned a
            // quarter, it spans x 6 to 106 and y 194 to 306, with its apex at (106, 250). Red
            // FF0000 prints as 0xFF0000FF.
            Assert.Contains("AddDrawPolygon pen=(0xFF000000,w=1,solid) brush=solid(0xFF0000FF) fill=alternate points=(106,250) (6,306) (6,194)", Render(path, Options(3, 0), out int ret));
            path = Workbook(doc =>
            {
                var drawing = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId6")).DrawingsPart.WorksheetDrawing;
                // The first a:xfrm in the drawing is the triangle's, because the chart frame uses
                // xdr:xfrm.
                drawing.Descendants<A.Transform2D>().First().VerticalFlip = true;
                drawing.Save();
            });
            Assert.Contains("fill=alternate points=(6,250) (106,306) (106,194)", Render(path, Options(3, 0), out ret));

            // The same red as a gradient's first stop, in HSL, as hatching, or from the style's
            // references with a blue line.
            const string red = "<a:solidFill><a:srgbClr val=\"FF0000\" /></a:solidFill>", black = "<a:solidFill><a:srgbClr val=\"000000\" /></a:solidFill>";
            const string hsl = "<a:hslClr hue=\"0\" sat=\"100000\" lum=\"50000\"/>", solid = "pen=(0xFF000000,w=1,solid) brush=solid(0xFF0000FF)";
            // Each case swaps one piece of the drawing's XML text. HSL hue 0, full saturation and
            // half lightness is red again. In the last case the explicit fill and line give way to
            // style references, a red fill and a blue line, so the pen prints blue as 0xFFFF0000.
            foreach (var (from, to, drawn) in new[]
            {
                (red, "<a:gradFill><a:gsLst><a:gs pos=\"0\"><a:srgbClr val=\"FF0000\"/></a:gs></a:gsLst></a:gradFill>", solid),
                (red, "<a:solidFill>" + hsl + "</a:solidFill>", solid),
                (red, "<a:pattFill prst=\"ltHorz\"><a:fgClr>" + hsl + "</a:fgClr><a:bgClr><a:srgbClr val=\"FFFFFF\"/></a:bgClr></a:pattFill>", "pen=(0xFF000000,w=1,solid) brush=hatch(0xFF0000FF,horizontal)"),
                (red + "<a:ln w=\"12700\">" + black + "</a:ln></xdr:spPr>", "<a:ln w=\"12700\"/></xdr:spPr><xdr:style><a:lnRef idx=\"1\"><a:srgbClr val=\"0000FF\"/></a:lnRef>"
                    + "<a:fillRef idx=\"1\"><a:srgbClr val=\"FF0000\"/></a:fillRef><a:effectRef idx=\"0\"/><a:fontRef idx=\"minor\"/></xdr:style>", "pen=(0xFFFF0000,w=1,solid) brush=solid(0xFF0000FF)"),
            })
            {
                path = Workbook(doc => SetDrawingXml(doc, xml => xml.Replace(from, to)));
                Assert.Contains("AddDrawPolygon " + drawn, Render(path, Options(3, 0), out ret));
            }

            // Anchored below row 32768, off the sheet's first letter page.
            path = Workbook(doc =>
            {
                var drawing = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId6")).DrawingsPart.WorksheetDrawing;
                // The triangle is the drawing's last two-cell anchor.
                var anchor = drawing.Elements<Xdr.TwoCellAnchor>().Last();
                (anchor.FromMarker.RowId.Text, anchor.ToMarker.RowId.Text) = ("40000", "40005");
                drawing.Save();
            });
            // Flags 1 keeps only the Chart sheet's first letter page, so the moved shape is not
            // drawn and the page still succeeds.
            string lines = Render(path, Options(3, 1), out ret);
            Assert.Equal(1, ret);
            Assert.DoesNotContain("AddDrawPolygon", lines);
        }

        /// <summary>
        /// Works like SetChartXml, but on the chart sheet's drawing.
        /// </summary>
        static void SetDrawingXml(SpreadsheetDocument doc, Func<string, string> edit)
        {
            DrawingsPart drawing = ((WorksheetPart)doc.WorkbookPart.GetPartById("rId6")).DrawingsPart;
            drawing.WorksheetDrawing = new Xdr.WorksheetDrawing(edit(drawing.WorksheetDrawing.OuterXml));
            drawing.WorksheetDrawing.Save();
        }

        [Fact]
        public void NumberFormats_ShowNumbersFractionsDatesTimesAndText()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                uint color = 0;
                // #,##0, divides by a thousand: 1234567 → 1234.567 → 1,235. 0.0? pads the unused
                // optional digit with a space. ##0.0E+0 keeps exponents at multiples of three:
                // 12345 → 12.3E+3. [h] counts elapsed hours: 1.5 days → 36. 45000.999999 rounds to
                // the next midnight.
                foreach (var (format, value, expected) in new[]
                {
                    ("General", 1234.5, "1234.5"), ("General", 1.0 / 3, "0.3333333333"), ("#,##0.00", 1234567.891, "1,234,567.89"), ("0", 2.5, "3"),
                    ("#.##", 0.5, ".5"), (".00", 1.5, "1.50"), ("0.0?", 1.5, "1.5 "), ("#,##0,", 1234567, "1,235"), ("0.00%", 0.1234, "12.34%"),
                    ("0.00E+00", 12345, "1.23E+04"), ("0.00E+00", 0.00012, "1.20E-04"), ("##0.0E+0", 12345, "12.3E+3"), ("0.0E+0", 9.99, "1.0E+1"),
                    ("# ?/?", 1.25, "1 1/4"), ("?/?", 1.25, "5/4"), ("# ?/8", 2.3, "2 2/8"), ("# ?/?", 3, "3"), ("# ?/?", 0.5, "1/2"),
                    ("0.0 \"kg\"", 12.5, "12.5 kg"), ("\\$#,##0_);(\\$#,##0)", -1234, "($1,234)"), ("#,##0.00", -5, "-5.00"),
                    ("0;-0;\"zero\"", 0, "zero"), ("[$\u20ac-407] #,##0.00", 3, "\u20ac 3.00"),
                    ("M/d/yyyy", 45000, "3/15/2023"), ("d-mmm-yy", 45000, "15-Mar-23"), ("dddd, mmmm d", 45000, "Wednesday, March 15"),
                    ("h:mm AM/PM", 45031.75, "6:00 PM"), ("H:mm:ss", 0.5 + 5 / 86400.0, "12:00:05"), ("[h]:mm:ss", 1.5, "36:00:00"),
                    ("mm:ss.0", 4.32 / 86400, "00:04.3"), ("yyyy-mm-dd hh:mm", 45031.75, "2023-04-15 18:00"), ("m/d/yy h:mm", 45000.999999, "3/16/23 0:00"),
                })
                    Assert.Equal(expected, M.FormatCellValue(reader, value, null, format, &color));
                // None of these formats names a colour, so the colour stays 0.
                Assert.Equal(0u, color);

                // A colour in brackets goes to the caller; text takes the text section or stays.
                Assert.Equal("5", M.FormatCellValue(reader, -5, null, "0;[Red]0", &color));
                // -5 takes the second section, which has no minus sign, and [Red] comes back as
                // 0xFF0000FF.
                Assert.Equal(0xFF0000FFu, color);
                // Text goes to the fourth section's @. A format with no text section returns the
                // text unchanged.
                Assert.Equal("Widgets units", M.FormatCellValue(reader, 0, "Widgets", "0;0;0;@\" units\"", &color));
                Assert.Equal("Widgets", M.FormatCellValue(reader, 0, "Widgets", "0.00", &color));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void Colours_ResolveRgbThemeIndexedTintAndDrawingColours()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                // Theme index 4 is accent1, 4472C4, read as 0xFFC47244. Indices 0 and 1 give white
                // and black, taking the scheme's first dark and light colours in swapped order.
                // Tints of 0.6 and -0.5 lighten and darken that value. Indexed 2 is red, and 64
                // and auto give black.
                foreach (var (xml, expected) in new[]
                {
                    ("rgb=\"FFFFFF00\"", 0xFF00FFFFu), ("theme=\"4\"", 0xFFC47244u), ("theme=\"4\" tint=\"0.6\"", 0xFFE7C6B4u),
                    ("theme=\"4\" tint=\"-0.5\"", 0xFF623922u), ("theme=\"0\"", 0xFFFFFFFFu), ("theme=\"1\"", 0xFF000000u),
                    ("indexed=\"2\"", 0xFF0000FFu), ("indexed=\"64\"", 0xFF000000u), ("auto=\"1\"", 0xFF000000u),
                })
                    Assert.Equal(expected, M.GetSpreadsheetColorValue(reader, new Font($"<x:font xmlns:x=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><x:color {xml}/></x:font>").Color));
                // A null colour gives the sheet's background colour.
                Assert.Equal(reader.MySheets[0].clBackColor, M.GetSpreadsheetColorValue(reader, null));

                // The solid fill of the tinted header cell, as the renderer asks for it.
                X.NativeBrush brush = default;
                var fill = (Fill)doc.WorkbookPart.WorkbookStylesPart.Stylesheet.Fills.ElementAt(3);
                M.ApplyFillToBrush(reader, fill, &brush);
                // Fill 3 is the header's accent1 fill with tint 0.6, the same 0xFFE7C6B4 as the
                // tint case above.
                Assert.Equal((0, unchecked((int)0xFFE7C6B4)), (brush.dwFillType, brush.dwColourOrHatchStyle));

                const string a = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
                // dkGreen is 006400; its red and blue are both zero, so the reversed byte order
                // reads the same.
                Assert.Equal(0xFF006400u, M.PresetColorToArgb(new A.PresetColor($"<a:prstClr {a} val=\"dkGreen\"/>")));
                // White shaded to 50% gives 7F7F7F.
                Assert.Equal(0xFF7F7F7Fu, M.PresetColorToArgb(new A.PresetColor($"<a:prstClr {a} val=\"white\"><a:shade val=\"50000\"/></a:prstClr>")));
                // accent1 with lumMod 75% is 2F5496 in RGB order, and tx2 maps to the scheme's
                // dk2, 44546A.
                Assert.Equal(0xFF96542Fu, M.SchemeColorToArgb(reader, new A.SchemeColor($"<a:schemeClr {a} val=\"accent1\"><a:lumMod val=\"75000\"/></a:schemeClr>")));
                Assert.Equal(0xFF6A5444u, M.SchemeColorToArgb(reader, new A.SchemeColor($"<a:schemeClr {a} val=\"tx2\"/>")));
                // A sysClr takes its lastClr, 4472C4. Hue 14400000 is 240 degrees, pure blue,
                // printed as 0xFFFF0000.
                Assert.Equal(0xFFC47244u, M.ColorTypeToArgb(reader, new A.Dark2Color($"<a:dk2 {a}><a:sysClr val=\"windowText\" lastClr=\"4472C4\"/></a:dk2>")));
                Assert.Equal(0xFFFF0000u, M.ColorTypeToArgb(reader, new A.Dark2Color($"<a:dk2 {a}><a:hslClr hue=\"14400000\" sat=\"100000\" lum=\"50000\"/></a:dk2>")));
                M.FreeSheetPages(reader.MySheets);
            }
        }

        [Fact]
        public void Formulas_EvaluateReferencesOperatorsFunctionsAndErrors()
        {
            using (var doc = SpreadsheetDocument.Open(Workbook(), false))
            {
                X.XlsxReader reader = Load(doc, 0);
                // B6 is passed as the current cell.
                int b6 = CellIndex(reader, "B6");
                string res = null;
                // B3*2+B4/4 = 2469 + 625 = 3094. MEDIAN(1234.5, 2500, 1.25) = 1234.5, and
                // INT(1.25)+MOD(7,3) = 1 + 1. MOD(-7,3) = 2, taking the divisor's sign. Rate is
                // Summary!D3, 0.25, and D6 is worked out again to 1 over its stored 0.
                // IF(B3-1234.5, ...) tests 0, which is false. IF(B3<B4,7) has no false branch and
                // returns 7. The serials 44915 and 44936 lie 21 days apart, under a month.
                foreach (var (formula, expected) in new[]
                {
                    ("SUM(B3:B4)", 3734.5), ("SUM(B3,B4,10)", 3744.5), ("MAX(B3:B5)", 2500), ("MIN(B3,B5)", 1.25),
                    ("B3*2+B4/4", 3094), ("(1+2)*3-4", 5), ("-B5*2", -2.5), ("10-2-3", 5), ("1E+2/4", 25),
                    ("IF(B3>B4,1,2)", 2), ("AND(B3<B4,B5=1.25)", 1), ("MEDIAN(B3,B4,B5)", 1234.5),
                    ("INT(B5)+MOD(7,3)", 2), ("MOD(-7,3)", 2), ("Rate*100", 25), ("D6", 1), ("C4-C3", 31.5),
                    ("DATEDIF(C3,C4,\"D\")", 31), ("DATEDIF(C3,C4,\"M\")", 1), ("COLUMN(D3)", 4), ("IFERROR(B3/0,-1)", -1),
                    ("IF(B3>=1234.5,1,2)", 1), ("IF(B3-1234.5,1,2)", 2), ("IF(B3<B4,7)", 7), ("OR(B3>B4,B5<1,B3>1000)", 1), ("DATEDIF(44915,44936,\"M\")", 0),
                })
                    Assert.Equal(expected, M.EvaluateFormula(reader, formula, 0, 0, ref res, b6));

                // The offsets of a shared formula move its relative references.
                Assert.Equal(2500, M.EvaluateFormula(reader, "B3", 0, 1, ref res, b6));

                // Text results come back through res rather than the return value. B5's 1.25 is
                // joined as text, and VLOOKUP gives Error.
                res = null;
                M.EvaluateFormula(reader, "CONCATENATE(\"Total \",B5)", 0, 0, ref res, b6);
                Assert.Equal("Total 1.25", res);
                M.EvaluateFormula(reader, "VLOOKUP(1,A1:B2,2)", 0, 0, ref res, b6);
                Assert.Equal("Error", res);
                // B5 - 1.25 is 0, and a bare division by zero throws, whereas IFERROR above turned
                // B3/0 into -1.
                Assert.Throws<DivideByZeroException>(() => M.EvaluateFormula(reader, "B3/(B5-1.25)", 0, 0, ref res, b6));
                M.FreeSheetPages(reader.MySheets);
            }
        }
    }
}
