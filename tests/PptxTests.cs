/*
 * Runs the pptx module's exported entry points against sample decks built on the fly and checks
 * their return codes, the files they leave behind and the text log that the drawing engine writes
 * to a captured StringWriter. Each test instance has its own temporary folder, which is deleted on
 * Dispose. Deck writes a sample package, and EditSlide changes one slide through the Open XML SDK
 * before a render. Render calls LoadFile and returns the log. OpenSlide prepares a Pptx object the
 * way LoadFile does, so the placeholder and colour helpers can be called directly. Raw pointers
 * are used because the entry points take char, option, bitmap and dispatch pointers.
 */
extern alias pptx;

using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using D = DocumentFormat.OpenXml.Drawing;
using M = pptx::Module1;
using P = DocumentFormat.OpenXml.Presentation;
using Pptx = pptx::PptxWindows;

// The engine stand-in writes to one shared writer, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Marked unsafe for the pointer and function-pointer parameters; xUnit makes a fresh instance
    /// per test, so each test gets its own folder and Dispose runs after each one.
    /// </summary>
    public unsafe class PptxTests : IDisposable
    {
        /// <summary>
        /// Created once per instance, before any test body runs.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Recursive, so every deck and text file a test wrote goes with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// A new Guid name per call, so one test can hold several decks side by side; the flag goes
        /// straight to SampleDeck.Create.
        /// </summary>
        string Deck(bool withPrinterPart = true)
        {
            string path = Path.Combine(dir, Guid.NewGuid() + ".pptx");
            SampleDeck.Create(path, withPrinterPart);
            return path;
        }

        string TextFile()
        {
            // The name is fixed, so a second call in the same test overwrites the first file; the
            // .pptx extension with plain text content checks that the code looks at the content,
            // not the extension.
            string path = Path.Combine(dir, "notes.pptx");
            File.WriteAllText(path, "not a package");
            return path;
        }

        /// <summary>
        /// Pinning the string keeps the char pointer valid for the whole call, and a .NET string's
        /// buffer ends in a null character. The function pointer lets one helper drive GetPPTFlg
        /// and PPTRemovePrinterPart alike.
        /// </summary>
        static int Call(string path, delegate*<char*, int> entry)
        {
            fixed (char* pszFileName = path)
                return entry(pszFileName);
        }

        /// <summary>
        /// Page numbers are one-based here (OpenSlide passes index + 1). Every field not set is
        /// zero, so bEnabled is off and the page size in inches is ignored.
        /// </summary>
        static Pptx._PPTXOPTIONS Options(uint page) => new Pptx._PPTXOPTIONS { uPageNumber = page, uXResolution = 96, uYResolution = 96 };

        /// <summary>
        /// The writer is installed before LoadFile so that every engine call made during the load
        /// lands in the returned log. The defaults, a null dispatch and flag 0, make LoadFile use
        /// its own engine.
        /// </summary>
        static string Render(string path, uint page, out int ret, _LOADDISPATCH* pDispatch = null, int bUseDispathEngine = 0)
        {
            var output = new StringWriter();
            RasterDrawing.DrawingEngine.Output = output;
            var options = Options(page);
            _BITMAPHANDLE bitmap = default;
            try
            {
                fixed (char* pszFileName = path)
                    ret = M.LoadFile(pDispatch, pszFileName, &options, &bitmap, bUseDispathEngine);
                // The size is checked only on success; 960 by 720 at 96 dots per inch is 10 by 7.5
                // inches.
                if (ret == 1)
                    Assert.Equal((960, 720), (bitmap.Width, bitmap.Height));
            }
            finally
            {
                // Runs even when LoadFile fails or the size check throws, so the bitmap is freed
                // and later code never writes into this test's writer.
                HostKernel.L_FreeBitmap(&bitmap);
                RasterDrawing.DrawingEngine.Output = null;
            }
            return output.ToString();
        }

        // The slide as LoadFile sets it up before drawing.
        static Pptx.Pptx OpenSlide(PresentationDocument doc, int index)
        {
            // The document stays owned by the caller's using block; this object only refers to it.
            var pptxObj = new Pptx.Pptx { PptxDoc = doc };
            var options = Options((uint)index + 1);
            M.SetPassedOptions(pptxObj.Options, &options);
            // Picks the slide by the enumeration order of SlideParts, and the master by taking the
            // first one.
            pptxObj.MyPptxSlide.PptxSlidePart = doc.PresentationPart.SlideParts.ElementAt(index);
            pptxObj.MyPptxSlide.PptxSlideMasterPart = doc.PresentationPart.SlideMasterParts.First();
            // The same pixel size Render expects, so geometry found here matches the coordinates
            // in the render logs.
            pptxObj.MyPptxSlide.nWidth = 960;
            pptxObj.MyPptxSlide.nHeight = 720;
            // Called last, because it reads the parts, options and size set above.
            M.SetUpSlideObject(pptxObj, pptxObj.MyPptxSlide);
            return pptxObj;
        }

        /// <summary>
        /// Opens the file for writing and finds the slide through the presentation's slide id list
        /// and its relationship id. Changes made by the callback are saved when the document is
        /// disposed at the end of the using block.
        /// </summary>
        static void EditSlide(string path, int index, Action<PresentationDocument, P.Slide> edit)
        {
            using (var doc = PresentationDocument.Open(path, true))
            {
                var slide = doc.PresentationPart.Presentation.SlideIdList.Elements<P.SlideId>().ElementAt(index);
                edit(doc, ((SlidePart)doc.PresentationPart.GetPartById(slide.RelationshipId)).Slide);
            }
        }

        [Fact]
        public void HookDomain_AttachesAndDetachesTheResolver()
        {
            // With flag 1, a request for an assembly the runtime can't find resolves to the SDK
            // dll next to the test binaries, as the location check shows.
            M.HookDomain(1);
            try
            {
                Assembly sdk = Assembly.Load("DocumentFormat.OpenXml.Unshipped");
                Assert.Equal(Path.Combine(AppContext.BaseDirectory, "DocumentFormat.OpenXml.dll"), sdk.Location);
            }
            finally
            {
                // In finally, so the resolver is removed even if the assertions fail and never
                // leaks into other tests.
                M.HookDomain(0);
            }
            // A different name is used after unhooking, so the result can't come from the bind
            // already made; with no resolver the load fails.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("DocumentFormat.OpenXml.Unshipped2"));
        }

        [Fact]
        public void GetPPTFlg_TellsAPresentationFromAnotherFile()
        {
            // 1 marks a presentation package and 0 anything else, here a text file with the same
            // extension.
            Assert.Equal(1, Call(Deck(), &M.GetPPTFlg));
            Assert.Equal(0, Call(TextFile(), &M.GetPPTFlg));
        }

        [Fact]
        public void PPTRemovePrinterPart_DropsThePartAndRejectsANonPackage()
        {
            string path = Deck();
            // After a successful removal, the bin part is gone, the presentation part has no
            // printer relationship left, and the file still reads as a presentation.
            Assert.Equal(1, Call(path, &M.PPTRemovePrinterPart));
            using (Package pkg = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                Assert.False(pkg.PartExists(new Uri(Pptx.PptxOfficeResource.PrinterBinPart, UriKind.Relative)));
                Assert.Empty(pkg.GetPart(new Uri(Pptx.PptxOfficeResource.PrinterPart, UriKind.Relative)).GetRelationshipsByType(Pptx.PptxOfficeResource.PrinterRelationshipType));
            }
            Assert.Equal(1, Call(path, &M.GetPPTFlg));

            string text = TextFile();
            // A non-package gives -9, and the file's text is unchanged afterwards.
            Assert.Equal(-9, Call(text, &M.PPTRemovePrinterPart));
            Assert.Equal("not a package", File.ReadAllText(text));
        }

        [Fact]
        public void PPTRemovePrinterPart_LeavesAPartWithNoRelationshipAlone()
        {
            string path = Deck();
            // Deletes only the relationship and keeps the printer part, so the entry point finds
            // nothing to remove.
            using (Package pkg = Package.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                PackagePart presentation = pkg.GetPart(new Uri(Pptx.PptxOfficeResource.PrinterPart, UriKind.Relative));
                foreach (var rel in presentation.GetRelationshipsByType(Pptx.PptxOfficeResource.PrinterRelationshipType).ToList())
                    presentation.DeleteRelationship(rel.Id);
            }
            byte[] before = File.ReadAllBytes(path);
            // 0 means nothing was done; the byte comparison shows the file was not rewritten
            // either.
            Assert.Equal(0, Call(path, &M.PPTRemovePrinterPart));
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void GetInformation_ReportsPagesSizeAndDepth()
        {
            string path = Deck();
            var options = Options(1);
            int width, height, pages, bpp;
            fixed (char* pszFileName = path)
            {
                Assert.Equal(1, M.GetInformation(null, pszFileName, &options, &width, &height, &pages, &bpp));
                // The sample deck has two slides; with bEnabled off, the size is 960 by 720 at 96
                // dpi and 24 bits a pixel.
                Assert.Equal((2, 960, 720, 24), (pages, width, height, bpp));

                // With the option block's flag set, the caller's page size in inches counts.
                options.bEnabled = 1;
                options.dPageWidth = 8.5;
                options.dPageHeight = 11;
                // Inches times resolution: 8.5 × 96 = 816 and 11 × 96 = 1056.
                Assert.Equal(1, M.GetInformation(null, pszFileName, &options, &width, &height, &pages, &bpp));
                Assert.Equal((816, 1056), (width, height));
            }
            // The option block still has bEnabled set; a non-package gives -9 whatever the options
            // say.
            fixed (char* pszFileName = TextFile())
                Assert.Equal(-9, M.GetInformation(null, pszFileName, &options, &width, &height, &pages, &bpp));
        }

        [Fact]
        public void LoadFile_DrawsTheSlideAndRejectsAPagePastTheLast()
        {
            string path = Deck();
            // Page 2 is the second slide, which holds the title, bullets, shapes, picture and
            // table checked below.
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // The engine is made from the bitmap at the start of the load and destroyed at the
            // end, so both calls appear in one log.
            Assert.Contains("L_Drw_FromBitmap engine=", lines);
            // The white background is drawn first over the whole 960 by 720 bitmap.
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFFFFFFFF) rect=(0,0,960,720)", lines);
            // The title has no place on its layout and takes the master's.
            Assert.Contains("AddDrawText \"Results\" font=Calibri/-59/400 rect=(377,33.63,583,92.63)", lines);
            // The bullet character and its text start 36 pixels apart on the same top edge.
            Assert.Contains("AddDrawText \"\u2022\" font=Arial/-43/400 rect=(57.6,172.8,", lines);
            Assert.Contains("AddDrawText \"Revenue grew\" font=Calibri/-43/400 rect=(93.6,172.8,", lines);
            Assert.Contains("AddDrawRectangle pen=(0xFF000000,w=1,solid) brush=solid(0xFF0000FF) rect=(48,528,240,624)", lines);
            Assert.Contains("AddDrawText \"Boxed\" font=Calibri/-19/700", lines);
            Assert.Contains("AddDrawEllipse pen=(0xFFBD814F,w=1,solid) brush=solid(0xFFBD814F) rect=(288,528,384,624)", lines);
            Assert.Contains("AddDrawLine pen=(0xFFFF0000,w=2,solid) from=(408,528) to=(552,528)", lines);
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFF00FF00) rect=(576,528,672,576)", lines);
            // The 4 by 3 picture is drawn whole (src is its full size) into a 192 by 144 box.
            Assert.Contains("AddDrawImage bitmap=4x3x24 dst=(696,168,192,144) src=(0,0,4,3)", lines);
            // Table: the header row takes the style's bold light text, the first band its tint.
            Assert.Contains("AddDrawText \"Sales\" font=Calibri/-24/700 rect=(345.6,364.8,405.6,388.8) color=0xFFFFFFFF", lines);
            Assert.Contains("brush=solid(0xFFE4CCB8) rect=(48,417.6,336,475.2)", lines);
            // Body cells keep normal weight; only the header row is bold.
            Assert.Contains("AddDrawText \"42\" font=Calibri/-24/400", lines);
            Assert.Contains("L_Drw_Destroy engine=", lines);

            // A two-slide deck has no page 3, so the load fails with -9.
            Render(path, 3, out ret);
            Assert.Equal(-9, ret);
        }

        [Fact]
        public void LoadFile_DrawsIntoTheHostEngineWhenAsked()
        {
            RasterDrawing.Engine* engine;
            // The test creates the engine itself, so the test, not LoadFile, owns it.
            Assert.Equal(1, RasterDrawing.DrawingEngine.L_Drw_Create(RasterDrawing.EngineType.Raster, &engine));
            _LOADDISPATCH dispatch = new _LOADDISPATCH { pEngine = engine };
            // Read before the render, so the log can be matched against this engine.
            int id = engine->Id;
            // Dispatch flag 1 with the dispatch block makes LoadFile draw into the given engine.
            // Page 1 is the title slide.
            string lines = Render(Deck(), 1, out int ret, &dispatch, 1);
            // Destroyed here because LoadFile leaves the caller's engine alive, which the missing
            // L_Drw_Destroy line below confirms.
            RasterDrawing.DrawingEngine.L_Drw_Destroy(engine);

            Assert.Equal(1, ret);
            Assert.Contains("InitEngine engine=" + id, lines);
            Assert.Contains("AddDrawText \"Quarterly Review\"", lines);
            // No engine of its own is made from the bitmap when the host engine is used.
            Assert.DoesNotContain("L_Drw_FromBitmap", lines);
            Assert.DoesNotContain("L_Drw_Destroy", lines);
        }

        [Fact]
        public void GetPPTXMetaData_CopiesThePropertiesAsStored()
        {
            Pptx._METADATA metadata = default;
            // The metadata fields are character buffers read back with new string.
            Assert.Equal(1, M.GetPPTXMetaData(&metadata, Deck()));
            Assert.Equal("Quarterly Review", new string(metadata.Title));
            Assert.Equal("Finance", new string(metadata.Subject));
            Assert.Equal("A. Author", new string(metadata.Creator));
            Assert.Equal("q3;board", new string(metadata.Keywords));
            Assert.Equal("7", new string(metadata.Revision));
            Assert.Equal("B. Editor", new string(metadata.LastModifiedBy));
            // Dates are compared as local-time strings in the current culture, so the check holds
            // in any time zone.
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Created));
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc).ToLocalTime().ToString(), new string(metadata.Modified));
            // A non-package surfaces as an exception here rather than as a -9 return code.
            Assert.Throws<InvalidDataException>(() => { Pptx._METADATA other; M.GetPPTXMetaData(&other, TextFile()); });
        }

        [Fact]
        public void SetPassedOptions_WithNoBlockGivesPageOneAt96Dpi()
        {
            var options = new Pptx.PptxOptions { bEnabled = 1, uPageNumber = 4, dPageWidth = 5 };
            // A null block resets the flag, page and resolutions, but leaves the page width at the
            // earlier 5.
            M.SetPassedOptions(options, null);
            Assert.Equal((0, 1u, 96u, 96u, 5.0), (options.bEnabled, options.uPageNumber, options.uXResolution, options.uYResolution, options.dPageWidth));
        }

        [Fact]
        public void PlaceholderGeometry_ComesFromTheLayoutThenTheMasterThenDefaults()
        {
            string path = Deck();
            Pptx._MYSHAPE shape;
            // The shape is read as a run of doubles. Entries 5 to 8 carry left, top, width and
            // height in pixels, as the checks show: 48 + 864 leaves a 48-pixel margin on each side
            // of 960.
            double* dims = (double*)&shape;
            using (var doc = PresentationDocument.Open(path, false))
            {
                Pptx.Pptx pptxObj = OpenSlide(doc, 1);
                P.Shape[] shapes = pptxObj.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ToArray();

                // The untyped body matches the layout's placeholder by index.
                pptxObj.CurrentPlaceholder = M.GetPlaceholderShape(shapes[1]);
                // The two null pointers and the zero ask only for geometry.
                M.GetPlaceHolderAttributes(pptxObj, &shape, null, null, 0);
                Assert.Equal((48, 168, 864, 475.17), (dims[5], dims[6], dims[7], Math.Round(dims[8], 2)));

                // The layout's title has no place of its own, so the master's is used.
                pptxObj.CurrentPlaceholder = M.GetPlaceholderShape(shapes[0]);
                // The height is 120 here while the top is rounded, since the top alone has a
                // fraction.
                M.GetPlaceHolderAttributes(pptxObj, &shape, null, null, 0);
                Assert.Equal((48, 28.83, 864, 120), (dims[5], Math.Round(dims[6], 2), dims[7], dims[8]));
            }

            using (var doc = PresentationDocument.Open(path, true))
            {
                var masterTitle = doc.PresentationPart.SlideMasterParts.First().SlideMaster.CommonSlideData.ShapeTree.Elements<P.Shape>().First();
                // Without a transform on the master title, neither the layout nor the master gives
                // a place, so the defaults apply; the edit is saved on dispose.
                masterTitle.ShapeProperties.Transform2D.Remove();
            }
            using (var doc = PresentationDocument.Open(path, false))
            {
                Pptx.Pptx pptxObj = OpenSlide(doc, 1);
                pptxObj.CurrentPlaceholder = M.GetPlaceholderShape(pptxObj.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData.ShapeTree.Elements<P.Shape>().First());
                M.GetPlaceHolderAttributes(pptxObj, &shape, null, null, 0);
                // The default box differs from the master's, which shows the fallback was taken.
                Assert.Equal((51.84, 29.52, 856.32, 123.84), (Math.Round(dims[5], 2), Math.Round(dims[6], 2), Math.Round(dims[7], 2), Math.Round(dims[8], 2)));
            }
        }

        [Fact]
        public void Colours_ResolveThroughTheColourMapThemeAndModifiers()
        {
            using (var doc = PresentationDocument.Open(Deck(), false))
            {
                Pptx.Pptx pptxObj = OpenSlide(doc, 1);
                var bg1 = new D.SchemeColor { Val = D.SchemeColorValues.Background1 };
                var tx1 = new D.SchemeColor { Val = D.SchemeColorValues.Text1 };
                // Background 1 and text 1 go through the master's colour map to the theme's light
                // and dark colours.
                Assert.Equal(0xFFFFFFFFu, M.GetRGBFromSchemeColorName(pptxObj, bg1, bg1));
                Assert.Equal(0xFF000000u, M.GetRGBFromSchemeColorName(pptxObj, tx1, tx1));

                // A placeholder colour takes the style's colour, here accent 2 (C0504D, red low).
                var phClr = new D.SchemeColor { Val = D.SchemeColorValues.PhColor };
                var accent2 = new D.SchemeColor { Val = D.SchemeColorValues.Accent2 };
                // The first argument is the placeholder colour; the second supplies the colour it
                // stands for.
                Assert.Equal(0xFF4D50C0u, M.GetRGBFromSchemeColorName(pptxObj, phClr, accent2));

                // Halving the lightness of accent 1 (4F81BD) gives 244061.
                var dark = new D.SchemeColor(new D.LuminanceModulation { Val = 50000 }) { Val = D.SchemeColorValues.Accent1 };
                // Colours come back with red in the low byte, so 244061 reads as 0xFF614024.
                Assert.Equal(0xFF614024u, M.GetRGBFromSchemeColorName(pptxObj, dark, dark));

                var dkBlue = new D.PresetColor("<a:prstClr xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" val=\"dkBlue\"/>");
                var medAquamarine = new D.PresetColor("<a:prstClr xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" val=\"medAquamarine\"/>");
                // Named preset colours come from a fixed table, also red low: 00008B reads as
                // 0xFF8B0000.
                Assert.Equal(0xFF8B0000u, M.GetColorFromPresetList(dkBlue));
                Assert.Equal(0xFFAACD66u, M.GetColorFromPresetList(medAquamarine));
            }
        }

        [Fact]
        public void Bullets_FollowTheMasterLevelsAndNumberingAndNoBullet()
        {
            string path = Deck();
            // Edits slide 2: paragraphs 0 and 2 get upper-case Roman numbering, a paragraph with
            // no bullet is added, and the title's first paragraph moves to level 2.
            EditSlide(path, 1, (doc, slide) =>
            {
                var body = slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ElementAt(1).TextBody;
                var paragraphs = body.Elements<D.Paragraph>().ToArray();
                foreach (var para in new[] { paragraphs[0], paragraphs[2] })
                    para.PrependChild(new D.ParagraphProperties(new D.BulletFont { Typeface = "+mj-lt" }, new D.AutoNumberedBullet { Type = D.TextAutoNumberSchemeValues.RomanUpperCharacterPeriod }));
                body.AppendChild(new D.Paragraph(new D.ParagraphProperties(new D.NoBullet()), new D.Run(new D.Text("Plain"))));
                // The master's title style holds no second level.
                slide.CommonSlideData.ShapeTree.Elements<P.Shape>().First().TextBody.Elements<D.Paragraph>().First().PrependChild(new D.ParagraphProperties { Level = 1 });
            });
            // Rendered after the edit is saved, so LoadFile reads the changed slide.
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // Numbering goes on past the deeper level; level 2 keeps the master's dash at 28 points;
            // with no bullet the first line starts at the indent.
            Assert.Contains("AddDrawText \"Results\" font=Calibri/-24/400", lines);
            // The first numbered paragraph counts as I.; the level-2 paragraph between does not
            // break the count, so the next is II.
            Assert.Contains("AddDrawText \"I.\"", lines);
            Assert.Contains("AddDrawText \"\u2013\" font=Arial/-37/400", lines);
            Assert.Contains("AddDrawText \"Mostly abroad\" font=Calibri/-37/400", lines);
            Assert.Contains("AddDrawText \"II.\"", lines);
            // The plain paragraph starts at 57.6, the left edge the bullet itself takes on the
            // other lines.
            Assert.Contains("AddDrawText \"Plain\" font=Calibri/-43/400 rect=(57.6,", lines);
            // Exactly two lines, I. and II., so no round bullet is left once numbering replaces
            // it.
            Assert.Equal(2, lines.Split('\n').Count(line => line.Contains("AddDrawText \"\u2022\"") || line.Contains("AddDrawText \"I")));
        }

        const string NsA = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";

        [Fact]
        public void Gradients_DrawBandsFromTheShapeOrFromTheStyle()
        {
            string path = Deck();
            EditSlide(path, 1, (doc, slide) =>
            {
                P.Shape[] shapes = slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ToArray();
                // The solid fill is swapped for a two-stop linear gradient at angle 0, red at the
                // start and blue at the end; the gradient goes in first so the fill keeps its
                // place among the properties.
                D.SolidFill solid = shapes[2].ShapeProperties.GetFirstChild<D.SolidFill>();
                solid.InsertAfterSelf(new D.GradientFill($"<a:gradFill {NsA}><a:gsLst><a:gs pos=\"0\"><a:srgbClr val=\"FF0000\"/></a:gs>"
                    + "<a:gs pos=\"100000\"><a:srgbClr val=\"0000FF\"/></a:gs></a:gsLst><a:lin ang=\"0\"/></a:gradFill>"));
                solid.Remove();
                // Fill style 2 of the theme is a gradient of the placeholder colour.
                shapes[3].ShapeStyle.FillReference.Index = 2;
            });
            // Shape 3 now has no fill of its own and takes fill style 2 from its style reference.
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // Red to blue, left to right, in four bands clipped to the box; the outline follows unfilled.
            Assert.Contains("SetDrawClipRgn rect=(48,528,240,624)", lines);
            // The 192-pixel box is split into four 48-pixel bands. Each band runs well past the
            // box top and bottom and relies on the clip region.
            Assert.Contains("AddDrawPolygon pen=null brush=solid(0xFF2000DF) fill=alternate points=(48,288) (96,288) (96,864) (48,864)", lines);
            Assert.Contains("AddDrawPolygon pen=null brush=solid(0xFFDF0020) fill=alternate", lines);
            Assert.Contains("AddDrawRectangle pen=(0xFF000000,w=1,solid) brush=null rect=(48,528,240,624)", lines);
            Assert.Contains("SetDrawClipRgn rect=(288,528,384,624)", lines);
            Assert.Contains("AddDrawEllipse pen=(0xFFBD814F,w=1,solid) brush=null rect=(288,528,384,624)", lines);
            // Four bands for each of the two gradient shapes gives eight unoutlined polygons.
            Assert.Equal(8, lines.Split('\n').Count(line => line.StartsWith("AddDrawPolygon pen=null")));
        }

        [Fact]
        public void Fills_TakeHslHexAndReferenceColoursRedLow()
        {
            string path = Deck();
            EditSlide(path, 1, (doc, slide) =>
            {
                P.Shape[] shapes = slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ToArray();
                D.SolidFill solid = shapes[2].ShapeProperties.GetFirstChild<D.SolidFill>();
                solid.RemoveAllChildren();
                // Hue is in 60000ths of a degree, so 14400000 is 240 degrees. At full saturation
                // and half lightness that gives 0000FF, logged red low as 0xFFFF0000.
                solid.Append(new D.HslColor { HueValue = 14400000, SatValue = 100000, LumValue = 50000 });
                shapes[3].ShapeStyle.FillReference.RemoveAllChildren();
                shapes[3].ShapeStyle.FillReference.Append(new D.RgbColorModelHex { Val = "00B050" });
                // The background goes first in the slide data. Index 1001 refers to the theme's
                // background fill styles, and the result is the colour the reference carries.
                slide.CommonSlideData.PrependChild(new P.Background(new P.BackgroundStyleReference(new D.RgbColorModelHex { Val = "FFC000" }) { Index = 1001 }));
                // A pure red accent, darkened, keeps its hue.
                doc.PresentationPart.ThemePart.Theme.ThemeElements.ColorScheme.Accent2Color.RgbColorModelHex.Val = "C00000";
                // Accent 2 becomes C00000 and is halved in lightness on the group's first child:
                // 600000, logged as 0xFF000060.
                solid = slide.CommonSlideData.ShapeTree.Elements<P.GroupShape>().First().Elements<P.Shape>().First().ShapeProperties.GetFirstChild<D.SolidFill>();
                solid.RemoveAllChildren();
                solid.Append(new D.SchemeColor(new D.LuminanceModulation { Val = 50000 }) { Val = D.SchemeColorValues.Accent2 });
            });
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // Background colour FFC000 appears red low as 0xFF00C0FF.
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFF00C0FF) rect=(0,0,960,720)", lines);
            Assert.Contains("AddDrawRectangle pen=(0xFF000000,w=1,solid) brush=solid(0xFFFF0000) rect=(48,528,240,624)", lines);
            // The hex colour on the fill reference, 00B050, replaces the placeholder colour:
            // 0xFF50B000.
            Assert.Contains("AddDrawEllipse pen=(0xFFBD814F,w=1,solid) brush=solid(0xFF50B000) rect=(288,528,384,624)", lines);
            Assert.Contains("AddDrawRectangle pen=null brush=solid(0xFF000060) rect=(576,528,672,576)", lines);
        }

        [Fact]
        public void LoadFile_TakesTheMasterAndThemeOfTheSlidesLayout()
        {
            string path = Deck();
            using (var doc = PresentationDocument.Open(path, true))
            {
                // Another master, listed first, on the presentation's theme; the slide's own master
                // gets a theme of its own with a green accent 1.
                PresentationPart pres = doc.PresentationPart;
                SlideMasterPart own = pres.SlideMasterParts.First();
                SlideMasterPart other = pres.AddNewPart<SlideMasterPart>();
                other.AddPart(pres.ThemePart);
                other.SlideMaster = (P.SlideMaster)own.SlideMaster.CloneNode(true);
                other.SlideMaster.TextStyles.TitleStyle.Level1ParagraphProperties.GetFirstChild<D.DefaultRunProperties>().FontSize = 2000;
                pres.Presentation.SlideMasterIdList.PrependChild(new P.SlideMasterId { Id = 2147483651, RelationshipId = pres.GetIdOfPart(other) });
                D.Theme theme = (D.Theme)pres.ThemePart.Theme.CloneNode(true);
                theme.ThemeElements.ColorScheme.Accent1Color.RgbColorModelHex.Val = "00B050";
                // The old theme is removed before adding the clone, so the slide's own master
                // holds only the theme with the green accent.
                own.DeletePart(own.ThemePart);
                own.AddNewPart<ThemePart>().Theme = theme;
            }
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // The title keeps the size from the slide's own master, not the 20-point master listed
            // first.
            Assert.Contains("AddDrawText \"Results\" font=Calibri/-59/400 rect=(377,33.63,583,92.63)", lines);
            // Accent 1 from the slide's own theme, 00B050, reaches the ellipse's style colour.
            Assert.Contains("AddDrawEllipse pen=(0xFF50B000,w=1,solid) brush=solid(0xFF50B000) rect=(288,528,384,624)", lines);
        }

        [Fact]
        public void Geometry_RotatesPresetsAndTracesCustomPaths()
        {
            string path = Deck();
            EditSlide(path, 1, (doc, slide) =>
            {
                P.Shape[] shapes = slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ToArray();
                // 5400000 sixtieths of a degree is 90 degrees.
                shapes[2].ShapeProperties.Transform2D.Rotation = 5400000;
                P.Shape child = slide.CommonSlideData.ShapeTree.Elements<P.GroupShape>().First().Elements<P.Shape>().First();
                child.ShapeProperties.GetFirstChild<D.PresetGeometry>().Remove();
                // The child's preset is swapped for a custom triangle on a 2 by 2 path grid.
                child.ShapeProperties.Transform2D.InsertAfterSelf(new D.CustomGeometry($"<a:custGeom {NsA}><a:pathLst><a:path w=\"2\" h=\"2\">"
                    + "<a:moveTo><a:pt x=\"1\" y=\"0\"/></a:moveTo><a:lnTo><a:pt x=\"2\" y=\"2\"/></a:lnTo><a:lnTo><a:pt x=\"0\" y=\"2\"/></a:lnTo><a:close/></a:path></a:pathLst></a:custGeom>"));
            });
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // The 192 by 96 box turns about its centre (144, 576), so x runs 144 ± 48 and y runs
            // 576 ± 96.
            Assert.Contains("AddDrawPolygon pen=(0xFF000000,w=1,solid) brush=solid(0xFF0000FF) fill=alternate points=(192,480) (192,672) (96,672) (96,480)", lines);
            // Path units scale to the 96 by 48 child box at (576, 528): (1,0) maps to (624,528),
            // (2,2) to (672,576) and (0,2) to (576,576).
            Assert.Contains("AddDrawPolyDraw pen=null brush=solid(0xFF00FF00) fill=alternate points=M(624,528) L(672,576) L(576,576) Z", lines);
        }

        [Fact]
        public void Text_WrapsAtTheBoxWidthAndAlignsEachLine()
        {
            string path = Deck();
            EditSlide(path, 1, (doc, slide) =>
            {
                D.Paragraph para = slide.CommonSlideData.ShapeTree.Elements<P.Shape>().ElementAt(2).TextBody.Elements<D.Paragraph>().First();
                para.PrependChild(new D.ParagraphProperties { Alignment = D.TextAlignmentTypeValues.Right });
                // Long enough to need two lines in the 192-pixel box.
                para.Elements<D.Run>().First().Text.Text = "one two three four five six";
            });
            string lines = Render(path, 2, out int ret);
            Assert.Equal(1, ret);
            // 19-pixel text, 9.5 pixels a character, in the 172.8 pixels between the insets.
            Assert.Contains("AddDrawText \"one two three four\" font=Calibri/-19/700 rect=(59.4,532.8,230.4,551.8)", lines);
            // Eighteen characters take 171 pixels and fit in 172.8. Right alignment ends each line
            // at 230.4, so the first starts at 59.4. "five six" takes 76 pixels and starts at
            // 154.4, one 19-pixel line lower.
            Assert.Contains("AddDrawText \"five six\" font=Calibri/-19/700 rect=(154.4,551.8,230.4,570.8)", lines);
        }

        [Fact]
        public void ProcessPicture_AppliesEffectsButNotTheLockedBiLevel()
        {
            // Built in memory with no deck behind it: a brightness cut, a greyscale and a bi-level
            // effect in that order.
            var pict = new P.Picture(new P.BlipFill(new D.Blip(
                new D.LuminanceEffect { Brightness = -50000 }, new D.Grayscale(), new D.BiLevel { Threshold = 50000 })));
            byte[] png = SampleDeck.Png(4, 3);
            _BITMAPHANDLE bitmap = default;
            fixed (byte* pPng = png)
                Assert.Equal(1, HostKernel.L_LoadBitmapMemory(pPng, png.Length, &bitmap));
            try
            {
                // The effects are applied in place to the caller's bitmap.
                Assert.Equal(1, M.ProcessPicture(pict, &bitmap));
                // White, darkened by half and turned grey; the bi-level effect stays off while the
                // support lock reports locked.
                Assert.Equal(8, bitmap.BitsPerPixel);
                Assert.Equal(128, bitmap.Data[0]);
            }
            finally
            {
                // Freed even if the assertions fail.
                HostKernel.L_FreeBitmap(&bitmap);
            }
        }
    }
}
