/*
 * Plain data types that carry spreadsheet rendering state: page and resolution options, cell
 * ranges, sheet extents, rectangles, merged-cell status, text runs with fonts, per-object records
 * and number formats. None holds logic beyond constructors, which allocate nested objects so
 * callers can assign their fields without null checks. Reference-typed fields that no constructor
 * sets start as null.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Drawing;

using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Drawing.Charts;


using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Windows = System.Windows;

using System.Drawing.Drawing2D;
using System.Numerics;

namespace XlsxWindows
{
    class XlsxOptions
    {
        public double dPageWidth, dPageHeight;
        public uint uPageNumber;
        public uint uXResolution, uYResolution;
        public uint uFlags;
        public RASTERIZEDOC_SIZEMODE uSizeMode;
    }

    /// <summary>
    /// Row bounds are uint while column bounds are UInt16, so a column index here cannot exceed
    /// 65535.
    /// </summary>
    class MyCellBounds
    {
        public uint RowFirst;
        public uint RowLast;
        public UInt16 ColFirst;
        public UInt16 ColLast;
    }

    class XlsxSheetBounds
    {
        public MyCellBounds CellsBounds;
        public MyCellBounds TotalSheetBounds;
        /// <summary>
        /// Both bounds objects are created up front, so their row and column fields start at zero
        /// rather than the references being null.
        /// </summary>
        public XlsxSheetBounds()
        {
            CellsBounds = new MyCellBounds();
            TotalSheetBounds = new MyCellBounds();
        }
    }


    class XlsxRect
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;
    }

    class MyMergedCell
    {
        public MyCellBounds MergeCellsRef;
        public byte bAllEmpty;
        public byte bRendered;
        public int nRightStyleIndex;
        /// <summary>
        /// A new merge record starts flagged as all-empty and not yet rendered, with style index 0;
        /// the byte flags are used as 0/1 values.
        /// </summary>
        public MyMergedCell()
        {
            bAllEmpty = 1;
            bRendered = 0;
            nRightStyleIndex = 0;
        }
    }
    class MyCellText
    {
        public List<string> Strings;
        public List<DocumentFormat.OpenXml.Spreadsheet.Font> Fonts;
        /// <summary>
        /// Both lists start empty but non-null, so entries can be added directly.
        /// </summary>
        public MyCellText()
        {
            Strings = new List<string>();
            Fonts = new List<DocumentFormat.OpenXml.Spreadsheet.Font>();
        }
    }

    class XlsxObject
    {
        public XLSXSHAPETYPE ShapeType;
        public OpenXmlElement Element;
        public float xPos, yPos, fWidth, fHeight;
        public uint uRow;
        public UInt16 uCol;
        public int bMerged;
        public MyCellBounds CellBounds;
        public MyMergedCell MyMergeCell;
        public MyCellText CellText;
        public string FormatString;            //Numberformat for current cell
        public int nCellFormatType;
        public double dResFormulaVal;
        public string strFormulaValue;
        /// <summary>
        /// Formula-related flags are ints used as 0/1; the value-set flag and numeric result begin
        /// at 0.
        /// </summary>
        public int bFormulaValSet;
        public int bIsHiddColOffsetAdded;
        public int bIsInvisible;
        /// <summary>
        /// Only CellBounds, MyMergeCell and CellText are allocated here; Element, FormatString and
        /// strFormulaValue stay null until assigned.
        /// </summary>
        public XlsxObject()
        {
            CellBounds = new MyCellBounds();
            MyMergeCell = new MyMergedCell();
            CellText = new MyCellText();
            bFormulaValSet = 0;
            dResFormulaVal = 0;
            bIsHiddColOffsetAdded = 0;
            bIsInvisible = 0;
        }
    }

    /// <summary>
    /// Field names follow the Win32 LOGFONT structure, with the face name held as a string.
    /// </summary>
    class MyLogFont
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        public string lfFaceName;
    }
    class MyCellFormat
    {
        public int FormatIndex;
        public string FormatString;

        /// <summary>
        /// Both values are stored exactly as passed, with no validation.
        /// </summary>
        public MyCellFormat(int FormatIndex, string FormatString)
        {
            this.FormatIndex = FormatIndex;
            this.FormatString = FormatString;
        }
	}
}
