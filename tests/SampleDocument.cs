/*
 * Holds the settings for a test word-processing package in public fields with defaults, and writes
 * them out in Save. Optional parts are created only for non-null fields, and each is wrapped in
 * its root element with the shared namespace declarations. The body is rebuilt from clones of
 * Body's elements followed by FinalSection. Xml and Section turn markup strings into elements or
 * section markup, and Report fills a whole instance through them, reusing SampleDeck.Png for its
 * picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Tests
{
    /// <summary>
    /// Builds a small .docx for the Word tests: the core properties, each left out when a test
    /// sets it to null, styles, numbering, settings, a header, a footer and a PNG picture when
    /// given (relationship ids rIdHeader, rIdFooter and rIdImage), and a body (its blocks, then
    /// the final section). Tests add the content they need to Body; Report() is a whole report.
    /// </summary>
    internal sealed class SampleDocument
    {
        /// <summary>
        /// Each root element and each fragment parsed by Xml gets these declarations, so markup can
        /// use the w:, r:, wp:, a: and pic: prefixes without declaring them.
        /// </summary>
        public const string Ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
            + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\""
            + " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
            + " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
            + " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"";

        public string Title = "Quarterly Report";
        public string Subject = "Sales figures";
        public string Creator = "Jane Doe";
        public string Keywords = "sales, quarter";
        public string Revision = "7";
        public string LastModifiedBy = "John Roe";
        /// <summary>
        /// These are nullable so that a test can clear the timestamps.
        /// </summary>
        public DateTime? Created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        public DateTime? Modified = new DateTime(2024, 6, 7, 8, 9, 10, DateTimeKind.Utc);

        /// <summary>The w:styles and w:numbering markup, without the namespaces; none when null.</summary>
        public string Styles;
        public string Numbering;

        /// <summary>The w:settings, w:hdr and w:ftr markup, without the namespaces; none when null.</summary>
        public string Settings;
        public string Header;
        public string Footer;
        /// <summary>
        /// Save stores these raw PNG bytes under rIdImage, so a drawing must reference that id.
        /// </summary>
        public byte[] Image;

        /// <summary>
        /// Body starts with one paragraph; readonly fixes only the list reference, so tests may
        /// clear the list or add to it, as Report does.
        /// </summary>
        public readonly List<OpenXmlElement> Body = new List<OpenXmlElement> { Paragraph("Hello, world.") };

        /// <summary>The final section: a US Letter page with 1-inch margins.</summary>
        public string FinalSection = "<w:sectPr " + Ns + "><w:pgSz w:w=\"12240\" w:h=\"15840\"/>"
            + "<w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\" w:header=\"720\" w:footer=\"720\" w:gutter=\"0\"/></w:sectPr>";

        /// <summary>
        /// Preserve keeps leading and trailing spaces in text.
        /// </summary>
        public static W.Paragraph Paragraph(string text)
        {
            return new W.Paragraph(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>An element from markup in the w: and r: namespaces, such as "&lt;w:p&gt;...".</summary>
        public static OpenXmlElement Xml(string markup)
        {
            // Finds the end of the first tag name so the namespaces go right after it; for
            // example, "<w:p>" becomes "<w:p xmlns:w=...>". Markup with no space, '>' or '/' gives
            // -1 here, and Substring then throws.
            int end = markup.IndexOfAny(new[] { ' ', '>', '/' });
            string withNs = markup.Substring(0, end) + " " + Ns + markup.Substring(end);
            // Parsing inside a w:body gives the fragment a context; the first child is cloned so
            // the result has no parent and can be added elsewhere.
            W.Body body = new W.Body("<w:body " + Ns + ">" + withNs + "</w:body>");
            return body.FirstChild.CloneNode(true);
        }

        /// <summary>The markup of a section: its page size and 1-inch margins, then more children.</summary>
        public static string Section(int width, int height, string more = "")
        {
            // more goes before pgSz, so header and footer references come ahead of the page size,
            // as the schema orders them.
            return "<w:sectPr " + Ns + ">" + more + "<w:pgSz w:w=\"" + width + "\" w:h=\"" + height + "\"/>"
                + "<w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\" w:header=\"720\" w:footer=\"720\" w:gutter=\"0\"/></w:sectPr>";
        }

        /// <summary>
        /// A four-page report: on A4, a heading, a paragraph with bold and italic runs, a numbered
        /// list, a table, a 200x100 picture and a page break; then a second heading and paragraphs
        /// that run onto page 3 and end the A4 section, which has the header (its page number) and
        /// footer; page 4 is the Letter section, which takes over the header and footer.
        /// </summary>
        public static SampleDocument Report()
        {
            // Page sizes are in twentieths of a point: 12240 by 15840 is Letter and 11906 by 16838
            // is A4.
            var sample = new SampleDocument
            {
                Styles = "<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:ascii=\"Calibri\"/><w:sz w:val=\"22\"/></w:rPr></w:rPrDefault>"
                    + "<w:pPrDefault><w:pPr><w:spacing w:after=\"160\"/></w:pPr></w:pPrDefault></w:docDefaults>"
                    + "<w:style w:type=\"paragraph\" w:default=\"1\" w:styleId=\"Normal\"><w:name w:val=\"Normal\"/></w:style>"
                    + "<w:style w:type=\"paragraph\" w:styleId=\"Heading1\"><w:basedOn w:val=\"Normal\"/><w:pPr><w:spacing w:before=\"240\"/></w:pPr><w:rPr><w:b/><w:sz w:val=\"32\"/></w:rPr></w:style>"
                    + "<w:style w:type=\"paragraph\" w:styleId=\"Heading2\"><w:basedOn w:val=\"Heading1\"/><w:rPr><w:sz w:val=\"26\"/></w:rPr></w:style>",
                Numbering = "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:start w:val=\"1\"/><w:numFmt w:val=\"decimal\"/>"
                    + "<w:lvlText w:val=\"%1.\"/><w:pPr><w:ind w:left=\"720\" w:hanging=\"360\"/></w:pPr></w:lvl></w:abstractNum>"
                    + "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>",
                Settings = "<w:defaultTabStop w:val=\"720\"/>",
                Header = "<w:p><w:r><w:t xml:space=\"preserve\">Quarterly Report, page </w:t></w:r><w:fldSimple w:instr=\" PAGE \"><w:r><w:t>1</w:t></w:r></w:fldSimple></w:p>",
                Footer = "<w:p><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:r><w:t>Confidential</w:t></w:r></w:p>",
                Image = SampleDeck.Png(200, 100),
                FinalSection = Section(12240, 15840),
            };
            // Removes the default greeting paragraph before the report content is added.
            sample.Body.Clear();
            sample.Body.Add(Xml("<w:p><w:pPr><w:pStyle w:val=\"Heading1\"/></w:pPr><w:r><w:t>Quarterly Report</w:t></w:r></w:p>"));
            sample.Body.Add(Xml("<w:p><w:r><w:t xml:space=\"preserve\">Sales rose in every region, </w:t></w:r><w:r><w:rPr><w:b/></w:rPr><w:t>twelve percent</w:t></w:r>"
                + "<w:r><w:t xml:space=\"preserve\"> over the year, </w:t></w:r><w:r><w:rPr><w:i/></w:rPr><w:t>as forecast</w:t></w:r><w:r><w:t>.</w:t></w:r></w:p>"));
            foreach (string item in new[] { "North", "South", "West" })
                sample.Body.Add(Xml("<w:p><w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr><w:r><w:t>" + item + "</w:t></w:r></w:p>"));
            string border = "w:val=\"single\" w:sz=\"4\" w:color=\"000000\"";
            // Builds three rows of three cells, each 2000 twips wide, to match the three grid
            // columns and the 6000-twip table width.
            string rows = string.Concat(new[] { new[] { "Region", "Q1", "Q2" }, new[] { "North", "10", "12" }, new[] { "South", "8", "9" } }.Select(cells =>
                "<w:tr>" + string.Concat(cells.Select(cell => "<w:tc><w:tcPr><w:tcW w:w=\"2000\" w:type=\"dxa\"/></w:tcPr><w:p><w:r><w:t>" + cell + "</w:t></w:r></w:p></w:tc>")) + "</w:tr>"));
            sample.Body.Add(Xml("<w:tbl><w:tblPr><w:tblW w:w=\"6000\" w:type=\"dxa\"/><w:tblBorders><w:top " + border + "/><w:left " + border + "/><w:bottom " + border + "/><w:right " + border + "/>"
                + "<w:insideH " + border + "/><w:insideV " + border + "/></w:tblBorders></w:tblPr><w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"2000\"/></w:tblGrid>" + rows + "</w:tbl>"));
            // An extent of 1905000 by 952500 EMUs is 200 by 100 pixels at 9525 EMUs per pixel,
            // which matches Png(200, 100); rIdImage matches the id that Save gives the image part.
            sample.Body.Add(Xml("<w:p><w:r><w:drawing><wp:inline><wp:extent cx=\"1905000\" cy=\"952500\"/><wp:docPr id=\"1\" name=\"Chart\"/><a:graphic>"
                + "<a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"chart.png\"/><pic:cNvPicPr/></pic:nvPicPr>"
                + "<pic:blipFill><a:blip r:embed=\"rIdImage\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"1905000\" cy=\"952500\"/></a:xfrm>"
                + "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p>"));
            sample.Body.Add(Xml("<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>"));
            sample.Body.Add(Xml("<w:p><w:pPr><w:pStyle w:val=\"Heading2\"/></w:pPr><w:r><w:t>Details</w:t></w:r></w:p>"));
            // Adds eight long paragraphs, each one sentence repeated 20 times, to push the text
            // well past the page break.
            for (int i = 1; i <= 8; i++)
                sample.Body.Add(Paragraph(string.Concat(Enumerable.Repeat("Region " + i + " sold more units this quarter than last. ", 20))));
            string references = "<w:headerReference w:type=\"default\" r:id=\"rIdHeader\"/><w:footerReference w:type=\"default\" r:id=\"rIdFooter\"/>";
            // A sectPr inside a paragraph's properties ends a section at that paragraph, so
            // everything up to here is A4 and carries the header and footer references.
            sample.Body.Add(Xml("<w:p><w:pPr>" + Section(11906, 16838, references) + "</w:pPr><w:r><w:t>End of the A4 section.</w:t></w:r></w:p>"));
            sample.Body.Add(Xml("<w:p><w:pPr><w:pStyle w:val=\"Heading1\"/></w:pPr><w:r><w:t>Appendix</w:t></w:r></w:p>"));
            sample.Body.Add(Paragraph("The appendix is on a Letter page."));
            return sample;
        }

        public void Save(string path)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                if (Styles != null)
                    main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles("<w:styles " + Ns + ">" + Styles + "</w:styles>");
                if (Numbering != null)
                    main.AddNewPart<NumberingDefinitionsPart>().Numbering = new W.Numbering("<w:numbering " + Ns + ">" + Numbering + "</w:numbering>");
                if (Settings != null)
                    main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings("<w:settings " + Ns + ">" + Settings + "</w:settings>");
                if (Header != null)
                    main.AddNewPart<HeaderPart>("rIdHeader").Header = new W.Header("<w:hdr " + Ns + ">" + Header + "</w:hdr>");
                if (Footer != null)
                    main.AddNewPart<FooterPart>("rIdFooter").Footer = new W.Footer("<w:ftr " + Ns + ">" + Footer + "</w:ftr>");
                // The image part gets rIdImage so that the drawing's r:embed resolves to it.
                if (Image != null)
                    main.AddImagePart(ImagePartType.Png, "rIdImage").FeedData(new MemoryStream(Image));

                W.Body body = new W.Body();
                // Elements are cloned, so the elements in Body itself are never moved into this
                // document.
                foreach (OpenXmlElement element in Body)
                    body.AppendChild(element.CloneNode(true));
                // The final section goes last in the body, after every element from Body.
                body.AppendChild(new W.SectionProperties(FinalSection));
                main.Document = new W.Document(body);
                main.Document.Save();

                doc.PackageProperties.Title = Title;
                doc.PackageProperties.Subject = Subject;
                doc.PackageProperties.Creator = Creator;
                doc.PackageProperties.Keywords = Keywords;
                doc.PackageProperties.Revision = Revision;
                doc.PackageProperties.LastModifiedBy = LastModifiedBy;
                doc.PackageProperties.Created = Created;
                doc.PackageProperties.Modified = Modified;
            }
        }
    }
}
