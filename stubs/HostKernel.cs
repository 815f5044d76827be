// Stand-in for the native host kernel: bitmap handles, memory helpers, redirected file access,
// simple pixel operations, the support-lock check and a header-only image loader.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// A plain pixel buffer. Rows run top-down; 24 bpp pixels are stored B,G,R and 8 bpp pixels
/// are one grey byte. BytesPerLine is the row size rounded up to a multiple of 4.
/// </summary>
public unsafe struct _BITMAPHANDLE
{
    public int Width;
    public int Height;
    public int BitsPerPixel;
    public int BytesPerLine;
    public byte* Data;
}

/// <summary>Opaque host dispatch; only passed through.</summary>
public struct _INFODISPATCH
{
    public int Reserved;
}

/// <summary>Carries the host's own engine, which the filter draws into when asked to.</summary>
public unsafe struct _LOADDISPATCH
{
    public RasterDrawing.Engine* pEngine;
}

public struct L_POINTD
{
    public double x;
    public double y;
}

public struct _VECTORPOINT
{
    public double X;
    public double Y;
}

/// <summary>
/// The host's request to fit a document page into a given size. The filter acts on it only while
/// m_dwFlags is nonzero; dimensionsUnit 0 means pixels (m_width, m_height), 2 millimetres, any
/// other value inches.
/// </summary>
public struct _RASTERIZEDOCOPTIONS
{
    public uint m_dwFlags;
    public int dimensionsUnit;
    public double m_width;
    public double m_height;
    public double m_widthMM;
    public double m_heightMM;
    public double m_widthInch;
    public double m_heightInch;
}

/// <summary>
/// The host's file I/O block for a filter; the filter reads its GCHandle as the pointer-sized
/// value at offset 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _FILTERIOINFO
{
}

/// <summary>Kinds of objects the host collects from a page; only passed through.</summary>
public enum PDFTOOLS_OBJECT_TYPE
{
}

public enum L_LEADResourceDirectory
{
    Application = 0
}

public struct tagPOINT
{
    public int x;
    public int y;
}

/// <summary>Only held by pointer; no member is read.</summary>
public struct tagLOGBRUSH
{
}

/// <summary>How a rasterized document is sized on its page. Fixed keeps the page size.</summary>
public enum RASTERIZEDOC_SIZEMODE
{
    SIZEMODE_FIXED = 0
}

/// <summary>A file opened by L_RedirectedOpen: a GCHandle of its stream.</summary>
public struct L_HFILE__
{
    public IntPtr Stream;
}

public struct tagSIZE
{
    public int cx;
    public int cy;
}

/// <summary>Logical font description, 92 bytes in the native layout.</summary>
public unsafe struct tagLOGFONTW
{
    public int lfHeight;
    public int lfWidth;
    public int lfEscapement;
    public int lfOrientation;
    public int lfWeight;
    public sbyte lfItalic;
    public sbyte lfUnderline;
    public sbyte lfStrikeOut;
    public sbyte lfCharSet;
    public sbyte lfOutPrecision;
    public sbyte lfClipPrecision;
    public sbyte lfQuality;
    public sbyte lfPitchAndFamily;
    public fixed char lfFaceName[32];
}

/// <summary>
/// Kernel calls. Return 1 for success, -1 for bad arguments or unknown data.
/// </summary>
public static unsafe class HostKernel
{
    private static char* resourceDirectory;

    /// <summary>
    /// Returns a NUL-terminated copy of the application base directory. It is allocated on the
    /// first call and kept for the life of the process.
    /// </summary>
    public static char* L_IntGetResourceDirectory(L_LEADResourceDirectory directory)
    {
        if (resourceDirectory == null)
        {
            resourceDirectory = (char*)Marshal.StringToHGlobalUni(AppContext.BaseDirectory);
        }
        return resourceDirectory;
    }

    public static void* L_MemoryCopy(void* dest, void* src, uint size)
    {
        Buffer.MemoryCopy(src, dest, size, size);
        return dest;
    }

    public static void L_MemorySet(void* dest, int value, uint size)
    {
        Unsafe.InitBlockUnaligned(dest, (byte)value, size);
    }

    /// <summary>
    /// Resizes a block from this allocator, keeping its contents; a null block is allocated anew.
    /// line and file name the caller for diagnostics and are not used.
    /// </summary>
    public static void* L_LocalRealloc(void* block, uint size, int line, char* file)
    {
        return block == null ? (void*)Marshal.AllocHGlobal((nint)size) : (void*)Marshal.ReAllocHGlobal((nint)block, (nint)size);
    }

