using System;
using System.Collections.Generic;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Spreadsheet;
using RasterDrawing;
using XlsxWindows;

partial class Module1
{
    // The table outline. Each piece is drawn with a border of the table's style: the outer edges
    // and corners from the whole-table part, the line under the header row from the header-row
    // part, and the lines above and below the totals row from the totals-row part (the one below
    // over the table's bottom edge). A corner is the
    // square join where a horizontal border meets a side, drawn only for borders wider than one
    // pixel. Every piece returns 1 when drawn or when its border or row is absent. The numbers
    // name the table's edges as GetTableEdges gives them: 0 left, 1 top, 2 right, 3 bottom, 4 the
    // bottom of the header row, 5 the top of the totals row.

    internal static unsafe int DrawRacetrackAxisTopLine(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject)
    {
        int hr = DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 0, 0, 1, 2, 1, 0);
        return (1 != hr) ? hr : DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.HeaderRow, 3, 0, 4, 2, 4, 4);
    }

    internal static unsafe int DrawRacetrackAxisBottomLine(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject)
    {
        int hr = DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 3, 0, 3, 2, 3, 0);
        if (1 == hr)
            hr = DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 0, 0, 5, 2, 5, 5);
        return (1 != hr) ? hr : DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 3, 0, 3, 2, 3, 5);
    }

    internal static unsafe int DrawRacetrackAxisLeftLine(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 1, 0, 1, 0, 3, 0);

    internal static unsafe int DrawRacetrackAxisRightLine(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 2, 2, 1, 2, 3, 0);

    internal static unsafe int DrawRacetrackTopLeftCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 0, 0, 1, 0, 1, 0);

    internal static unsafe int DrawRacetrackTopRightCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 0, 2, 1, 2, 1, 0);

    internal static unsafe int DrawRacetrackBottomLeftCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 3, 0, 3, 0, 3, 0);

    internal static unsafe int DrawRacetrackBottomRightCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.WholeTable, 3, 2, 3, 2, 3, 0);

    internal static unsafe int DrawRacetrackTopLeftBottomCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.HeaderRow, 3, 0, 4, 0, 4, 4);

    internal static unsafe int DrawRacetrackTopRightBottomCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.HeaderRow, 3, 2, 4, 2, 4, 4);

    internal static unsafe int DrawRacetrackBottomLeftTopCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 0, 0, 5, 0, 5, 5);

    internal static unsafe int DrawRacetrackBottomRightTopCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 0, 2, 5, 2, 5, 5);

    internal static unsafe int DrawRacetrackBottomLeftBottomCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 3, 0, 3, 0, 3, 5);

    internal static unsafe int DrawRacetrackBottomRightBottomCorner(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject) =>
        DrawRacetrackPiece(Xlsx, MySheet, engineDispatch, TableObject, TableStyleValues.TotalRow, 3, 2, 3, 2, 3, 5);

    /// <summary>
    /// One piece of the outline, from edge (nX1, nY1) to edge (nX2, nY2), along border nSide of
    /// the style part. nRow 4 draws it only with a header row, 5 only with a totals row, 0 always.
    /// </summary>
    internal static unsafe int DrawRacetrackPiece(XlsxReader Xlsx, MyWorksheet MySheet, Engine* engineDispatch, XlsxObject TableObject, TableStyleValues Part, int nSide, int nX1, int nY1, int nX2, int nY2, int nRow)
    {
        double* e = stackalloc double[6];
        GetTableEdges(Xlsx, MySheet, TableObject, e);
        if (nRow > 0 && e[nRow] < 0)
        {
            return 1;
        }

        return DrawTableBorder(Xlsx, engineDispatch, TableObject, Part, nSide, e[nX1], e[nY1], e[nX2], e[nY2]);
    }

    /// <summary>
    /// The table's edges on the current page: left, top, right and bottom, then the bottom of the
    /// header row and the top of the totals row, each -1 when the table has no such row.
    /// </summary>
    internal static unsafe void GetTableEdges(XlsxReader Xlsx, MyWorksheet MySheet, XlsxObject TableObject, double* pEdges)
    {
        NativeRect rcFirst, rcLast;
        MyCellBounds Bounds = TableObject.CellBounds;
        Table SheetTable = (Table)TableObject.Element;
        _PAGEINFO* pPage = MySheet.pPages + MySheet.nCurrPage;

        GetCellRectangle(Xlsx, MySheet, (int)Bounds.RowFirst, (short)Bounds.ColFirst, &rcFirst);
        GetCellRectangle(Xlsx, MySheet, (int)Bounds.RowLast, (short)Bounds.ColLast, &rcLast);
        pEdges[0] = rcFirst.rLeft + pPage->fHdr;
        pEdges[1] = rcFirst.rTop + pPage->fVer;
        pEdges[2] = rcLast.rLeft + rcLast.rRight + pPage->fHdr;
        pEdges[3] = rcLast.rTop + rcLast.rBottom + pPage->fVer;
        pEdges[4] = (null == SheetTable.HeaderRowCount || 0 != SheetTable.HeaderRowCount.Value) ? pEdges[1] + rcFirst.rBottom : -1;
        pEdges[5] = (null != SheetTable.TotalsRowCount && 0 != SheetTable.TotalsRowCount.Value) ? rcLast.rTop + pPage->fVer : -1;
    }

    /// <summary>
    /// Draws a line along one border (nSide 0 top, 1 left, 2 right, 3 bottom) of a table style
    /// part, or, when both ends are the same point, the corner join there.
    /// </summary>
    internal static unsafe int DrawTableBorder(XlsxReader Xlsx, Engine* engineDispatch, XlsxObject TableObject, TableStyleValues Part, int nSide, double x1, double y1, double x2, double y2)
    {
        uint uWidth;
        int nStyle;
        Border TableBorder = FindTableStyleFormat(Xlsx, (Table)TableObject.Element, Part)?.GetFirstChild<Border>();
        BorderPropertiesType BorderProp = (0 == nSide) ? TableBorder?.TopBorder : (1 == nSide) ? TableBorder?.LeftBorder : (2 == nSide) ? (BorderPropertiesType)TableBorder?.RightBorder : TableBorder?.BottomBorder;

        if (x1 != x2 || y1 != y2)
        {
            return DrawBorderLine(Xlsx, engineDispatch, BorderProp, x1, y1, x2, y2);
        }
        if (GetBorderPen(Xlsx, BorderProp, &uWidth, &nStyle) == 0 || uWidth <= 1)
        {
            return 1;
        }

        uint uColor = (null != BorderProp.Color) ? GetSpreadsheetColorValue(Xlsx, BorderProp.Color) : 0xFF000000 | GetSysColor(8);
        Brush* pBrush = SetDrawBrush(engineDispatch, uColor, 0, 0, null);
        int hr = AddDrawRectangle(engineDispatch, null, pBrush, x1 - uWidth / 2.0, y1 - uWidth / 2.0, x1 + uWidth / 2.0, y1 + uWidth / 2.0);
        FreeDrawBrush(engineDispatch, pBrush, null);
        return hr;
    }

    /// <summary>
    /// The pen of a SpreadsheetML border: its width in pixels (1 for thin, hair and the plain
    /// dashes, 2 for the medium styles, 3 for thick and double, at 96 dpi) and its engine style
    /// (0 solid, 1 dash, 2 dot, 3 dash-dot, 4 dash-dot-dot). Returns 0 when there is no border.
    /// </summary>
    internal static unsafe int GetBorderPen(XlsxReader Xlsx, BorderPropertiesType BorderProp, uint* puWidth, int* pnStyle)
    {
        if (null == BorderProp || null == BorderProp.Style || BorderStyleValues.None == BorderProp.Style.Value)
        {
            return 0;
        }

        int nWidth = 1;
        *pnStyle = 0;
        switch (BorderProp.Style.Value)
        {
            case BorderStyleValues.Medium: nWidth = 2; break;
            case BorderStyleValues.Thick:
            case BorderStyleValues.Double: nWidth = 3; break;
            case BorderStyleValues.Dashed: *pnStyle = 1; break;
            case BorderStyleValues.Hair:
            case BorderStyleValues.Dotted: *pnStyle = 2; break;
            case BorderStyleValues.DashDot: *pnStyle = 3; break;
            case BorderStyleValues.DashDotDot: *pnStyle = 4; break;
            case BorderStyleValues.MediumDashed: nWidth = 2; *pnStyle = 1; break;
            case BorderStyleValues.MediumDashDot:
            case BorderStyleValues.SlantDashDot: nWidth = 2; *pnStyle = 3; break;
            case BorderStyleValues.MediumDashDotDot: nWidth = 2; *pnStyle = 4; break;
        }
        *puWidth = (uint)Math.Max(1, nWidth * (int)Xlsx.Options.uXResolution / 96);
        return 1;
    }

    // The chart painters. Each draws inside rcChart as GetTwoCellAnchorRect gives it: rLeft and
    // rTop are the corner, rRight and rBottom the width and height. They draw the chart area,
    // then the plot in its middle eight tenths, and return 1 or the engine's error code.

    /// <summary>
    /// A clustered bar or column chart: for each category a bar per series, from zero to the
    /// value, on a value axis from the smallest to the largest value (zero included). Columns grow
    /// up from the category axis; bars grow right from the value axis, first category at the
    /// bottom.
    /// </summary>
    internal static unsafe int RenderBarChart(XlsxReader Xlsx, Engine* engineDispatch, ChartSpace ChartSpace, NativeRect rcChart)
    {
        NativeRect rcPlot;
        double dMin, dMax;
        BarChart Bar = ChartSpace.GetFirstChild<Chart>().PlotArea.GetFirstChild<BarChart>();
        bool bHorizontal = null != Bar.BarDirection && BarDirectionValues.Bar == Bar.BarDirection.Val.Value;
        List<List<double>> Series = new List<List<double>>();
        List<OpenXmlElement> SeriesElements = new List<OpenXmlElement>(Bar.Elements<BarChartSeries>());
        int nCategories = ReadChartSeries(SeriesElements, Series, &dMin, &dMax);
        int hr = DrawChartFrame(Xlsx, engineDispatch, ChartSpace, rcChart, &rcPlot);
        if (1 != hr || 0 == nCategories)
        {
            return hr;
        }

        // Bars share each category's slot with the gap, which is a percentage of one bar.
        double dGap = (Bar.GetFirstChild<GapWidth>()?.Val?.Value ?? 150) / 100.0;
        double dSlot = (bHorizontal ? rcPlot.rBottom : rcPlot.rRight) / nCategories;
        double dBar = dSlot / (Series.Count + dGap);
        double dValueSize = bHorizontal ? rcPlot.rRight : rcPlot.rBottom;
        double dZero = (0 - dMin) / (dMax - dMin) * dValueSize;

        for (int s = 0; s < Series.Count && 1 == hr; s++)
        {
            Brush* pBrush = SetDrawBrush(engineDispatch, GetChartSeriesColor(Xlsx, SeriesElements[s], s), 0, 0, null);
            for (int c = 0; c < Series[s].Count && 1 == hr; c++)
            {
                double dFrom = dSlot * c + dBar * (dGap / 2 + s);
                double dValue = (Series[s][c] - dMin) / (dMax - dMin) * dValueSize;
                if (bHorizontal)
                {
                    double dBottom = rcPlot.rTop + rcPlot.rBottom - dFrom;
                    hr = AddDrawRectangle(engineDispatch, null, pBrush, rcPlot.rLeft + Math.Min(dZero, dValue), dBottom - dBar, rcPlot.rLeft + Math.Max(dZero, dValue), dBottom);
                }
                else
                {
                    double dBottom = rcPlot.rTop + rcPlot.rBottom;
                    hr = AddDrawRectangle(engineDispatch, null, pBrush, rcPlot.rLeft + dFrom, dBottom - Math.Max(dZero, dValue), rcPlot.rLeft + dFrom + dBar, dBottom - Math.Min(dZero, dValue));
                }
            }
            FreeDrawBrush(engineDispatch, pBrush, null);
        }

        return (1 == hr) ? DrawChartAxes(engineDispatch, rcPlot, dZero, bHorizontal) : hr;
    }

    /// <summary>
    /// A line chart: each series joins its values at the middles of the category slots, on the
    /// same value axis as the bar chart, with its line colour and width (2.25 points when none).
    /// </summary>
    internal static unsafe int RenderLineChart(XlsxReader Xlsx, Engine* engineDispatch, ChartSpace ChartSpace, NativeRect rcChart)
    {
        NativeRect rcPlot;
        double dMin, dMax;
        LineChart Line = ChartSpace.GetFirstChild<Chart>().PlotArea.GetFirstChild<LineChart>();
        List<List<double>> Series = new List<List<double>>();
        List<OpenXmlElement> SeriesElements = new List<OpenXmlElement>(Line.Elements<LineChartSeries>());
        int nCategories = ReadChartSeries(SeriesElements, Series, &dMin, &dMax);
        int hr = DrawChartFrame(Xlsx, engineDispatch, ChartSpace, rcChart, &rcPlot);
        if (1 != hr || 0 == nCategories)
        {
            return hr;
        }

        double dSlot = rcPlot.rRight / nCategories;
        double dZero = (0 - dMin) / (dMax - dMin) * rcPlot.rBottom;
        for (int s = 0; s < Series.Count && 1 == hr; s++)
        {
            L_POINTD[] Points = new L_POINTD[Series[s].Count];
            for (int c = 0; c < Series[s].Count; c++)
            {
                Points[c].x = rcPlot.rLeft + dSlot * (c + 0.5);
                Points[c].y = rcPlot.rTop + rcPlot.rBottom - (Series[s][c] - dMin) / (dMax - dMin) * rcPlot.rBottom;
            }
            var Outline = SeriesElements[s].GetFirstChild<ChartShapeProperties>()?.GetFirstChild<DocumentFormat.OpenXml.Drawing.Outline>();
            double dWidth = (Outline?.Width?.Value ?? 28575) * Xlsx.Options.uXResolution / 914400.0;
            Pen* pPen = SetDrawPen(engineDispatch, GetChartSeriesColor(Xlsx, SeriesElements[s], s), (uint)Math.Max(1, (int)(dWidth + .5)), 0, null);
            fixed (L_POINTD* pPoints = Points)
            {
                hr = AddDrawPolyLine(engineDispatch, pPen, pPoints, Points.Length);
            }
            FreeDrawPen(engineDispatch, pPen, null);
        }

        return (1 == hr) ? DrawChartAxes(engineDispatch, rcPlot, dZero, false) : hr;
    }

    /// <summary>
    /// A 3-D pie of the first series: the slices in turn, clockwise from the top turned by the
    /// view's y rotation, on an ellipse flattened by the sine of its x rotation (30 degrees when
    /// none), over a rim of the same slices darkened, one tenth of the width deep. Each slice has
    /// its data point's fill, else the theme's accent colours in turn.
    /// </summary>
    internal static unsafe int RenderPie3DChart(XlsxReader Xlsx, Engine* engineDispatch, ChartSpace ChartSpace, NativeRect rcChart)
    {
        NativeRect rcPlot;
        _PIECHART PieChart;
        Chart Chart = ChartSpace.GetFirstChild<Chart>();
        PieChartSeries Series = Chart.PlotArea.GetFirstChild<Pie3DChart>().GetFirstChild<PieChartSeries>();
        List<double> Values = (null != Series) ? GetChartSeriesValues(Series) : new List<double>();
        double dSum = 0;

        foreach (double dValue in Values)
        {
            dSum += Math.Abs(dValue);
        }
        int hr = DrawChartFrame(Xlsx, engineDispatch, ChartSpace, rcChart, &rcPlot);
        if (1 != hr || 0 == dSum)
        {
            return hr;
        }

        double dTilt = Math.Sin((Chart.View3D?.RotateX?.Val?.Value ?? 30) * Math.PI / 180);
        double dScale = Math.Min(1.0, rcPlot.rBottom / (rcPlot.rRight * (dTilt + 0.1)));
        PieChart._dWidth = rcPlot.rRight * dScale;
        PieChart._dHeight = PieChart._dWidth * dTilt;
        PieChart._dOriginX = rcPlot.rLeft + (rcPlot.rRight - PieChart._dWidth) / 2;
        PieChart._dOriginY = rcPlot.rTop + (rcPlot.rBottom - PieChart._dHeight - PieChart._dWidth * 0.1) / 2;
        PieChart._dOrigAngleStart = (Chart.View3D?.RotateY?.Val?.Value ?? 0) - 90.0;
        PieChart._nSectionCount = Values.Count;
        _PIECHART_SECTION* pSections = stackalloc _PIECHART_SECTION[Values.Count];
        PieChart._pPieChartSections = pSections;

        for (int i = 0; i < Values.Count; i++)
        {
            NativeBrush PointBrush = default(NativeBrush);
            var Point = FindDataPoint(Series, i);
            pSections[i]._dValue = Values[i];
            pSections[i]._sAngleRng_dSweep = 360.0 * Math.Abs(Values[i]) / dSum;
            pSections[i]._clrFill = (null != Point && ApplyChartShapeFill(Xlsx, Point, &PointBrush) != 0 && 0 == PointBrush.dwFillType)
                ? (uint)PointBrush.dwColourOrHatchStyle : GetThemeColor(Xlsx, 4 + i % 6);
        }
        ComputePieSectionCenters(&PieChart);

        // The rim first, then the top; a slice runs from where the one before it ended. The engine
        // sweeps counterclockwise from the start point, so each slice is passed end first.
        double dDepth = PieChart._dWidth * 0.1;
        for (int nLayer = 0; nLayer < 2 && 1 == hr; nLayer++)
        {
            double dShift = (0 == nLayer) ? dDepth : 0;
            double dAngle = PieChart._dOrigAngleStart * Math.PI / 180;
            double xStart = Math.Cos(dAngle) * PieChart._dWidth / 2 + PieChart._dOriginX + PieChart._dWidth / 2;
            double yStart = Math.Sin(dAngle) * PieChart._dHeight / 2 + PieChart._dOriginY + PieChart._dHeight / 2;
            for (int i = 0; i < Values.Count && 1 == hr; i++)
            {
                uint uColor = (0 == nLayer) ? DarkenColor(pSections[i]._clrFill, 64) : pSections[i]._clrFill;
                Brush* pBrush = SetDrawBrush(engineDispatch, uColor, 0, 0, null);
                hr = AddDrawPie(engineDispatch, null, pBrush, PieChart._dOriginX, PieChart._dOriginY + dShift, PieChart._dOriginX + PieChart._dWidth, PieChart._dOriginY + PieChart._dHeight + dShift,
                    pSections[i]._dCx, pSections[i]._dCy + dShift, xStart, yStart + dShift);
                FreeDrawBrush(engineDispatch, pBrush, null);
                xStart = pSections[i]._dCx;
                yStart = pSections[i]._dCy;
            }
        }

        return hr;
    }

    /// <summary>
    /// A series' values by point index, from its cached or literal numbers; missing points are 0.
    /// </summary>
    internal static List<double> GetChartSeriesValues(OpenXmlElement Series)
    {
        List<double> Values = new List<double>();
        var ValueElement = Series.GetFirstChild<DocumentFormat.OpenXml.Drawing.Charts.Values>();
        OpenXmlElement Numbers = (OpenXmlElement)ValueElement?.GetFirstChild<NumberReference>()?.NumberingCache ?? ValueElement?.GetFirstChild<NumberLiteral>();

        if (null != Numbers)
        {
            foreach (NumericPoint Point in Numbers.Elements<NumericPoint>())
            {
                int nPoint = (int)Point.Index.Value;
                while (Values.Count <= nPoint)
                {
                    Values.Add(0);
                }
                Values[nPoint] = double.Parse(Point.NumericValue.Text, CultureInfo.InvariantCulture);
            }
        }

        return Values;
    }

    /// <summary>
    /// Reads each series' values into Series and gives the smallest and largest value, zero
    /// included and never equal; returns the category count.
    /// </summary>
    internal static unsafe int ReadChartSeries(List<OpenXmlElement> SeriesElements, List<List<double>> Series, double* pdMin, double* pdMax)
    {
        int nCategories = 0;

        *pdMin = 0;
        *pdMax = 0;
        foreach (OpenXmlElement SeriesElement in SeriesElements)
        {
            List<double> Values = GetChartSeriesValues(SeriesElement);
            Series.Add(Values);
            nCategories = Math.Max(nCategories, Values.Count);
            foreach (double dValue in Values)
            {
                *pdMin = Math.Min(*pdMin, dValue);
                *pdMax = Math.Max(*pdMax, dValue);
            }
        }
        if (*pdMax == *pdMin)
        {
            *pdMax = *pdMin + 1;
        }

        return nCategories;
    }

    /// <summary>
    /// The series' own fill (for a line, its outline's fill), else the theme's accent colours in
    /// turn.
    /// </summary>
    internal static unsafe uint GetChartSeriesColor(XlsxReader Xlsx, OpenXmlElement Series, int nSeries)
    {
        NativeBrush SeriesBrush = default(NativeBrush);
        ChartShapeProperties ShapeProperties = Series.GetFirstChild<ChartShapeProperties>();
        var OutlineFill = ShapeProperties?.GetFirstChild<DocumentFormat.OpenXml.Drawing.Outline>()?.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();

        if (Series is LineChartSeries && null != OutlineFill)
        {
            ConvertSolidFill(Xlsx, OutlineFill, &SeriesBrush);
            return (uint)SeriesBrush.dwColourOrHatchStyle;
        }
        if (!(Series is LineChartSeries) && null != ShapeProperties && ApplyChartShapeFill(Xlsx, ShapeProperties, &SeriesBrush) != 0 && 0 == SeriesBrush.dwFillType)
        {
            return (uint)SeriesBrush.dwColourOrHatchStyle;
        }

        return GetThemeColor(Xlsx, 4 + nSeries % 6);
    }

    /// <summary>
    /// The shape properties of a pie's data point with the given index, or null.
    /// </summary>
    internal static ChartShapeProperties FindDataPoint(PieChartSeries Series, int nPoint)
    {
        foreach (DataPoint Point in Series.Elements<DataPoint>())
        {
            if (null != Point.Index && nPoint == (int)Point.Index.Val.Value)
            {
                return Point.ChartShapeProperties;
            }
        }

        return null;
    }

    /// <summary>
    /// Fills the chart area with the chart's own fill, white when it has none, with a light grey
    /// edge, and gives the plot rectangle (corner, width and height) in its middle eight tenths.
    /// </summary>
    internal static unsafe int DrawChartFrame(XlsxReader Xlsx, Engine* engineDispatch, ChartSpace ChartSpace, NativeRect rcChart, NativeRect* prcPlot)
    {
        NativeBrush AreaBrush = default(NativeBrush);
        ChartShapeProperties ShapeProperties = ChartSpace.GetFirstChild<ChartShapeProperties>();
        uint uFill = (null != ShapeProperties && ApplyChartShapeFill(Xlsx, ShapeProperties, &AreaBrush) != 0 && 0 == AreaBrush.dwFillType)
            ? (uint)AreaBrush.dwColourOrHatchStyle : 0xFFFFFFFF;

        prcPlot->rLeft = rcChart.rLeft + rcChart.rRight * 0.1;
        prcPlot->rTop = rcChart.rTop + rcChart.rBottom * 0.1;
        prcPlot->rRight = rcChart.rRight * 0.8;
        prcPlot->rBottom = rcChart.rBottom * 0.8;

        Pen* pPen = SetDrawPen(engineDispatch, 0xFFD9D9D9, 1, 0, null);
        Brush* pBrush = SetDrawBrush(engineDispatch, uFill, 0, 0, null);
        int hr = AddDrawRectangle(engineDispatch, pPen, pBrush, rcChart.rLeft, rcChart.rTop, rcChart.rLeft + rcChart.rRight, rcChart.rTop + rcChart.rBottom);
        FreeDrawBrush(engineDispatch, pBrush, null);
        FreeDrawPen(engineDispatch, pPen, null);
        return hr;
    }

    /// <summary>
    /// The value axis along the plot's left (bottom for bars) edge and the category axis through
    /// zero, in grey.
    /// </summary>
    internal static unsafe int DrawChartAxes(Engine* engineDispatch, NativeRect rcPlot, double dZero, bool bHorizontal)
    {
        double dRight = rcPlot.rLeft + rcPlot.rRight;
        double dBottom = rcPlot.rTop + rcPlot.rBottom;
        Pen* pPen = SetDrawPen(engineDispatch, 0xFF868686, 1, 0, null);
        int hr;

        if (bHorizontal)
        {
            hr = AddDrawLine(engineDispatch, pPen, rcPlot.rLeft, dBottom, dRight, dBottom);
            if (1 == hr)
                hr = AddDrawLine(engineDispatch, pPen, rcPlot.rLeft + dZero, rcPlot.rTop, rcPlot.rLeft + dZero, dBottom);
        }
        else
        {
            hr = AddDrawLine(engineDispatch, pPen, rcPlot.rLeft, rcPlot.rTop, rcPlot.rLeft, dBottom);
            if (1 == hr)
                hr = AddDrawLine(engineDispatch, pPen, rcPlot.rLeft, dBottom - dZero, dRight, dBottom - dZero);
        }
        FreeDrawPen(engineDispatch, pPen, null);
        return hr;
    }
}
