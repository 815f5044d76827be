/*
 * Exposes static entry points that take null-terminated UTF-16 char pointers, copy them into
 * strings or fields of a worker object, and return that worker's Run result as an int status.
 * Helpers beside them rebuild XPS files. WriteXpsFixedPages loads pages one at a time with
 * GetXpsFixedPage and passes them to AddXpsFixedPage, which writes them through a visuals
 * collator. MergeXpsDocuments gathers the document references of two files with AddXPSDocuments,
 * writes them to a temp file, and copies that file over the target with ReplaceXpsFile and
 * WriteStream. A status of 1 means success and negative values mean failure.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents.Serialization;
using System.Printing;


#pragma warning disable


internal class Module1
{
    /// <summary>
    /// This is the only entry point that rejects a null file pointer, returning -13. The three out
    /// pointers are handed to XpsInfo, whose DoWork writes the width, height and page count through
    /// its pointer fields.
    /// </summary>
    internal static unsafe int XpsInteropGetPageInfo(char* pszFile, int nPageNumber, int* pnWidth, int* pnHeight, int* pnTotalPages)
    {
        if (pszFile == null)
        {
            return -13;
        }

        XpsInfo xpsInfo = new(pnWidth, pnHeight, pnTotalPages);

        // new string(char*) copies characters up to the first null character.
        xpsInfo.m_pszFile = new string(pszFile);
        xpsInfo.m_pageNumber = nPageNumber;

        // Run blocks until the STA worker thread has finished and then returns the status it
        // stored.
        return xpsInfo.Run();
    }

    /// <summary>
    /// Renders one page to a PNG file at pszTempFileName, where each resolution factor scales both
    /// the pixel size and the DPI on its axis.
    /// </summary>
    internal static unsafe int XpsInteropGetXpsPage(char* pszFile, char* pszTempFileName, int nPageNumber, int nBitsPerPixel, double xResFactor, double yResFactor)
    {
        XpsLoad xpsLoad = new XpsLoad();
        xpsLoad.m_pszTempFileName = new string(pszTempFileName);
        xpsLoad.m_pszFile = new string(pszFile);
        xpsLoad.m_XResFactor = xResFactor;
        xpsLoad.m_YResFactor = yResFactor;
        xpsLoad.m_pageNumber = nPageNumber;
        return xpsLoad.Run();
    }

    internal static void WriteStream(Stream stream, string resFile)
    {
        // Copies resFile into stream in 1024-byte chunks until Read returns 0. Only the source
        // file is closed here; stream stays open with its position after the copied bytes.
        FileStream fileStream = new FileStream(resFile, FileMode.Open, FileAccess.Read);
        try
        {
            byte[] buffer = new byte[1024];
            int bytesRead = 0;
            while (true)
            {
                bytesRead = fileStream.Read(buffer, 0, 1024);
                if (bytesRead <= 0)
                {
                    break;
                }
                stream.Write(buffer, 0, bytesRead);
            }
        }
        finally
        {
            fileStream.Close();
        }
    }

    internal static unsafe int XpsInteropSaveXpsJpgPage(char* pszFile, char* pszImageFile, int imageWidth, int imageHeight, int xDPI, int yDPI, int bUseImageDPI)
    {
        // The JPEG and PNG entry points fill identical fields and differ only in the worker class
        // they run.
        XpsSaveJpgPage xpsSave = new XpsSaveJpgPage();

        xpsSave.m_fileName = new string(pszFile);
        xpsSave.m_imageFile = new string(pszImageFile);
        xpsSave.m_imageWidth = imageWidth;
        xpsSave.m_imageHeight = imageHeight;
        xpsSave.m_xDPI = xDPI;
        xpsSave.m_yDPI = yDPI;
        xpsSave.m_bUseImageDPI = bUseImageDPI;

        return xpsSave.Run();
    }

    internal static unsafe int XpsInteropSaveXpsPngPage(char* pszFile, char* pszImageFile, int imageWidth, int imageHeight, int xDPI, int yDPI, int bUseImageDPI)
    {
        SaveXpsPngPage xpsSave = new SaveXpsPngPage();

        xpsSave.m_fileName = new string(pszFile);
        xpsSave.m_imageFile = new string(pszImageFile);
        xpsSave.m_imageWidth = imageWidth;
        xpsSave.m_imageHeight = imageHeight;
        xpsSave.m_xDPI = xDPI;
        xpsSave.m_yDPI = yDPI;
        xpsSave.m_bUseImageDPI = bUseImageDPI;

        return xpsSave.Run();
    }

    internal static unsafe int RemovePagesFromXpsFile(char* pszFile, int pageToRemove)
    {
        RemoveXpsPage xpsRemovePages = new RemoveXpsPage();

        xpsRemovePages.m_FileName = new string(pszFile);
        xpsRemovePages.m_pageToRemove = pageToRemove;

        return xpsRemovePages.Run();
    }

    internal static unsafe int CreateXPSStreamPages(char* targetDocument, char* leadDocument, char* origDocument, int pageNumber)
    {
        CreateXPSpages xpsCreatePages = new CreateXPSpages();

        // The raw pointers are stored without being copied to strings, so they must stay valid
        // until Run returns, which happens only after the worker thread has finished.
        xpsCreatePages.m_targetDocument = targetDocument;
        xpsCreatePages.m_leadDocument = leadDocument;
        xpsCreatePages.m_origDocument = origDocument;
        xpsCreatePages.m_pageNumber = pageNumber;

        return xpsCreatePages.Run();
    }

    internal static unsafe int GetXpsFixedPage(FixedPage* fixedPage, PageContent pageContent)
    {
        FixedPage pageRoot;

        try
        {
            // Passing false to GetPageRoot loads the page synchronously on this thread.
            pageRoot = pageContent.GetPageRoot(false);

            *fixedPage = pageRoot;

            double pwidth = pageRoot.Width;
            double pheight = pageRoot.Height;

            fixedPage->Width = pwidth;
            fixedPage->Height = pheight;

            Size bound = new Size(pwidth, pheight);
            // Measuring and arranging the page at its own size gives it a layout before it is
            // serialized as a visual. For example, an 816 by 1056 page is measured against that
            // size and arranged in the rect (0, 0, 816, 1056).
            fixedPage->Measure(bound);

            Rect finalRect = new Rect(new Point(0, 0), new Size(pwidth, pheight));
            fixedPage->Arrange(finalRect);
        }
        catch (Exception ex)
        {
            // Any load or layout failure is reduced to -5, the same code AddXpsFixedPage returns,
            // so callers see a single failure value.
            return -5;
        }
        return 1;
    }

    internal static int AddXpsFixedPage(FixedPage fixedPage, SerializerWriterCollator collator)
    {
        try
        {
            ContainerVisual containerVisual = new ContainerVisual();

            // The page is wrapped in a ContainerVisual so the collator writes it as one visual.
            containerVisual.Children.Add(fixedPage);

            PrintTicket printTicket = new PrintTicket();
            // The page's own width and height become the media size, so each output page keeps its
            // dimensions.
            printTicket.PageMediaSize = new PageMediaSize(fixedPage.Width, fixedPage.Height);

            collator.Write(containerVisual, printTicket);

            return 1;
        }
        catch (Exception ex)
        {
            return -5;
        }
    }

    internal static unsafe int CreateXPSStreamPages(char* targetDocument, char* leadDocument, char* sourceDocument)
    {
        // This three-pointer overload runs AppendXpsPage and, like the four-argument form, keeps
        // the pointers as they are.
        AppendXpsPage appendXpsPage = new AppendXpsPage();

        appendXpsPage.m_targetDocument = targetDocument;
        appendXpsPage.m_leadDocument = leadDocument;
        appendXpsPage.m_sourceDocument = sourceDocument;

        return appendXpsPage.Run();
    }

    internal static void AddXPSDocuments(string mergedDocument, FixedDocumentSequence seqNew)
    {
        // A missing file adds nothing and is not treated as an error, so merging with a lead file
        // that does not exist gives only the source's documents.
        if (File.Exists(mergedDocument))
        {
            XpsDocument xpsDocument = new XpsDocument(mergedDocument, FileAccess.Read);
            try
            {
                // Only references are copied, not loaded documents. The copied BaseUri and Source
                // make each new reference point at the same part in the original file.
                foreach (DocumentReference item in xpsDocument.GetFixedDocumentSequence().References)
                {
                    DocumentReference documentReference = new DocumentReference();

                    ((IUriContext)documentReference).BaseUri = ((IUriContext)item).BaseUri;
                    documentReference.Source = item.Source;

                    seqNew.References.Add(documentReference);
                }
            }
            finally
            {
                xpsDocument.Close();
            }
        }
    }

    /// <summary>
    /// Writes pages of doc, numbered from 1 across the sequence, into the new file newDocument:
    /// page pageNumber alone, or every page but pageToSkip when pageNumber is 0. Returns the
    /// number of pages written, or -5 when a page fails to load or to write.
    /// </summary>
    internal static unsafe int WriteXpsFixedPages(XpsDocument doc, int pageNumber, int pageToSkip, string newDocument)
    {
        // numPages counts across every document in the sequence, so numbering does not restart for
        // each document.
        int numPages = 0;
        int written = 0;
        XpsDocument xpsDocument = new XpsDocument(newDocument, FileAccess.ReadWrite);
        try
        {
            SerializerWriterCollator collator = XpsDocument.CreateXpsDocumentWriter(xpsDocument).CreateVisualsCollator();
            collator.BeginBatchWrite();
            foreach (DocumentReference dr in doc.GetFixedDocumentSequence().References)
            {
                foreach (PageContent pageContent in dr.GetDocument(false).Pages)
                {
                    numPages++;
                    // Example: with documents of 3 and 2 pages, pageNumber 0 and pageToSkip 4
                    // write pages 1, 2, 3 and 5 and return 4. pageNumber 2 writes only page 2 and
                    // returns 1. A pageNumber past the last page writes nothing and returns 0.
                    if (numPages == pageNumber || (pageNumber == 0 && numPages != pageToSkip))
                    {
                        FixedPage fixedPage = null;
                        int ret = GetXpsFixedPage(&fixedPage, pageContent);
                        if (ret == 1)
                            ret = AddXpsFixedPage(fixedPage, collator);
                        if (ret != 1)
                            return ret;
                        written++;
                    }
                }
            }
            collator.EndBatchWrite();
        }
        finally
        {
            xpsDocument.Close();
        }
        return written;
    }

    /// <summary>
    /// Writes the documents of leadDocument and then those of sourceDocument into a new file and
    /// copies it over targetDocument, so the target may be one of the two.
    /// </summary>
    internal static void MergeXpsDocuments(string targetDocument, string leadDocument, string sourceDocument)
    {
        // Writing to a random temp file first lets targetDocument be the same file as leadDocument
        // or sourceDocument, which are still referenced while the new sequence is written.
        string newDocument = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        FixedDocumentSequence seqNew = new FixedDocumentSequence();
        AddXPSDocuments(leadDocument, seqNew);
        AddXPSDocuments(sourceDocument, seqNew);
        XpsDocument xpsDocument = new XpsDocument(newDocument, FileAccess.ReadWrite);
        try
        {
            XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(seqNew);
        }
        finally
        {
            xpsDocument.Close();
        }
        ReplaceXpsFile(targetDocument, newDocument);
    }

    internal static void ReplaceXpsFile(string targetDocument, string newDocument)
    {
        // FileMode.Create creates the target or truncates it. The finally block deletes the temp
        // file whether or not the copy succeeds.
        FileStream fileStream = new FileStream(targetDocument, FileMode.Create, FileAccess.Write);
        try
        {
            WriteStream(fileStream, newDocument);
        }
        finally
        {
            fileStream.Close();
            File.Delete(newDocument);
        }
    }
}
