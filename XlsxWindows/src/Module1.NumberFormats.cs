using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using XlsxWindows;

partial class Module1
{
    /// <summary>
    /// The colour names a number format may hold in brackets, in the order of indexed colours 8
    /// to 15.
    /// </summary>
    internal static readonly string[] FormatColorNames = { "black", "white", "red", "green", "blue", "yellow", "magenta", "cyan" };

    /// <summary>
    /// Formats a cell value with a number format code as a spreadsheet shows it. The code has up
    /// to four sections split by ';': positive, negative, zero and text; a negative value in the
    /// first section keeps its minus sign. A section may name a colour in brackets ([Red],
    /// [Color10]), which goes to *puColor, a currency symbol ([$€-407]) or a condition (read as
    /// nothing: the value's sign picks the section). Text in quotes or after a backslash is copied,
    /// _ leaves a space and * repeats nothing. Dates and times go through FormatDateTime,
    /// fractions through FormatFraction and other numbers through FormatDigits. A text value
    /// (strText not null) takes the fourth section, or a one-section code holding '@', and shows
    /// as it is otherwise.
    /// </summary>
    internal static unsafe string FormatCellValue(XlsxReader Xlsx, double dValue, string strText, string strFormat, uint* puColor)
    {
        List<string> Sections = SplitFormatSections(strFormat);
        string strSection = Sections[0];
        bool bMinus = false;

        if (null != strText)
        {
            strSection = (Sections.Count > 3) ? Sections[3] : (1 == Sections.Count && strSection.Contains("@")) ? strSection : null;
            return (null == strSection) ? strText : FormatDigits(Xlsx, 0, TokenizeFormat(strSection, puColor), strText);
        }

        if (Sections.Count > 2 && 0 == dValue)
        {
            strSection = Sections[2];
        }
        else if (Sections.Count > 1 && dValue < 0)
        {
            strSection = Sections[1];
        }
        else
        {
            bMinus = dValue < 0;
        }
        dValue = Math.Abs(dValue);

        List<string> Tokens = TokenizeFormat(strSection, puColor);
        string strResult;
        if (Tokens.Exists(IsDateCode))
        {
            strResult = FormatDateTime(Xlsx, dValue, Tokens);
        }
        else if (Tokens.Contains("/"))
        {
            strResult = FormatFraction(Xlsx, dValue, Tokens);
        }
        else
        {
            strResult = FormatDigits(Xlsx, dValue, Tokens, null);
        }

        return (bMinus ? "-" : "") + strResult;
    }

    /// <summary>
    /// Splits a format code at the semicolons outside quotes and escapes.
    /// </summary>
    internal static List<string> SplitFormatSections(string strFormat)
    {
        List<string> Sections = new List<string>();
        bool bQuoted = false;
        int nStart = 0;

        for (int i = 0; i < strFormat.Length; i++)
        {
            if ('"' == strFormat[i])
            {
                bQuoted = !bQuoted;
            }
            else if ('\\' == strFormat[i] && !bQuoted)
            {
                i++;
            }
            else if (';' == strFormat[i] && !bQuoted)
            {
                Sections.Add(strFormat.Substring(nStart, i - nStart));
                nStart = i + 1;
            }
        }
        Sections.Add(strFormat.Substring(nStart));

        return Sections;
    }

