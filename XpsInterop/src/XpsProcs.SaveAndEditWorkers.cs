using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

internal unsafe partial class XpsInfo : XpsUtility
{
    public XpsInfo(int* pnWidth, int* pnHeight, int* pnTotalPages) : base(-9)
    {
        m_pImageWidth = pnWidth;
        m_pImageHeight = pnHeight;
        m_pTotalPages = pnTotalPages;
    }
}

internal unsafe partial class XpsLoad : XpsUtility
{
    public XpsLoad() : base(-9)
    {
    }
}

/// <summary>
/// Saves the first page of m_fileName as an image of m_imageWidth x m_imageHeight pixels, the page
/// stretched to fill it on white. The image records m_xDPI and m_yDPI when m_bUseImageDPI is set,
/// else 96.
/// </summary>
internal unsafe class XpsSaveJpgPage : XpsUtility
{
    public string m_fileName;
    public string m_imageFile;
    public int m_imageWidth;
    public int m_imageHeight;
    public int m_xDPI;
    public int m_yDPI;
    public int m_bUseImageDPI;

    public XpsSaveJpgPage() : base(-9)
    {
    }

    protected virtual BitmapEncoder CreateEncoder()
    {
        return new JpegBitmapEncoder();
    }

    protected override int DoWork()
    {
        XpsDocument doc = new XpsDocument(m_fileName, FileAccess.Read);
        try
        {
            FixedPage fixedPage = null;
            PageContent pageContent = doc.GetFixedDocumentSequence().References[0].GetDocument(false).Pages[0];
            int ret = Module1.GetXpsFixedPage(&fixedPage, pageContent);
            if (ret != 1)
                return ret;

            // A sheet of white paper under the page, since a JPEG has no transparency.
            DrawingVisual paper = new DrawingVisual();
            DrawingContext drawingContext = paper.RenderOpen();
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, fixedPage.Width, fixedPage.Height));
            drawingContext.Close();
            ContainerVisual containerVisual = new ContainerVisual();
            containerVisual.Children.Add(paper);
            containerVisual.Children.Add(fixedPage);

            double xDPI = m_bUseImageDPI != 0 ? m_xDPI : 96.0;
            double yDPI = m_bUseImageDPI != 0 ? m_yDPI : 96.0;
            // The bitmap scales by dpi/96, so the page is scaled to cover the pixel size at that dpi.
            containerVisual.Transform = new ScaleTransform(m_imageWidth * 96.0 / xDPI / fixedPage.Width,
                                                           m_imageHeight * 96.0 / yDPI / fixedPage.Height);
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(m_imageWidth, m_imageHeight, xDPI, yDPI, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(containerVisual);

            BitmapEncoder bitmapEncoder = CreateEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            FileStream fileStream = new FileStream(m_imageFile, FileMode.Create, FileAccess.Write);
            try
            {
                bitmapEncoder.Save(fileStream);
            }
            finally
            {
                fileStream.Close();
            }
        }
        finally
        {
            doc.Close();
        }
        return 1;
    }
}

internal class SaveXpsPngPage : XpsSaveJpgPage
{
    protected override BitmapEncoder CreateEncoder()
    {
        return new PngBitmapEncoder();
    }
}

/// <summary>
/// Rewrites m_FileName without page m_pageToRemove (1-based across the sequence).
/// </summary>
internal class RemoveXpsPage : XpsUtility
{
    public string m_FileName;
    public int m_pageToRemove;

    public RemoveXpsPage() : base(-9)
    {
    }

    protected override int DoWork()
    {
        string newDocument = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        XpsDocument doc = new XpsDocument(m_FileName, FileAccess.Read);
        int written;
        try
        {
            written = Module1.WriteXpsFixedPages(doc, 0, m_pageToRemove, newDocument);
        }
        finally
        {
            doc.Close();
        }
        if (written < 1)
        {
            File.Delete(newDocument);
            return written < 0 ? written : -9;
        }
        Module1.ReplaceXpsFile(m_FileName, newDocument);
        return 1;
    }
}

/// <summary>
/// Writes page m_pageNumber of m_origDocument (1-based across the sequence) as a document of its own
/// and builds m_targetDocument from the documents of m_leadDocument, when that file exists, followed
/// by that page.
/// </summary>
internal unsafe class CreateXPSpages : XpsUtility
{
    public char* m_targetDocument;
    public char* m_leadDocument;
    public char* m_origDocument;
    public int m_pageNumber;

    public CreateXPSpages() : base(-9)
    {
    }

    protected override int DoWork()
    {
        string pageDocument = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        XpsDocument doc = new XpsDocument(new string(m_origDocument), FileAccess.Read);
        int written;
        try
        {
            written = Module1.WriteXpsFixedPages(doc, m_pageNumber, 0, pageDocument);
        }
        finally
        {
            doc.Close();
        }
        try
        {
            if (written < 1)
                return written < 0 ? written : -9;
            Module1.MergeXpsDocuments(new string(m_targetDocument), new string(m_leadDocument), pageDocument);
        }
        finally
        {
            File.Delete(pageDocument);
        }
        return 1;
    }
}

/// <summary>
/// Builds m_targetDocument from the documents of m_leadDocument followed by those of
/// m_sourceDocument; a file that does not exist adds nothing.
/// </summary>
internal unsafe class AppendXpsPage : XpsUtility
{
    public char* m_targetDocument;
    public char* m_leadDocument;
    public char* m_sourceDocument;

    public AppendXpsPage() : base(-9)
    {
    }

    protected override int DoWork()
    {
        Module1.MergeXpsDocuments(new string(m_targetDocument), new string(m_leadDocument), new string(m_sourceDocument));
        return 1;
    }
}
