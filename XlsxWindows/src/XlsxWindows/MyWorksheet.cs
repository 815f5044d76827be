/*
 * Holds the state for one worksheet: the OpenXml Worksheet, its bounds and size, sorted lists of
 * cells, tables and shapes, merged cells, default formats and fonts, and page-layout data. The
 * constructor only sets starting values and never reads the sheet or fills the lists.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace XlsxWindows
{
    class MyWorksheet
    {

        public Worksheet WrkSheet;
        public XlsxSheetBounds MySheetBounds;
        public XlsxRect rcSheetSize;
        public List<XlsxObject> SortedCells;
        public List<XlsxObject> SortedTables;
        public List<XlsxObject> SortedShapes;
        public List<MyMergedCell> MyMergedCells;
        public List<MyCellFormat> DefaultCellFormats;
        public CellFormat DefaultCellXf;
        public int nFirstPage;
        public int xCellTextMin;
        public int xCellTextMax;
        public double dDefRowHeight;
        public double dDefColWidth;
        public int bMemory;
        public uint clBackColor;
        public MyLogFont NormalFont;
        public MyLogFont MajorFont;
        public MyLogFont MinorFont;
        public int bShowZeros;
        public int bParseExtList;
        /// <summary>
        /// Unmanaged page array paired with nNumPages; the constructor starts it null with a count
        /// of zero, so the count should be checked before indexing.
        /// </summary>
        public unsafe _PAGEINFO* pPages;
        public int nNumPages;
        public int nCurrPage;
        public double dPrintScale;

        public unsafe MyWorksheet()
        {
            MySheetBounds = new XlsxSheetBounds();
            rcSheetSize = new XlsxRect();
            SortedCells = new List<XlsxObject>();
            SortedTables = new List<XlsxObject>();
            SortedShapes = new List<XlsxObject>();
            MyMergedCells = new List<MyMergedCell>();
            // Starting defaults of 15 and 8 stay until other code replaces them; the integer flags
            // use 1 for on and 0 for off, so zeros are shown and extension lists are not parsed by
            // default.
            dDefRowHeight = 15;
            dDefColWidth = 8;
            bMemory = 1;
            NormalFont = new MyLogFont();
            MajorFont = new MyLogFont();
            MinorFont = new MyLogFont();
            bShowZeros = 1;
            bParseExtList = 0;
            nNumPages = 0;
            pPages = null;
            dPrintScale = 1.0f;

        }
    }
}
