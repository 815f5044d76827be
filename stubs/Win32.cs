// Stand-in for the operating-system calls the filters use: file deletion and the default
// system colour table.
using System;
using System.IO;

public static unsafe class Win32
{
    /// <summary>Default system colours for indices 0..30, as 0x00BBGGRR.</summary>
    private static readonly uint[] SystemColors =
    {
        Rgb(200, 200, 200), // 0 scroll bar
        Rgb(0, 0, 0),       // 1 desktop background
        Rgb(153, 180, 209), // 2 active caption
        Rgb(191, 205, 219), // 3 inactive caption
        Rgb(240, 240, 240), // 4 menu
        Rgb(255, 255, 255), // 5 window
        Rgb(100, 100, 100), // 6 window frame
        Rgb(0, 0, 0),       // 7 menu text
        Rgb(0, 0, 0),       // 8 window text
        Rgb(0, 0, 0),       // 9 caption text
        Rgb(180, 180, 180), // 10 active border
        Rgb(244, 247, 252), // 11 inactive border
        Rgb(171, 171, 171), // 12 application workspace
        Rgb(0, 120, 215),   // 13 highlight
        Rgb(255, 255, 255), // 14 highlight text
        Rgb(240, 240, 240), // 15 button face
        Rgb(160, 160, 160), // 16 button shadow
        Rgb(109, 109, 109), // 17 grey text
        Rgb(0, 0, 0),       // 18 button text
        Rgb(0, 0, 0),       // 19 inactive caption text
        Rgb(255, 255, 255), // 20 button highlight
        Rgb(105, 105, 105), // 21 3D dark shadow
        Rgb(227, 227, 227), // 22 3D light
        Rgb(0, 0, 0),       // 23 tooltip text
        Rgb(255, 255, 225), // 24 tooltip background
        Rgb(0, 0, 0),       // 25 unused index
        Rgb(0, 102, 204),   // 26 hot-tracked item
        Rgb(185, 209, 234), // 27 active caption gradient
        Rgb(215, 228, 242), // 28 inactive caption gradient
        Rgb(51, 153, 255),  // 29 menu highlight
        Rgb(240, 240, 240), // 30 menu bar
    };

    /// <summary>Returns 1 when the file was deleted, 0 when it does not exist or cannot be deleted.</summary>
    public static int DeleteFileW(char* fileName)
    {
        if (fileName == null)
        {
            return 0;
        }
        string path = new string(fileName);
        try
        {
            if (!File.Exists(path))
            {
                return 0;
            }
            File.Delete(path);
            return 1;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>Returns 0 for indices outside 0..30.</summary>
    public static uint GetSysColor(int index)
    {
        return index >= 0 && index < SystemColors.Length ? SystemColors[index] : 0;
    }

    private static uint Rgb(int red, int green, int blue)
    {
        return (uint)(red | (green << 8) | (blue << 16));
    }
}
