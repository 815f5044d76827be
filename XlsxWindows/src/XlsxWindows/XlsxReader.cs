/*
 * Holds the state shared while reading a spreadsheet package: the open document, options,
 * per-sheet MyWorksheet objects, unmanaged dispatch and drawing pointers, scale, rotation and
 * offset accumulators, and name lookup tables. The constructor creates the options, the empty name
 * dictionaries and an en-US culture, and clears the parent brush and the unsaved-cell flag; other
 * fields keep their type defaults.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office.Drawing;

namespace XlsxWindows
{
    class XlsxReader
    {
        public SpreadsheetDocument XlsxDoc;
        public XlsxOptions Options;

        public MyWorksheet[] MySheets;

        public unsafe _INFODISPATCH* pInfoDispatch;
        public unsafe _LOADDISPATCH* pLoadDispatch;
        public int bFromInfo = 0;
        public int nTotalPages;
        public double dScaleFactorX;
        public double dScaleFactorY;
        public double dAccumRotation;
        public double dAccumOffsetX;
        public double dAccumOffsetY;
        /// <summary>
        /// Readonly fixes only the references, so these points can change only in place, through
        /// their fields or op_Assign.
        /// </summary>
        public readonly XLSXPOINT ParentOrigin = new XLSXPOINT();
        public readonly XLSXPOINT ParentCenter = new XLSXPOINT();
        public unsafe tagLOGBRUSH* pParentBrush;
        public unsafe RasterDrawing.Engine* engineDispatchUtil;
        public int bShowHidden;
        public int bClipCells;
        public int nCurrWorksheet;
        public int bDrawNoneSavedCells;
        public System.Globalization.CultureInfo culture;
        public Dictionary<string, string> definedNames;
        public Dictionary<string, string> sheetNames;

        public unsafe XlsxReader()
        {
            Options = new XlsxOptions();
            bDrawNoneSavedCells = 0;
            pParentBrush = null;
            definedNames = new Dictionary<string, string>();
            sheetNames = new Dictionary<string, string>();
            // A fixed en-US culture keeps number and date handling the same whatever the machine's
            // regional settings are.
            culture = new System.Globalization.CultureInfo("en-US");
        }

    }
}
