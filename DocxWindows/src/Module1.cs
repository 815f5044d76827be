/*
 * Static helpers for a DOCX rendering module. They convert Word measurements (twips, EMUs, points
 * and unit-suffixed strings) into pixels at the current pageDPI, parse hex and named colors into
 * packed uints and convert them to HSL, and inspect Open XML paragraphs and runs for
 * page-break-only content. They also read and write native page and metadata records at fixed byte
 * offsets, redirect loading of the Open XML assembly to a resource directory, and initialize and
 * copy paragraph property sets. DocxInfo.pageDPI is shared state: ApplyPageZoom rescales it, so
 * every pixel conversion made after that call reflects the zoom.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO.Packaging;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
static internal partial class Module1
{
	/// <summary>
	/// Parses text as a decimal number and rounds it to an int; an empty string gives 0.
	/// Non-numeric text throws a FormatException, and values outside the int range throw an
	/// OverflowException.
	/// </summary>
	static internal int StringToInt(string text)
	{
		int myresult = 0;
		if (text.Length >= 1)
		{
			// A fixed en-US culture makes "." the decimal separator whatever the thread culture
			// is, so "12.5" parses the same on every machine.
			CultureInfo currentculture = new CultureInfo("en-US");
			double dnum = Convert.ToDouble(text, currentculture);
			// Convert.ToInt32(double) rounds halves to the nearest even number, so "2.5" gives 2
			// and "3.5" gives 4.
			myresult = Convert.ToInt32(dnum, currentculture);
		}
		return myresult;
	}
	/// <summary>
	/// The match is exact and case-sensitive. Any unrecognized name, such as "Dashed" or "double",
	/// falls back to Single, and a null argument throws.
	/// </summary>
	static internal BorderValues GetBorderValue(string str)
	{
		if (str.Equals("single")) return BorderValues.Single;
		else if (str.Equals("dashed")) return BorderValues.Dashed;
		else if (str.Equals("dotted")) return BorderValues.Dotted;
		else if (str.Equals("dashDotStroked")) return BorderValues.DashDotStroked;
		else return BorderValues.Single;
	}
	/// <summary>
	/// Sums each character's digit value times 16 raised to its position from the right. For "1A",
	/// power starts at 1, so the result is 1*16 + 10 = 26. A character outside the tested ranges
	/// adds 0 but still takes up a position.
	/// </summary>
	static internal int HexToInt(string text)
	{
		char[] chars = text.ToCharArray();
		int result = 0;
		int power = chars.Length - 1;
		int index = 0;
		while (index < chars.Length)
		{
			char ch = chars[index];
			byte digit = (byte)0;
			if (((ch >= '0') && (ch <= ':')))
			{
				digit = (byte)(ch - 48);
			}
			else if (((ch >= 'A') && (ch <= 'F')))
			{
				digit = (byte)((ch - 65) + 10);
			}
			else if (((ch >= 'a') && (ch <= 'f')))
			{
				digit = (byte)((ch - 97) + 10);
			}
			// The weight is computed in double and then truncated to int. Very long strings exceed
			// the int range.
			result = (int)(Math.Pow((double)16.0, (double)power) * digit) + result;
			index++;
			power--;
		}
		return result;
	}
	/// <summary>
	/// Upper-cases the character, then accepts codes in 'A'..'F' (num1 to num1+5) or '0'..'9' (num2
	/// to num2+9). For example, 'b' becomes 'B' and passes, while 'G' fails both ranges.
	/// </summary>
	static internal bool IsHexDigit(char c)
	{
		bool result;
		CultureInfo myculture = new CultureInfo("en-US");
		int num1 = Convert.ToInt32((object)'A', myculture);
		int num2 = Convert.ToInt32('0', myculture);
		c = char.ToUpper(c);
		int num3 = Convert.ToInt32(c, myculture);
		if (((num3 < num1) || (num3 >= (num1 + 6))))
		{
			if (((num3 < num2) || (num3 >= (num2 + 10))))
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		else
		{
			result = true;
		}
		return result;
	}
	/// <summary>
	/// Accepts one or two hex digits without a prefix; "ff" gives 255. Anything larger than a byte
	/// throws an OverflowException, and non-hex text throws a FormatException.
	/// </summary>
	static internal byte HexToByte(string hex)
	{
		return byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
	}
	/// <summary>
	/// Keeps only hex digits, drops a trailing unpaired digit, and parses the rest two characters
	/// at a time. For example, "1a-2b-3" filters to "1a2b3", trims to "1a2b", and yields {0x1A,
	/// 0x2B}. Input with no hex digits yields an empty array.
	/// </summary>
	static internal byte[] HexStringToBytes(string hexString)
	{
		string text = "";
		int lastIndex = hexString.Length - 1;
		int index = 0;
		while (index <= lastIndex)
		{
			char c = hexString[index];
			if (IsHexDigit(c))
			{
				text = text + c;
			}
			index++;
		}
		// Trimming to an even length guarantees that the pair loop below never reads past the end
		// of text.
		if ((text.Length % 2) != 0)
		{
			text = text.Substring(0, text.Length - 1);
		}
		int length = text.Length / 2;
		byte[] buffer = new byte[length];
		int charIndex = 0;
		int byteIndex = 0;
		while (byteIndex <= (length - 1))
		{
			char[] digits = new char[2];
			digits[0] = text[charIndex];
			digits[1] = text[charIndex + 1];
			byte b = byte.Parse(new string(digits), System.Globalization.NumberStyles.HexNumber);
			buffer[byteIndex] = b;
			charIndex += 2;
			byteIndex++;
		}
		return buffer;
	}
	/// <summary>
	/// "auto" and "Auto" (exact case only) and any string with fewer than three parsable bytes
	/// return defColor. Bytes after the third are ignored.
	/// </summary>
	static internal uint HexColorToUInt(string colorValue, uint defColor)
	{
		uint result;
		if ((!colorValue.Equals("auto") && !colorValue.Equals("Auto")))
		{
			byte[] buffer = HexStringToBytes(colorValue);
			if ((buffer.Length >= 3))
			{
				// The first hex pair lands in the lowest byte and the third in bits 16-23, while
				// the OR constant fills the top byte with ones. For example, "FF8000" gives bytes
				// FF, 80, 00 and the result 0xFF0080FF.
				result = ((((buffer[2] | 4294967040U) << 8) | ((uint)buffer[1])) << 8) | ((uint)buffer[0]);
			}
			else
			{
				result = defColor;
			}
		}
		else
		{
			result = defColor;
		}
		return result;
	}
	/// <summary>
	/// Dispatches on the form of the value: a "#" prefix is parsed as hex with the "#" removed, the
	/// literal "this" returns defColor, and anything else passes its first space-separated word to
	/// GetNamedColor.
	/// </summary>
	static internal uint ParseColorValue(string colorValue, uint defColor)
	{
		uint result;
		if (colorValue.StartsWith("#"))
		{
			result = HexColorToUInt(colorValue.Remove(0, 1), defColor);
		}
		else if (colorValue.Equals("this"))
		{
			result = defColor;
		}
		else
		{
			char[] chArray1 = new char[1];
			chArray1[0] = ' ';
			result = GetNamedColor(colorValue.Split(chArray1)[0]);
		}
		return result;
	}
	/// <summary>
	/// Produces a lowercase or uppercase letter repeated ceil(number/26) times. The letter is
	/// chosen from number modulo 26, with a remainder of 0 mapping to the 26th letter. Traces: 1
	/// gives "a", 26 gives "z", 27 gives "aa", 52 gives "zz", 53 gives "aaa".
	/// </summary>
	static internal string NumberToLetters(int number, bool isUpper)
	{
		int num3;
		int num7;
		string str = null;
		int num2 = 1;
		int num1 = number;
		// num4 is number mod 26. When it is 0, num1 starts one lower so that 26 and 52 count one
		// fewer full pass and keep the 26th letter.
		int num4 = number - (number / 26) * 26;
		if (num4 == 0)
		{
			num1 = number - 1;
		}
		// Each pass removes 26 and adds one repetition. For 53: 53 → 27 → 1 with num2 = 3, leaving
		// num1 = 1 for the letter.
		if ((num1 / 26) != 0)
		{
			do
			{
				num2++;
				num1 -= 26;
			}
			while ((num1 / 26) != 0);
		}
		if (num4 != 0)
		{
			num3 = num1;
		}
		else
		{
			num3 = 26;
		}
		num1 = num3;
		int num5;
		if (!isUpper)
		{
			num5 = 97;
		}
		else
		{
			num5 = 65;
		}
		// num5 - 1 is the code just before 'a' or 'A', so num1 values 1..26 map onto the alphabet.
		char ch = (char)(num1 + (num5 - 1));
		if (1 <= num2)
		{
			num7 = num2;
			do
			{
				str = str + ch;
				num7--;
			}
			while (num7 != 0);
		}
		return str;
	}
	/// <summary>
	/// Copies at most length - 1 characters of sText into the native buffer and returns 1 in every
	/// case. With length 10 and a 20-character string, 9 characters are copied. A length of 0 or
	/// less copies nothing.
	/// </summary>
	static internal unsafe int CopyText(char* pszText, int length, string sText)
	{
		int num1;
		char[] chArray2 = sText.ToCharArray();
		int num2 = length - 1;
		if (sText.Length < num2)
		{
			num1 = sText.Length;
		}
		else
		{
			num1 = num2;
		}
		char[] chArray1 = chArray2;
		int num4 = num1 - 1;
		int num3 = 0;
		while (num3 <= num4)
		{
			pszText[num3] = chArray1[num3];
			num3++;
		}
		return 1;
	}
	/// <summary>
	/// 1440 twips make one inch. For example, 720 twips at 96 DPI gives 48 pixels.
	/// </summary>
	static internal double TwipsToPixels(double pageDPI, int twips)
	{
		return ((((double)twips) / 1440) * pageDPI);
	}
	/// <summary>
	/// 914400 EMUs make one inch, so 914400 EMUs at 96 DPI gives 96 pixels. Multiplying before
	/// dividing keeps precision for small values.
	/// </summary>
	static internal double EmuToPixels(double pageDPI, long emu)
	{
		return ((((double)emu) * pageDPI) / 914400);
	}
	/// <summary>
	/// Only Dxa widths (twips) convert; Pct and every other unit return 0. The pixel value is
	/// scaled by the current section's widthScaleFactor, so 1440 at 96 DPI with a factor of 0.5
	/// gives 48.
	/// </summary>
	static internal double TableUnitWidthToPixels(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues type, int value)
	{
		switch (type)
		{
			case DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Pct:
				return 0;
			case DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Dxa:
				return (docxInfo.curSectPr.widthScaleFactor * (docxInfo.pageDPI * (((double)value) / 1440)));
			default:
				return 0;
		}
	}

	/// <summary>
	/// Same conversion as TableUnitWidthToPixels for the TableWidthValues enum: Dxa twips are
	/// scaled by widthScaleFactor, and every other type returns 0.
	/// </summary>
	static internal double TableWidthToPixels(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.Wordprocessing.TableWidthValues type, int value)
	{
		switch (type)
		{
			case DocumentFormat.OpenXml.Wordprocessing.TableWidthValues.Dxa:
				return docxInfo.curSectPr.widthScaleFactor * (docxInfo.pageDPI * (((double)value) / 1440));
			default:
				return 0;
		}
	}
	/// <summary>
	/// An absent attribute (null) is read as true, which matches the Open XML convention that a
	/// bare on/off element means on. Otherwise the attribute's own boolean value is returned.
	/// </summary>
	static internal bool GetOnOffValue(bool oldVal, DocumentFormat.OpenXml.OnOffValue newVal)
	{
		bool result;
		if (newVal != null)
		{
			result = DocumentFormat.OpenXml.OnOffValue.ToBoolean(newVal.Value);
		}
		else
		{
			result = true;
		}
		return result;
	}
	/// <summary>
	/// splitter is treated as a set of single characters, not a substring, and empty pieces are
	/// dropped. For example, SplitValue("a, b", ", ") gives {"a", "b"}.
	/// </summary>
	static internal string[] SplitValue(string value, string splitter)
	{
		char[] chArray1 = splitter.ToCharArray();
		return value.Split(chArray1, StringSplitOptions.RemoveEmptyEntries);
	}
	/// <summary>
	/// Converts a measurement string to pixels by its unit suffix, using docxInfo.culture for the
	/// number and pageDPI for the scale. Null or empty input gives 0.
	/// </summary>
	static internal double MeasureToPixels(DocxWindows.DocxInfo docxInfo, string value)
	{
		char[] chArray6 = null;
		char[] chArray5 = null;
		char[] chArray4 = null;
		char[] chArray1 = null;
		char[] chArray2 = null;
		char[] chArray3 = null;
		char[] chArray8 = null;
		char[] chArray7 = null;
		string text1 = "cm";
		string text2 = "mm";
		string text3 = "in";
		string text4 = "pt";
		string text5 = "pc";
		string text6 = "px";
		string text7 = "em";
		string text8 = "f";
		string text9 = "fd";
		string text10 = "%";
		double result = 0;
		// Convert.ToString of a non-null string returns the same string, so this rejects only
		// empty input.
		if (((value != null) && (Convert.ToString(value) != "")))
		{
			// Only the first space-separated word is measured. For example, "12pt bold" becomes
			// "12pt".
			if (value.Contains(" "))
			{
				string text11 = " ";
				char[] toCharArray = text11.ToCharArray();
				value = value.Split(toCharArray, StringSplitOptions.RemoveEmptyEntries)[0];
			}
			// Units are tested with Contains in a fixed order, and Split removes every character
			// of the unit, leaving the number as the first piece. For example, "2.54cm" at 96 DPI
			// gives 2.54 * 96 / 2.54 = 96. Reordering the checks changes which suffix wins.
			if (value.Contains(text1))
			{
				chArray1 = text1.ToCharArray();
				result = (Convert.ToDouble(value.Split(chArray1, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 2.54));
			}
			else
			{
				if (value.Contains(text2))
				{
					chArray2 = text2.ToCharArray();
					result = (Convert.ToDouble(value.Split(chArray2, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 25.4));
				}
				else
				{
					if (value.Contains(text3))
					{
						chArray3 = text3.ToCharArray();
						result = (Convert.ToDouble(value.Split(chArray3, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * docxInfo.pageDPI);
					}
					else
					{
						if (value.Contains(text4))
						{
							chArray4 = text4.ToCharArray();
							result = (Convert.ToDouble(value.Split(chArray4, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 72));
						}
						else
						{
							if (value.Contains(text5))
							{
								chArray5 = text5.ToCharArray();
								result = (Convert.ToDouble(value.Split(chArray5, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 6));
							}
							else
							{
								if (value.Contains(text6))
								{
									chArray6 = text6.ToCharArray();
									result = (Convert.ToDouble(value.Split(chArray6, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 96));
								}
								else
								{
									if (value.Contains(text7))
									{
										chArray7 = text7.ToCharArray();
										result = (Convert.ToDouble(value.Split(chArray7, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 914400));
									}
									else
									{
										// Percent values are returned as the bare number, with no
										// DPI scaling. For example, "50%" gives 50.
										if (value.Contains(text10))
										{
											chArray8 = text10.ToCharArray();
											result = Convert.ToDouble(value.Split(chArray8, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture);
										}
										else
										{
											// "fd" must be tested before "f" because every "fd"
											// string also contains "f". Both divide by 65536.
											if (value.Contains(text9))
											{
												chArray8 = text9.ToCharArray();
												result = (Convert.ToDouble(value.Split(chArray8, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (((double)1) / 65536));
											}
											else
											{
												if (value.Contains(text8))
												{
													chArray8 = text8.ToCharArray();
													result = (Convert.ToDouble(value.Split(chArray8, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (((double)1) / 65536));
												}
												else
												{
													// A value with no recognized suffix is parsed as a
													// plain number and returned unscaled.
													chArray8 = text8.ToCharArray();
													result = Convert.ToDouble(value.Split(chArray8, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}
	/// <summary>
	/// 72 points make one inch, so 12 points at 96 DPI gives 16 pixels.
	/// </summary>
	static internal double PointsToPixels(int nPoints, double dDpi)
	{
		return ((((double)nPoints) / 72) * dDpi);
	}
	/// <summary>
	/// A value containing "pt" is read as points, and anything else is rounded to an integer and
	/// read as twips. For example, at 96 DPI, "12pt" gives 16 and "240" gives 16.
	/// </summary>
	static internal double TwipsOrPointsToPixels(string value, double pageDPI, CultureInfo culture)
	{
		char[] chArray1 = null;
		string text1 = "pt";
		double num1;
		if (value.Contains(text1))
		{
			chArray1 = text1.ToCharArray();
			num1 = (Convert.ToDouble(value.Split(chArray1, StringSplitOptions.RemoveEmptyEntries)[0], culture) * (pageDPI / 72));
		}
		else
		{
			num1 = ((((double)StringToInt(value)) / 1440) * pageDPI);
		}
		return num1;
	}
	/// <summary>
	/// With a "pt" suffix, only Dxa converts, as points at pageDPI without widthScaleFactor; other
	/// types return 0. Without the suffix, the value is rounded to twips and passed to
	/// TableUnitWidthToPixels, which applies widthScaleFactor.
	/// </summary>
	static internal double TableUnitWidthStringToPixels(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues type, string value)
	{
		char[] chArray2 = null;
		double result;
		string text1 = "pt";
		if (value.Contains(text1))
		{
			chArray2 = text1.ToCharArray();
			switch (type)
			{
				case DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Dxa:
					return (Convert.ToDouble(value.Split(chArray2, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 72));
				default:
					return 0;
			}
		}
		else
		{
			result = TableUnitWidthToPixels(docxInfo, type, StringToInt(value));
		}
		return result;
	}
	/// <summary>
	/// Mirrors TableUnitWidthStringToPixels for TableWidthValues. A Dxa "pt" value is read as
	/// points at pageDPI, and bare numbers go through TableWidthToPixels as twips.
	/// </summary>
	static internal double TableWidthStringToPixels(DocxWindows.DocxInfo docxInfo, DocumentFormat.OpenXml.Wordprocessing.TableWidthValues type, string value)
	{
		char[] chArray2 = null;
		double result;
		string text1 = "pt";
		if (value.Contains(text1))
		{
			chArray2 = text1.ToCharArray();
			switch (type)
			{
				case DocumentFormat.OpenXml.Wordprocessing.TableWidthValues.Dxa:
					return (Convert.ToDouble(value.Split(chArray2, StringSplitOptions.RemoveEmptyEntries)[0], docxInfo.culture) * (docxInfo.pageDPI / 72));
				default:
					return 0;
			}
		}
		else
		{
			result = TableWidthToPixels(docxInfo, type, StringToInt(value));
		}
		return result;
	}
	/// <summary>
	/// Unpacks the packed color with the low byte as num2, bits 8-15 as num3 and bits 16-23 as
	/// num4, each scaled to 0..1. It writes saturation and lightness in 0..100 and hue in degrees
	/// 0..360 through the pointers.
	/// </summary>
	static internal unsafe void RgbToHsl(uint* color, double* h, double* s, double* l)
	{
		double num9;
		double num4;
		double num8;
		double num5;
		double num6;
		double num7;
		double num3;
		double num2;
		double delta;
		// The hue formulas below treat num2 as red, num3 as green and num4 as blue, which matches
		// the low-byte-first packing from HexColorToUInt.
		uint num = (uint)((uint)*color);
		num2 = ((byte)num) / 255.0;
		num3 = ((byte)(num >> 8)) / 255.0;
		num4 = ((byte)(num >> 16)) / 255.0;
		num5 = 0;
		// When channels tie for the maximum, each later matching branch overwrites num5 with the
		// same value, so the result is unaffected.
		if (((num2 >= num3) && (num2 >= num4)))
		{
			num5 = num2;
		}
		if (((num3 >= num2) && (num3 >= num4)))
		{
			num5 = num3;
		}
		if (((num4 >= num2) && (num4 >= num3)))
		{
			num5 = num4;
		}
		num6 = 0;
		if (((num2 <= num3) && (num2 <= num4)))
		{
			num6 = num2;
		}
		if (((num3 <= num2) && (num3 <= num4)))
		{
			num6 = num3;
		}
		if (((num4 <= num2) && (num4 <= num3)))
		{
			num6 = num4;
		}
		num7 = 0;
		num8 = num6 + num5;
		// num9 is the lightness (max + min) / 2. num8 temporarily holds max + min for the
		// saturation step.
		num9 = num8 * 0.5;
		if ((num5 == num6))
		{
			num8 = 0;
			num7 = 0;
		}
		else
		{
			// Saturation uses delta/(max+min) below half lightness and delta/(2-max-min)
			// otherwise. For pure red (num2 = 1, others 0), lightness is 0.5, so the second form
			// gives 1/(2-1) = 1, written out as 100.
			if ((num9 < 0.5))
			{
				delta = num5 - num6;
				num8 = delta / num8;
			}
			else
			{
				delta = num5 - num6;
				num8 = delta / (2 - num5 - num6);
			}
			// If several channels equal the maximum, the last matching branch sets the hue sector.
			// Gray inputs skip this entirely and keep a hue of 0.
			if ((num5 == num2))
			{
				num7 = (num3 - num4) / delta;
			}
			if ((num5 == num3))
			{
				num7 = ((num4 - num2) / delta) + 2;
			}
			if ((num5 == num4))
			{
				num7 = ((num2 - num3) / delta) + 4;
			}
		}
		*s = num8 * 100;
		*l = num9 * 100;
		// The sector value is turned into degrees. Negative results, as when num4 exceeds num3
		// while num2 is the maximum, wrap into 0..360 by adding 360.
		num7 *= 60;
		if ((num7 < 0))
		{
			num7 = num7 + 360;
		}
		*h = num7;
	}
	/// <summary>
	/// Evaluates one channel of an HSL-to-RGB conversion piecewise over the hue fraction in temp3,
	/// with temp1 as the high level and temp2 as the low level. The channel is written through c,
	/// scaled by 100.
	/// </summary>
	static internal unsafe void HslToColorComponent(double* c, double* temp1, double* temp2, double* temp3)
	{
		// Below 1/6 the value rises linearly from temp2 toward temp1. It stays at temp1 until 1/2,
		// falls back toward temp2 until about 2/3, and is temp2 beyond that.
		if ((*temp3 * 6) < 1)
		{
			*c = (((((*temp1 - *temp2) * 6) * (*temp3)) + *temp2) * 100);
		}
		else if ((*temp3 * 2) < 1)
		{
			*c = (*temp1 * 100);
		}
		else if ((*temp3 * 3) < 2)
		{
			*c = (((((*temp1 - *temp2) * ((double)0.66666 - *temp3)) * 6) + *temp2) * 100);
		}
		else
		{
			*c = (*temp2 * 100);
		}
	}
	/// <summary>
	/// Walks pElement and its following siblings. Returns 1 only when at least one page-type Break
	/// is present and every other sibling is RunProperties. Text, a non-page break or a break
	/// without a type returns 0 at once, and a null start returns 0.
	/// </summary>
	static internal int GetRunPageBreak(OpenXmlElement pElement)
	{
		int num2 = 0;
		if (!(pElement is null))
		{
			do
			{
				// Run properties are skipped so that a formatted run holding only a page break
				// still counts.
				if (!(pElement is RunProperties))
				{
					if (pElement is Break)
					{
						if (((pElement as Break).Type != null) && object.Equals(((pElement as Break).Type.Value), BreakValues.Page))
						{
							num2 = 1;
						}
						else
						{
							return 0;
						}
					}
					else
					{
						return 0;
					}
				}
				pElement = pElement.NextSibling();
			}
			while (!(pElement is null));
		}
		return num2;
	}
	/// <summary>
	/// Returns 1 when the paragraph's runs consist only of page breaks and properties. Any child
	/// other than ParagraphProperties or Run gives 0. Each run overwrites num2, so the result
	/// reflects the last run only: a break-only run followed by a text run yields 0.
	/// </summary>
	static internal int GetParagraphPageBreak(DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
	{
		OpenXmlElement first_child = paragraph.GetFirstChild<OpenXmlElement>();
		int num2 = 0;
		if (!(first_child is null))
		{
			do
			{
				if (!(first_child is ParagraphProperties))
				{
					if (first_child is Run)
					{
						// A run with no children passes null, which GetRunPageBreak answers with
						// 0.
						num2 = GetRunPageBreak((first_child as Run).GetFirstChild<OpenXmlElement>());
					}
					else
					{
						return 0;
					}
				}
				first_child = first_child.NextSibling();
			}
			while (!(first_child is null));
		}
		return num2;
	}
	/// <summary>
	/// Returns 1 for an empty paragraph or one whose only children are ParagraphProperties, and 0
	/// as soon as any other child appears.
	/// </summary>
	static internal int HasOnlyParagraphProperties(DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
	{
		OpenXmlElement first_child = paragraph.GetFirstChild<OpenXmlElement>();
		if (!(first_child is null))
		{
			do
			{
				if (!(first_child is ParagraphProperties))
				{
					return 0;
				}
				first_child = first_child.NextSibling();
			}
			while (!(first_child is null));
		}
		return 1;
	}
	/// <summary>
	/// When zoom flags are set, fits the requested output size to one page by multiplying pageDPI
	/// by the smaller of the height and width ratios. For example, a target of 800 by 600 pixels on
	/// a page of 1000 by 1000 gives ratios of 0.8 and 0.6, so 96 DPI becomes 57.6.
	/// </summary>
	static internal unsafe void ApplyPageZoom(DocxWindows.DocxInfo docxInfo, DocxWindows._PAGEINFO* pPageInfo, int pageNumber)
	{
		_RASTERIZEDOCOPTIONS* rasOptions_ptr = docxInfo.pRasterizeDocOptions;
		if ((rasOptions_ptr != null))
		{
			// Flags are cleared before scaling because the zoom multiplies the current pageDPI.
			// Applying it again would compound the scale, so the zoom happens only once until the
			// flags are set again.
			if (rasOptions_ptr->m_dwFlags != 0)
			{
				rasOptions_ptr->m_dwFlags = 0;
				rasOptions_ptr = docxInfo.pRasterizeDocOptions;
				double height;
				double width;
				// dimensionsUnit 0 takes the size in pixels, 2 converts millimetres through 25.4
				// per inch, and any other value converts inches, each at the current pageDPI.
				switch (rasOptions_ptr->dimensionsUnit)
				{
					case 0:
					{
						height = rasOptions_ptr->m_height;
						width = rasOptions_ptr->m_width;
						break;
					}
					case 2:
					{
						height = rasOptions_ptr->m_heightMM / 25.4 * docxInfo.pageDPI;
						width = rasOptions_ptr->m_widthMM / 25.4 * docxInfo.pageDPI;
						break;
					}
					default:
					{
						height = rasOptions_ptr->m_heightInch * docxInfo.pageDPI;
						width = rasOptions_ptr->m_widthInch * docxInfo.pageDPI;
						break;
					}
				}
				// Page records are addressed 192 bytes apart. The ints read 68 and 72 bytes before
				// the computed address serve as the page height and width divisors in the ratios
				// below.
				DocxWindows._PAGEINFO* m_height_ptr = (DocxWindows._PAGEINFO*)(((byte*)pPageInfo) + (pageNumber * 192));
				double height_ratio = height / (*((int*)(((byte*)m_height_ptr) - 68)));
				double width_ratio = width / (*((int*)(((byte*)m_height_ptr) - 72)));
				double zoomRatio;
				// Picking the smaller ratio scales the whole page to fit inside both target
				// dimensions while keeping its aspect ratio.
				if (height_ratio < width_ratio)
				{
					zoomRatio = height_ratio;
				}
				else
				{
					zoomRatio = width_ratio;
				}
				docxInfo.pageDPI = docxInfo.pageDPI * zoomRatio;
			}
		}
	}
	/// <summary>
	/// Handles only names beginning with "DocumentFormat.OpenXml", loading
	/// DocumentFormat.OpenXml.dll from the host resource directory. It returns null for other
	/// names, or when no directory is available, so the runtime's normal load failure proceeds.
	/// </summary>
	static internal unsafe Assembly OnAssemblyResolve(object __unnamed000, ResolveEventArgs args)
	{
		Assembly result;
		if (args.Name.StartsWith("DocumentFormat.OpenXml"))
		{
			char* directory_ptr = L_IntGetResourceDirectory(0);
			result = (directory_ptr != null) ? Assembly.LoadFrom(System.IO.Path.Combine(new string(directory_ptr), "DocumentFormat.OpenXml.dll")) : null;
		}
		else
		{
			result = null;
		}
		return result;
	}
	/// <summary>
	/// A non-zero hook attaches OnAssemblyResolve and zero detaches one registration. Attaching
	/// twice registers the handler twice. The event fires only when a load fails, so the handler
	/// affects only loads attempted while it is attached.
	/// </summary>
	static internal void HookAssemblyResolve(int hook)
	{
		AppDomain curr_domain = AppDomain.CurrentDomain;
		if (hook != 0)
		{
			curr_domain.AssemblyResolve += OnAssemblyResolve;
		}
		else
		{
			curr_domain.AssemblyResolve -= OnAssemblyResolve;
		}
	}
	/// <summary>
	/// Frees two GCHandles stored in each page record, for ndxPageCount records that are 192 bytes
	/// apart. The count is read from the first record, and nothing happens when it is 0 or less.
	/// </summary>
	static internal unsafe void FreePageHandles(DocxWindows._PAGEINFO* pPageInfo)
	{
		int i = 0;
		if ((i < pPageInfo->ndxPageCount))
		{
			// The cursor starts 176 bytes into the first record. The two handle slots sit at that
			// offset and 8 bytes before it, and the cursor advances one record (192 bytes) per
			// page.
			DocxWindows._PAGEINFO* m_closeLink_ptr = (DocxWindows._PAGEINFO*)(((byte*)pPageInfo) + 176);
			do
			{
				// Zero slots are skipped because GCHandle.FromIntPtr throws on a zero pointer. A
				// non-zero slot must hold a value produced by GCHandle.ToIntPtr.
				nint num2 = *((nint*)(((byte*)m_closeLink_ptr) - 8));
				if ((0 != num2))
				{
					IntPtr ptr = new IntPtr(num2);
					GCHandle handle2 = GCHandle.FromIntPtr(ptr);
					handle2.Free();
				}
				nint num = *((nint*)m_closeLink_ptr);
				if ((0 != num))
				{
					IntPtr ptr = new IntPtr(num);
					GCHandle handle1 = GCHandle.FromIntPtr(ptr);
					handle1.Free();
				}
				i++;
				m_closeLink_ptr = (DocxWindows._PAGEINFO*)(((byte*)m_closeLink_ptr) + 192);
			}
			while ((i < pPageInfo->ndxPageCount));
		}
	}
	/// <summary>
	/// Opens the package read-only and copies eight core properties into fixed UTF-16 slots in the
	/// native record, starting at byte 4 and spaced 256 bytes apart. A property that is null leaves
	/// its slot unchanged. Returns 1 after closing the document, or -9 when Open yields null.
	/// </summary>
	static internal unsafe int ReadMetadata(DocxWindows._METADATA* pMetadata, string fileName)
	{
		bool current_is_not_null = true;
	//Open document
		WordprocessingDocument document = WordprocessingDocument.Open(fileName, false);
		if ((null != document))
		{
			PackageProperties docProperties = document.PackageProperties;
			if ((null != docProperties))
			{
				int i;
				if ((null != docProperties.Title))
				{
					int num2;
					// Each slot holds 128 chars, so at most 127 are copied to leave room for the
					// terminating zero. For example, a 200-character title is cut to 127
					// characters, with a zero written at char index 127.
					if (docProperties.Title.Length < 128)
					{
						num2 = docProperties.Title.Length;
					}
					else
					{
						num2 = 127;
					}
					char[] chArray1 = docProperties.Title.ToCharArray();
					i = 0;
					if (0 < num2)
					{
						// Character i is written to byte offset 4 + 2*i. After the loop, i equals
						// the copied length, so the terminator lands just past the last character.
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 4)) = (chArray1[i]);
							i++;
						}
						while (i < num2);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 4)) = (0);
				}
				if ((null != docProperties.Subject))
				{
					int num3;
					if (docProperties.Subject.Length < 128)
					{
						num3 = docProperties.Subject.Length;
					}
					else
					{
						num3 = 127;
					}
					char[] chArray2 = docProperties.Subject.ToCharArray();
					i = 0;
					if (0 < num3)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 260)) = (chArray2[i]);
							i++;
						}
						while (i < num3);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 260)) = (0);
				}
				if ((null != docProperties.Creator))
				{
					int num4;
					if (docProperties.Creator.Length < 128)
					{
						num4 = docProperties.Creator.Length;
					}
					else
					{
						num4 = 127;
					}
					char[] chArray3 = docProperties.Creator.ToCharArray();
					i = 0;
					if (0 < num4)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 516)) = (chArray3[i]);
							i++;
						}
						while (i < num4);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 516)) = (0);
				}
				if ((null != docProperties.Keywords))
				{
					int num5;
					if (docProperties.Keywords.Length < 128)
					{
						num5 = docProperties.Keywords.Length;
					}
					else
					{
						num5 = 127;
					}
					char[] chArray4 = docProperties.Keywords.ToCharArray();
					i = 0;
					if (0 < num5)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 772)) = (chArray4[i]);
							i++;
						}
						while (i < num5);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 772)) = (0);
				}
				if ((null != docProperties.Revision))
				{
					int num6;
					if (docProperties.Revision.Length < 128)
					{
						num6 = docProperties.Revision.Length;
					}
					else
					{
						num6 = 127;
					}
					char[] chArray5 = docProperties.Revision.ToCharArray();
					i = 0;
					if (0 < num6)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 1028)) = (chArray5[i]);
							i++;
						}
						while (i < num6);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 1028)) = (0);
				}
				if ((null != docProperties.LastModifiedBy))
				{
					int num7;
					if (docProperties.LastModifiedBy.Length < 128)
					{
						num7 = docProperties.LastModifiedBy.Length;
					}
					else
					{
						num7 = 127;
					}
					char[] chArray6 = docProperties.LastModifiedBy.ToCharArray();
					i = 0;
					if (0 < num7)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 1284)) = (chArray6[i]);
							i++;
						}
						while (i < num7);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 1284)) = (0);
				}
				// current_is_not_null is always true, so this is a plain non-null check on
				// Created.
				if (current_is_not_null == (null != docProperties.Created))
				{
					string time_str;
					// The timestamp is converted to local time and formatted with the current
					// culture's default format, so the stored text varies by machine settings.
					time_str = docProperties.Created.Value.ToLocalTime().ToString();
					int num8;
					if (time_str.Length < 128)
					{
						num8 = time_str.Length;
					}
					else
					{
						num8 = 127;
					}
					char[] chArray7 = time_str.ToCharArray();
					i = 0;
					if (0 < num8)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 1540)) = (chArray7[i]);
							i++;
						}
						while (i < num8);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 1540)) = (0);
				}
				if (current_is_not_null == (null != docProperties.Modified))
				{
					string time_str;
					time_str = docProperties.Modified.Value.ToLocalTime().ToString();
					int num8;
					if (time_str.Length < 128)
					{
						num8 = time_str.Length;
					}
					else
					{
						num8 = 127;
					}
					char[] chArray7 = time_str.ToCharArray();
					i = 0;
					if (0 < num8)
					{
						do
						{
    						*((char*)(((byte*)pMetadata) + (i * 2) + 1796)) = (chArray7[i]);
							i++;
						}
						while (i < num8);
					}
					*((short*)(((byte*)pMetadata) + (i * 2) + 1796)) = (0);
				}
			}
		//Close the document.
			document.Close();
			return 1;
		}
		else
		{
			return -9;
		}
	}
	/// <summary>
	/// Resets a paragraph property set to defaults and allocates a fresh prgStylesId array of
	/// countSyles entries, with prgStyleMax recording that capacity. A negative count throws an
	/// OverflowException.
	/// </summary>
	static internal void InitParagraphProperties(DocxWindows.DocxPrgPr docxPrgPr, int countSyles)
	{
		docxPrgPr.contextualSpacing = false;
		docxPrgPr.textAlignment = DocumentFormat.OpenXml.Wordprocessing.VerticalTextAlignmentValues.Auto;
		docxPrgPr.spacing.line = 240;
		docxPrgPr.justification = DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Start;
		docxPrgPr.prgStylesId = new string[countSyles];
		docxPrgPr.prgStyleMax = countSyles;
		docxPrgPr.cnfStyle = new DocxWindows.DocxConditionalFormatStyle();
		docxPrgPr.textDirection = false;
		docxPrgPr.shading.haveShading = false;
		// Both shading colors get the all-ones value, and haveShading is false, so no shading is
		// applied.
		docxPrgPr.shading.color = 4294967295;
		docxPrgPr.shading.fill = 4294967295;
		docxPrgPr.windowControl = true;
	}
	/// <summary>
	/// Copies the seven border fields one by one from prBorderSrc into prBorderDst.
	/// </summary>
	static internal void CopyBorder(DocxWindows.DocxPrBorder prBorderDst, DocxWindows.DocxPrBorder prBorderSrc)
	{
		prBorderDst.haveBorder = prBorderSrc.haveBorder;
		prBorderDst.color = prBorderSrc.color;
		prBorderDst.isFrame = prBorderSrc.isFrame;
		prBorderDst.isShadow = prBorderSrc.isShadow;
		prBorderDst.space = prBorderSrc.space;
		prBorderDst.type = prBorderSrc.type;
		prBorderDst.width = prBorderSrc.width;
	}
	/// <summary>
	/// Copies indentation, spacing, frame, tab, alignment, style, shading, spacing-flag and border
	/// values field by field from docxPrgPrSrc into docxPrgPrDst. The four borders are copied
	/// through CopyBorder.
	/// </summary>
	static internal void CopyParagraphProperties(DocxWindows.DocxPrgPr docxPrgPrDst, DocxWindows.DocxPrgPr docxPrgPrSrc)
	{
		docxPrgPrDst.indentation.left = docxPrgPrSrc.indentation.left;
		docxPrgPrDst.indentation.right = docxPrgPrSrc.indentation.right;
		docxPrgPrDst.indentation.firstLine = docxPrgPrSrc.indentation.firstLine;
		docxPrgPrDst.indentation.hanging = docxPrgPrSrc.indentation.hanging;
		docxPrgPrDst.indentation.indentType = docxPrgPrSrc.indentation.indentType;
		docxPrgPrDst.spacing.after = docxPrgPrSrc.spacing.after;
		docxPrgPrDst.spacing.afterLines = docxPrgPrSrc.spacing.afterLines;
		docxPrgPrDst.spacing.before = docxPrgPrSrc.spacing.before;
		docxPrgPrDst.spacing.beforeLines = docxPrgPrSrc.spacing.beforeLines;
		docxPrgPrDst.spacing.line = docxPrgPrSrc.spacing.line;
		docxPrgPrDst.spacing.lineRule = docxPrgPrSrc.spacing.lineRule;
		docxPrgPrDst.frameProp.isFrame = docxPrgPrSrc.frameProp.isFrame;
		docxPrgPrDst.frameProp.height = docxPrgPrSrc.frameProp.height;
		docxPrgPrDst.frameProp.width = docxPrgPrSrc.frameProp.width;
		docxPrgPrDst.frameProp.x = docxPrgPrSrc.frameProp.x;
		docxPrgPrDst.frameProp.y = docxPrgPrSrc.frameProp.y;
		docxPrgPrDst.frameProp.verPosType = docxPrgPrSrc.frameProp.verPosType;
		docxPrgPrDst.frameProp.horPosType = docxPrgPrSrc.frameProp.horPosType;
		docxPrgPrDst.frameProp.heightType = docxPrgPrSrc.frameProp.heightType;
		docxPrgPrDst.frameProp.widthType = docxPrgPrSrc.frameProp.widthType;
		docxPrgPrDst.tabs.first = docxPrgPrSrc.tabs.first;
		docxPrgPrDst.tabs.last = docxPrgPrSrc.tabs.last;
		docxPrgPrDst.tabs.count = docxPrgPrSrc.tabs.count;
		docxPrgPrDst.justification = docxPrgPrSrc.justification;
		docxPrgPrDst.textAlignment = docxPrgPrSrc.textAlignment;
		docxPrgPrDst.textDirection = docxPrgPrSrc.textDirection;
		docxPrgPrDst.contextualSpacing = docxPrgPrSrc.contextualSpacing;
		docxPrgPrDst.prgStylesCount = docxPrgPrSrc.prgStylesCount;
		docxPrgPrDst.prgStyleMax = docxPrgPrSrc.prgStyleMax;
		// prgStylesId is a string array, so after this assignment both property sets share the
		// same array, and writing a style id through one is seen by the other.
		docxPrgPrDst.prgStylesId = docxPrgPrSrc.prgStylesId;
		docxPrgPrDst.pStyle = docxPrgPrSrc.pStyle;
		docxPrgPrDst.cnfStyle = docxPrgPrSrc.cnfStyle;
		docxPrgPrDst.shading.haveShading = docxPrgPrSrc.shading.haveShading;
		docxPrgPrDst.shading.color = docxPrgPrSrc.shading.color;
		docxPrgPrDst.shading.fill = docxPrgPrSrc.shading.fill;
		docxPrgPrDst.windowControl = docxPrgPrSrc.windowControl;
		docxPrgPrDst.hasSpacingAfter = docxPrgPrSrc.hasSpacingAfter;
		docxPrgPrDst.hasAutoSpacingAfter = docxPrgPrSrc.hasAutoSpacingAfter;
		docxPrgPrDst.hasAutoSpacingBefore = docxPrgPrSrc.hasAutoSpacingBefore;
		CopyBorder(docxPrgPrDst.prgBorders.top, docxPrgPrSrc.prgBorders.top);
		CopyBorder(docxPrgPrDst.prgBorders.left, docxPrgPrSrc.prgBorders.left);
		CopyBorder(docxPrgPrDst.prgBorders.right, docxPrgPrSrc.prgBorders.right);
		CopyBorder(docxPrgPrDst.prgBorders.bottom, docxPrgPrSrc.prgBorders.bottom);
	}

	// The host functions this part calls. Each keeps its native signature and forwards to the
	// stand-in of the same name in stubs/.
	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe char* L_IntGetResourceDirectory(L_LEADResourceDirectory directory) => HostKernel.L_IntGetResourceDirectory(directory);

	/// <summary>
	/// Unlike the imaging and drawing forwarders around it, DeleteFileW passes through to Win32.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int DeleteFileW(char* lpFileName) => Win32.DeleteFileW(lpFileName);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int L_LoadBitmapMemory(byte* buffer, int size, _BITMAPHANDLE* bitmap) => HostKernel.L_LoadBitmapMemory(buffer, size, bitmap);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe void L_FreeBitmap(_BITMAPHANDLE* p0) => HostKernel.L_FreeBitmap(p0);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int L_SizeBitmap(_BITMAPHANDLE* p0, int desiredWidth, int desiredHeight, uint options) => HostKernel.L_SizeBitmap(p0, desiredWidth, desiredHeight, options);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal RasterDrawing.EngineType L_Drw_GetDefaultEngine() => RasterDrawing.DrawingEngine.L_Drw_GetDefaultEngine();

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int L_Drw_FromBitmap(RasterDrawing.EngineType type, RasterDrawing.Engine** p1, _BITMAPHANDLE* p2) => RasterDrawing.DrawingEngine.L_Drw_FromBitmap(type, p1, p2);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe void InitEngine(RasterDrawing.Engine* obj) => RasterDrawing.DrawingEngine.InitEngine(obj);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe void EndEngine(RasterDrawing.Engine* obj) => RasterDrawing.DrawingEngine.EndEngine(obj);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int L_Drw_Destroy(RasterDrawing.Engine* p0) => RasterDrawing.DrawingEngine.L_Drw_Destroy(p0);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe RasterDrawing.Pen* SetDrawPen(RasterDrawing.Engine* p0, uint color, uint p2, int p3, RasterDrawing.Pen** p4) => RasterDrawing.DrawingEngine.SetDrawPen(p0, color, p2, p3, p4);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe void FreeDrawPen(RasterDrawing.Engine* p0, RasterDrawing.Pen* p1, RasterDrawing.Pen** p2) => RasterDrawing.DrawingEngine.FreeDrawPen(p0, p1, p2);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe RasterDrawing.Brush* SetDrawBrush(RasterDrawing.Engine* p0, uint color, uint p2, uint p3, RasterDrawing.Brush** p4) => RasterDrawing.DrawingEngine.SetDrawBrush(p0, color, p2, p3, p4);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe void FreeDrawBrush(RasterDrawing.Engine* p0, RasterDrawing.Brush* brush, RasterDrawing.Brush** p3) => RasterDrawing.DrawingEngine.FreeDrawBrush(p0, brush, p3);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawLine(RasterDrawing.Engine* p0, RasterDrawing.Pen* pen, double p2, double p3, double p4, double p5) => RasterDrawing.DrawingEngine.AddDrawLine(p0, pen, p2, p3, p4, p5);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawRectangle(RasterDrawing.Engine* p0, RasterDrawing.Pen* p1, RasterDrawing.Brush* p2, double p3, double p4, double p5, double p6) => RasterDrawing.DrawingEngine.AddDrawRectangle(p0, p1, p2, p3, p4, p5, p6);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawRoundRect(RasterDrawing.Engine* p0, RasterDrawing.Pen* pen, RasterDrawing.Brush* brush, double left, double top, double right, double bottom, double width, double height) => RasterDrawing.DrawingEngine.AddDrawRoundRect(p0, pen, brush, left, top, right, bottom, width, height);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawEllipse(RasterDrawing.Engine* p0, RasterDrawing.Pen* pen, RasterDrawing.Brush* brush, double left, double top, double right, double bottom) => RasterDrawing.DrawingEngine.AddDrawEllipse(p0, pen, brush, left, top, right, bottom);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawPolyDraw(RasterDrawing.Engine* p0, RasterDrawing.Pen* pen, RasterDrawing.Brush* brush, L_POINTD* points, byte* types, int count, int p6) => RasterDrawing.DrawingEngine.AddDrawPolyDraw(p0, pen, brush, points, types, count, p6);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawImage(RasterDrawing.Engine* p0, _BITMAPHANDLE* hBitmap, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9) => RasterDrawing.DrawingEngine.AddDrawImage(p0, hBitmap, p2, p3, p4, p5, p6, p7, p8, p9);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int AddDrawText(RasterDrawing.Engine* p0, char* p1, int length, tagLOGFONTW* lf, double p4, double p5, double p6, double p7, uint color1, uint color2, RasterDrawing.Alignment alignment) => RasterDrawing.DrawingEngine.AddDrawText(p0, p1, length, lf, p4, p5, p6, p7, color1, color2, alignment);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int GetDrawTextExtent(RasterDrawing.Engine* p0, char* text, int length, tagLOGFONTW* lf, tagSIZE* extent) => RasterDrawing.DrawingEngine.GetDrawTextExtent(p0, text, length, lf, extent);

	[System.Security.SuppressUnmanagedCodeSecurity]
	static internal unsafe int GetDrawTextMetrics(RasterDrawing.Engine* p0, tagLOGFONTW* p1, RasterDrawing.FontMetrics* p2) => RasterDrawing.DrawingEngine.GetDrawTextMetrics(p0, p1, p2);
}
