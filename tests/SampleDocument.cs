using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Tests
{
    /// <summary>
    /// Builds a small .docx for the Word tests: the core properties, each left out when a test
    /// sets it to null, styles and numbering when given, and a body (its blocks, then the final
    /// section). Tests add the content they need to Body.
    /// </summary>
    internal sealed class SampleDocument
    {
        public const string Ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
            + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

        public string Title = "Quarterly Report";
        public string Subject = "Sales figures";
        public string Creator = "Jane Doe";
        public string Keywords = "sales, quarter";
        public string Revision = "7";
        public string LastModifiedBy = "John Roe";
        public DateTime? Created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        public DateTime? Modified = new DateTime(2024, 6, 7, 8, 9, 10, DateTimeKind.Utc);

        /// <summary>The w:styles and w:numbering markup, without the namespaces; none when null.</summary>
        public string Styles;
        public string Numbering;

        public readonly List<OpenXmlElement> Body = new List<OpenXmlElement> { Paragraph("Hello, world.") };

        /// <summary>The final section: a US Letter page with 1-inch margins.</summary>
        public string FinalSection = "<w:sectPr " + Ns + "><w:pgSz w:w=\"12240\" w:h=\"15840\"/>"
            + "<w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\" w:header=\"720\" w:footer=\"720\" w:gutter=\"0\"/></w:sectPr>";

        public static W.Paragraph Paragraph(string text)
        {
            return new W.Paragraph(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>An element from markup in the w: and r: namespaces, such as "&lt;w:p&gt;...".</summary>
        public static OpenXmlElement Xml(string markup)
        {
            int end = markup.IndexOfAny(new[] { ' ', '>', '/' });
            string withNs = markup.Substring(0, end) + " " + Ns + markup.Substring(end);
            W.Body body = new W.Body("<w:body " + Ns + ">" + withNs + "</w:body>");
            return body.FirstChild.CloneNode(true);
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

                W.Body body = new W.Body();
                foreach (OpenXmlElement element in Body)
                    body.AppendChild(element.CloneNode(true));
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