    /// <summary>
    /// Reads a format section into tokens: text to copy starts with a quote mark; the codes are
    /// the digit places 0 # ?, the signs . , % / @, E+ and E-, the date and time letters d m y h s
    /// e (lower case), [h] [m] [s], AM/PM and A/P as written, and General. A colour in brackets
    /// goes to *puColor.
    /// </summary>
    internal static unsafe List<string> TokenizeFormat(string strSection, uint* puColor)
    {
        List<string> Tokens = new List<string>();

        for (int i = 0; i < strSection.Length; i++)
        {
            char c = strSection[i];
            string strRest = strSection.Substring(i);
            int nColor;
            if ('"' == c)
            {
                int nEnd = strSection.IndexOf('"', i + 1);
                nEnd = (nEnd < 0) ? strSection.Length : nEnd;
                Tokens.Add("\"" + strSection.Substring(i + 1, nEnd - i - 1));
                i = nEnd;
            }
            else if (('\\' == c || '_' == c || '*' == c) && i + 1 < strSection.Length)
            {
                if ('*' != c)
                {
                    Tokens.Add("\"" + (('\\' == c) ? strSection[i + 1] : ' '));
                }
                i++;
            }
            else if ('[' == c && strSection.IndexOf(']', i) > 0)
            {
                string strBracket = strSection.Substring(i + 1, strSection.IndexOf(']', i) - i - 1).ToLowerInvariant();
                i = strSection.IndexOf(']', i);
                if ((nColor = Array.IndexOf(FormatColorNames, strBracket)) >= 0)
                {
                    *puColor = RgbToColorRef(DefaultIndexedColors[8 + nColor]);
                }
                else if (strBracket.StartsWith("color") && int.TryParse(strBracket.Substring(5), out nColor) && nColor >= 1 && nColor <= 56)
                {
                    *puColor = RgbToColorRef(DefaultIndexedColors[7 + nColor]);
                }
                else if (strBracket.StartsWith("$"))
                {
                    Tokens.Add("\"" + strBracket.Substring(1).Split('-')[0]);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(strBracket, "^(h+|m+|s+)$"))
                {
                    Tokens.Add("[" + strBracket[0] + "]");
                }
            }
            else if (strRest.StartsWith("AM/PM", StringComparison.OrdinalIgnoreCase) || strRest.StartsWith("A/P", StringComparison.OrdinalIgnoreCase))
            {
                int nLength = strRest.StartsWith("A/P", StringComparison.OrdinalIgnoreCase) ? 3 : 5;
                Tokens.Add(strRest.Substring(0, nLength));
                i += nLength - 1;
            }
            else if (strRest.StartsWith("General", StringComparison.OrdinalIgnoreCase))
            {
                Tokens.Add("General");
                i += 6;
            }
            else if (('E' == c || 'e' == c) && i + 1 < strSection.Length && ('+' == strSection[i + 1] || '-' == strSection[i + 1]))
            {
                Tokens.Add("E" + strSection[i + 1]);
                i++;
            }
            else if ("0#?.,%/@dmyhseDMYHSE".IndexOf(c) >= 0)
            {
                Tokens.Add(char.ToLowerInvariant(c).ToString());
            }
            else
            {
                Tokens.Add("\"" + c);
            }
        }

        return Tokens;
    }

    internal static bool IsDateCode(string strToken)
    {
        return (1 == strToken.Length && "dmyhse".IndexOf(strToken[0]) >= 0) || '[' == strToken[0] || (strToken.Length > 1 && '"' != strToken[0] && strToken.Contains("/"));
    }

    internal static bool IsDigitCode(string strToken)
    {
        return "0" == strToken || "#" == strToken || "?" == strToken;
    }

