extern alias docx;

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using D = docx::DocxWindows;
using M = docx::Module1;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Tests
{
    public unsafe class DocxTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        string Save(SampleDocument sample)
        {
            string path = Path.Combine(dir, Guid.NewGuid() + ".docx");
            sample.Save(path);
            return path;
        }

        static D._METADATA ReadMetadata(string path)
        {
            D._METADATA metadata = default;
            Assert.Equal(1, M.ReadMetadata(&metadata, path));
            return metadata;
        }

        // The document state as the info pass sets it up: 96 DPI, styles and numbering read.
        static D.DocxInfo Open(WordprocessingDocument doc)
        {
            var info = new D.DocxInfo { wordDoc = doc, docPart = doc.MainDocumentPart, culture = new CultureInfo("en-US"), pageDPI = 96 };
            M.ss(info);
            D._PAGEINFO pageInfo = default;
            M.LfDxu_GetNumbering(info, &pageInfo);
            return info;
        }

        // Runs the info pass on a saved file into a block with room for maxPages records.
        static int GetInformation(string path, D._PAGEINFO* pageInfo, int maxPages)
        {
            pageInfo->nMaxPages = maxPages;
            var options = new D._DOCXOPTIONS { uXResolution = 96, uYResolution = 96 };
            _INFODISPATCH dispatch = default;
            fixed (char* pszFileName = path)
                return M.GetInformation(&dispatch, pszFileName, &options, pageInfo);
        }

        // Each page's size and record as the info pass hands them over, the handles then freed.
        (int width, int height, D.DocxPageElements page)[] Pages(SampleDocument sample)
        {
            var pageInfo = (D._PAGEINFO*)NativeMemory.AllocZeroed(112 + 192 * 16);
            try
            {
                Assert.Equal(1, GetInformation(Save(sample), pageInfo, 16));
                Assert.Equal(24, pageInfo->nBitsPerPixel);
                var pages = new (int, int, D.DocxPageElements)[pageInfo->ndxPageCount];
                for (int i = 0; i < pages.Length; i++)
                {
                    D._PAGEINFOPAGE* record = &pageInfo->page + i;
                    pages[i] = (record->m_width, record->m_height, (D.DocxPageElements)GCHandle.FromIntPtr(record->m_pageLink).Target);
                }
                M.FreePageHandles(pageInfo);
                return pages;
            }
            finally
            {
                NativeMemory.Free(pageInfo);
            }
        }

        // Where a page starts or ends: body element, child of a content control, line, row (when
        // the page splits a table).
        static (int, int, int, int) At(D.DocxPageElementsFL at) => (at.parent, at.child, at.prgLineNum, at.splitedTable == 1 ? at.rowNum : -1);

        // A paragraph of lines full lines at the default 10pt: 19 words of "abcd " fill a line
        // 624 pixels wide.
        static W.Paragraph Lines(int lines, string pPr = "") => (W.Paragraph)SampleDocument.Xml("<w:p>" + pPr + "<w:r><w:t>" + string.Concat(Enumerable.Repeat("abcd ", 19 * lines)) + "</w:t></w:r></w:p>");

        [Fact]
        public void GetInformation_ReportsTheReportsPagesAndRefusesWhatItCannotHold()
        {
            var pages = Pages(SampleDocument.Report());

            // A4 for the first section, Letter for the last.
            Assert.Equal(new[] { (794, 1123), (794, 1123), (794, 1123), (816, 1056) }, pages.Select(p => (p.width, p.height)));
            // Page 2 opens after the page break, on the break paragraph's second line; page 4
            // opens at the Letter section's first paragraph.
            Assert.Equal((7, 0, 1, -1), At(pages[0].page.last));
            Assert.Equal((7, 0, 2, -1), At(pages[1].page.first));
            Assert.Equal((18, 0, 0, -1), At(pages[3].page.first));
            Assert.Equal(1, pages[3].page.sectPr.secId);

            var pageInfo = (D._PAGEINFO*)NativeMemory.AllocZeroed(112 + 192 * 16);
            try
            {
                string notADocument = Path.Combine(dir, "notes.docx");
                File.WriteAllText(notADocument, "not a package");
                Assert.Equal(-9, GetInformation(notADocument, pageInfo, 16));
                // Room for fewer pages than the document has: nothing is handed over, and the
                // block says how many records it takes.
                Assert.Equal(-9, GetInformation(Save(SampleDocument.Report()), pageInfo, 3));
                Assert.Equal((0, 4, (nint)0), (pageInfo->ndxPageCount, pageInfo->nMaxPages, pageInfo->page.m_pageLink));
            }
            finally
            {
                NativeMemory.Free(pageInfo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference[] HandleTargets(D._PAGEINFO* pageInfo)
        {
            var targets = new System.Collections.Generic.List<WeakReference>();
            for (int i = 0; i < pageInfo->ndxPageCount; i++)
            {
                D._PAGEINFOPAGE* record = &pageInfo->page + i;
                foreach (nint handle in new[] { record->m_pageLink, record->m_closeLink }.Where(h => h != 0))
                    targets.Add(new WeakReference(GCHandle.FromIntPtr(handle).Target));
            }
            return targets.ToArray();
        }

        [Fact]
        public void FreePageHandles_LetsGoOfEveryPagesRecordAndNumbering()
        {
            var pageInfo = (D._PAGEINFO*)NativeMemory.AllocZeroed(112 + 192 * 16);
            try
            {
                Assert.Equal(1, GetInformation(Save(SampleDocument.Report()), pageInfo, 16));
                WeakReference[] targets = HandleTargets(pageInfo);
                // Four page records and the numbering of the three pages after the list.
                Assert.Equal(7, targets.Length);
                M.FreePageHandles(pageInfo);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Assert.All(targets, target => Assert.False(target.IsAlive));
            }
            finally
            {
                NativeMemory.Free(pageInfo);
            }
        }

        [Fact]
        public void Paging_SplitsParagraphsAtTheLineThatDoesNotFitAndBreaksWhereAsked()
        {
            var sample = new SampleDocument
            {
                Numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl></w:abstractNum>"
                    + "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>",
            };
            sample.Body.Clear();
            // 66 lines of 13 pixels fill the 864-pixel body.
            sample.Body.Add(Lines(65));
            // Its label and a tab leave room for 18 words on its first line: 5 lines, of which
            // one fits on page 1.
            sample.Body.Add(SampleDocument.Xml("<w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr><w:r><w:t>" + string.Concat(Enumerable.Repeat("abcd ", 90)) + "</w:t></w:r></w:p>"));
            // Below 4 lines 62 of its 63 lines fit; widow control takes one more over.
            sample.Body.Add(Lines(63));
            sample.Body.Add(SampleDocument.Xml("<w:p><w:r><w:t>x</w:t><w:br w:type=\"page\"/><w:t>y</w:t></w:r></w:p>"));
            sample.Body.Add(Lines(1, "<w:pPr><w:pageBreakBefore/></w:pPr>"));
            var pages = Pages(sample);

            Assert.Equal(5, pages.Length);
            Assert.Equal(new[] { (0, 0, 0, -1), (1, 0, 2, -1), (2, 0, 62, -1), (3, 0, 2, -1), (4, 0, 0, -1) }, pages.Select(p => At(p.page.first)));
            Assert.Equal(new[] { (1, 0, 1, -1), (2, 0, 61, -1), (3, 0, 1, -1), (3, -1, -1, -1), (5, -1, -1, -1) }, pages.Select(p => At(p.page.last)));
            // Page 2 opens inside the numbered paragraph, so its numbering is the state before
            // that paragraph's number, which rendering the page counts again.
            Assert.Equal(1, pages[1].page.docxAbstractNumList[0].levels[0].curNum);
            Assert.Equal(2, pages[2].page.docxAbstractNumList[0].levels[0].curNum);
        }

        [Fact]
        public void Paging_WalksABodyContentControlChildByChild()
        {
            var sample = new SampleDocument();
            sample.Body.Clear();
            sample.Body.Add(SampleDocument.Xml("<w:sdt><w:sdtContent>" + Lines(40).OuterXml + Lines(27).OuterXml + "</w:sdtContent></w:sdt>"));
            var pages = Pages(sample);

            // 26 of its second paragraph's 27 lines fit below the first's 40; widow control
            // takes one more over.
            Assert.Equal((0, 1, 25, -1), At(pages[0].page.last));
            Assert.Equal((0, 1, 26, -1), At(pages[1].page.first));
        }

        [Fact]
        public void Sections_SizeTheirPagesAndHeadersPushTheBodyDown()
        {
            var sample = new SampleDocument
            {
                Header = string.Concat(Enumerable.Repeat("<w:p><w:r><w:t>Header</w:t></w:r></w:p>", 10)),
                FinalSection = SampleDocument.Section(11906, 16838, "<w:pgNumType w:start=\"1\"/>"),
            };
            sample.Body.Clear();
            // Below a 130-pixel header that starts half an inch down, 782 pixels hold 60 lines.
            sample.Body.Add(Lines(70));
            sample.Body.Add(Lines(1, "<w:pPr>" + SampleDocument.Section(12240, 15840, "<w:headerReference w:type=\"default\" r:id=\"rIdHeader\"/>") + "</w:pPr>"));
            // A continuous section goes on on the same page.
            sample.Body.Add(Lines(1, "<w:pPr>" + SampleDocument.Section(12240, 15840, "<w:type w:val=\"continuous\"/>") + "</w:pPr>"));
            sample.Body.Add(Lines(1));
            var pages = Pages(sample);

            Assert.Equal(new[] { (816, 1056), (816, 1056), (794, 1123) }, pages.Select(p => (p.width, p.height)));
            Assert.Equal((0, 0, 60, -1), At(pages[0].page.last));
            Assert.Equal((2, -1, -1, -1), At(pages[1].page.last));
            Assert.Equal((3, 0, 0, -1), At(pages[2].page.first));
            // The A4 section restarts its page numbers on page 3.
            Assert.Equal((2, 3), (pages[2].page.sectPr.secId, pages[2].page.sectPr.secFirstPageNumbering));
        }

        [Fact]
        public void Tables_SplitBetweenRowsUnderTheirHeaderRowsOrMoveWhole()
        {
            string Table(int rows) => "<w:tbl><w:tblGrid><w:gridCol w:w=\"2000\"/></w:tblGrid>"
                + string.Concat(Enumerable.Range(0, rows).Select(r => "<w:tr>" + (r == 0 ? "<w:trPr><w:tblHeader/></w:trPr>" : "") + "<w:tc><w:p><w:r><w:t>" + r + "</w:t></w:r></w:p></w:tc></w:tr>")) + "</w:tbl>";
            var sample = new SampleDocument();
            sample.Body.Clear();
            // Rows of 13 pixels: below 60 lines 6 rows fit, the others go to page 2 under the
            // header row.
            sample.Body.Add(Lines(60));
            sample.Body.Add(SampleDocument.Xml(Table(10)));
            // 13 + 4 * 13 + 61 * 13 fill page 2, so the next table's first row does not fit.
            sample.Body.Add(Lines(61));
            sample.Body.Add(SampleDocument.Xml(Table(2)));
            var pages = Pages(sample);

            Assert.Equal(3, pages.Length);
            Assert.Equal((1, 0, -1, 5), At(pages[0].page.last));
            Assert.Equal((1, 0, 0, 6), At(pages[1].page.first));
            Assert.Equal((2, -1, -1, -1), At(pages[1].page.last));
            Assert.Equal((3, 0, 0, -1), At(pages[2].page.first));
        }

        [Fact]
        public void ReadMetadata_PutsEveryStoredPropertyInItsSlot()
        {
            var sample = new SampleDocument();
            D._METADATA m = ReadMetadata(Save(sample));

            Assert.Equal("Quarterly Report", new string(m.Title));
            Assert.Equal("Sales figures", new string(m.Subject));
            Assert.Equal("Jane Doe", new string(m.Creator));
            Assert.Equal("sales, quarter", new string(m.Keywords));
            Assert.Equal("7", new string(m.Revision));
            Assert.Equal("John Roe", new string(m.LastModifiedBy));
            Assert.Equal(sample.Created.Value.ToLocalTime().ToString(), new string(m.Created));
            Assert.Equal(sample.Modified.Value.ToLocalTime().ToString(), new string(m.Modified));
        }

        [Fact]
        public void ReadMetadata_LeavesAMissingPropertyEmptyAndCutsALongOneAt127()
        {
            var sample = new SampleDocument { Subject = null, Created = null, Title = new string('t', 200) };
            D._METADATA m = ReadMetadata(Save(sample));

            Assert.Equal("", new string(m.Subject));
            Assert.Equal("", new string(m.Created));
            Assert.Equal(new string('t', 127), new string(m.Title));
            Assert.Equal("Jane Doe", new string(m.Creator));
        }

        static string Probe(string prefix)
        {
            try
            {
                return Assembly.Load(prefix + Guid.NewGuid().ToString("N")).GetName().Name;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        [Fact]
        public void HookAssemblyResolve_AnswersForTheSdkOnlyWhileAttached()
        {
            M.HookAssemblyResolve(1);
            try
            {
                Assert.Equal("DocumentFormat.OpenXml", Probe("DocumentFormat.OpenXml.Probe"));
                Assert.Null(Probe("Other.Probe"));
            }
            finally
            {
                M.HookAssemblyResolve(0);
            }
            Assert.Null(Probe("DocumentFormat.OpenXml.Probe"));
        }

        [Fact]
        public void UnitConversions()
        {
            var info = new D.DocxInfo { culture = new CultureInfo("en-US"), pageDPI = 96 };
            Assert.Equal(16, M.TwipsOrPointsToPixels("240", 96, info.culture));
            Assert.Equal(16, M.TwipsOrPointsToPixels("12pt", 96, info.culture));
            Assert.Equal(96, M.MeasureToPixels(info, "2.54cm"), 6);
            Assert.Equal(48, M.MeasureToPixels(info, "0.5in"));
            Assert.Equal(96, M.EmuToPixels(96, 914400));
            Assert.Equal(24, M.docx_ConvertFromHpsMeasure("24"));
            Assert.Equal(23, M.docx_ConvertFromHpsMeasure("11.5pt"));

            // A section's page and margins in pixels; a section that gives none is US Letter
            // with 1-inch margins, its one column as wide as the text.
            var a4 = new W.SectionProperties("<w:sectPr " + SampleDocument.Ns + "><w:pgSz w:w=\"11906\" w:h=\"16838\"/><w:pgMar w:top=\"720\" w:right=\"1440\" w:bottom=\"720\" w:left=\"2880\" w:header=\"360\" w:footer=\"360\" w:gutter=\"0\"/></w:sectPr>");
            var section = new D.DocxSectPr();
            M.sh(info, a4, section, null);
            Assert.Equal((793.7, 1122.5), (Math.Round(section.pageWidth, 1), Math.Round(section.pageHeight, 1)));
            Assert.Equal((192.0, 48.0, 96.0, 24.0), (section.marginLeft, section.marginTop, section.marginRight, section.marginHeader));
            Assert.Equal(505, section.columns.col[0].width);
            var empty = new D.DocxSectPr();
            M.sh(info, new W.SectionProperties(), empty, null);
            Assert.Equal((816.0, 1056.0, 96.0, 624.0), (empty.pageWidth, empty.pageHeight, empty.marginLeft, empty.columns.col[0].width));
        }

        [Fact]
        public void ColourParsing()
        {
            // Red in the low byte, then green and blue, opaque.
            Assert.Equal(0xFF0080FFu, M.HexColorToUInt("FF8000", 0));
            Assert.Equal(0x12345678u, M.HexColorToUInt("auto", 0x12345678));
            Assert.Equal(0xFF00FF00u, M.ParseColorValue("#00FF00", 0));
            Assert.Equal(0xFF0000FFu, M.ParseColorValue("red", 0));
            Assert.Equal(0xFF0080FFu, M.ni(new A.RgbColorModelPercentage { RedPortion = 100000, GreenPortion = 50000, BluePortion = 0 }));
            Assert.Equal(0xFF563412u, M.ng(new A.RgbColorModelHex { Val = "123456" }, 0));

            var info = new D.DocxInfo();
            info.themeColor = new D.themeClr[12];
            for (int i = 0; i < 12; i++)
                info.themeColor[i] = new D.themeClr();
            info.themeColor[0].clrName = "accent1";
            info.themeColor[0].clrValue = "4472C4";
            Assert.Equal(0xFFC47244u, M.nh(info, new A.SchemeColor { Val = A.SchemeColorValues.Accent1 }, 7));
            Assert.Equal(7u, M.nh(info, new A.SchemeColor { Val = A.SchemeColorValues.Accent6 }, 7));

            // A cell's text2 theme fill is the theme's second dark colour.
            using (var stream = new MemoryStream())
            using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                ThemePart theme = doc.AddMainDocumentPart().AddNewPart<ThemePart>();
                theme.Theme = new A.Theme(new A.ThemeElements(new A.ColorScheme(new A.Dark2Color(new A.RgbColorModelHex { Val = "1F497D" }))));
                Assert.Equal(0xFF7D491Fu, M.getThemeColor(new D.DocxInfo { docPart = doc.MainDocumentPart }, "text2"));
            }
        }

        [Fact]
        public void NumberingText()
        {
            var sample = new SampleDocument
            {
                Numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:multiLevelType w:val=\"multilevel\"/>"
                    + "<w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"upperRoman\"/><w:lvlText w:val=\"%1.\"/><w:pPr><w:ind w:left=\"720\" w:hanging=\"360\"/></w:pPr></w:lvl>"
                    + "<w:lvl w:ilvl=\"1\"><w:start w:val=\"1\"/><w:numFmt w:val=\"lowerLetter\"/><w:lvlText w:val=\"%1.%2)\"/></w:lvl></w:abstractNum>"
                    + "<w:num w:numId=\"3\"><w:abstractNumId w:val=\"0\"/></w:num>"
                    + "<w:num w:numId=\"4\"><w:abstractNumId w:val=\"0\"/><w:lvlOverride w:ilvl=\"0\"><w:startOverride w:val=\"7\"/></w:lvlOverride></w:num>",
            };
            using (WordprocessingDocument doc = WordprocessingDocument.Open(Save(sample), false))
            {
                D.DocxInfo info = Open(doc);
                string Label(int numId, int ilvl)
                {
                    var num = new D.DocxNum { numId = numId, ilvl = ilvl };
                    Assert.Equal(1, M.LfDxu_GetNumberText(info, num));
                    return num.text;
                }
                Assert.Equal("I.", Label(3, 0));
                Assert.Equal(48, info.docxPrgPr.indentation.left);
                Assert.Equal("II.", Label(3, 0));
                Assert.Equal("II.a)", Label(3, 1));
                Assert.Equal("II.b)", Label(3, 1));
                Assert.Equal("III.", Label(3, 0));
                Assert.Equal("III.a)", Label(3, 1));
                // The second instance shares the counters but restarts its first level at 7.
                Assert.Equal("VII.", Label(4, 0));
                Assert.Equal(0, M.LfDxu_GetNumberText(info, new D.DocxNum { numId = 9 }));
            }
            Assert.Equal("MMXXIV", M.LfDxg_Roman(2024, true));
            Assert.Equal("xlix", M.LfDxg_Roman(49, false));
            Assert.Equal("aa", M.NumberToLetters(27, false));
        }

        [Fact]
        public void StyleInheritance()
        {
            var sample = new SampleDocument
            {
                Styles = "<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:ascii=\"Calibri\"/><w:sz w:val=\"22\"/></w:rPr></w:rPrDefault>"
                    + "<w:pPrDefault><w:pPr><w:spacing w:after=\"160\"/></w:pPr></w:pPrDefault></w:docDefaults>"
                    + "<w:style w:type=\"paragraph\" w:default=\"1\" w:styleId=\"Normal\"><w:pPr><w:jc w:val=\"both\"/></w:pPr></w:style>"
                    + "<w:style w:type=\"paragraph\" w:styleId=\"Heading1\"><w:basedOn w:val=\"Normal\"/><w:pPr><w:spacing w:before=\"240\" w:after=\"0\"/></w:pPr><w:rPr><w:b/><w:sz w:val=\"32\"/></w:rPr></w:style>"
                    + "<w:style w:type=\"paragraph\" w:styleId=\"Heading2\"><w:basedOn w:val=\"Heading1\"/><w:link w:val=\"Heading2Char\"/><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:rPr><w:i/><w:sz w:val=\"28\"/></w:rPr></w:style>"
                    + "<w:style w:type=\"character\" w:styleId=\"Heading2Char\"><w:link w:val=\"Heading2\"/><w:rPr><w:color w:val=\"FF0000\"/></w:rPr></w:style>"
                    + "<w:style w:type=\"character\" w:styleId=\"Strong\"><w:rPr><w:b w:val=\"0\"/><w:u w:val=\"single\"/></w:rPr></w:style>",
            };
            using (WordprocessingDocument doc = WordprocessingDocument.Open(Save(sample), false))
            {
                D.DocxInfo info = Open(doc);
                // The default style is laid over the document defaults.
                Assert.Equal((22, "Calibri", 8), (info.docxRunPrDefault.fontSize, info.docxRunPrDefault.fontAscii, info.docxPrgPrDefault.spacing.after));
                Assert.Equal(W.JustificationValues.Both, info.docxPrgPrDefault.justification);

                var prgPr = new D.DocxPrgPr();
                M.CopyParagraphProperties(prgPr, info.docxPrgPrDefault);
                M.la(info.docxRunPr, info.docxRunPrDefault);
                var pPr = new W.ParagraphProperties(new W.ParagraphStyleId { Val = "Heading2" }, new W.SpacingBetweenLines { After = "120" });
                M.LfDxu_SetPrgPr(info, pPr.FirstChild, prgPr, null, 0, 0);

                // Heading2 over Heading1 over Normal, then the paragraph's own spacing after.
                Assert.Equal(W.JustificationValues.Center, prgPr.justification);
                Assert.Equal((12, 6), (prgPr.spacing.before, prgPr.spacing.after));
                Assert.Equal("Heading2", prgPr.pStyle);
                D.DocxRunPr runPr = info.docxRunPr;
                Assert.Equal((true, true, 28, "Calibri"), (runPr.bold, runPr.italic, runPr.fontSize, runPr.fontAscii));
                // The linked character style's run properties come in under the paragraph style's.
                Assert.Equal(0xFF0000FFu, runPr.color);

                // A run's character style, then its own properties.
                M.LfDocx_Set_Att_Style_Paragraph(info, new W.RunProperties(new W.RunStyle { Val = "Strong" }, new W.FontSize { Val = "20" }), runPr, 0);
                Assert.Equal((false, W.UnderlineValues.Single, 20), (runPr.bold, runPr.underline, runPr.fontSize));
            }
        }
    }
}
