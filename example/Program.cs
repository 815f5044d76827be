// The host's part for one document: it calls the filter's entry functions the way the native
// imaging host does and prints what they hand back. The drawing engine stand-in prints one line
// per drawing call while the page is rendered.
extern alias docx;
extern alias pptx;
extern alias xlsx;

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

unsafe class Program
{
    /// <summary>
    /// Exit codes: 2 for a missing argument or an unhandled extension, 1 when a format check or an
    /// information pass reports failure, 0 once a run reaches its metadata step.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: example FILE [PAGE] [--remove-printer-part] [--all-pages] [--from-file]");
            return 2;
        }
        string fileName = args[0];
        // The page comes only from the second argument; when that is a flag or not a number, as in
        // "example book.xlsx --all-pages", TryParse fails and page stays 1.
        int page = args.Length > 1 && int.TryParse(args[1], out int n) ? n : 1;
        // The flags are found by exact, case-sensitive match anywhere in args, including the
        // second position.
        bool removePrinterPart = Array.IndexOf(args, "--remove-printer-part") >= 0;
        bool allPages = Array.IndexOf(args, "--all-pages") >= 0;
        bool fromFile = Array.IndexOf(args, "--from-file") >= 0;

        // The extension is lowercased, so "Deck.PPTX" goes to RunPptx; a name without an extension
        // gives "" and falls to the default case.
        switch (Path.GetExtension(fileName).ToLowerInvariant())
        {
            case ".docx":
                return RunDocx(fileName, page);
            case ".pptx":
                return RunPptx(fileName, page, removePrinterPart);
            case ".xlsx":
                return RunXlsx(fileName, page, allPages, fromFile);
            default:
                Console.Error.WriteLine("not a format this example handles: " + fileName);
                return 2;
        }
    }

    /// <summary>
    /// Runs the presentation entry points in host order: an optional printer-part call, the
    /// GetPPTFlg gate, the information pass, the page load, then metadata. The GetInformation
    /// result is printed but does not decide whether LoadFile runs.
    /// </summary>
    static int RunPptx(string fileName, int page, bool removePrinterPart)
    {
        // HookDomain(1) is paired with HookDomain(0) in the finally below, so the second call runs
        // on every exit, including the early return when GetPPTFlg gives 0.
        pptx::Module1.HookDomain(1);
        try
        {
            // Pinning keeps the string's characters in place while their address is handed out; a
            // pinned C# string is NUL-terminated, so it can be read as a wide C string.
            fixed (char* pszFileName = fileName)
            {
                if (removePrinterPart)
                    Console.WriteLine($"PPTRemovePrinterPart: {(pptx::Module1.PPTRemovePrinterPart(pszFileName))}");

                int isPresentation = pptx::Module1.GetPPTFlg(pszFileName);
                Console.WriteLine($"GetPPTFlg: {isPresentation}");
                if (isPresentation == 0)
                    return 1;

                // default zeroes every other field; the same block, with the page and 96 dpi on
                // both axes, goes to both GetInformation and LoadFile.
                pptx::PptxWindows._PPTXOPTIONS options = default;
                options.uPageNumber = (uint)page;
                options.uXResolution = 96;
                options.uYResolution = 96;

                _INFODISPATCH infoDispatch = default;
                int width, height, totalPages, bitsPerPixel;
                int ret = pptx::Module1.GetInformation(&infoDispatch, pszFileName, &options, &width, &height, &totalPages, &bitsPerPixel);
                Console.WriteLine($"GetInformation: {ret} pages={totalPages} width={width} height={height} bpp={bitsPerPixel}");

                _LOADDISPATCH loadDispatch = default;
                _BITMAPHANDLE bitmap = default;
                ret = pptx::Module1.LoadFile(&loadDispatch, pszFileName, &options, &bitmap, 0);
                Console.WriteLine($"LoadFile page {page}: {ret} bitmap={bitmap.Width}x{bitmap.Height}x{bitmap.BitsPerPixel}");
                // Frees the page buffer and zeroes the handle; with a handle LoadFile left zeroed
                // there is nothing to free and the call only resets it.
                HostKernel.L_FreeBitmap(&bitmap);
            }

            // Metadata is read after the fixed block because GetPPTXMetaData takes the managed
            // string, not the pinned pointer.
            pptx::PptxWindows._METADATA metadata = default;
            int metaRet = pptx::Module1.GetPPTXMetaData(&metadata, fileName);
            Console.WriteLine($"GetPPTXMetaData: {metaRet}");
            PrintMetadata(&metadata);
            return 0;
        }
        finally
        {
            pptx::Module1.HookDomain(0);
        }
    }

    static int RunXlsx(string fileName, int page, bool allPages, bool fromFile)
    {
        xlsx::Module1.HookDomain(1);
        try
        {
            fixed (char* pszFileName = fileName)
            {
                // Only a result of exactly 1 goes on; any other value returns 1 before the options
                // are built.
                int format = xlsx::Module1.VerifyFileFormat(pszFileName);
                Console.WriteLine($"VerifyFileFormat: {format}");
                if (format != 1)
                    return 1;

                // Load flags 2 count every printed page of a letter-size page; 0 gives one page
                // per sheet at the sheet's size.
                xlsx::XlsxWindows._XLSXOPTIONS options = default;
                options.dWidth = 8.5;
                options.dHeight = 11;
                options.uPageNumber = (uint)page;
                options.uXResolution = 96;
                options.uYResolution = 96;
                options.uLoadFlags = allPages ? 2u : 0u;

                // The page is rendered from the filter data of the info pass, or, with
                // --from-file, straight from the file as a host without that data does.
                _INFODISPATCH infoDispatch = default;
                // Filled by the information pass and handed to LoadFile by address; with
                // --from-file it stays zeroed and unused, and the page, size and depth locals are
                // never written.
                xlsx::XlsxWindows.NativeFilterData filterData = default;
                int width, height, totalPages, bitsPerPixel, ret;
                if (!fromFile)
                {
                    ret = xlsx::Module1.GetInformation(&infoDispatch, pszFileName, &options, &width, &height, &totalPages, &bitsPerPixel, &filterData);
                    Console.WriteLine($"GetInformation: {ret} pages={totalPages} width={width} height={height} bpp={bitsPerPixel}");
                    // A failed pass returns before LoadFile, so the page is never drawn from that
                    // pass's filter data.
                    if (ret != 1)
                        return 1;
                }

                _LOADDISPATCH loadDispatch = default;
                _BITMAPHANDLE bitmap = default;
                ret = xlsx::Module1.LoadFile(&loadDispatch, pszFileName, &options, &bitmap, 0, fromFile ? null : &filterData);
                Console.WriteLine($"LoadFile page {page}: {ret} bitmap={bitmap.Width}x{bitmap.Height}x{bitmap.BitsPerPixel}");
                HostKernel.L_FreeBitmap(&bitmap);

                // Freed only after LoadFile, the last call given its address, and only when
                // GetInformation filled it.
                if (!fromFile)
                {
                    xlsx::Module1.FreeFilterData(&filterData);
                    Console.WriteLine("FreeFilterData: done");
                }
            }

            xlsx::XlsxWindows._METADATA metadata = default;
            int metaRet = xlsx::Module1.ReadMetadata(&metadata, fileName);
            Console.WriteLine($"ReadMetadata: {metaRet}");
            PrintMetadata(&metadata);
            return 0;
        }
        finally
        {
            xlsx::Module1.HookDomain(0);
        }
    }

    /// <summary>
    /// Unlike the other two formats, this run hooks assembly resolution and checks it with
    /// ProbeResolver after attaching and after detaching, and it hands one caller-allocated page
    /// block to GetInformation, LoadFile and FreePageHandles in that order.
    /// </summary>
    static int RunDocx(string fileName, int page)
    {
        docx::Module1.HookAssemblyResolve(1);
        Console.WriteLine($"HookAssemblyResolve(1): {ProbeResolver()}");
        try
        {
            // The page block: a header and room for 64 page records of 192 bytes.
            const int maxPages = 64;
            // 112 + 192 * 64 = 12400 bytes, zero-filled so every record starts with zero sizes and
            // zero handles.
            docx::DocxWindows._PAGEINFO* pageInfo = (docx::DocxWindows._PAGEINFO*)NativeMemory.AllocZeroed((nuint)(112 + 192 * maxPages));
            try
            {
                // Kept equal to maxPages so the count in the header matches the records allocated.
                pageInfo->nMaxPages = maxPages;
                fixed (char* pszFileName = fileName)
                {
                    docx::DocxWindows._DOCXOPTIONS options = default;
                    options.uXResolution = 96;
                    options.uYResolution = 96;
                    _INFODISPATCH infoDispatch = default;
                    int ret = docx::Module1.GetInformation(&infoDispatch, pszFileName, &options, pageInfo);
                    Console.WriteLine($"GetInformation: {ret} pages={pageInfo->ndxPageCount} bpp={pageInfo->nBitsPerPixel}");
                    if (ret != 1)
                        return 1;
                    // Records follow one another from pageInfo->page, so record++ steps to the
                    // next; page 1 is the first record.
                    docx::DocxWindows._PAGEINFOPAGE* record = &pageInfo->page;
                    for (int i = 0; i < pageInfo->ndxPageCount; i++, record++)
                        Console.WriteLine($"  page {i + 1}: width={record->m_width} height={record->m_height} page handle={(record->m_pageLink != 0 ? "set" : "none")} numbering handle={(record->m_closeLink != 0 ? "set" : "none")}");

                    // The page number is set only here, so the information pass ran with
                    // uPageNumber 0 from default.
                    options.uPageNumber = (uint)page;
                    _LOADDISPATCH loadDispatch = default;
                    _BITMAPHANDLE bitmap = default;
                    ret = docx::Module1.LoadFile(&loadDispatch, pszFileName, &options, pageInfo, &bitmap, 0);
                    Console.WriteLine($"LoadFile page {page}: {ret} bitmap={bitmap.Width}x{bitmap.Height}x{bitmap.BitsPerPixel}");
                    HostKernel.L_FreeBitmap(&bitmap);
                }
                // FreePageHandles takes the block, so it comes before NativeMemory.Free; on the
                // ret != 1 return above it is skipped and only the block is freed.
                docx::Module1.FreePageHandles(pageInfo);
                Console.WriteLine("FreePageHandles: done");
            }
            finally
            {
                // Runs on every exit from the inner try, the early return included, so the block
                // is freed once.
                NativeMemory.Free(pageInfo);
            }

            docx::DocxWindows._METADATA metadata = default;
            int metaRet = docx::Module1.ReadMetadata(&metadata, fileName);
            Console.WriteLine($"ReadMetadata: {metaRet}");
            PrintMetadata(&metadata);
            return 0;
        }
        finally
        {
            docx::Module1.HookAssemblyResolve(0);
            // Probing again after HookAssemblyResolve(0) shows in the output whether the resolver
            // was detached.
            Console.WriteLine($"HookAssemblyResolve(0): {ProbeResolver()}");
        }
    }

    /// <summary>
    /// Asks the runtime for an Open XML SDK assembly it cannot find by itself, so that only an
    /// attached resolver answers.
    /// </summary>
    static string ProbeResolver()
    {
        try
        {
            // The random 32-digit suffix gives a name no file or earlier load can supply;
            // Assembly.Load throws FileNotFoundException when nothing resolves it, and any other
            // exception goes to the caller.
            return "a probe resolves to " + Assembly.Load("DocumentFormat.OpenXml.Probe" + Guid.NewGuid().ToString("N")).GetName().Name;
        }
        catch (FileNotFoundException)
        {
            return "a probe is not resolved";
        }
    }

    /// <summary>
    /// Every part fills the host's metadata block alike: a 4-byte field, then eight slots of 128
    /// characters (title, subject, creator, keywords, revision, last modified by, created, modified).
    /// </summary>
    static void PrintMetadata(void* metadata)
    {
        string[] names = { "title", "subject", "creator", "keywords", "revision", "last modified by", "created", "modified" };
        // Slots start after the 4-byte field and lie 128 chars, 256 bytes, apart; "created", i =
        // 6, starts at byte 4 + 6 * 256 = 1540.
        char* slot = (char*)((byte*)metadata + 4);
        // new string(char*) stops at the first NUL, so a slot nobody wrote, still zero from
        // default, prints an empty value.
        for (int i = 0; i < names.Length; i++)
            Console.WriteLine($"  {names[i]}: {new string(slot + i * 128)}");
    }
}
