using System;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;

namespace Tests
{
    /// <summary>
    /// Builds a small .xlsx for the spreadsheet tests: a theme, a stylesheet, shared strings,
    /// a defined name, core properties and two sheets. "Summary" holds a merged title, numbers,
    /// text, a date, a percentage, a fraction, a custom format, fills, borders and formulas;
    /// "Data" is 120 rows long, three printed letter pages at 96 dpi.
    /// </summary>
    internal static class SampleWorkbook
    {
        const string Ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
        const string NsA = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";

        public const int DataRows = 120;

        // Cell formats (the s attribute): 0 default, 1 bold centred title, 2 #,##0.00 with a thin
        // border, 3 date, 4 0.00%, 5 # ?/?, 6 yellow fill, 7 custom 0.0 "kg", 8 accent-1 tinted fill.
        static readonly string[] SharedStrings = { "Quarterly summary", "Item", "Amount", "Date", "Share", "Widgets", "Gadgets", "Ratio", "Total", "Weight" };

        public static void Create(string path)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart book = doc.AddWorkbookPart();
                WorksheetPart summary = book.AddNewPart<WorksheetPart>("rId1");
                WorksheetPart data = book.AddNewPart<WorksheetPart>("rId2");
                book.AddNewPart<WorkbookStylesPart>("rId3").Stylesheet = new Stylesheet(StylesXml);
                book.AddNewPart<ThemePart>("rId4").Theme = new A.Theme(ThemeXml);
                book.AddNewPart<SharedStringTablePart>("rId5").SharedStringTable = new SharedStringTable(SharedStringsXml);

                book.Workbook = new Workbook($"<workbook {Ns}><sheets>"
                    + "<sheet name=\"Summary\" sheetId=\"1\" r:id=\"rId1\"/><sheet name=\"Data\" sheetId=\"2\" r:id=\"rId2\"/></sheets>"
                    + "<definedNames><definedName name=\"Rate\">Summary!$D$3</definedName></definedNames></workbook>");
                summary.Worksheet = new Worksheet(SummaryXml);
                data.Worksheet = new Worksheet(DataXml);

