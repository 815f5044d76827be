using DocumentFormat.OpenXml.Spreadsheet;

/// <summary>
/// The built-in table styles that a workbook names without defining, one stylesheet each: its
/// first table style, whose parts point into its own differential formats. Only the default
/// style, TableStyleMedium2, is held, with the parts the renderer asks for: a header row filled
/// in accent 1 with bold light text, a bold totals row under a double line, banded rows in a
/// light tint of accent 1, and thin light accent-1 edges and row lines.
/// </summary>
static class PredefinedTableStyles
{
    const string Edge = "<x:color theme=\"4\" tint=\"0.39997558519241921\"/>";
    const string Band = "<x:fill><x:patternFill patternType=\"solid\"><x:fgColor theme=\"4\" tint=\"0.79998168889431442\"/><x:bgColor theme=\"4\" tint=\"0.79998168889431442\"/></x:patternFill></x:fill>";

    internal static readonly Stylesheet[] predefinedStylesheet =
    {
        new Stylesheet("<x:styleSheet xmlns:x=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><x:dxfs count=\"5\">"
            + "<x:dxf><x:font><x:color theme=\"1\"/></x:font><x:border><x:left style=\"thin\">" + Edge + "</x:left><x:right style=\"thin\">" + Edge
            + "</x:right><x:top style=\"thin\">" + Edge + "</x:top><x:bottom style=\"thin\">" + Edge + "</x:bottom><x:horizontal style=\"thin\">" + Edge + "</x:horizontal></x:border></x:dxf>"
            + "<x:dxf><x:font><x:b/><x:color theme=\"0\"/></x:font><x:fill><x:patternFill patternType=\"solid\"><x:fgColor theme=\"4\"/><x:bgColor theme=\"4\"/></x:patternFill></x:fill></x:dxf>"
            + "<x:dxf><x:font><x:b/><x:color theme=\"1\"/></x:font><x:border><x:top style=\"double\"><x:color theme=\"4\"/></x:top></x:border></x:dxf>"
            + "<x:dxf>" + Band + "</x:dxf>"
            + "<x:dxf>" + Band + "</x:dxf>"
            + "</x:dxfs><x:tableStyles count=\"1\"><x:tableStyle name=\"TableStyleMedium2\" pivot=\"0\" count=\"5\">"
            + "<x:tableStyleElement type=\"wholeTable\" dxfId=\"0\"/><x:tableStyleElement type=\"headerRow\" dxfId=\"1\"/>"
            + "<x:tableStyleElement type=\"totalRow\" dxfId=\"2\"/><x:tableStyleElement type=\"firstRowStripe\" dxfId=\"3\"/>"
            + "<x:tableStyleElement type=\"firstColumnStripe\" dxfId=\"4\"/></x:tableStyle></x:tableStyles></x:styleSheet>")
    };
}