    /// <summary>
    /// A serial date and time (ConvertToDateTime, from 1904 when the workbook says so) shown by
    /// the section's codes: the day, month and year codes become a picture for GetDateFormatW,
    /// in which hours, minutes, seconds, tenths, elapsed time, AM/PM and the copied text are
    /// quoted. An m right after an hour or before a second is a minute. Hours count to 12 with
    /// AM/PM; the value is rounded to the second, or to the tenth with a .0 code. A date that
    /// does not exist shows as General.
    /// </summary>
    internal static unsafe string FormatDateTime(XlsxReader Xlsx, double dValue, List<string> Tokens)
    {
        _XLSDATETIME Date;
        _SYSTEMTIME SystemTime = default(_SYSTEMTIME);
        StringBuilder Picture = new StringBuilder();
        bool b12Hour = Tokens.Exists(t => t.Length > 1 && '"' != t[0] && t.Contains("/"));
        int nTenthsAt = Tokens.FindIndex(t => "." == t);
        bool bTenths = nTenthsAt >= 0 && nTenthsAt + 1 < Tokens.Count && "0" == Tokens[nTenthsAt + 1];
        double dUnits = bTenths ? 864000 : 86400;
        int nDateMode = (true == Xlsx.XlsxDoc.WorkbookPart.Workbook.WorkbookProperties?.Date1904?.Value) ? 1 : 0;

        dValue = Math.Round(dValue * dUnits) / dUnits;
        ConvertToDateTime(dValue, nDateMode, &Date);

        for (int i = 0; i < Tokens.Count; i++)
        {
            string t = Tokens[i];
            int n = 1;
            while (1 == t.Length && "dmyhse".IndexOf(t[0]) >= 0 && i + n < Tokens.Count && Tokens[i + n] == t)
            {
                n++;
            }

            switch (t)
            {
                case "y":
                case "e":
                    Picture.Append(("y" == t && n <= 2) ? "yy" : "yyyy");
                    break;
                case "d":
                    Picture.Append('d', Math.Min(n, 4));
                    break;
                case "m":
                    if (IsMinuteCode(Tokens, i, i + n))
                        QuotePicture(Picture, Date._bMinute.ToString(n > 1 ? "00" : "0"));
                    else if (n >= 5)
                        QuotePicture(Picture, Xlsx.culture.DateTimeFormat.GetMonthName(Date._bMonth).Substring(0, 1));
                    else
                        Picture.Append('M', n);
                    break;
                case "h":
                    QuotePicture(Picture, (b12Hour ? (Date._bHour + 11) % 12 + 1 : Date._bHour).ToString(n > 1 ? "00" : "0"));
                    break;
                case "s":
                    QuotePicture(Picture, Date._bSecond.ToString(n > 1 ? "00" : "0"));
                    break;
                case "[h]":
                case "[m]":
                case "[s]":
                    QuotePicture(Picture, Math.Floor(dValue * ("[h]" == t ? 24 : "[m]" == t ? 1440 : 86400)).ToString(CultureInfo.InvariantCulture));
                    break;
                case ".":
                    if (bTenths && i == nTenthsAt)
                    {
                        for (n = 1; i + n < Tokens.Count && "0" == Tokens[i + n]; n++)
                        {
                        }
                        QuotePicture(Picture, Xlsx.culture.NumberFormat.NumberDecimalSeparator + Date._n10ths + new string('0', n - 2));
                    }
                    else
                        QuotePicture(Picture, ".");
                    break;
                default:
                    // AM/PM and A/P keep the case they are written in.
                    if (t.Length > 1 && '"' != t[0])
                        QuotePicture(Picture, t.Split('/')[(Date._bHour < 12) ? 0 : 1]);
                    else
                        QuotePicture(Picture, ('"' == t[0]) ? t.Substring(1) : t);
                    break;
            }
            i += n - 1;
        }

        SystemTime.wYear = (ushort)Date._wYear;
        SystemTime.wMonth = (ushort)Date._bMonth;
        SystemTime.wDay = (ushort)Date._bDay;
        SystemTime.wHour = (ushort)Date._bHour;
        SystemTime.wMinute = (ushort)Date._bMinute;
        SystemTime.wSecond = (ushort)Date._bSecond;
        SystemTime.wMilliseconds = (ushort)(Date._n10ths * 100);
        char* pszDate = stackalloc char[256];
        fixed (char* pszPicture = Picture.ToString())
        {
            if (GetDateFormatW((uint)Xlsx.culture.LCID, 0, &SystemTime, pszPicture, pszDate, 256) == 0)
            {
                return FormatGeneral(Xlsx, dValue);
            }
        }

        return new string(pszDate);
    }

    /// <summary>
    /// Whether the run of m codes from nStart to nEnd is minutes: the date or time code before it
    /// is an hour, or the one after it a second.
    /// </summary>
    internal static bool IsMinuteCode(List<string> Tokens, int nStart, int nEnd)
    {
        for (int i = nStart - 1; i >= 0; i--)
        {
            if (IsDateCode(Tokens[i]) && !Tokens[i].Contains("/"))
            {
                if ("h" == Tokens[i] || "[h]" == Tokens[i])
                {
                    return true;
                }
                break;
            }
        }
        for (int i = nEnd; i < Tokens.Count; i++)
        {
            if (IsDateCode(Tokens[i]) && !Tokens[i].Contains("/"))
            {
                return "s" == Tokens[i] || "[s]" == Tokens[i];
            }
        }

        return false;
    }

