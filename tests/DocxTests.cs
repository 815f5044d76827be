extern alias docx;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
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
