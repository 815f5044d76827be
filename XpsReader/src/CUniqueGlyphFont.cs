/*
 * Holds two font name strings and a character-to-integer map that callers fill in.
 */
using System.Collections.Generic;

class CUniqueGlyphFont {
    public string xpsFontName;
    public string cdlFontName;
    public readonly Dictionary<char, int> map = new Dictionary<char, int>();
}
