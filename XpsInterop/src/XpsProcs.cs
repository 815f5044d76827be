/*
 * Runs XPS work on a dedicated STA thread and returns an int status. XpsUtility.Run starts the
 * thread and blocks on an AutoResetEvent. It returns m_nRet once DoWorkAndCleanup has stored the
 * subclass's DoWork result and the thread's dispatcher has shut down. XpsInfo counts a file's
 * pages and reports one page's size through caller pointers, while XpsLoad renders one page to a
 * PNG file. Both open the file as a read-only package shared for reading and close the document
 * and package before returning.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Threading;
using System.Windows.Threading;
using System.Printing;
using System.Windows.Documents.Serialization;

internal abstract class XpsUtility
{
    protected AutoResetEvent m_Event;
    /// <summary>
    /// m_nRet holds the constructor's default error until DoWork returns, so that value is what Run
    /// reports if DoWork never completes.
    /// </summary>
    protected int m_nRet;

    protected XpsUtility(int nDefaultError)
    {
        m_Event = null;
        m_nRet = nDefaultError;
    }
    
    private XpsUtility()
	{
	}

    /// <summary>
    /// Exceptions from creating or starting the thread are swallowed, so Run then returns the
    /// default error.
    /// </summary>
    public int Run()
    {
        try
        {
            m_Event = new AutoResetEvent(false);
            try
            {
                Thread thread = new Thread(new ThreadStart(this.DoWorkAndCleanup));
                // WPF objects such as FixedPage and RenderTargetBitmap need an STA thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                m_Event.WaitOne();
            }
            finally
            {
                // The event is closed only after WaitOne returns, which means the worker has
                // already set it.
                m_Event.Close();
            }
        }
        catch (Exception ex)
        {
        }
        return m_nRet;
    }

    [STAThread]
    private void DoWorkAndCleanup()
    {
        try
        {
            // DoCleanup runs on both paths, so Run is released whether DoWork returns or throws. A
            // thrown exception is reported as -9.
            m_nRet = DoWork();
            DoCleanup();
        }
        catch (Exception)
        {
            m_nRet = -9;
            DoCleanup();
        }
    }

    protected abstract int DoWork();

    protected void DoCleanup()
    {
        if (m_Event != null)
        {
            // Dispatcher.CurrentDispatcher creates a dispatcher for this thread if none exists.
            // The event is set from ShutdownFinished, so Run returns only after the dispatcher has
            // shut down.
            if (Dispatcher.CurrentDispatcher != null)
            {
                Dispatcher.CurrentDispatcher.ShutdownFinished += new EventHandler(this.CurrentDispatcher_ShutdownFinished);
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            }
            else
            {
                m_Event.Set();
            }
        }
    }

    private void CurrentDispatcher_ShutdownFinished(object sender, EventArgs e)
    {
        // Removing the handler with a new delegate works because delegates compare equal by target
        // and method.
        Dispatcher.CurrentDispatcher.ShutdownFinished -= new EventHandler(this.CurrentDispatcher_ShutdownFinished);
        if (m_Event != null)
        {
            m_Event.Set();
        }
    }
}

internal unsafe partial class XpsInfo : XpsUtility
{
    public string m_pszFile;
    public int m_pageNumber;
    public unsafe int* m_pImageWidth;
    public unsafe int* m_pImageHeight;
    public unsafe int* m_pTotalPages;

    protected unsafe override int DoWork()
    {
        int numPages = 0;
        double xOriginWidth = 0.0;
        double yOriginHeight = 0.0;

        string fileUri = new Uri(m_pszFile).ToString();
        Package package = System.IO.Packaging.Package.Open(m_pszFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
        XpsDocument doc = null;
        try
        {
            doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.Normal, fileUri);
            FixedDocumentSequence sequence = doc.GetFixedDocumentSequence();
            // A missing sequence closes the document and package and reports -9, the same code as
            // a caught exception.
            if (sequence == null)
            {
                doc.Close();
                package.Close();
                return -9;
            }
            foreach (DocumentReference dr in sequence.References)
            {
                FixedDocument fixedDocument = dr.GetDocument(false);
                FixedPage fixedPage = null;
                foreach (PageContent pageContent in fixedDocument.Pages)
                {
                    // Every page is loaded, not only the requested one, because the size of the
                    // last page seen is the fallback.
                    fixedPage = pageContent.GetPageRoot(false);
                    xOriginWidth = fixedPage.Width;
                    yOriginHeight = fixedPage.Height;
                    numPages++;
                    // m_pageNumber is 1-based and counts across all documents of the sequence.
                    if (numPages == m_pageNumber)
                    {
                        *m_pImageWidth = (int)xOriginWidth;
                        *m_pImageHeight = (int)yOriginHeight;
                    }
                }
            }

            // Example: with 3 pages and m_pageNumber 5, the size of page 3 and a total of 3 are
            // reported. Sizes are truncated, so 816.7 becomes 816. An m_pageNumber of 0 or less
            // leaves width and height unwritten but still sets the total.
            if (numPages < m_pageNumber)
            {
                *m_pImageWidth = (int)xOriginWidth;
                *m_pImageHeight = (int)yOriginHeight;
            }
            *m_pTotalPages = numPages;
            doc.Close();
            package.Close();
        }
        catch (Exception)
        {
            if (doc != null)
                doc.Close();
            package.Close();
            return -9;
        }
        return 1;
    }
}

internal unsafe partial class XpsLoad : XpsUtility
{
    public string m_pszTempFileName;
    public string m_pszFile;
    public double m_XResFactor;
    public double m_YResFactor;
    public int m_pageNumber;

    protected override int DoWork()
    {
        string fileUri = new Uri(m_pszFile).ToString();
        Package package = System.IO.Packaging.Package.Open(m_pszFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
        XpsDocument doc = null;
        try
        {
            doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.Normal, fileUri);
            int pageNumber = 0;
            FixedDocument fixedDocument = null;
            FixedPage fixedPage = null;
            foreach (DocumentReference dr in doc.GetFixedDocumentSequence().References)
            {
                fixedDocument = dr.GetDocument(false);
                Rect rect = default(Rect);
                foreach (PageContent pc in fixedDocument.Pages)
                {
                    pageNumber++;
                    if (pageNumber == m_pageNumber)
                    {
                        // Only the requested page is loaded, and the loop stops at it through the
                        // return after saving.
                        fixedPage = pc.GetPageRoot(false);
                        double xOriginWidth = fixedPage.Width;
                        double yOriginHeight = fixedPage.Height;
                        rect.Height = yOriginHeight;
                        rect.Width = xOriginWidth;
                        fixedPage.Arrange(rect);
                        PixelFormat format = default(PixelFormat);
                        // The pixel size is the page size times the factor, and the DPI is 96
                        // times the same factor. For example, an 816 by 1056 page with factors of
                        // 2 gives a 1632 by 2112 bitmap at 192 DPI.
                        RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                                (int)(m_XResFactor * xOriginWidth),
                                (int)(m_YResFactor * yOriginHeight),
                                m_XResFactor * 96.0,
                                m_YResFactor * 96.0,
                                format);
                        renderTargetBitmap.Render(fixedPage);
                        BitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                        bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                        FileStream fileStream = new FileStream(m_pszTempFileName, FileMode.Create, FileAccess.Write);
                        try
                        {
                            bitmapEncoder.Save(fileStream);
                            // Returning inside the try block still runs both finally blocks, which
                            // close the PNG stream, then the document and the package.
                            return 1;
                        }
                        finally
                        {
                            fileStream.Close();
                        }
                    }
                }
            }
        }
        finally
        {
            if (doc != null)
                doc.Close();
            package.Close();
        }
        // No page matches m_pageNumber, so no file is written.
        return -9;
    }
}
