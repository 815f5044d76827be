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
            M.ReadStyles(info);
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

        // Runs the info pass, then renders each of pages in turn as the host does and frees the
        // handles: per page the bitmap's size and the engine's lines, or the error code.
        string[] Render(string path, params uint[] pages) => Render(path, null, null, pages);

        static string[] Render(string path, _RASTERIZEDOCOPTIONS* zoom, _LOADDISPATCH* dispatch, params uint[] pages)
        {
            var pageInfo = (D._PAGEINFO*)NativeMemory.AllocZeroed(112 + 192 * 16);
            try
            {
                Assert.Equal(1, GetInformation(path, pageInfo, 16));
                var drawn = new string[pages.Length];
                for (int i = 0; i < pages.Length; i++)
                {
                    var output = new StringWriter();
                    RasterDrawing.DrawingEngine.Output = output;
                    var options = new D._DOCXOPTIONS { uPageNumber = pages[i], uXResolution = 96, uYResolution = 96, pRasterizeDocOptions = zoom };
                    _BITMAPHANDLE bitmap = default;
                    int ret;
                    fixed (char* pszFileName = path)
                        ret = M.LoadFile(dispatch, pszFileName, &options, pageInfo, &bitmap, dispatch != null ? 1 : 0);
                    drawn[i] = ret == 1 ? $"bitmap={bitmap.Width}x{bitmap.Height}\n{output}" : ret.ToString();
                    HostKernel.L_FreeBitmap(&bitmap);
                }
                M.FreePageHandles(pageInfo);
                return drawn;
            }
            finally
            {
                RasterDrawing.DrawingEngine.Output = null;
                NativeMemory.Free(pageInfo);
            }
        }

        // Each of parts is found in lines, after the one before it.
        static void InOrder(string lines, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = lines.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "not found in order: " + part);
                at = found + part.Length;
            }
        }

        [Fact]
        public void LoadFile_DrawsEachPageOfTheReportWhereTheInfoPassPutIt()
        {
            string[] pages = Render(Save(SampleDocument.Report()), 1, 2, 3, 4, 5);

            // The header with its page number, the footer, then the body: the bold heading, the
            // bold and italic runs, the list's numbers, the bordered table and the picture.
            InOrder(pages[0], "bitmap=794x1123", "L_Drw_FromBitmap", "AddDrawText \"Quarterly \" font=Calibri/-15/400 rect=(96,48,", "AddDrawText \"1\" ",
                "AddDrawText \"Confidential\"", "AddDrawText \"Quarterly \" font=Calibri/-21/700 rect=(96,112,", "AddDrawText \"twelve \" font=Calibri/-15/700",
                "AddDrawText \"as \" font=Calibri/-15/400/i", "AddDrawText \"1.\" font=Calibri/-15/400 rect=(120,169.33,", "AddDrawText \"North\" font=Calibri/-15/400 rect=(144,169.33,",
                "AddDrawText \"3.\"", "AddDrawText \"Region\" font=Calibri/-15/400 rect=(96,246.33,", "AddDrawLine pen=(0xFF000000,w=1,solid) from=(96,246.33) to=(229,246.33)",
                "AddDrawText \"9\"", "AddDrawImage bitmap=200x100x24 dst=(96,323,200,100)", "EndEngine", "L_Drw_Destroy");
            // Page 2 opens below the page break's empty line; page 3 goes on with the word after
            // page 2's last.
            InOrder(pages[1], "AddDrawText \"2\" ", "AddDrawText \"Details\" font=Calibri/-17/700 rect=(96,137.67,", "AddDrawText \"this \" font=Calibri/-15/400 rect=(653,988,691,1003) color=0xFF000000 back=0xFFFFFFFF align=Left" + Environment.NewLine + "EndEngine");
            InOrder(pages[2], "AddDrawText \"Confidential\"", "AddDrawText \"quarter \" font=Calibri/-15/400 rect=(96,96,", "AddDrawText \"section.\"");
            // The Letter page, its footer at its own bottom.
            InOrder(pages[3], "bitmap=816x1056", "AddDrawText \"4\" ", "AddDrawText \"Confidential\" font=Calibri/-15/400 rect=(363,982.33,", "AddDrawText \"Appendix\"");
            Assert.Equal("-9", pages[4]);
        }

        [Fact]
        public void LoadFile_FitsThePageToTheHostsSizeAndDrawsIntoTheHostsEngine()
        {
            string path = Save(new SampleDocument());
            // Fitting the Letter page into 408 by 1056 pixels halves the resolution, once.
            var zoom = new _RASTERIZEDOCOPTIONS { m_dwFlags = 1, m_width = 408, m_height = 1056 };
            string[] pages = Render(path, &zoom, null, 1, 1);
            InOrder(pages[0], "bitmap=408x528", "AddDrawText \"Hello, \" font=Times New Roman/-7/400 rect=(48,48,");
            Assert.Equal((0u, "bitmap=816x1056"), (zoom.m_dwFlags, pages[1].Substring(0, 15)));

            RasterDrawing.Engine* engine;
            Assert.Equal(1, RasterDrawing.DrawingEngine.L_Drw_Create(RasterDrawing.EngineType.Raster, &engine));
            var dispatch = new _LOADDISPATCH { pEngine = engine };
            int id = engine->Id;
            string lines = Render(path, null, &dispatch, 1)[0];
            RasterDrawing.DrawingEngine.L_Drw_Destroy(engine);
            InOrder(lines, "InitEngine engine=" + id, "AddDrawText \"Hello, \"", "EndEngine engine=" + id);
            Assert.DoesNotContain("L_Drw_FromBitmap", lines);
            Assert.DoesNotContain("L_Drw_Destroy", lines);
        }

        [Fact]
        public void LoadFile_PlacesHeadersFootersBehindTextPicturesAndThePageBorder()
        {
            // A picture behind the text at x and y on the page, from the part it is in.
            string Behind(int at) => "<w:r><w:drawing><wp:anchor behindDoc=\"1\" simplePos=\"0\" relativeHeight=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>"
                + "<wp:positionH relativeFrom=\"page\"><wp:posOffset>" + at + "</wp:posOffset></wp:positionH><wp:positionV relativeFrom=\"page\"><wp:posOffset>" + at + "</wp:posOffset></wp:positionV>"
                + "<wp:extent cx=\"952500\" cy=\"476250\"/><wp:wrapNone/><wp:docPr id=\"2\" name=\"Mark\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                + "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"m.png\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"rIdImage\"/></pic:blipFill><pic:spPr/></pic:pic></a:graphicData></a:graphic></wp:anchor></w:drawing></w:r>";
            string references = "<w:headerReference w:type=\"default\" r:id=\"rIdHeader\"/><w:headerReference w:type=\"first\" r:id=\"rIdFirst\"/><w:headerReference w:type=\"even\" r:id=\"rIdEven\"/><w:footerReference w:type=\"default\" r:id=\"rIdFooter\"/>";
            var sample = new SampleDocument
            {
                Settings = "<w:evenAndOddHeaders/>",
                Header = "<w:p><w:r><w:t>Default head</w:t></w:r></w:p>",
                Footer = "<w:p><w:pPr><w:jc w:val=\"right\"/></w:pPr><w:r><w:t>Foot</w:t></w:r></w:p>",
                Image = SampleDeck.Png(100, 50),
                FinalSection = SampleDocument.Section(12240, 15840, references + "<w:pgBorders w:offsetFrom=\"page\"><w:top w:val=\"single\" w:sz=\"8\" w:space=\"24\" w:color=\"FF0000\"/></w:pgBorders><w:titlePg/>"),
            };
            sample.Body.Clear();
            sample.Body.Add(SampleDocument.Xml("<w:p>" + Behind(1905000) + "<w:r><w:t>one</w:t><w:br w:type=\"page\"/><w:t>two</w:t><w:br w:type=\"page\"/><w:t>three</w:t></w:r></w:p>"));
            string path = Save(sample);
            using (WordprocessingDocument doc = WordprocessingDocument.Open(path, true))
            {
                HeaderPart first = doc.MainDocumentPart.AddNewPart<HeaderPart>("rIdFirst");
                first.Header = new W.Header("<w:hdr " + SampleDocument.Ns + "><w:p>" + Behind(0) + "<w:r><w:t>First head</w:t></w:r></w:p></w:hdr>");
                first.AddImagePart(ImagePartType.Png, "rIdImage").FeedData(new MemoryStream(SampleDeck.Png(30, 20)));
                doc.MainDocumentPart.AddNewPart<HeaderPart>("rIdEven").Header = new W.Header("<w:hdr " + SampleDocument.Ns + "><w:p><w:r><w:t>Even head</w:t></w:r></w:p></w:hdr>");
            }
            string[] pages = Render(path, 1, 2, 3);

            // The title page's header, its picture and the body's under everything; no footer,
            // as the title page has none. The top border 24 points below the page's edge.
            InOrder(pages[0], "AddDrawImage bitmap=30x20x24 dst=(0,0,100,50)", "AddDrawImage bitmap=100x50x24 dst=(200,200,100,50)",
                "AddDrawText \"First \" font=Times New Roman/-13/400 rect=(96,48,", "AddDrawText \"one\"", "AddDrawLine pen=(0xFF0000FF,w=1,solid) from=(0,32) to=(816,32)");
            Assert.DoesNotContain("Foot", pages[0]);
            Assert.DoesNotContain("two", pages[0]);
            // The even page's header, no pictures.
            InOrder(pages[1], "AddDrawText \"Even \" font=Times New Roman/-13/400 rect=(96,48,", "AddDrawText \"two\"", "AddDrawLine");
            Assert.DoesNotContain("AddDrawImage", pages[1]);
            // The header half an inch from the top, the footer's bottom half an inch from the bottom.
            InOrder(pages[2], "AddDrawText \"Default \" font=Times New Roman/-13/400 rect=(96,48,", "AddDrawText \"Foot\" font=Times New Roman/-13/400 rect=(694,995,720,1008)", "AddDrawText \"three\"");
        }

        [Fact]
        public void LoadFile_PlacesAbsoluteShapesInTheirFrames()
        {
            string Rect(string style) => "<w:r><w:pict><v:rect xmlns:v=\"urn:schemas-microsoft-com:vml\" style=\"position:absolute;width:48pt;height:24pt;" + style + "\"/></w:pict></w:r>";
            var sample = new SampleDocument();
            sample.Body.Clear();
            sample.Body.Add(SampleDocument.Xml("<w:p>" + Rect("mso-position-vertical-relative:page;mso-top-percent:500")
                + Rect("mso-position-horizontal:right;mso-position-horizontal-relative:page;mso-position-vertical-relative:margin")
                + Rect("mso-position-horizontal:left;mso-position-horizontal-relative:page;mso-position-vertical-relative:margin") + "</w:p>"));
            string page = Render(Save(sample), 1)[0];

            // Half way down the page; against the page's right and left edges, not the margins.
            InOrder(page, "rect=(96,528,160,560)", "rect=(752,96,816,128)", "rect=(0,96,64,128)");
        }

        [Fact]
        public void LoadFile_AlignsLinesAsTheirParagraphsSay()
        {
            var sample = new SampleDocument { Styles = "<w:style w:type=\"paragraph\" w:styleId=\"Tabbed\"><w:pPr><w:tabs><w:tab w:val=\"left\" w:pos=\"2880\"/></w:tabs></w:pPr></w:style>" };
            sample.Body.Clear();
            foreach (string jc in new[] { "right", "center" })
                sample.Body.Add(SampleDocument.Xml("<w:p><w:pPr><w:jc w:val=\"" + jc + "\"/></w:pPr><w:r><w:t>" + jc + "</w:t></w:r></w:p>"));
            // 22 words of 26 pixels on a justified line, then a last line.
            sample.Body.Add(SampleDocument.Xml("<w:p><w:pPr><w:jc w:val=\"both\"/></w:pPr><w:r><w:t>" + string.Concat(Enumerable.Repeat("abc ", 22)) + "abcdefghijklmnop abc</w:t></w:r></w:p>"));
            // The paragraph's own stop with a leader where its style has one.
            sample.Body.Add(SampleDocument.Xml("<w:p><w:pPr><w:pStyle w:val=\"Tabbed\"/><w:tabs><w:tab w:val=\"left\" w:leader=\"dot\" w:pos=\"2880\"/></w:tabs></w:pPr><w:r><w:t>a</w:t><w:tab/><w:t>b</w:t></w:r></w:p>"));
            string page = Render(Save(sample), 1)[0];

            // The text runs from x 96 to 720.
            InOrder(page, "AddDrawText \"right\" font=Times New Roman/-13/400 rect=(688,", "AddDrawText \"center\" font=Times New Roman/-13/400 rect=(388.5,");
            // The justified line's 52 free pixels and its trailing space go into its 21 inner
            // spaces, so its last word ends at 720; the last line stays at the left.
            InOrder(page, "AddDrawText \"abc \" font=Times New Roman/-13/400 rect=(96,", "AddDrawText \"abc \" font=Times New Roman/-13/400 rect=(124.76,",
                "AddDrawText \"abc \" font=Times New Roman/-13/400 rect=(700,", "AddDrawText \"abcdefghijklmnop \" font=Times New Roman/-13/400 rect=(96,");
            InOrder(page, "AddDrawText \"a\"", "AddDrawText \"...", "AddDrawText \"b\" font=Times New Roman/-13/400 rect=(288,");
        }

        [Fact]
        public void LoadFile_GoesOnWithTheNumberingWhereThePageStartsEachTimeItIsDrawn()
        {
            var sample = new SampleDocument
            {
                Numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl></w:abstractNum>"
                    + "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>",
            };
            sample.Body.Clear();
            // Three items fit below 63 lines; the fourth opens page 2.
            sample.Body.Add(Lines(63));
            for (int i = 0; i < 5; i++)
                sample.Body.Add(SampleDocument.Xml("<w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr><w:r><w:t>item</w:t></w:r></w:p>"));
            string[] pages = Render(Save(sample), 2, 2, 1);

            InOrder(pages[0], "AddDrawText \"4.\" font=Times New Roman/-13/400 rect=(96,96,", "AddDrawText \"5.\"");
            InOrder(pages[1], "AddDrawText \"4.\" font=Times New Roman/-13/400 rect=(96,96,", "AddDrawText \"5.\"");
            InOrder(pages[2], "AddDrawText \"1.\"", "AddDrawText \"3.\"");
            Assert.DoesNotContain("\"4.\"", pages[2]);
        }

        [Fact]
        public void LoadFile_DrawsATablesOuterBordersOnEveryRowAndOnItsRepeatedHeader()
        {
            string border = "w:val=\"single\" w:sz=\"4\" w:color=\"000000\"";
            string rows = string.Concat(Enumerable.Range(0, 8).Select(r => "<w:tr>" + (r == 0 ? "<w:trPr><w:tblHeader/></w:trPr>" : "")
                + "<w:tc><w:p><w:r><w:t>A" + r + "</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>B" + r + "</w:t></w:r></w:p></w:tc></w:tr>"));
            var sample = new SampleDocument();
            sample.Body.Clear();
            // Rows of 13 pixels: below 62 lines four fit, the others go to page 2 under the
            // header row.
            sample.Body.Add(Lines(62));
            sample.Body.Add(SampleDocument.Xml("<w:tbl><w:tblPr><w:tblBorders><w:top " + border + "/><w:left " + border + "/><w:bottom " + border + "/><w:right " + border + "/><w:insideH " + border + "/><w:insideV " + border + "/></w:tblBorders></w:tblPr>"
                + "<w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"2000\"/></w:tblGrid>" + rows + "</w:tbl>"));
            string[] pages = Render(Save(sample), 1, 2);

            string Line(double x1, double y1, double x2, double y2) => $"AddDrawLine pen=(0xFF000000,w=1,solid) from=({x1},{y1}) to=({x2},{y2})";
            // The top of the first row, and the sides down to the page's last row.
            InOrder(pages[0], "AddDrawText \"A0\"", Line(96, 902, 229, 902), Line(96, 902, 96, 915), "AddDrawText \"B0\"", Line(229, 902, 362, 902), Line(362, 902, 362, 915),
                "AddDrawText \"A3\"", Line(96, 941, 96, 954), "AddDrawText \"B3\"", Line(362, 941, 362, 954));
            // The header row repeated with its top and sides, the last row with its bottom.
            InOrder(pages[1], "AddDrawText \"A0\"", Line(96, 96, 229, 96), Line(96, 96, 96, 109), "AddDrawText \"B0\"", Line(229, 96, 362, 96), Line(362, 96, 362, 109),
                "AddDrawText \"A4\"", "AddDrawText \"A7\"", Line(96, 161, 229, 161));
        }

        [Fact]
        public void LoadFile_PlacesTableCellsByTheirMarginsAndAroundFloatingObjects()
        {
            // Two columns of 133 pixels with a left border; rows of 13 pixels.
            string Table(string tblPr, int rows, string text, string tcPr = "") => "<w:tbl><w:tblPr>" + tblPr + "<w:tblBorders><w:left w:val=\"single\" w:sz=\"4\"/><w:insideV w:val=\"single\" w:sz=\"4\"/></w:tblBorders></w:tblPr>"
                + "<w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"2000\"/></w:tblGrid>"
                + string.Concat(Enumerable.Range(0, rows).Select(r => "<w:tr><w:tc>" + tcPr + "<w:p><w:r><w:t>" + text + r + "</w:t></w:r></w:p></w:tc><w:tc><w:p/></w:tc></w:tr>")) + "</w:tbl>";
            var sample = new SampleDocument();
            sample.Body.Clear();
            // A table floating an inch down the body, then one whose sixth row reaches it, then a
            // cell with a one-inch left margin.
            sample.Body.Add(SampleDocument.Xml(Table("<w:tblpPr w:tblpY=\"1440\"/>", 2, "F")));
            sample.Body.Add(SampleDocument.Xml(Table("", 10, "R")));
            sample.Body.Add(SampleDocument.Xml(Table("", 1, "M", "<w:tcPr><w:tcMar><w:left w:w=\"1440\" w:type=\"dxa\"/></w:tcMar></w:tcPr>")));
            string page = Render(Save(sample), 1)[0];

            // The floating table fills 192 to 218; the sixth row and those after it go below it.
            InOrder(page, "AddDrawText \"F1\" font=Times New Roman/-13/400 rect=(96,205,", "AddDrawText \"R4\" font=Times New Roman/-13/400 rect=(96,174,",
                "AddDrawText \"R5\" font=Times New Roman/-13/400 rect=(96,218,", "AddDrawText \"R6\" font=Times New Roman/-13/400 rect=(96,231,",
                "AddDrawText \"R9\" font=Times New Roman/-13/400 rect=(96,270,", "AddDrawText \"M0\" font=Times New Roman/-13/400 rect=(192,283,");

            // A square-wrapped picture at page x 600 leaves the columns of a table that ends at
            // 362 as they are; one at 300 takes 31 pixels off each.
            sample.Image = SampleDeck.Png(10, 10);
            foreach (var (x, line) in new[] { (600, 229), (300, 198) })
            {
                sample.Body.Clear();
                sample.Body.Add(SampleDocument.Xml("<w:p><w:r><w:drawing><wp:anchor behindDoc=\"0\" simplePos=\"0\" relativeHeight=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>"
                    + "<wp:positionH relativeFrom=\"page\"><wp:posOffset>" + x * 9525 + "</wp:posOffset></wp:positionH><wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>0</wp:posOffset></wp:positionV>"
                    + "<wp:extent cx=\"952500\" cy=\"952500\"/><wp:wrapSquare wrapText=\"bothSides\"/><wp:docPr id=\"2\" name=\"Mark\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                    + "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"m.png\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"rIdImage\"/></pic:blipFill><pic:spPr/></pic:pic></a:graphicData></a:graphic></wp:anchor></w:drawing></w:r><w:r><w:t>wrap</w:t></w:r></w:p>"));
                sample.Body.Add(SampleDocument.Xml(Table("", 1, "S")));
                page = Render(Save(sample), 1)[0];
                InOrder(page, "AddDrawImage bitmap=10x10x24 dst=(" + x + ",96,100,100)", "AddDrawText \"S0\"", $"AddDrawLine pen=(0xFF000000,w=1,solid) from=({line},109) to=({line},122)");
            }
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
            M.ReadSectionProperties(info, a4, section, null);
            Assert.Equal((793.7, 1122.5), (Math.Round(section.pageWidth, 1), Math.Round(section.pageHeight, 1)));
            Assert.Equal((192.0, 48.0, 96.0, 24.0), (section.marginLeft, section.marginTop, section.marginRight, section.marginHeader));
            Assert.Equal(505, section.columns.col[0].width);
            var empty = new D.DocxSectPr();
            M.ReadSectionProperties(info, new W.SectionProperties(), empty, null);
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
            Assert.Equal(0xFF0080FFu, M.GetRgbPercentageColor(new A.RgbColorModelPercentage { RedPortion = 100000, GreenPortion = 50000, BluePortion = 0 }));

            var info = new D.DocxInfo();
            info.themeColor = new D.themeClr[12];
            for (int i = 0; i < 12; i++)
                info.themeColor[i] = new D.themeClr();
            info.themeColor[0].clrName = "accent1";
            info.themeColor[0].clrValue = "4472C4";
            Assert.Equal(0xFFC47244u, M.GetSchemeColor(info, new A.SchemeColor { Val = A.SchemeColorValues.Accent1 }, 7));
            Assert.Equal(7u, M.GetSchemeColor(info, new A.SchemeColor { Val = A.SchemeColorValues.Accent6 }, 7));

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
                Styles = "<w:style w:type=\"numbering\" w:styleId=\"Outline\"><w:pPr><w:numPr><w:numId w:val=\"3\"/></w:numPr></w:pPr></w:style>",
                Numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:multiLevelType w:val=\"multilevel\"/>"
                    + "<w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"upperRoman\"/><w:lvlText w:val=\"%1.\"/><w:pPr><w:ind w:left=\"720\" w:hanging=\"360\"/></w:pPr></w:lvl>"
                    + "<w:lvl w:ilvl=\"1\"><w:start w:val=\"1\"/><w:numFmt w:val=\"lowerLetter\"/><w:lvlText w:val=\"%1.%2)\"/></w:lvl></w:abstractNum>"
                    + "<w:num w:numId=\"3\"><w:abstractNumId w:val=\"0\"/></w:num>"
                    + "<w:num w:numId=\"4\"><w:abstractNumId w:val=\"0\"/><w:lvlOverride w:ilvl=\"0\"><w:startOverride w:val=\"7\"/></w:lvlOverride></w:num>"
                    + "<w:abstractNum w:abstractNumId=\"5\"><w:numStyleLink w:val=\"Outline\"/></w:abstractNum><w:num w:numId=\"6\"><w:abstractNumId w:val=\"5\"/></w:num>",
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
                // An instance of a definition linked to the Outline numbering style goes on with
                // the counters of the style's numbering.
                Assert.Equal("VIII.", Label(6, 0));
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
                M.CopyRunProperties(info.docxRunPr, info.docxRunPrDefault);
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
