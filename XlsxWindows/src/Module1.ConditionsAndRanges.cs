/*
 * Evaluates the conditional-formatting and range-function parts of cell formulas for an XLSX
 * reader. Conditional formatting lookups walk the worksheet's ConditionalFormatting elements and
 * match the cell against each sqref reference. FindDifferentialFormat then tests each rule's
 * formula through EvaluateCondition to pick a DifferentialFormat from the stylesheet. Range
 * helpers scan the current worksheet's SortedCells to sum, minimise or maximise a one-row or
 * one-column range, or copy values into a caller-supplied buffer and quicksort them. Condition and
 * branch helpers parse formula text by commas and parenthesis depth, and EvaluateFormula handles
 * IF and IFERROR before falling back to EvaluateExpression.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;

internal partial class Module1
{
    /// <summary>
    /// Walks the rules of one ConditionalFormatting element in document order and stops at the
    /// first rule whose first Formula child evaluates non-zero; rules with no Formula are skipped.
    /// colOff and rowOff are the cell's distance from the top-left of the matched reference and are
    /// passed to EvaluateCondition. Returns null when no rule matches or when the matching rule has
    /// no FormatId.
    /// </summary>
    internal static DifferentialFormat FindDifferentialFormat(XlsxWindows.XlsxReader Xlsx, ConditionalFormatting condFormat, int colOff, int rowOff, int nIndex)
{
    Stylesheet StylesheetInstance = Xlsx.XlsxDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
    DifferentialFormat result = null;
    ConditionalFormattingRule cRule = condFormat.GetFirstChild<ConditionalFormattingRule>();

    if ((object)cRule != null)
    {
        Formula fml;

        do
        {
            fml = cRule.GetFirstChild<Formula>();
            if ((object)fml != null && EvaluateCondition(Xlsx, fml.InnerText, colOff, rowOff, nIndex) != 0)
                break;

            cRule = cRule.NextSibling<ConditionalFormattingRule>();
        }
        while ((object)cRule != null);

        if ((object)cRule != null && (object)cRule.FormatId != null)
        {
            // FormatId is a zero-based index into the stylesheet's DifferentialFormats children,
            // so FormatId 2 selects the third element.
            result = (DifferentialFormat)StylesheetInstance.DifferentialFormats.ChildElements[(int)DocumentFormat.OpenXml.UInt32Value.ToUInt32((UInt32Value)cRule.FormatId)];
        }
    }
    return result;
}

    /// <summary>
    /// Finds the number format code that conditional formatting applies to a cell on MySheet, or
    /// null. Each reference in each ConditionalFormatting element is tested for whether it covers
    /// the cell, and the first covering reference whose rules give a DifferentialFormat with a
    /// NumberingFormat FormatCode supplies the result.
    /// </summary>
    internal static string GetCellNumberFormatCode(XlsxWindows.XlsxReader Xlsx, XlsxWindows.MyWorksheet MySheet, int nIndex, Cell TempCell)
{
    string conditionRange;
    ConditionalFormatting CondFormat;
    ushort TempCol;
    ushort TempRow;
    int Error = 0;

    // Row and column come from the cell's own reference text, parsed the same way as the sqref
    // endpoints below, so the numbers compare directly.
    TempRow = GetRowFromReference((string)TempCell.CellReference);
    TempCol = GetColumnFromReference((string)TempCell.CellReference);
    CondFormat = MySheet.WrkSheet.GetFirstChild<ConditionalFormatting>();

    // Error ends the outer walk: once a covering reference yields no number format, later
    // ConditionalFormatting elements are not searched.
    while ((object)CondFormat != null && Error == 0)
    {
        foreach (StringValue ConditionRef in CondFormat.SequenceOfReferences.Items)
        {
            conditionRange = ConditionRef.ToString();
            DifferentialFormat sFormat;
            
            // A reference with a colon is a rectangle and is split at the first colon into its two
            // corner references.
            if (conditionRange.Contains(":"))
            {
                int nPos = conditionRange.IndexOf(":");
                string strStart = conditionRange.Substring(0, nPos);
                string strEnd = conditionRange.Substring(nPos + 1, conditionRange.Length - nPos - 1);
                ushort StartRow = GetRowFromReference(strStart);
                ushort StartCol = GetColumnFromReference(strStart);
                ushort EndRow = GetRowFromReference(strEnd);
                ushort EndCol = GetColumnFromReference(strEnd);

                // Cells outside the rectangle move on to the next reference; continue also skips
                // the single-cell test below, which is meant for references without a colon.
                if ((uint)TempRow < (uint)StartRow || (uint)TempRow > (uint)EndRow || (uint)TempCol < (uint)StartCol || (uint)TempCol > (uint)EndCol)
                    continue;

                // Offsets are measured from the rectangle's top-left corner: cell C4 inside B2:D5
                // is one column and two rows from B2, giving colOff 1 and rowOff 2.
                sFormat = FindDifferentialFormat(Xlsx, CondFormat, TempCol - StartCol, TempRow - StartRow, nIndex);
                if ((object)sFormat != null)
                {
                    NumberingFormat newFormat = sFormat.GetFirstChild<NumberingFormat>();
                    if ((object)newFormat != null && (object)newFormat.FormatCode != null)
                    {
                        return (string)newFormat.FormatCode.Value.Clone();
                    }
                }

                // Reached when the rectangle covers the cell but no rule supplies a format code;
                // break leaves this element's references and Error stops the outer loop.
                Error = 1;
                break;
            }

            // A reference without a colon names one cell, which must match exactly, so both
            // offsets passed on are zero.
            ushort TempRow2 = GetRowFromReference(conditionRange);
            ushort TempCol2 = GetColumnFromReference(conditionRange);
            if ((uint)TempRow == (uint)TempRow2 && (uint)TempCol == (uint)TempCol2)
            {
                sFormat = FindDifferentialFormat(Xlsx, CondFormat, 0, 0, nIndex);
                if ((object)sFormat != null)
                {
                    NumberingFormat newFormat = sFormat.GetFirstChild<NumberingFormat>();
                    if ((object)newFormat != null && (object)newFormat.FormatCode != null)
                    {
                        return (string)newFormat.FormatCode.Value.Clone();
                    }
                }

                // Unlike the rectangle case there is no break, so later references in the same
                // element are still tested, but no further element is.
                Error = 1;
            }
        }
        CondFormat = CondFormat.NextSibling<ConditionalFormatting>();
    }

    return null;
}

    /// <summary>
    /// Runs the same search as GetCellNumberFormatCode on the worksheet selected by
    /// Xlsx.nCurrWorksheet and returns the matched DifferentialFormat's Fill. A matched format with
    /// no Fill child returns null at once instead of continuing the search.
    /// </summary>
    internal static DocumentFormat.OpenXml.Spreadsheet.Fill GetCellFill(XlsxWindows.XlsxReader Xlsx, Cell TempCell, int nIndex)
{
    XlsxWindows.MyWorksheet MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
    string conditionRange;
    ConditionalFormatting CondFormat;
    ushort TempCol;
    ushort TempRow;
    int Error = 0;

    TempRow = GetRowFromReference((string)TempCell.CellReference);
    TempCol = GetColumnFromReference((string)TempCell.CellReference);
    // The walk starts at the worksheet's first ConditionalFormatting and then follows siblings of
    // that element type.
    CondFormat = MySheet.WrkSheet.GetFirstChild<ConditionalFormatting>();

    while ((object)CondFormat != null && Error == 0)
    {
        foreach (StringValue ConditionRef in CondFormat.SequenceOfReferences.Items)
        {
            conditionRange = ConditionRef.ToString();
            DifferentialFormat sFormat;

            if (conditionRange.Contains(":"))
            {
                int nPos = conditionRange.IndexOf(":");
                string strStart = conditionRange.Substring(0, nPos);
                string strEnd = conditionRange.Substring(nPos + 1, conditionRange.Length - nPos - 1);
                ushort StartRow = GetRowFromReference(strStart);
                ushort StartCol = GetColumnFromReference(strStart);
                ushort EndRow = GetRowFromReference(strEnd);
                ushort EndCol = GetColumnFromReference(strEnd);

                if ((uint)TempRow < (uint)StartRow || (uint)TempRow > (uint)EndRow || (uint)TempCol < (uint)StartCol || (uint)TempCol > (uint)EndCol)
                    continue;

                sFormat = FindDifferentialFormat(Xlsx, CondFormat, TempCol - StartCol, TempRow - StartRow, nIndex);
                if ((object)sFormat != null)
                {
                    return sFormat.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Fill>();
                }

                // A covering reference whose rules match nothing ends the search here, as in
                // GetCellNumberFormatCode.
                Error = 1;
                break;
            }

            ushort TempRow2 = GetRowFromReference(conditionRange);
            ushort TempCol2 = GetColumnFromReference(conditionRange);
            if ((uint)TempRow == (uint)TempRow2 && (uint)TempCol == (uint)TempCol2)
            {
                sFormat = FindDifferentialFormat(Xlsx, CondFormat, 0, 0, nIndex);
                if ((object)sFormat != null)
                {
                    return sFormat.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Fill>();
                }

                Error = 1;
            }
        }
        CondFormat = CondFormat.NextSibling<ConditionalFormatting>();
    }

    return null;
}

    /// <summary>
    /// Adds up the cells of a one-row or one-column range taken from formula text such as
    /// SUM(A1:A3). Only cells stored in SortedCells count. A range spanning several rows and
    /// several columns matches neither branch and gives 0.
    /// </summary>
    internal static double SumRange(XlsxWindows.XlsxReader Xlsx, string strRange)
{
    XlsxWindows.MyWorksheet MySheet;
    int index;
    int i;
    ushort StartRow;
    ushort StartCol;
    double Sum;
    ushort EndRow;
    ushort EndCol;
    int nPos;
    string strStart;
    string strEnd;
    string cellReference = null;
    string style = null;

    if (strRange.Contains(":"))
    {
        MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        cellReference = null;
        Sum = 0d;
        nPos = strRange.IndexOf(":");
        // Skips the four leading characters and drops the final closing parenthesis: for
        // SUM(A1:A3), nPos is 6, strStart is A1 and strEnd is A3.
        strStart = strRange.Substring(4, nPos - 4);
        strEnd = strRange.Substring(nPos + 1, strRange.Length - 2 - nPos);
        StartRow = GetRowFromReference(strStart);
        StartCol = GetColumnFromReference(strStart);
        EndRow = GetRowFromReference(strEnd);
        EndCol = GetColumnFromReference(strEnd);

        // Single-row range: the start cell, the cells strictly between the two columns, and the
        // end cell are included.
        if ((uint)StartRow == (uint)EndRow)
        {
            for (i = 0; i < MySheet.SortedCells.Count; i++)
            {
                bool startCell = StartRow == MySheet.SortedCells[i].uRow && StartCol == MySheet.SortedCells[i].uCol;
                bool withinRange = StartRow == MySheet.SortedCells[i].uRow && (uint)MySheet.SortedCells[i].uCol > (uint)StartCol && (uint)MySheet.SortedCells[i].uCol < (uint)EndCol;
                bool endCell = EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol;

                if (startCell || withinRange || endCell)
                {
                    Sum += EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                    // The sum is returned as soon as the end cell is reached, so only matching
                    // cells listed before it in SortedCells are added; if the end cell is never
                    // found, the loop runs out and the final 0 is returned.
                    if (endCell)
                        return Sum;
                }
            }
        }
        else if (StartCol == EndCol)
        {
            // Single-column range, following the same pattern with rows in place of columns.
            for (index = 0; index < MySheet.SortedCells.Count; index++)
            {
                bool startCell = (uint)StartRow == (uint)MySheet.SortedCells[index].uRow && (uint)StartCol == (uint)MySheet.SortedCells[index].uCol;
                bool withinRange = (uint)MySheet.SortedCells[index].uCol == (uint)StartCol && MySheet.SortedCells[index].uRow > StartRow && MySheet.SortedCells[index].uRow < EndRow;
                bool endCell = (uint)EndRow == (uint)MySheet.SortedCells[index].uRow && (uint)EndCol == (uint)MySheet.SortedCells[index].uCol;

                if (startCell || withinRange || endCell)
                {
                    Sum += EvaluateCellByIndex(Xlsx, index, 0, 0, ref cellReference);
                    if (endCell)
                        return Sum;
                }
            }
        }
    }
    else if (LooksLikeReference(strRange) != 0)
    {
        // Text without a colon that LooksLikeReference accepts is evaluated as one cell reference;
        // style is only used as the out value here.
        style = null;
        return EvaluateCellReference(Xlsx, strRange, 0, 0, ref style);
    }

    return 0d;
}

    /// <summary>
    /// Returns the smallest value of a one-row or one-column range, using the same text parsing and
    /// cell selection as SumRange.
    /// </summary>
    internal static double MinRange(XlsxWindows.XlsxReader Xlsx, string strRange)
{
    XlsxWindows.MyWorksheet MySheet;
    int i;
    double MinResult;
    ushort StartRow;
    ushort StartCol;
    double CurrentValue;
    ushort EndRow;
    ushort EndCol;
    int nPos;
    string strStart;
    string strEnd;
    string cellReference = null;
    string style = null;

    if (strRange.Contains(":"))
    {
        MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        cellReference = null;
        // The start cell's value replaces this 0 as the first candidate; if the start cell is not
        // in SortedCells, 0 stays in the comparison.
        MinResult = 0d;
        nPos = strRange.IndexOf(":");
        strStart = strRange.Substring(4, nPos - 4);
        strEnd = strRange.Substring(nPos + 1, strRange.Length - 2 - nPos);
        StartRow = GetRowFromReference(strStart);
        StartCol = GetColumnFromReference(strStart);
        EndRow = GetRowFromReference(strEnd);
        EndCol = GetColumnFromReference(strEnd);

        if ((uint)StartRow == (uint)EndRow)
        {
            for (i = 0; i < MySheet.SortedCells.Count; i++)
            {
                if (StartRow == MySheet.SortedCells[i].uRow && StartCol == MySheet.SortedCells[i].uCol)
                {
                    // The start cell seeds the minimum instead of being compared, so a start value
                    // of 9 followed by 4 and 7 gives 4.
                    MinResult = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                }
                else if (StartRow == MySheet.SortedCells[i].uRow && (uint)MySheet.SortedCells[i].uCol > (uint)StartCol && (uint)MySheet.SortedCells[i].uCol < (uint)EndCol || EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                {
                    CurrentValue = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                    if (MinResult > CurrentValue)
                    {
                        MinResult = CurrentValue;
                    }
                    // Returning at the end cell means matching cells stored after it are ignored.
                    if (EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                        return MinResult;
                }
            }
        }
        else if (StartCol == EndCol)
        {
            for (i = 0; i < MySheet.SortedCells.Count; i++)
            {
                if (StartRow == MySheet.SortedCells[i].uRow && StartCol == MySheet.SortedCells[i].uCol)
                {
                    MinResult = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                }
                else if (MySheet.SortedCells[i].uCol == StartCol && MySheet.SortedCells[i].uRow > StartRow && MySheet.SortedCells[i].uRow < EndRow || EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                {
                    CurrentValue = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                    if (MinResult > CurrentValue)
                    {
                        MinResult = CurrentValue;
                    }
                    if (EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                        return MinResult;
                }
            }
        }
    }
    else if (LooksLikeReference(strRange) != 0)
    {
        style = null;
        return EvaluateCellReference(Xlsx, strRange, 0, 0, ref style);
    }

    return 0d;
}

    /// <summary>
    /// Works like MinRange with the comparison reversed: the start cell seeds MaxResult, and the
    /// first match on the end cell returns it.
    /// </summary>
    internal static double MaxRange(XlsxWindows.XlsxReader Xlsx, string strRange)
{
    XlsxWindows.MyWorksheet MySheet;
    int i;
    double MaxResult;
    ushort StartRow;
    ushort StartCol;
    double CurrentValue;
    ushort EndRow;
    ushort EndCol;
    int nPos;
    string strStart;
    string strEnd;
    string cellReference = null;
    string style = null;

    if (strRange.Contains(":"))
    {
        MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
        cellReference = null;
        // This 0 only remains in the comparison when the start cell is absent from SortedCells.
        MaxResult = 0d;
        nPos = strRange.IndexOf(":");
        strStart = strRange.Substring(4, nPos - 4);
        strEnd = strRange.Substring(nPos + 1, strRange.Length - 2 - nPos);
        StartRow = GetRowFromReference(strStart);
        StartCol = GetColumnFromReference(strStart);
        EndRow = GetRowFromReference(strEnd);
        EndCol = GetColumnFromReference(strEnd);

        if ((uint)StartRow == (uint)EndRow)
        {
            for (i = 0; i < MySheet.SortedCells.Count; i++)
            {
                if (StartRow == MySheet.SortedCells[i].uRow && StartCol == MySheet.SortedCells[i].uCol)
                {
                    MaxResult = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                }
                else if (StartRow == MySheet.SortedCells[i].uRow && (uint)MySheet.SortedCells[i].uCol > (uint)StartCol && (uint)MySheet.SortedCells[i].uCol < (uint)EndCol || EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                {
                    CurrentValue = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                    if (MaxResult < CurrentValue)
                    {
                        MaxResult = CurrentValue;
                    }
                    if (EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                        return MaxResult;
                }
            }
        }
        else if (StartCol == EndCol)
        {
            for (i = 0; i < MySheet.SortedCells.Count; i++)
            {
                if (StartRow == MySheet.SortedCells[i].uRow && StartCol == MySheet.SortedCells[i].uCol)
                {
                    MaxResult = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                }
                else if (MySheet.SortedCells[i].uCol == StartCol && MySheet.SortedCells[i].uRow > StartRow && MySheet.SortedCells[i].uRow < EndRow || EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                {
                    CurrentValue = EvaluateCellByIndex(Xlsx, i, 0, 0, ref cellReference);
                    if (MaxResult < CurrentValue)
                    {
                        MaxResult = CurrentValue;
                    }
                    if (EndRow == MySheet.SortedCells[i].uRow && EndCol == MySheet.SortedCells[i].uCol)
                        return MaxResult;
                }
            }
        }
    }
    else if (LooksLikeReference(strRange) != 0)
    {
        style = null;
        return EvaluateCellReference(Xlsx, strRange, 0, 0, ref style);
    }

    return 0d;
}

    /// <summary>
    /// Appends the numeric values of a range or single expression to a caller-owned buffer. *nCount
    /// is both the index of the next free slot and the running count. The caller must size pArray
    /// for every value that can be added, because writes are not bounds-checked. A null buffer or a
    /// negative count leaves everything unchanged.
    /// </summary>
    internal static unsafe void CollectRangeValues(XlsxWindows.XlsxReader Xlsx, string strRange, int nColOff, int nRowOff, double* pArray, int* nCount, int nCellIndx)
{
    XlsxWindows.MyWorksheet MySheet;
    int i;
    ushort StartRow;
    ushort StartCol;
    ushort EndRow;
    ushort EndCol;
    double* pDoubleArray;
    int nPos;
    string strStart;
    string strEnd;
    int nNextAssign;
    double DResult;
    string cellReference = null;
    string style = null;

    if (pArray != null)
    {
        nNextAssign = *nCount;
        if (nNextAssign >= 0)
        {
            if (strRange.Contains(":"))
            {
                MySheet = Xlsx.MySheets[Xlsx.nCurrWorksheet];
                cellReference = null;
                nPos = strRange.IndexOf(":");
                // Unlike SumRange, this text is a bare range with no function prefix, so the
                // corners are everything before and after the first colon.
                strStart = strRange.Substring(0, nPos);
                strEnd = strRange.Substring(nPos + 1, strRange.Length - nPos - 1);
                StartRow = GetRowFromReference(strStart);
                StartCol = GetColumnFromReference(strStart);
                EndRow = GetRowFromReference(strEnd);
                EndCol = GetColumnFromReference(strEnd);

                // Writing starts at the slot *nCount pointed to on entry.
                pDoubleArray = pArray + nNextAssign;
                for (i = 0; i < MySheet.SortedCells.Count; i++)
                {
                    // Here the full rectangle is taken, rows and columns both inclusive, in
                    // SortedCells order.
                    if ((uint)MySheet.SortedCells[i].uRow >= (uint)StartRow && (uint)MySheet.SortedCells[i].uRow <= (uint)EndRow &&
                        (uint)MySheet.SortedCells[i].uCol >= (uint)StartCol && (uint)MySheet.SortedCells[i].uCol <= (uint)EndCol)
                    {
                        *pDoubleArray = EvaluateCellByIndex(Xlsx, i, nRowOff, nColOff, ref cellReference);
                        pDoubleArray = pDoubleArray + 1;
                        *nCount = *nCount + 1;
                    }
                }
            }
            else
            {
                style = null;
                // Text without a colon is evaluated as an expression; a style of CellNotExist
                // means it named an absent cell, and then no slot is used.
                DResult = EvaluateExpression(Xlsx, strRange, nColOff, nRowOff, ref style, nCellIndx);
                if (style != "CellNotExist")
                {
                    pDoubleArray = pArray + nNextAssign;
                    *pDoubleArray = DResult;
                    *nCount = *nCount + 1;
                }
            }
        }
    }
}

    /// <summary>
    /// Lomuto partition of the half-open span from nFirst up to but not including nLast, around its
    /// first element. Elements not greater than the pivot are swapped forward, then the pivot moves
    /// to the end of that group and its index is returned. Example: {3,1,2} with 0 and 3 leaves 1
    /// and 2 in place, swaps 3 with 2 to give {2,1,3}, and returns 2.
    /// </summary>
    internal static unsafe int Partition(double* pArray, int nFirst, int nLast)
{
    if (pArray == null)
    {
        return 0;
    }

    double dPivot = pArray[nFirst];
    int nSplit = nFirst;
    
    // nLast is exclusive, so the scan stops before it.
    for (int nMover = nFirst + 1; nMover < nLast; nMover++)
    {
        if (pArray[nMover] <= dPivot)
        {
            nSplit++;
            double dTemp = pArray[nMover];
            pArray[nMover] = pArray[nSplit];
            pArray[nSplit] = dTemp;
        }
    }
    
    double dSwap = pArray[nFirst];
    pArray[nFirst] = pArray[nSplit];
    pArray[nSplit] = dSwap;
    
    return nSplit;
}

    /// <summary>
    /// Sorts the half-open span ascending in place by recursing on each side of the partition
    /// index. The pivot at nSplit is already in its final place, so the right half starts at nSplit
    /// + 1, and a span of one element ends with two empty calls.
    /// </summary>
    internal static unsafe void QuickSortValues(double* pArray, int nFirst, int nLast)
{
    if (pArray != null && nFirst < nLast)
    {
        int nSplit = Partition(pArray, nFirst, nLast);
        QuickSortValues(pArray, nFirst, nSplit);
        QuickSortValues(pArray, nSplit + 1, nLast);
    }
}

    /// <summary>
    /// Gathers every value listed in a call such as MEDIAN(A1:A3,B5) into pArray and sorts them.
    /// The seven-character prefix and the closing parenthesis are stripped, giving A1:A3,B5, which
    /// is split at each comma and passed piece by piece to CollectRangeValues.
    /// </summary>
    internal static unsafe void CollectValueList(XlsxWindows.XlsxReader Xlsx, string str, int nColOff, int nRowOff, double* pArray, int* nCount, int nCellIndx)
{
    int nComma;
    int nValues;
    string RangeList = str.Substring(7, str.Length - 2 - 6);
    string strRange;

    nComma = RangeList.IndexOf(",");
    if (nComma > 0)
    {
        // Each pass takes the text before the first comma and keeps the rest; the last piece, with
        // no comma left, is handled after the loop.
        do
        {
            strRange = RangeList.Substring(0, nComma);
            RangeList = RangeList.Substring(nComma + 1, RangeList.Length - nComma - 1);

            CollectRangeValues(Xlsx, strRange, nColOff, nRowOff, pArray, nCount, nCellIndx);
            nComma = RangeList.IndexOf(",");
        }
        while (nComma > 0);
    }

    CollectRangeValues(Xlsx, RangeList, nColOff, nRowOff, pArray, nCount, nCellIndx);

    nValues = *nCount;
    // Sorting starts at index 0, so values already in the buffer before this call are sorted with
    // the new ones; two or fewer values keep their collection order.
    if (nValues > 2)
    {
        QuickSortValues(pArray, 0, nValues);
    }
}

    /// <summary>
    /// Reduces a formula string by repeatedly replacing the right-most recognised function call
    /// with its numeric result until none of the listed names remain. Taking the last occurrence
    /// means an inner call, which starts after its enclosing one, is evaluated first. Example:
    /// MAX(1,INT(2.5)) finds INT( at 6 and cuts out INT(2.5); if that evaluates to 2, the string
    /// becomes MAX(1,2) for the next pass.
    /// </summary>
    internal static void EvaluateNestedFunctions(XlsxWindows.XlsxReader Xlsx, ref string str, int colOff, int rowOff, ref string resStr, int nIndex)
{
    int nFormula;
    int location;

    while (str.Contains("MEDIAN(") || str.Contains("INT(") ||
        str.Contains("MOD(") || str.Contains("MAX(") ||
        str.Contains("MIN(") || str.Contains("COLUMN(") ||
        str.Contains("IF(") || str.Contains("TODAY") ||
        str.Contains("NOW") || str.Contains("DATEDIF(") ||
        str.Contains("CONCATENATE("))
    {
        nFormula = -1;
        // location keeps the position found by the last name checked below; it stays -1 only when
        // none of those names is present, which ends the loop.
        location = -1;

        if (str.Contains("MEDIAN("))
        {
            location = str.LastIndexOf("MEDIAN(");
            nFormula = (location > -1) ? location : nFormula;
        }

        if (str.Contains("INT("))
        {
            location = str.LastIndexOf("INT(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("MOD("))
        {
            location = str.LastIndexOf("MOD(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("MAX("))
        {
            location = str.LastIndexOf("MAX(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("MIN("))
        {
            location = str.LastIndexOf("MIN(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("COLUMN("))
        {
            location = str.LastIndexOf("COLUMN(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        // DATEDIF( contains IF(, so IF( is searched only when DATEDIF( is absent; otherwise
        // LastIndexOf would land inside the DATEDIF name.
        if (str.Contains("DATEDIF("))
        {
            location = str.LastIndexOf("DATEDIF(");
            nFormula = (location > nFormula) ? location : nFormula;
        }
        else if (str.Contains("IF("))
        {
            location = str.LastIndexOf("IF(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("TODAY("))
        {
            location = str.LastIndexOf("TODAY(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("NOW("))
        {
            location = str.LastIndexOf("NOW(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (str.Contains("CONCATENATE("))
        {
            location = str.LastIndexOf("CONCATENATE(");
            nFormula = (location > nFormula) ? location : nFormula;
        }

        if (location < 0)
            break;

        // nFormula already holds the highest position found; this keeps location instead only if
        // it is at or beyond that position.
        nFormula = (location >= nFormula) ? location : nFormula;
        string strFormula = str.Substring(nFormula, str.Length - nFormula);
        // The call is cut at the first closing parenthesis after its name, so any calls inside it
        // must already have been replaced.
        int nCloseBrace = strFormula.IndexOf(")");
        strFormula = strFormula.Substring(0, nCloseBrace + 1);
        
        double dResult = EvaluateExpression(Xlsx, strFormula, colOff, rowOff, ref resStr, nIndex);
        
        str = str.Remove(nFormula, nCloseBrace + 1);
        // The result is written back as text formatted with Xlsx.culture, taking the place of the
        // whole call.
        str = str.Insert(nFormula, Convert.ToString(dResult, Xlsx.culture));
    }
}

    /// <summary>
    /// Evaluates a condition to 1 or 0. It handles AND( and OR( prefixes, then the first comparison
    /// operator found by plain search, checking &lt;&gt; before &gt; and &lt;, then =. After that
    /// it tries defined names, and otherwise treats any non-zero expression value as true.
    /// </summary>
    internal static int EvaluateCondition(XlsxWindows.XlsxReader Xlsx, string cond, int colOff, int rowOff, int nIndex)
{
    string resLeft = null;
    string resRight = null;

    if (cond.StartsWith("AND("))
    {
        // Strips AND( and the closing parenthesis and splits at the first comma:
        // AND(A1>0,B1>0,C1>0) gives A1>0 and B1>0,C1>0.
        int nComma = cond.IndexOf(",");
        string beforeComma = cond.Substring(4, nComma - 4);
        string afterComma = cond.Substring(nComma + 1, cond.Length - 2 - nComma);
        
        int Flag = EvaluateCondition(Xlsx, beforeComma, colOff, rowOff, nIndex);

        int nComma2 = afterComma.IndexOf(",");
        if (nComma2 > 0)
        {
            // Middle arguments are peeled off one comma at a time and ANDed into Flag; the loop
            // stops once Flag is 0, and the argument left over is evaluated last. In the example
            // the loop handles B1>0 and leaves C1>0.
            while (Flag != 0)
            {
                beforeComma = afterComma.Substring(0, nComma2);
                afterComma = afterComma.Substring(nComma2 + 1, afterComma.Length - nComma2 - 1);
                nComma2 = afterComma.IndexOf(",");
                Flag = Flag & EvaluateCondition(Xlsx, beforeComma, colOff, rowOff, nIndex);
                if (nComma2 <= 0) break;
            }
        }
        return EvaluateCondition(Xlsx, afterComma, colOff, rowOff, nIndex) & Flag;
    }

    if (cond.StartsWith("OR("))
    {
        int nComma = cond.IndexOf(",");
        string beforeComma = cond.Substring(3, nComma - 3);
        string afterComma = cond.Substring(nComma + 1, cond.Length - 2 - nComma);

        // The first argument is tested alone, and the rest are re-wrapped as OR(...) when
        // SplitArguments finds more than one, so each level removes one argument; && skips the
        // rest once the first is true.
        if (EvaluateCondition(Xlsx, beforeComma, colOff, rowOff, nIndex) == 0 && EvaluateCondition(Xlsx, SplitArguments(afterComma).Count > 1 ? "OR(" + afterComma + ")" : afterComma, colOff, rowOff, nIndex) == 0)
            return 0;
        return 1;
    }

    // <> is tested before > and < because it contains both characters.
    if (cond.Contains("<>"))
    {
        int nComma = cond.IndexOf("<>");
        string beforeComma = cond.Substring(0, nComma);
        string afterComma = cond.Substring(nComma + 2, cond.Length - 2 - nComma);
        
        double dLeft = EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex);
        double dRight = EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resRight, nIndex);

        // An Error result on either side makes the comparison false.
        if ((resLeft != null && resLeft == "Error") || (resRight != null && resRight == "Error"))
            return 0;

        // When both sides produce text, they are compared case-insensitively instead of
        // numerically.
        if (resLeft != null && resRight != null)
        {
            return ((resLeft.ToLower() != resRight.ToLower()) ? 1 : 0);
        }

        return dLeft != dRight ? 1 : 0;
    }

    // Splits at the first >; a right part that begins with = makes the operator >=.
    if (cond.Contains(">"))
    {
        int nComma = cond.IndexOf(">");
        string beforeComma = cond.Substring(0, nComma);
        string afterComma = cond.Substring(nComma + 1, cond.Length - nComma - 1);
        if (afterComma.StartsWith("="))
            return EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex) >= EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resLeft, nIndex) ? 1 : 0;
        return EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex) > EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resLeft, nIndex) ? 1 : 0;
    }

    // Splits at the first <; a right part that begins with = makes the operator <=.
    if (cond.Contains("<"))
    {
        int nComma = cond.IndexOf("<");
        string beforeComma = cond.Substring(0, nComma);
        string afterComma = cond.Substring(nComma + 1, cond.Length - nComma - 1);
        if (afterComma.StartsWith("="))
            return EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex) <= EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resLeft, nIndex) ? 1 : 0;
        return EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex) < EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resLeft, nIndex) ? 1 : 0;
    }

    if (cond.Contains("="))
    {
        int nComma = cond.IndexOf("=");
        string beforeComma = cond.Substring(0, nComma);
        string afterComma = cond.Substring(nComma + 1, cond.Length - nComma - 1);

        double dLeft = EvaluateExpression(Xlsx, beforeComma, colOff, rowOff, ref resLeft, nIndex);
        double dRight = EvaluateExpression(Xlsx, afterComma, colOff, rowOff, ref resRight, nIndex);

        if ((resLeft != null && resLeft == "Error") || (resRight != null && resRight == "Error"))
            return 0;

        if (resLeft != null && resRight != null)
        {
            return ((resLeft.ToLower() == resRight.ToLower()) ? 1 : 0);
        }

        // With TODAY( on either side, both values are truncated to whole numbers before comparing,
        // so a fractional part such as 0.6 is ignored.
        if (beforeComma.Contains("TODAY(") || afterComma.Contains("TODAY("))
        {
            return ((int)dLeft == (int)dRight ? 1 : 0);
        }

        return dLeft == dRight ? 1 : 0;
    }

    // A defined name wrapped in parentheses is looked up after each outer pair is removed, first (
    // and last ) at a time, so ((Name)) becomes Name.
    if (IsDefinedName(Xlsx, cond) != 0)
    {
        if (cond.Contains("("))
        {
            do
            {
                cond = cond.Remove(cond.IndexOf("("), 1);
                cond = cond.Remove(cond.LastIndexOf(")"), 1);
            } while (cond.Contains("("));
        }

        // True only when the name evaluates non-zero and its text result is not empty.
        if (EvaluateDefinedName(Xlsx, Xlsx.definedNames[cond], ref resLeft, nIndex) != 0.0 && resLeft != "")
            return 1;
        return 0;
    }

    // Fallback: any non-zero expression value counts as true.
    return EvaluateExpression(Xlsx, cond, colOff, rowOff, ref resLeft, nIndex) != 0.0 ? 1 : 0;
}

    /// <summary>
    /// Returns the text of the branch an IF(...) call selects, without evaluating it. A call with
    /// only one comma gets ,FALSE inserted before its closing parenthesis, so IF(A1&gt;0,5) becomes
    /// IF(A1&gt;0,5,FALSE). The string is then scanned from the right at parenthesis depth 0. The
    /// first comma found separates the else branch, and a second one met before the first comma in
    /// the string separates the condition, so IF(AND(a,b),x,y) yields AND(a,b), x and y.
    /// </summary>
    internal static string SelectIfBranch(XlsxWindows.XlsxReader Xlsx, string str, int colOff, int rowOff, int nIndex)
{
    int nComma;
    int nDepth = 0;
    int nComma2;
    int bCommaFound = 0;
    if (str.IndexOf(",") == str.LastIndexOf(","))
        str = str.Insert(str.Length - 1, ",FALSE");
    nComma = str.IndexOf(",");
    nComma2 = str.LastIndexOf(",");
    int i = str.Length - 2;

    if (i > nComma)
    {
        do
        {
            // A second top-level comma ends the scan, and i then marks the end of the condition.
            if (str[i] == ',' && bCommaFound != 0 && nDepth == 0)
                break;

            if (str[i] == ',' && nDepth == 0)
            {
                nComma2 = i;
                bCommaFound = 1;
            }
            else if (str[i] == ')')
            {
                nDepth = nDepth + 1;
            }
            else if (str[i] == '(')
            {
                nDepth = nDepth - 1;
            }
            i = i - 1;
        }
        while (i > nComma);
        
        // If no second comma was found, the do-while ends with i equal to the first comma, so
        // nComma is unchanged.
        nComma = i;
    }

    // Skips IF( for the condition and drops the closing parenthesis from the else text.
    string beforeComma = str.Substring(3, nComma - 3);
    string middleComma = str.Substring(nComma + 1, nComma2 - nComma - 1);
    string afterComma = str.Substring(nComma2 + 1, str.Length - 2 - nComma2);

    if (EvaluateCondition(Xlsx, beforeComma, colOff, rowOff, nIndex) != 0)
        return middleComma;
    return afterComma;
}

    /// <summary>
    /// Borrows a month for date arithmetic. It adds the length of the month before *nMonth to
    /// *nDay, then steps the month back, wrapping month 1 to month 12 of the previous year.
    /// Example: day -3 in month 3 of a year divisible by 4 becomes day 26 in month 2.
    /// </summary>
    internal static unsafe void DecrementMonth(int* nYear, int* nMonth, int* nDay)
{
    int month = *nMonth;
    switch (month)
    {
        // Each of these months follows a 31-day month: 12 precedes 1, 1 precedes 2, 3 precedes 4,
        // and so on.
        case 1:
        case 2:
        case 4:
        case 6:
        case 8:
        case 9:
        case 11:
            *nDay = *nDay + 31;
            break;
        // Month 3 borrows from month 2, whose length is chosen only by whether the year is
        // divisible by 4.
        case 3:
            if ((*nYear % 4) == 0)
            {
                *nDay = *nDay + 29;
            }
            else
            {
                *nDay = *nDay + 28;
            }
            break;
        // The remaining months, 5, 7, 10 and 12, each follow a 30-day month.
        default:
            *nDay = *nDay + 30;
            break;
    }

    if (*nMonth == 1)
    {
        *nYear = *nYear - 1;
        *nMonth = 12;
    }
    else
    {
        *nMonth = *nMonth - 1;
    }
}

    /// <summary>
    /// Evaluates IFERROR(value,alternative). The last comma at parenthesis depth 0 splits the two
    /// parts, so IFERROR(MAX(1,2),0) gives MAX(1,2) and 0. Only an exception thrown while
    /// evaluating the first part switches to the alternative; a returned value is used as is,
    /// whatever resStr holds.
    /// </summary>
    internal static double EvaluateIfError(XlsxWindows.XlsxReader Xlsx, string str, int colOff, int rowOff, ref string resStr, int nIndex)
{
    int nComma;
    int nDepth = 0;
    int nPos;
    // Starts from the last comma in the string, which stays the split point if the scan finds none
    // at depth 0.
    nComma = str.LastIndexOf(",");
    nPos = str.Length - 2;

    if (nPos > 0)
    {
        do
        {
            if (str[nPos] == ',' && nDepth == 0)
            {
                nComma = nPos;
                break;
            }

            if (str[nPos] == ')')
            {
                nDepth = nDepth + 1;
            }
            else if (str[nPos] == '(')
            {
                nDepth = nDepth - 1;
            }

            nPos = nPos - 1;
        }
        while (nPos > 0);
    }

    // Eight characters cover IFERROR(, and the final character, the closing parenthesis, is
    // dropped from the alternative.
    string strExp = str.Substring(8, nComma - 8);
    string strAltExp = str.Substring(nComma + 1, str.Length - 2 - nComma);

    double DResult;
    try
    {
        DResult = EvaluateFormula(Xlsx, strExp, colOff, rowOff, ref resStr, nIndex);
        return DResult;
    }
    catch (Exception)
    {
        return EvaluateFormula(Xlsx, strAltExp, colOff, rowOff, ref resStr, nIndex);
    }
}

    /// <summary>
    /// Entry point for formula text. IF( is reduced to its selected branch and evaluated again, so
    /// nested IFs resolve one level per call; IFERROR( goes to EvaluateIfError and everything else
    /// to EvaluateExpression. Null or empty text gives 0.0 and leaves resStr untouched.
    /// </summary>
    internal static double EvaluateFormula(XlsxWindows.XlsxReader Xlsx, string formulaText, int colOff, int rowOff, ref string resStr, int nIndex)
    {
        double result = 0.0;

        if (!string.IsNullOrEmpty(formulaText))
        {
            if (formulaText.StartsWith("IF("))
            {
                result = EvaluateFormula(Xlsx, SelectIfBranch(Xlsx, formulaText, colOff, rowOff, nIndex), colOff, rowOff, ref resStr, nIndex);
            }
            else if (formulaText.StartsWith("IFERROR("))
            {
                result = EvaluateIfError(Xlsx, formulaText, colOff, rowOff, ref resStr, nIndex);
            }
            else
            {
                result = EvaluateExpression(Xlsx, formulaText, colOff, rowOff, ref resStr, nIndex);
            }
        }

        return result;
    }
}
