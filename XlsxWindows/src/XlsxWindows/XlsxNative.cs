using System;
using System.Runtime.InteropServices;

namespace XlsxWindows
{
    /// <summary>
    /// The caller's option block, by offset: 8 and 16 page width and height in inches, 24
    /// page number, 28 and 32 resolutions, 36 load flags, 40 size mode. The int at 0 is not read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct _XLSXOPTIONS
    {
        public int Reserved;
        public double dWidth;
        public double dHeight;
        public uint uPageNumber;
        public uint uXResolution;
        public uint uYResolution;
        public uint uLoadFlags;
        public RASTERIZEDOC_SIZEMODE uSizeMode;
    }

    /// <summary>
    /// What the info pass hands the host between calls: GCHandles of the sheet array, the defined
    /// names, the sheet names and the open document, then the page count. The handles are
    /// pointer-sized; the int at the start is not read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct NativeFilterData
    {
        public int Reserved;
        public IntPtr hMySheets;
        public IntPtr hDefinedNames;
        public IntPtr hSheetNames;
        public IntPtr hXlsxDoc;
        public int nWorkSheetCount;
    }

    /// <summary>
    /// The metadata block: eight 128-character slots after a 4-byte field the filter leaves alone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    unsafe struct _METADATA
    {
        public int Reserved;
        public fixed char Title[128];
        public fixed char Subject[128];
        public fixed char Creator[128];
        public fixed char Keywords[128];
        public fixed char Revision[128];
        public fixed char LastModifiedBy[128];
        public fixed char Created[128];
        public fixed char Modified[128];
    }

    enum _MYXLSXBRUSHTYPE
    {
        FILL_SOLID = 0
    }

    /// <summary>
    /// dwFillType: 0 solid, 1 no fill, 2 hatched. A solid brush's colour is in
    /// dwColourOrHatchStyle; a hatched brush has its line colour there, its background in dwColour
    /// and its hatch style in dwExtraInfo.
    /// </summary>
    struct NativeBrush
    {
        public int dwFillType;
        public int dwColourOrHatchStyle;
        public int dwColour;
        public int dwExtraInfo;
    }

    /// <summary>
    /// Four doubles, 32 bytes. The helpers that fill it leave the width in rRight and the height in
    /// rBottom.
    /// </summary>
    struct NativeRect
    {
        public double rLeft;
        public double rTop;
        public double rRight;
        public double rBottom;
    }

    enum XLSXSHAPETYPE
    {
        CELL = 0,
        IMAGE = 1,
        TABLE = 2
    }

    /// <summary>
    /// One printed page of a sheet, in pixels: the page shows sheet x from -fHdr to -fHdr + fWidth
    /// and sheet y from -fVer to -fVer + fHeight, so adding fHdr and fVer to a sheet point gives
    /// its place on the page.
    /// </summary>
    struct _PAGEINFO
    {
        public int fHdr;
        public int fVer;
        public int fWidth;
        public int fHeight;
    }

    /// <summary>
    /// A shape's frame as the matrix helpers read it, by offset: offset and size at 32 to 56,
    /// rotation in degrees at 132, horizontal and vertical flip flags at 136 and 140.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 144)]
    struct _MYSHAPE
    {
        [FieldOffset(32)] public double dOffsetX;
        [FieldOffset(40)] public double dOffsetY;
        [FieldOffset(48)] public double dWidth;
        [FieldOffset(56)] public double dHeight;
        [FieldOffset(132)] public float fRotation;
        [FieldOffset(136)] public int bFlipH;
        [FieldOffset(140)] public int bFlipV;
    }

    struct _XLSDATETIME
    {
        public int _wYear;
        public int _bMonth;
        public int _bDay;
        public int _bHour;
        public int _bMinute;
        public int _bSecond;
        public int _n10ths;
    }

    /// <summary>
    /// A pie in the ellipse of width by height at the origin; angles are in degrees, clockwise
    /// from the x axis, and the sections follow one another from the start angle.
    /// </summary>
    unsafe struct _PIECHART
    {
        public double _dOrigAngleStart;
        public int _nSectionCount;
        public _PIECHART_SECTION* _pPieChartSections;
        public double _dWidth;
        public double _dHeight;
        public double _dOriginX;
        public double _dOriginY;
    }

    /// <summary>
    /// One slice, 0x48 bytes: its sweep, the point where it ends on the ellipse, its value and its
    /// fill colour.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 0x48)]
    struct _PIECHART_SECTION
    {
        public double _sAngleRng_dSweep;
        public double _dCx;
        public double _dCy;
        public double _dValue;
        public uint _clrFill;
    }
}