    /// <summary>
    /// Adds text to a GetDateFormatW picture in single quotes, a quote inside doubled. Text right
    /// after other quoted text joins its quotes, since two quotes in a row would stand for one.
    /// </summary>
    internal static void QuotePicture(StringBuilder Picture, string strText)
    {
        if (0 == strText.Length)
        {
            return;
        }
        if (Picture.Length > 0 && '\'' == Picture[Picture.Length - 1])
        {
            Picture.Length--;
        }
        else
        {
            Picture.Append('\'');
        }
        Picture.Append(strText.Replace("'", "''")).Append('\'');
    }

    /// <summary>
    /// A fraction: the digit codes before the slash are the numerator, those before them (past
    /// some text) the whole number; the denominator is the number written after the slash, or
    /// else the smallest that ApproximateFraction finds. A whole number shows without a fraction,
    /// a fraction under one without its zero.
    /// </summary>
    internal static unsafe string FormatFraction(XlsxReader Xlsx, double dValue, List<string> Tokens)
    {
        int nSlash = Tokens.IndexOf("/");
        int nNumerator = nSlash;
        int nEnd = nSlash + 1;
        int nFirstDigit = Tokens.FindIndex(IsDigitCode);
        string strDenominator = "";
        int nNum, nDen;

        while (nNumerator > 0 && IsDigitCode(Tokens[nNumerator - 1]))
        {
            nNumerator--;
        }
        for (; nEnd < Tokens.Count && (IsDigitCode(Tokens[nEnd]) || (2 == Tokens[nEnd].Length && char.IsDigit(Tokens[nEnd][1]))); nEnd++)
        {
            strDenominator += ('"' == Tokens[nEnd][0]) ? Tokens[nEnd].Substring(1) : "";
        }

        bool bWhole = nFirstDigit >= 0 && nFirstDigit < nNumerator;
        double dWhole = bWhole ? Math.Floor(dValue) : 0;
        if (strDenominator.Length > 0)
        {
            nDen = int.Parse(strDenominator, CultureInfo.InvariantCulture);
            nNum = (int)Math.Round((dValue - dWhole) * nDen);
        }
        else
        {
            ApproximateFraction(dValue - dWhole, &nNum, &nDen);
        }
        if (bWhole && nNum == nDen)
        {
            dWhole++;
            nNum = 0;
        }

        string strWhole = (bWhole && (0 != dWhole || 0 == nNum)) ? dWhole.ToString("0", Xlsx.culture) : "";
        string strFraction = (0 != nNum) ? nNum + "/" + nDen : bWhole ? "" : "0";
        StringBuilder Result = new StringBuilder();
        for (int i = 0; i < Tokens.Count; i++)
        {
            if (i == Math.Max(0, nFirstDigit))
            {
                Result.Append(strWhole).Append((strWhole.Length > 0 && strFraction.Length > 0) ? " " : "").Append(strFraction);
                i = nEnd - 1;
            }
            else if ('"' == Tokens[i][0])
            {
                Result.Append(Tokens[i].Substring(1));
            }
        }

        return Result.ToString();
    }