    public static void L_LocalFree(void* block, int line, char* file)
    {
        Marshal.FreeHGlobal((nint)block);
    }

    /// <summary>
    /// Opens a file for reading, as _wopen does with the flags the filter passes (0); flags and the
    /// permission mode are not read. Returns (L_HFILE__*)-1 when the file cannot be opened.
    /// </summary>
    public static L_HFILE__* L_RedirectedOpen(char* fileName, int flags, int mode)
    {
        FileStream stream;
        try
        {
            stream = new FileStream(new string(fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        catch (Exception)
        {
            return (L_HFILE__*)(-1);
        }
        L_HFILE__* file = (L_HFILE__*)Marshal.AllocHGlobal(sizeof(L_HFILE__));
        file->Stream = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
        return file;
    }

    /// <summary>Returns the count of bytes read, 0 at the end of the file, or -1.</summary>
    public static int L_RedirectedRead(L_HFILE__* file, byte* buffer, uint count)
    {
        try
        {
            return ((FileStream)GCHandle.FromIntPtr(file->Stream).Target).Read(new Span<byte>(buffer, (int)count));
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public static int L_RedirectedClose(L_HFILE__* file)
    {
        GCHandle handle = GCHandle.FromIntPtr(file->Stream);
        ((FileStream)handle.Target).Dispose();
        handle.Free();
        Marshal.FreeHGlobal((nint)file);
        return 1;
    }

    /// <summary>
    /// Allocates a zero-filled buffer of width x height, freeing any old one. A BitsPerPixel of 0
    /// becomes 24; any other depth is kept.
    /// </summary>
    public static int L_SizeBitmap(_BITMAPHANDLE* bitmap, int width, int height, uint flags)
    {
        if (bitmap == null || width < 1 || height < 1)
        {
            return -1;
        }
        int bitsPerPixel = bitmap->BitsPerPixel == 0 ? 24 : bitmap->BitsPerPixel;
        long bytesPerLine = RowBytes(width, bitsPerPixel);
        long total = bytesPerLine * height;
        byte* data = (byte*)Marshal.AllocHGlobal((nint)total);
        Unsafe.InitBlockUnaligned(data, 0, (uint)total);

        if (bitmap->Data != null)
        {
            Marshal.FreeHGlobal((nint)bitmap->Data);
        }
        bitmap->Width = width;
        bitmap->Height = height;
        bitmap->BitsPerPixel = bitsPerPixel;
        bitmap->BytesPerLine = (int)bytesPerLine;
        bitmap->Data = data;
        return 1;
    }

    public static void L_FreeBitmap(_BITMAPHANDLE* bitmap)
    {
        if (bitmap == null)
        {
            return;
        }
        if (bitmap->Data != null)
        {
            Marshal.FreeHGlobal((nint)bitmap->Data);
        }
        *bitmap = default(_BITMAPHANDLE);
    }

    /// <summary>Flips the image top to bottom.</summary>
    public static int L_FlipBitmap(_BITMAPHANDLE* bitmap)
    {
        if (!IsUsable(bitmap))
        {
            return -1;
        }
        int stride = bitmap->BytesPerLine;
        byte[] row = new byte[stride];
        fixed (byte* rowPtr = row)
        {
            for (int top = 0, bottom = bitmap->Height - 1; top < bottom; top++, bottom--)
            {
                byte* a = bitmap->Data + (long)top * stride;
                byte* b = bitmap->Data + (long)bottom * stride;
                Buffer.MemoryCopy(a, rowPtr, stride, stride);
                Buffer.MemoryCopy(b, a, stride, stride);
                Buffer.MemoryCopy(rowPtr, b, stride, stride);
            }
        }
        return 1;
    }

    /// <summary>Mirrors the image left to right.</summary>
    public static int L_ReverseBitmap(_BITMAPHANDLE* bitmap)
    {
        if (!IsUsable(bitmap))
        {
            return -1;
        }
        int pixelBytes = bitmap->BitsPerPixel / 8;
        for (int y = 0; y < bitmap->Height; y++)
        {
            byte* row = bitmap->Data + (long)y * bitmap->BytesPerLine;
            for (int left = 0, right = bitmap->Width - 1; left < right; left++, right--)
            {
                byte* a = row + left * pixelBytes;
                byte* b = row + right * pixelBytes;
                for (int i = 0; i < pixelBytes; i++)
                {
                    byte t = a[i];
                    a[i] = b[i];
                    b[i] = t;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Converts a 24 bpp image to an 8 bpp grey buffer (0.299R + 0.587G + 0.114B). Only depth 8
    /// is accepted; an image that is already 8 bpp is left as it is.
    /// </summary>
    public static int L_GrayScaleBitmap(_BITMAPHANDLE* bitmap, int depth)
    {
        if (depth != 8 || !IsUsable(bitmap))
        {
            return -1;
        }
        if (bitmap->BitsPerPixel == 8)
        {
            return 1;
        }
        int width = bitmap->Width;
        int height = bitmap->Height;
        int newStride = (int)RowBytes(width, 8);
        byte* grey = (byte*)Marshal.AllocHGlobal((nint)((long)newStride * height));
        Unsafe.InitBlockUnaligned(grey, 0, (uint)((long)newStride * height));
        for (int y = 0; y < height; y++)
        {
            byte* src = bitmap->Data + (long)y * bitmap->BytesPerLine;
            byte* dst = grey + (long)y * newStride;
            for (int x = 0; x < width; x++)
            {
                dst[x] = Luma(src + x * 3);
            }
        }
        Marshal.FreeHGlobal((nint)bitmap->Data);
        bitmap->Data = grey;
        bitmap->BitsPerPixel = 8;
        bitmap->BytesPerLine = newStride;
        return 1;
    }

    /// <summary>
    /// Per channel byte v: adds nBrig*255/1000, then scales around 128 by (1000+nCont)/1000 and
    /// clamps to 0..255. nStep and flags are ignored.
    /// </summary>
    public static int L_ContBrightIntBitmap(_BITMAPHANDLE* bitmap, int nCont, int nBrig, int nStep, uint flags)
    {
        if (!IsUsable(bitmap) || nCont < -1000 || nCont > 1000 || nBrig < -1000 || nBrig > 1000)
        {
            return -1;
        }
        int offset = nBrig * 255 / 1000;
        byte* table = stackalloc byte[256];
        for (int v = 0; v < 256; v++)
        {
            int r = 128 + (v + offset - 128) * (1000 + nCont) / 1000;
            table[v] = (byte)Math.Clamp(r, 0, 255);
        }
        int rowBytes = bitmap->Width * (bitmap->BitsPerPixel / 8);
        for (int y = 0; y < bitmap->Height; y++)
        {
            byte* row = bitmap->Data + (long)y * bitmap->BytesPerLine;
            for (int i = 0; i < rowBytes; i++)
            {
                row[i] = table[row[i]];
            }
        }
        return 1;
    }

    /// <summary>
    /// Sets every pixel darker than the image's mean luminance to black and the rest to white,
    /// keeping the bit depth.
    /// </summary>
    public static int L_AutoBinaryBitmap(_BITMAPHANDLE* bitmap, uint flags)
    {
        if (!IsUsable(bitmap))
        {
            return -1;
        }
        int pixelBytes = bitmap->BitsPerPixel / 8;
        long sum = 0;
        for (int y = 0; y < bitmap->Height; y++)
        {
            byte* row = bitmap->Data + (long)y * bitmap->BytesPerLine;
            for (int x = 0; x < bitmap->Width; x++)
            {
                sum += PixelLuma(row + x * pixelBytes, pixelBytes);
            }
        }
        double mean = (double)sum / ((long)bitmap->Width * bitmap->Height);
        for (int y = 0; y < bitmap->Height; y++)
        {
            byte* row = bitmap->Data + (long)y * bitmap->BytesPerLine;
            for (int x = 0; x < bitmap->Width; x++)
            {
                byte* p = row + x * pixelBytes;
                byte value = PixelLuma(p, pixelBytes) < mean ? (byte)0 : (byte)255;
                for (int i = 0; i < pixelBytes; i++)
                {
                    p[i] = value;
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Support-lock check. This stand-in always answers locked (1); nothing can unlock it.
    /// </summary>
    public static int L_IsSupportLocked(uint type)
    {
        return 1;
    }

    /// <summary>
    /// Plain stand-in for the host's image codec, which is not rebuilt: it reads only the width
    /// and height from a PNG, GIF, BMP or JPEG header and allocates a white 24 bpp buffer of that
    /// size into *bitmap. Nothing is freed; the caller passes a zeroed handle. Returns -1 for
    /// unknown or truncated data.
    /// </summary>
    public static int L_LoadBitmapMemory(byte* buffer, int size, _BITMAPHANDLE* bitmap)
    {
        if (buffer == null || bitmap == null || size < 0)
        {
            return -1;
        }
        long width;
        long height;
        if (!ReadImageSize(buffer, size, out width, out height) || width < 1 || height < 1)
        {
            return -1;
        }
        *bitmap = default(_BITMAPHANDLE);
        bitmap->BitsPerPixel = 24;
        L_SizeBitmap(bitmap, (int)width, (int)height, 0);
        Unsafe.InitBlockUnaligned(bitmap->Data, 0xFF, (uint)((long)bitmap->BytesPerLine * bitmap->Height));
        return 1;
    }

    private static bool ReadImageSize(byte* b, int size, out long width, out long height)
    {
        width = 0;
        height = 0;
        // PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
        if (size >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G'
            && b[4] == 0x0D && b[5] == 0x0A && b[6] == 0x1A && b[7] == 0x0A)
        {
            if (b[12] != (byte)'I' || b[13] != (byte)'H' || b[14] != (byte)'D' || b[15] != (byte)'R')
            {
                return false;
            }
            width = BigEndian32(b + 16);
            height = BigEndian32(b + 20);
            return true;
        }
        // GIF: "GIF87a" or "GIF89a", then the logical screen size, little-endian 16-bit.
        if (size >= 10 && b[0] == (byte)'G' && b[1] == (byte)'I' && b[2] == (byte)'F' && b[3] == (byte)'8'
            && (b[4] == (byte)'7' || b[4] == (byte)'9') && b[5] == (byte)'a')
        {
            width = b[6] | (b[7] << 8);
            height = b[8] | (b[9] << 8);
            return true;
        }
        // BMP: 14-byte file header, then an info header of at least 40 bytes; a negative
        // height means top-down rows.
        if (size >= 26 && b[0] == (byte)'B' && b[1] == (byte)'M')
        {
            if (LittleEndian32(b + 14) < 40)
            {
                return false;
            }
            width = (int)LittleEndian32(b + 18);
            height = Math.Abs((long)(int)LittleEndian32(b + 22));
            return true;
        }
        // JPEG: walk the marker segments up to the first SOF0..SOF3 frame header.
        if (size >= 4 && b[0] == 0xFF && b[1] == 0xD8)
        {
            int pos = 2;
            while (pos + 1 < size)
            {
                if (b[pos] != 0xFF)
                {
                    return false;
                }
                byte marker = b[pos + 1];
                if (marker == 0xFF)
                {
                    pos++;
                    continue;
                }
                pos += 2;
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    continue;
                }
                if (marker == 0xD9 || marker == 0xDA || pos + 2 > size)
                {
                    return false;
                }
                int length = (b[pos] << 8) | b[pos + 1];
                if (length < 2)
                {
                    return false;
                }
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    if (pos + 7 > size)
                    {
                        return false;
                    }
                    height = (b[pos + 3] << 8) | b[pos + 4];
                    width = (b[pos + 5] << 8) | b[pos + 6];
                    return true;
                }
                pos += length;
            }
        }
        return false;
    }

    private static uint BigEndian32(byte* p)
    {
        return ((uint)p[0] << 24) | ((uint)p[1] << 16) | ((uint)p[2] << 8) | p[3];
    }

    private static uint LittleEndian32(byte* p)
    {
        return p[0] | ((uint)p[1] << 8) | ((uint)p[2] << 16) | ((uint)p[3] << 24);
    }

    private static long RowBytes(long width, int bitsPerPixel)
    {
        return (width * bitsPerPixel + 31) / 32 * 4;
    }

    /// <summary>The pixel helpers handle 8 bpp grey and 24 bpp B,G,R buffers only.</summary>
    private static bool IsUsable(_BITMAPHANDLE* bitmap)
    {
        return bitmap != null && bitmap->Data != null && bitmap->Width > 0 && bitmap->Height > 0
            && (bitmap->BitsPerPixel == 8 || bitmap->BitsPerPixel == 24);
    }

    private static byte Luma(byte* bgr)
    {
        return (byte)((114 * bgr[0] + 587 * bgr[1] + 299 * bgr[2] + 500) / 1000);
    }

    private static byte PixelLuma(byte* p, int pixelBytes)
    {
        return pixelBytes == 1 ? p[0] : Luma(p);
    }
}
