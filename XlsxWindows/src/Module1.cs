/*
 * Gives the rest of the partial Module1 class one set of static entry points for its host calls,
 * spread over three targets: HostKernel for memory, resource, file and bitmap routines, Win32 for
 * date and colour queries, and DrawingEngine for engine, pen, brush and shape work. Each wrapper
 * passes its arguments through unchanged and in the same order, and returns the callee's result
 * untouched. None of them holds state, checks pointers or adds error handling, so buffer sizes and
 * pointer lifetimes stay the caller's responsibility. The drawing wrappers take an Engine pointer
 * first, and L_Drw_FromBitmap reports the engine through an Engine** out-parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using RasterDrawing;

internal partial class Module1
{
    // The host functions this part calls. Each keeps its native signature and forwards to the
    // stand-in of the same name in stubs/.
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe char* L_IntGetResourceDirectory(L_LEADResourceDirectory p0) => HostKernel.L_IntGetResourceDirectory(p0);

    /// <summary>
    /// By the Win32 contract, a p5 of 0 asks only for the buffer size needed, in characters, and a
    /// 0 result means failure. So callers can size p4 first and then call again.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int GetDateFormatW(uint p0, uint p1, _SYSTEMTIME* p2, char* p3, char* p4, int p5) => Win32.GetDateFormatW(p0, p1, p2, p3, p4, p5);

    /// <summary>
    /// The byte count is a uint, so a single call cannot describe more than uint.MaxValue bytes. A
    /// long or signed count has to be narrowed at the call site.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* L_MemoryCopy(void* p0, void* p1, uint p2) => HostKernel.L_MemoryCopy(p0, p1, p2);

    /// <summary>
    /// The fill value is an int while the length is a uint, matching the host signature. Widening
    /// either one here would break the one-to-one forwarding.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void L_MemorySet(void* p0, int p1, uint p2) => HostKernel.L_MemorySet(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void L_LocalFree(void* p0, int p1, char* p2) => HostKernel.L_LocalFree(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawLine(Engine* p0, Pen* p1, double p2, double p3, double p4, double p5) => DrawingEngine.AddDrawLine(p0, p1, p2, p3, p4, p5);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawRectangle(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6) => DrawingEngine.AddDrawRectangle(p0, p1, p2, p3, p4, p5, p6);

    /// <summary>
    /// The Brush** argument is handed on as is. Whatever the callee writes through it reaches the
    /// caller directly, because this wrapper keeps no copy.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe Brush* SetDrawBrush(Engine* p0, uint p1, uint p2, uint p3, Brush** p4) => DrawingEngine.SetDrawBrush(p0, p1, p2, p3, p4);

    /// <summary>
    /// Same pattern as SetDrawBrush: the Pen** slot is passed through untouched, alongside the
    /// returned Pen*.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe Pen* SetDrawPen(Engine* p0, uint p1, uint p2, int p3, Pen** p4) => DrawingEngine.SetDrawPen(p0, p1, p2, p3, p4);

    /// <summary>
    /// All eleven arguments keep their positions. Reordering the four doubles or the two uints here
    /// would silently change what the callee receives, since nothing checks them.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawText(Engine* p0, char* p1, int p2, tagLOGFONTW* p3, double p4, double p5, double p6, double p7, uint p8, uint p9, Alignment p10) => DrawingEngine.AddDrawText(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* L_LocalRealloc(void* p0, uint p1, int p2, char* p3) => HostKernel.L_LocalRealloc(p0, p1, p2, p3);

    /// <summary>
    /// FreeDrawBrush and FreeDrawPen take both the object pointer and the same kind of double
    /// pointer the setters take. Callers need to pass a matching pair.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void FreeDrawBrush(Engine* p0, Brush* p1, Brush** p2) => DrawingEngine.FreeDrawBrush(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void FreeDrawPen(Engine* p0, Pen* p1, Pen** p2) => DrawingEngine.FreeDrawPen(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int GetDrawTextExtent(Engine* p0, char* p1, int p2, tagLOGFONTW* p3, tagSIZE* p4) => DrawingEngine.GetDrawTextExtent(p0, p1, p2, p3, p4);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe L_HFILE__* L_RedirectedOpen(char* p0, int p1, int p2) => HostKernel.L_RedirectedOpen(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_Drw_Destroy(Engine* p0) => DrawingEngine.L_Drw_Destroy(p0);

    /// <summary>
    /// This signature has no pointers, so it needs no unsafe modifier and can be called from safe
    /// code.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static EngineType L_Drw_GetDefaultEngine() => DrawingEngine.L_Drw_GetDefaultEngine();

    /// <summary>
    /// The L_HFILE__* handle goes back to the callee as is. The wrapper does not clear or track it
    /// after closing.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_RedirectedClose(L_HFILE__* p0) => HostKernel.L_RedirectedClose(p0);

    /// <summary>
    /// Reads up to p2 bytes into p1. Returns the count read, 0 at the end of the file, or -1.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_RedirectedRead(L_HFILE__* p0, byte* p1, uint p2) => HostKernel.L_RedirectedRead(p0, p1, p2);

    /// <summary>
    /// Win32 returns a COLORREF here, packed as 0x00BBGGRR, so red sits in the low byte.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static uint GetSysColor(int p0) => Win32.GetSysColor(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void InitEngine(Engine* p0) => DrawingEngine.InitEngine(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawPolygon(Engine* p0, Pen* p1, Brush* p2, L_POINTD* p3, int p4, int p5) => DrawingEngine.AddDrawPolygon(p0, p1, p2, p3, p4, p5);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_GrayScaleBitmap(_BITMAPHANDLE* p0, int p1) => HostKernel.L_GrayScaleBitmap(p0, p1);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_FlipBitmap(_BITMAPHANDLE* p0) => HostKernel.L_FlipBitmap(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_ReverseBitmap(_BITMAPHANDLE* p0) => HostKernel.L_ReverseBitmap(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_ContBrightIntBitmap(_BITMAPHANDLE* p0, int p1, int p2, int p3, uint p4) => HostKernel.L_ContBrightIntBitmap(p0, p1, p2, p3, p4);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawPolyLine(Engine* p0, Pen* p1, L_POINTD* p2, int p3) => DrawingEngine.AddDrawPolyLine(p0, p1, p2, p3);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void L_FreeBitmap(_BITMAPHANDLE* p0) => HostKernel.L_FreeBitmap(p0);

    /// <summary>
    /// The engine pointer comes back through p1, not the int result. Callers read *p1 only after
    /// checking that result.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_Drw_FromBitmap(EngineType p0, Engine** p1, _BITMAPHANDLE* p2) => DrawingEngine.L_Drw_FromBitmap(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_AutoBinaryBitmap(_BITMAPHANDLE* p0, uint p1) => HostKernel.L_AutoBinaryBitmap(p0, p1);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawPie(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9, double p10) => DrawingEngine.AddDrawPie(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void FreeDrawClipRgn(Engine* p0, int p1) => DrawingEngine.FreeDrawClipRgn(p0, p1);

    /// <summary>
    /// The eight int arguments go through in their declared order, with no clamping to the bitmap's
    /// bounds.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int AddDrawImage(Engine* p0, _BITMAPHANDLE* p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9) => DrawingEngine.AddDrawImage(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int SetDrawClipRgn(Engine* p0, double p1, double p2, double p3, double p4) => DrawingEngine.SetDrawClipRgn(p0, p1, p2, p3, p4);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void EndEngine(Engine* p0) => DrawingEngine.EndEngine(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int L_SizeBitmap(_BITMAPHANDLE* p0, int p1, int p2, uint p3) => HostKernel.L_SizeBitmap(p0, p1, p2, p3);

    /// <summary>
    /// Like L_Drw_GetDefaultEngine, this has no pointer arguments and so is not marked unsafe.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static int L_IsSupportLocked(uint p0) => HostKernel.L_IsSupportLocked(p0);
}