    /// <summary>
    /// A number placed on the digit codes: 0 shows a digit always, # and ? only when the number
    /// has one there (? leaving a space after the point). A ',' between digit codes groups
    /// thousands and one after the last divides by a thousand; each '%' multiplies by a hundred;
    /// E+ or E- shows an exponent (one that makes the whole part as long as its 0 codes, or a
    /// multiple of their count when # codes are among them); General shows the number as General
    /// does and '@' the text.
    /// </summary>
    internal static string FormatDigits(XlsxReader Xlsx, double dValue, List<string> Tokens, string strText)
    {
        NumberFormatInfo NumberFormat = Xlsx.culture.NumberFormat;
        int nExponentAt = Tokens.FindIndex(t => "E+" == t || "E-" == t);
        int nEnd = (nExponentAt >= 0) ? nExponentAt : Tokens.Count;
        int nPoint = Tokens.IndexOf(".");
        int nIntEnd = (nPoint >= 0 && nPoint < nEnd) ? nPoint : nEnd;
        int nIntDigits = 0, nIntZeros = 0, nExponent = 0;
        bool bGroup = false, bHash = false;
        List<string> Decimals = new List<string>();

        for (int i = 0; i < nEnd; i++)
        {
            if (IsDigitCode(Tokens[i]) && i < nIntEnd)
            {
                nIntDigits++;
                nIntZeros += ("0" == Tokens[i]) ? 1 : 0;
                bHash |= "#" == Tokens[i];
            }
            else if (IsDigitCode(Tokens[i]))
            {
                Decimals.Add(Tokens[i]);
            }
            else if ("," == Tokens[i] && i < nIntEnd && Tokens.FindIndex(i, nIntEnd - i, IsDigitCode) >= 0)
            {
                bGroup = true;
            }
            else if ("," == Tokens[i])
            {
                dValue /= 1000;
            }
            else if ("%" == Tokens[i])
            {
                dValue *= 100;
            }
        }

        if (nExponentAt >= 0 && 0 != dValue)
        {
            nExponent = (int)Math.Floor(Math.Log10(dValue));
            nExponent -= (bHash && nIntDigits > 1) ? ((nExponent % nIntDigits) + nIntDigits) % nIntDigits : Math.Max(nIntDigits, 1) - 1;
            if (Math.Round(dValue / Math.Pow(10, nExponent), Decimals.Count) >= Math.Pow(10, Math.Max(nIntDigits, 1)) && !bHash)
            {
                nExponent++;
            }
            dValue /= Math.Pow(10, nExponent);
        }

        string[] Parts = Math.Round(dValue, Math.Min(Decimals.Count, 15), MidpointRounding.AwayFromZero).ToString("F" + Math.Min(Decimals.Count, 15), CultureInfo.InvariantCulture).Split('.');
        string strInt = ("0" == Parts[0] && 0 == nIntZeros) ? "" : Parts[0].PadLeft(nIntZeros, '0');
        for (int i = strInt.Length - 3; bGroup && i > 0; i -= 3)
        {
            strInt = strInt.Insert(i, NumberFormat.NumberGroupSeparator);
        }
        char[] Fraction = ((Parts.Length > 1) ? Parts[1] : "").PadRight(Decimals.Count, '0').ToCharArray();
        int nFraction = Decimals.Count;
        for (int i = Decimals.Count - 1; i >= 0 && '0' == Fraction[i] && "0" != Decimals[i]; i--)
        {
            if ("#" == Decimals[i])
                nFraction = i;
            else
                Fraction[i] = ' ';
        }

        // The whole part goes at the first digit code (at the point when none is before it), the
        // exponent's digits after the E.
        StringBuilder Result = new StringBuilder();
        int nDecimal = 0, nFirstDigit = Tokens.FindIndex(IsDigitCode);
        int nExponentDigits = (nExponentAt >= 0) ? Tokens.GetRange(nExponentAt, Tokens.Count - nExponentAt).FindAll(IsDigitCode).Count : 0;
        for (int i = 0; i < Tokens.Count; i++)
        {
            string t = Tokens[i];
            if ('"' == t[0])
                Result.Append(t.Substring(1));
            else if (i == nFirstDigit && i < nIntEnd)
                Result.Append(strInt);
            else if (IsDigitCode(t) && i >= nIntEnd && i < nEnd)
                Result.Append((nDecimal < nFraction) ? Fraction[nDecimal++].ToString() : "");
            else if ("." == t && i < nEnd)
                Result.Append((0 == nIntDigits) ? strInt : "").Append(NumberFormat.NumberDecimalSeparator);
            else if ("%" == t)
                Result.Append(NumberFormat.PercentSymbol);
            else if (i == nExponentAt)
                Result.Append('E').Append((nExponent < 0) ? "-" : ("E+" == t) ? "+" : "").Append(Math.Abs(nExponent).ToString(new string('0', Math.Max(1, nExponentDigits)), CultureInfo.InvariantCulture));
            else if ("General" == t)
                Result.Append(FormatGeneral(Xlsx, dValue));
            else if ("@" == t)
                Result.Append(strText);
        }

        return Result.ToString();
    }

    /// <summary>
    /// A number as the General format shows it: up to ten significant digits.
    /// </summary>
    internal static string FormatGeneral(XlsxReader Xlsx, double dValue)
    {
        return dValue.ToString("G10", Xlsx.culture);
    }
}