                var props = doc.PackageProperties;
                props.Title = "Quarterly report";
                props.Subject = "Sales";
                props.Creator = "A. Author";
                props.Keywords = "sales;quarterly";
                props.Revision = "3";
                props.LastModifiedBy = "B. Editor";
                props.Created = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                props.Modified = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            }
        }

        static string Str(string reference, string text, int style = 0) =>
            $"<c r=\"{reference}\" t=\"s\"{(style != 0 ? $" s=\"{style}\"" : "")}><v>{Array.IndexOf(SharedStrings, text)}</v></c>";

        static string Num(string reference, double value, int style = 0) =>
            $"<c r=\"{reference}\"{(style != 0 ? $" s=\"{style}\"" : "")}><v>{value.ToString(System.Globalization.CultureInfo.InvariantCulture)}</v></c>";

        static string SummaryXml =>
            $"<worksheet {Ns}><sheetFormatPr defaultRowHeight=\"15\"/>"
            + "<cols><col min=\"1\" max=\"1\" width=\"20\" customWidth=\"1\"/><col min=\"2\" max=\"4\" width=\"12\" customWidth=\"1\"/></cols><sheetData>"
            + "<row r=\"1\" ht=\"24\" customHeight=\"1\">" + Str("A1", "Quarterly summary", 1) + "<c r=\"B1\" s=\"1\"/><c r=\"C1\" s=\"1\"/><c r=\"D1\" s=\"1\"/></row>"
            + "<row r=\"2\">" + Str("A2", "Item", 8) + Str("B2", "Amount", 8) + Str("C2", "Date", 8) + Str("D2", "Share", 8) + "</row>"
            + "<row r=\"3\">" + Str("A3", "Widgets") + Num("B3", 1234.5, 2) + Num("C3", 45000, 3) + Num("D3", 0.25, 4) + "</row>"
            + "<row r=\"4\">" + Str("A4", "Gadgets", 6) + Num("B4", 2500, 2) + Num("C4", 45031.5, 3) + Num("D4", 0.75, 4) + "</row>"
            + "<row r=\"5\">" + Str("A5", "Ratio") + Num("B5", 1.25, 5) + "</row>"
            + "<row r=\"6\">" + Str("A6", "Total")
            + "<c r=\"B6\" s=\"2\"><f>SUM(B3:B4)</f><v>3734.5</v></c><c r=\"D6\" s=\"4\"><f ca=\"1\">D3+D4</f><v>0</v></c></row>"
            + "<row r=\"7\">" + Str("A7", "Weight") + Num("B7", 12.5, 7) + "</row>"
            + "</sheetData><mergeCells count=\"1\"><mergeCell ref=\"A1:D1\"/></mergeCells></worksheet>";

        static string DataXml
        {
            get
            {
                StringBuilder rows = new StringBuilder();
                for (int r = 1; r <= DataRows; r++)
                    rows.Append($"<row r=\"{r}\">").Append(Num($"A{r}", r)).Append(Num($"B{r}", r * 1.5, 2)).Append(Str($"C{r}", r % 2 == 0 ? "Widgets" : "Gadgets")).Append("</row>");
                return $"<worksheet {Ns}><sheetData>{rows}</sheetData></worksheet>";
            }
        }

        static string SharedStringsXml
        {
            get
            {
                StringBuilder items = new StringBuilder();
                foreach (string text in SharedStrings)
                    items.Append($"<si><t>{text}</t></si>");
                return $"<sst {Ns} count=\"{SharedStrings.Length}\" uniqueCount=\"{SharedStrings.Length}\">{items}</sst>";
            }
        }

        static string StylesXml =>
            $"<styleSheet {Ns}><numFmts count=\"1\"><numFmt numFmtId=\"164\" formatCode=\"0.0 &quot;kg&quot;\"/></numFmts>"
            + "<fonts count=\"2\"><font><sz val=\"11\"/><color theme=\"1\"/><name val=\"Calibri\"/><family val=\"2\"/></font>"
            + "<font><b/><sz val=\"14\"/><color rgb=\"FF1F3864\"/><name val=\"Calibri\"/><family val=\"2\"/></font></fonts>"
            + "<fills count=\"4\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>"
            + "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FFFFFF00\"/><bgColor indexed=\"64\"/></patternFill></fill>"
            + "<fill><patternFill patternType=\"solid\"><fgColor theme=\"4\" tint=\"0.59999389629810485\"/><bgColor indexed=\"64\"/></patternFill></fill></fills>"
            + "<borders count=\"2\"><border><left/><right/><top/><bottom/><diagonal/></border>"
            + "<border><left style=\"thin\"><color indexed=\"64\"/></left><right style=\"thin\"><color indexed=\"64\"/></right>"
            + "<top style=\"thin\"><color indexed=\"64\"/></top><bottom style=\"thin\"><color indexed=\"64\"/></bottom><diagonal/></border></borders>"
            + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs><cellXfs count=\"9\">"
            + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>"
            + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\" applyAlignment=\"1\"><alignment horizontal=\"center\"/></xf>"
            + "<xf numFmtId=\"4\" fontId=\"0\" fillId=\"0\" borderId=\"1\" xfId=\"0\" applyNumberFormat=\"1\" applyBorder=\"1\"/>"
            + "<xf numFmtId=\"14\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"
            + "<xf numFmtId=\"10\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"
            + "<xf numFmtId=\"12\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"
            + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"2\" borderId=\"0\" xfId=\"0\" applyFill=\"1\"/>"
            + "<xf numFmtId=\"164\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"
            + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"3\" borderId=\"0\" xfId=\"0\" applyFill=\"1\"/></cellXfs>"
            + "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles>"
            + "<dxfs count=\"0\"/><tableStyles count=\"0\" defaultTableStyle=\"TableStyleMedium2\"/></styleSheet>";

        static string ThemeXml
        {
            get
            {
                string Clr(string name, string hex) => $"<a:{name}><a:srgbClr val=\"{hex}\"/></a:{name}>";
                string Fills() => "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
                return $"<a:theme {NsA} name=\"Office Theme\"><a:themeElements><a:clrScheme name=\"Office\">"
                    + "<a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1><a:lt1><a:sysClr val=\"window\" lastClr=\"FFFFFF\"/></a:lt1>"
                    + Clr("dk2", "44546A") + Clr("lt2", "E7E6E6") + Clr("accent1", "4472C4") + Clr("accent2", "ED7D31") + Clr("accent3", "A5A5A5")
                    + Clr("accent4", "FFC000") + Clr("accent5", "5B9BD5") + Clr("accent6", "70AD47") + Clr("hlink", "0563C1") + Clr("folHlink", "954F72")
                    + "</a:clrScheme><a:fontScheme name=\"Office\">"
                    + "<a:majorFont><a:latin typeface=\"Calibri Light\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>"
                    + "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>"
                    + "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + Fills() + Fills() + Fills() + "</a:fillStyleLst>"
                    + "<a:lnStyleLst><a:ln w=\"6350\">" + Fills() + "</a:ln><a:ln w=\"12700\">" + Fills() + "</a:ln><a:ln w=\"19050\">" + Fills() + "</a:ln></a:lnStyleLst>"
                    + "<a:effectStyleLst><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle></a:effectStyleLst>"
                    + "<a:bgFillStyleLst>" + Fills() + Fills() + Fills() + "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";
            }
        }
    }
}
