using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using LoaderRuntime;
using RasterDrawing;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static at one address for its whole lifetime, one copy per
    /// application domain. Native code can therefore hold a pointer to it across garbage
    /// collections. Without the attribute the field could move.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress PrimaryProgress;

    [FixedAddressValueType]
    internal static int ProgressStep;

    [FixedAddressValueType]
    internal static Progress SecondaryProgress;

    [FixedAddressValueType]
    internal static int ProgressCount;

    [FixedAddressValueType]
    internal static Progress TertiaryProgress;

    /// <summary>
    /// A managed bool occupies one byte in memory. Native code reading it through a pointer must
    /// not treat it as a four-byte BOOL.
    /// </summary>
    [FixedAddressValueType]
    internal static bool IsProgressActive;

    [FixedAddressValueType]
    internal static Progress QuaternaryProgress;

    /// <summary>
    /// With __onexitbegin_app_domain, this bounds a table of parameterless function pointers for
    /// this application domain. Both bounds must point into the same block, and
    /// __exit_list_size_app_domain has to agree with them.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// The garbage collector never tracks what an untyped pointer refers to. This block must be
    /// released through the native allocator that produced it.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* GlobalStateBlock;

    [FixedAddressValueType]
    internal static int GlobalStateCount;

    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Turns a value from EncodePointer, in the same process, back into an address. A stored
    /// encoded value must pass through here before it is called or dereferenced. The reliability
    /// contract lets it run inside constrained execution regions, where it is declared not to fail.
    /// </summary>
    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecodePointer", PreserveSig = true)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    /// <summary>
    /// The result is not a usable address. Store it as it is, and decode it with DecodePointer
    /// before use.
    /// </summary>
    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "EncodePointer", PreserveSig = true)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// SetLastError makes the marshaler save the thread's last Win32 error right after the call.
    /// Read it with Marshal.GetLastWin32Error, because later runtime work can overwrite what
    /// GetLastError returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* L_IntGetResourceDirectory(L_LEADResourceDirectory p0);

    /// <summary>
    /// p1 is the destination size in wide characters, not bytes, and it counts the terminator. For
    /// a 260-character buffer pass 260, not 520. A non-zero return means the copy did not succeed.
    /// CRT routines here use Cdecl, while the Win32 and L_ routines use StdCall. Mixing them up
    /// unbalances the stack on 32-bit x86.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncpy_s(char* p0, uint p1, char* p2, uint p3);

    /// <summary>
    /// Returns the number of characters written, counting the terminator, or 0 on failure with the
    /// reason in the saved last error. Passing 0 for p5 returns the size needed without writing p4.
    /// For example, a ten-character date needs p5 of at least 11.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDateFormatW(uint p0, uint p1, _SYSTEMTIME* p2, char* p3, char* p4, int p5);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* L_MemoryCopy(void* p0, void* p1, uint p2);

    /// <summary>
    /// Returns a pointer into p0, not a copy, or null when p1 does not occur. The result is only
    /// valid while p0's buffer is.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsstr(char* p0, char* p1);

    /// <summary>
    /// MarshalAs U2 passes the character as a 16-bit value to match wchar_t. The result points into
    /// p0, or is null when the character is absent.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcschr(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    /// <summary>
    /// Writes terminators into p0, so p0 must be writable. The first call passes the string, and
    /// later calls pass null with the same p2 context. The call returns null when no tokens remain.
    /// For "a,,b" with "," it yields "a" and then "b", because runs of delimiters are skipped.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcstok_s(char* p0, char* p1, char** p2);

    /// <summary>
    /// Deleting null does nothing under C++ rules. A non-null pointer must come from the matching
    /// new.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    /// <summary>
    /// p1 is the whole capacity of p0 in characters, counting the text already there and the
    /// terminator. With "abc" already in a 10-character buffer, 6 more characters fit.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscat_s(char* p0, uint p1, char* p2);

    /// <summary>
    /// p1 is the capacity of p0 in characters, counting the terminator. A source longer than p1
    /// minus 1 characters makes the call fail rather than truncate.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(char* p0, uint p1, char* p2);

    /// <summary>
    /// Returns 0.0 both for "0" and for text that is not a number, so a zero result alone does not
    /// prove success. The decimal separator follows the current C locale.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double _wtof(char* p0);

    /// <summary>
    /// p3 caps how many characters are appended. p1 is still the total capacity of p0, as for
    /// wcscat_s.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncat_s(char* p0, uint p1, char* p2, uint p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void L_MemorySet(void* p0, int p1, uint p2);

    /// <summary>
    /// Returns 0 when the strings are equal ignoring case, and otherwise a sign that gives the
    /// order. Test against zero, never against 1 or -1.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wcsicmp(char* p0, char* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseBuffer(void* p0, uint p1);

    /// <summary>
    /// Releases the message storage held by one exception data block. Call it once per block.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double L_Matrix_GetM21(L_MATRIX* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void L_LocalFree(void* p0, int p1, char* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawLine(Engine* p0, Pen* p1, double p2, double p3, double p4, double p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawRectangle(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe double L_Matrix_GetOffsetY(L_MATRIX* p0);

    /// <summary>
    /// Returns a brush that belongs to engine p0, and also writes it to p4. Release it with
    /// FreeDrawBrush on the same engine.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Brush* SetDrawBrush(Engine* p0, uint p1, uint p2, uint p3, Brush** p4);

    /// <summary>
    /// Returns a pen that belongs to engine p0, and also writes it to p4. Release it with
    /// FreeDrawPen on the same engine.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe Pen* SetDrawPen(Engine* p0, uint p1, uint p2, int p3, Pen** p4);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void L_Matrix_RotateAt(L_MATRIX* p0, double p1, double p2, double p3);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double L_Matrix_GetM12(L_MATRIX* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe double L_Matrix_GetM11(L_MATRIX* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AddDrawText(Engine* p0, char* p1, int p2, tagLOGFONTW* p3, double p4, double p5, double p6, double p7, uint p8, uint p9, Alignment p10);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* L_LocalRealloc(void* p0, uint p1, int p2, char* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void FreeDrawBrush(Engine* p0, Brush* p1, Brush** p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* L_LocalAllocInit(uint p0, uint p1, int p2, char* p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe void L_Matrix_Set(L_MATRIX* p0, double p1, double p2, double p3, double p4, double p5, double p6);

    /// <summary>
    /// Returns 0 for non-numeric text as well as for "0". Values outside the int range come back
    /// clamped to int.MaxValue or int.MinValue.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int _wtoi(char* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe double L_Matrix_GetOffsetX(L_MATRIX* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void FreeDrawPen(Engine* p0, Pen* p1, Pen** p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double L_Matrix_GetM22(L_MATRIX* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int GetDrawTextExtent(Engine* p0, char* p1, int p2, tagLOGFONTW* p3, tagSIZE* p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe void* L_GlobalAllocInit(uint p0, uint p1, int p2, char* p3);

    /// <summary>
    /// Every handle returned here must be closed with L_RedirectedClose.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe L_HFILE__* L_RedirectedOpen(char* p0, int p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    /// <summary>
    /// Returns non-zero on success. A 0 return leaves the reason in the saved last error, and a
    /// file still open without delete sharing is one such case.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int DeleteFileW(char* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Writes the new engine through p1. Each engine created here must later go to L_Drw_Destroy.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int L_Drw_Create(EngineType p0, Engine** p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int CheckFileFormat(L_HFILE__* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_GlobalFree(void* p0, int p1, char* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe int L_Drw_Destroy(Engine* p0);

    /// <summary>
    /// The engine type returned here is the value to pass to L_Drw_Create or L_Drw_FromBitmap when
    /// no specific type is wanted.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern EngineType L_Drw_GetDefaultEngine();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_RedirectedClose(L_HFILE__* p0);

    /// <summary>
    /// Every registration must be matched by __CxxUnregisterExceptionObject on each path out of the
    /// handler. That includes the path where __CxxDetectRethrow reports a rethrow.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* L_LocalAlloc(uint p0, uint p1, int p2, char* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void CopyWideText(char* p0, uint p1, char* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int L_GetScreenDpiX();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDrawABCWidths(Engine* p0, uint p1, uint p2, tagLOGFONTW* p3, CharWidthInfo* p4, int p5);

    /// <summary>
    /// Returns a COLORREF laid out as 0x00BBGGRR, so red sits in the low byte. Pure red is
    /// 0x000000FF.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetSysColor(int p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDrawTextMetrics(Engine* p0, tagLOGFONTW* p1, FontMetrics* p2);

    /// <summary>
    /// Pair each InitEngine with an EndEngine on the same engine.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitEngine(Engine* p0);

    /// <summary>
    /// A clip path set here stays in force until FreeDrawClipPath is called on the engine.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetDrawClipPath(Engine* p0, GraphicsPath* p1, DRAWCOMBINEMODE p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawBezierToPath(Engine* p0, GraphicsPath* p1, L_POINTD* p2, int p3);

    /// <summary>
    /// p3 and p4 are parallel arrays read together. Both must hold at least as many entries as the
    /// count passed in.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawPolyDraw(Engine* p0, Pen* p1, Brush* p2, L_POINTD* p3, byte* p4, int p5, int p6);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StrokeAndFillDrawPath(Engine* p0, GraphicsPath* p1, Pen* p2, Brush* p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AddDrawPolygon(Engine* p0, Pen* p1, Brush* p2, L_POINTD* p3, int p4, int p5);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int L_GrayScaleBitmap(_BITMAPHANDLE* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int L_FlipBitmap(_BITMAPHANDLE* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_ReverseBitmap(_BITMAPHANDLE* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_ContBrightIntBitmap(_BITMAPHANDLE* p0, int p1, int p2, int p3, uint p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AddDrawPolyLine(Engine* p0, Pen* p1, L_POINTD* p2, int p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void L_FreeBitmap(_BITMAPHANDLE* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_Drw_FromBitmap(EngineType p0, Engine** p1, _BITMAPHANDLE* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FillDrawPath(Engine* p0, GraphicsPath* p1, Brush* p2);

    /// <summary>
    /// Changes the matrix in place through p0 and returns nothing. Copy the matrix first if the old
    /// transform is still needed.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void L_Matrix_Translate(L_MATRIX* p0, double p1, double p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe int L_AutoBinaryBitmap(_BITMAPHANDLE* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawPie(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9, double p10);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeDrawClipRgn(Engine* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawArcToPath(Engine* p0, GraphicsPath* p1, int p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9, double p10);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe void L_Matrix_Scale(L_MATRIX* p0, double p1, double p2);

    /// <summary>
    /// As with AddDrawPolyDraw, the point array and the type array are parallel and must be equally
    /// long.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawPolyDrawToPath(Engine* p0, GraphicsPath* p1, L_POINTD* p2, byte* p3, int p4, int p5);

    /// <summary>
    /// The string path is written into p9 and must be released with FreeDrawStringPath on the same
    /// engine.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int GetDrawStringPath(Engine* p0, tagLOGFONTW* p1, char* p2, int p3, int p4, int p5, DRAWTEXTALIGN p6, DRAWTEXTALIGN p7, int p8, _DRAWSTRINGPATH* p9);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeDrawClipPath(Engine* p0);

    /// <summary>
    /// A hatch brush is released through FreeDrawBrush like any other brush from SetDrawBrush.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe Brush* SetDrawHatchBrush(Engine* p0, uint p1, uint p2, uint p3, uint p4, Brush** p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawImage(Engine* p0, _BITMAPHANDLE* p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int StrokeDrawPath(Engine* p0, GraphicsPath* p1, Pen* p2);

    /// <summary>
    /// A clip region set here stays in force until FreeDrawClipRgn is called on the engine.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetDrawClipRgn(Engine* p0, double p1, double p2, double p3, double p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeDrawFont(Engine* p0, int p1, int* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EndEngine(Engine* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawArc(Engine* p0, Pen* p1, double p2, double p3, double p4, double p5, double p6, double p7, double p8, double p9);

    /// <summary>
    /// Writes a font handle through p2. That handle is what FreeDrawFont takes back.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetDrawFont(Engine* p0, tagLOGFONTW* p1, int* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern unsafe int L_FillBitmap(_BITMAPHANDLE* p0, uint p1);

    /// <summary>
    /// Each path created here must be released with DeleteDrawPath on the same engine. Check for
    /// null before use.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe GraphicsPath* CreateDrawPath(Engine* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeDrawStringPath(Engine* p0, _DRAWSTRINGPATH* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawEllipse(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteDrawPath(Engine* p0, GraphicsPath* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AddDrawLineToPath(Engine* p0, GraphicsPath* p1, int p2, int p3, int p4, int p5, int p6);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EndDrawPath(Engine* p0, GraphicsPath* p1, int p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AddDrawEllipseToPath(Engine* p0, GraphicsPath* p1, int p2, int p3, int p4, int p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawPolygonToPath(Engine* p0, GraphicsPath* p1, L_POINTD* p2, int p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawMovetoToPath(Engine* p0, GraphicsPath* p1, int p2, int p3);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int L_SizeBitmap(_BITMAPHANDLE* p0, int p1, int p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawStringPath(Engine* p0, _DRAWSTRINGPATH* p1, uint p2, int p3, uint p4, uint p5, uint p6, uint p7);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int L_IsSupportLocked(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe int AddDrawRoundRect(Engine* p0, Pen* p1, Brush* p2, double p3, double p4, double p5, double p6, double p7, double p8);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Runs the registered CRT exit handlers and flushes streams, but then returns. The process
    /// keeps running afterwards.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    /// <summary>
    /// The argument is in milliseconds. Sleep(0) gives up only the rest of the current time slice.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// Never returns. CRT exit handlers do not run.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    /// <summary>
    /// Sets the stack-buffer check value. It must run before any function that checks that value.
    /// If the value changes while such a frame is active, that frame's check fails when it returns.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Never returns to the caller.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", PreserveSig = true, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
}
