// The host's part for one .xps file: it calls the XPS filters' entry functions the way the native
// imaging host does and prints what they hand back. The filters run on WPF, so this program
// builds everywhere but runs only on Windows. The files it writes go to the temp folder.
extern alias xpsinterop;
extern alias xpsreader;

using System;
using System.IO;

/// <summary>
/// Unsafe because the filters' entry functions take pinned char pointers for paths and int pointers
/// for their outputs.
/// </summary>
unsafe class Program
{
    /// <summary>
    /// WPF objects need a single-threaded apartment, and the filters run on WPF.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: example-xps FILE [PAGE]");
            // Usage errors exit with 2, which keeps them apart from the 1 that a failed filter
            // call yields.
            return 2;
        }
        string fileName = Path.GetFullPath(args[0]);
        // A missing or non-numeric second argument falls back to page 1, so "example-xps a.xps x"
        // renders page 1; the number is not range-checked here.
        int page = args.Length > 1 && int.TryParse(args[1], out int n) ? n : 1;
        string outDir = Path.Combine(Path.GetTempPath(), "example-xps");
        Directory.CreateDirectory(outDir);

        Console.WriteLine("XpsInterop:");
        int ret = RunXpsInterop(fileName, page, outDir);
        Console.WriteLine("XpsReader:");
        // The reader runs even when the interop part failed, and OR-ing the two 0-or-1 results
        // gives 1 if either part failed.
        return RunXpsReader(fileName, page) | ret;
    }

    static int RunXpsInterop(string fileName, int page, string outDir)
    {
        string pngFile = Path.Combine(outDir, "page.png");
        string jpgFile = Path.Combine(outDir, "saved.jpg");
        string savedPngFile = Path.Combine(outDir, "saved.png");
        string pageFile = Path.Combine(outDir, "page.xps");
        string mergedFile = Path.Combine(outDir, "merged.xps");
        // File.Delete does nothing when the file is absent, so this step also works on the first
        // run.
        File.Delete(pageFile);

        // The pointers stay valid only inside this block, where the strings are pinned.
        fixed (char* pszFile = fileName, pszPng = pngFile, pszJpg = jpgFile, pszSavedPng = savedPngFile, pszPage = pageFile, pszMerged = mergedFile)
        {
            int width, height, totalPages;
            int ret = xpsinterop::Module1.XpsInteropGetPageInfo(pszFile, page, &width, &height, &totalPages);
            Console.WriteLine($"XpsInteropGetPageInfo: {ret} pages={totalPages} width={width} height={height}");
            // The later calls size their output from width and height, so they are skipped when
            // the page info cannot be read.
            if (ret != 1)
                return 1;

            ret = xpsinterop::Module1.XpsInteropGetXpsPage(pszFile, pszPng, page, 32, 2.0, 2.0);
            Console.WriteLine($"XpsInteropGetXpsPage page {page} x2: {ret} {pngFile} {Length(pngFile)} bytes");

            // page.xps does not exist yet, so the new document holds page N alone.
            ret = xpsinterop::Module1.CreateXPSStreamPages(pszPage, pszPage, pszFile, page);
            Console.WriteLine($"CreateXPSStreamPages page {page}: {ret} {pageFile} pages={PageCount(pszPage)}");

            ret = xpsinterop::Module1.XpsInteropSaveXpsJpgPage(pszPage, pszJpg, width, height, 150, 150, 1);
            Console.WriteLine($"XpsInteropSaveXpsJpgPage {width}x{height} at 150 dpi: {ret} {jpgFile} {Length(jpgFile)} bytes");
            // Integer halving truncates, so an 801x600 page gives 400x300.
            ret = xpsinterop::Module1.XpsInteropSaveXpsPngPage(pszPage, pszSavedPng, width / 2, height / 2, 0, 0, 0);
            Console.WriteLine($"XpsInteropSaveXpsPngPage {width / 2}x{height / 2} at 96 dpi: {ret} {savedPngFile} {Length(savedPngFile)} bytes");

            ret = xpsinterop::Module1.CreateXPSStreamPages(pszMerged, pszPage, pszFile);
            Console.WriteLine($"CreateXPSStreamPages page.xps + file: {ret} {mergedFile} pages={PageCount(pszMerged)}");
            ret = xpsinterop::Module1.RemovePagesFromXpsFile(pszMerged, 1);
            Console.WriteLine($"RemovePagesFromXpsFile page 1: {ret} pages={PageCount(pszMerged)}");
        }
        return 0;
    }

    static int RunXpsReader(string fileName, int page)
    {
        // Text buffer that the reader calls write into, printed as a string up to its first NUL.
        ushort* result = stackalloc ushort[256];
        using (xpsreader::CXPSReader reader = new xpsreader::CXPSReader(19))
        {
            // Both fields are set before OpenXPSFile, which is given only the result buffer.
            reader.mFileName = fileName;
            // The host's display list that the metadata and the page go to; the engine stand-in prints
            // one line per call it receives.
            reader.mCDLHandler = (IntPtr)1;
            fixed (char* pszFile = fileName)
                Console.WriteLine($"ValidateUri: {reader.ValidateUri((ushort*)pszFile)}");

            bool opened = reader.OpenXPSFile(result);
            Console.WriteLine($"OpenXPSFile: {opened} {new string((char*)result)}");
            if (!opened)
                return 1;
            Console.WriteLine($"GetNumPages: {reader.GetNumPages(result)}");
            reader.GetMetadata();

            // ReadPage takes a zero-based index, so page 1 becomes 0.
            bool rendered = reader.ReadPage(page - 1, result);
            Console.WriteLine($"ReadPage {page}: {rendered} {new string((char*)result)}");
            Console.WriteLine($"CloseFile: {reader.CloseFile()}");
        }
        return 0;
    }

    static int PageCount(char* pszFile)
    {
        // totalPages starts at 0 and the call's result is ignored, so the count stays 0 if the
        // call does not set it.
        int width, height, totalPages = 0;
        xpsinterop::Module1.XpsInteropGetPageInfo(pszFile, 1, &width, &height, &totalPages);
        return totalPages;
    }

    static long Length(string fileName)
    {
        // A missing file reports 0 bytes rather than throwing, so a failed save still prints its
        // line.
        return File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
    }
}
