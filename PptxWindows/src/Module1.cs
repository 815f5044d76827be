/*
 * Reads Office Open XML presentation packages for a native imaging host: it reports page count,
 * pixel size and core metadata, removes a printer part, and prepares one slide so
 * ConvertSlideToBitmap can render it into a bitmap. GetInformation and LoadFile both open the file
 * read-only and copy the caller's option block into Pptx.Options with SetPassedOptions. Both then
 * turn the slide size from EMU (914400 per inch) into pixels at the requested resolution. LoadFile
 * then binds the chosen slide, its layout and master into Pptx.MyPptxSlide, and SetUpSlideObject
 * collects placeholder geometry before rendering. The other helpers work on that same Pptx object:
 * they resolve shape fills into a brush block, turn DrawingML colour forms into packed values with
 * red in the low byte, and layer paragraph properties from presentation, master and layout styles;
 * native structures are reached through fixed pointer slots, so their layouts must match the
 * offsets used here.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using ltdrw = RasterDrawing;

internal partial class Module1
{
/// <summary>
/// Handles AppDomain.AssemblyResolve, which the runtime raises only after its normal probing fails.
/// Every request whose name starts with DocumentFormat.OpenXml, whatever version or suffix follows,
/// is answered with DocumentFormat.OpenXml.dll from the resource directory. Any other name, or a
/// null directory pointer, returns null so the load failure stands.
/// </summary>
internal static unsafe System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
{
	if (args.Name.StartsWith("DocumentFormat.OpenXml"))
	{
		// L_IntGetResourceDirectory returns a zero-terminated wide string; new string(char*) below
		// reads it up to that terminator.
		char* resPath = L_IntGetResourceDirectory(default(L_LEADResourceDirectory));
		if (resPath != null)
		{
			// LoadFrom loads by full path, so the assembly is found even though it sits outside
			// the application's probing paths.
			return System.Reflection.Assembly.LoadFrom(Path.Combine(new string(resPath),"DocumentFormat.OpenXml.dll"));
		}
	}

	return null;
}

/// <summary>
/// A nonzero hook adds OnAssemblyResolve and zero removes it. Removal works with a fresh delegate
/// because delegates compare equal by method and target. Each add needs its own remove, since two
/// adds register the handler twice.
/// </summary>
internal static void HookDomain(int hook)
{
	AppDomain currentDomain = AppDomain.CurrentDomain;

	if (hook != 0)
	{
		currentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
	}
	else
	{
		currentDomain.AssemblyResolve -= new ResolveEventHandler(OnAssemblyResolve);
	}
}

/// <summary>
/// Returns 1 when the file opens as a presentation package and 0 when Open throws for any reason,
/// such as a missing or unreadable file. The document is closed at once; only whether it can be
/// opened is tested.
/// </summary>
internal static unsafe int GetPPTFlg(char* pszFileName)
{
	DocumentFormat.OpenXml.Packaging.PresentationDocument pr = null;
	try {
		pr = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(new string(pszFileName), false);
	} catch (Exception) {
		return 0;
	}

	pr.Close();

	return 1;
}

/// <summary>
/// Removes the printer part named by PptxOfficeResource.PrinterBinPart, together with its
/// relationship, from the file in place. The whole file is read into a MemoryStream and the package
/// is edited there; then the original is deleted and recreated from the buffer. Returns -9 when the
/// bytes are not a package, and 0 when the printer part exists but the owning part has no
/// relationship of PrinterRelationshipType. Otherwise it returns 1; with no printer part the
/// package is still closed and written back.
/// </summary>
internal static unsafe int PPTRemovePrinterPart(char* pszFileName)
{
	System.IO.MemoryStream str = new System.IO.MemoryStream();
	string InFileName = new string(pszFileName);

	using System.IO.FileStream fs = new System.IO.FileStream(InFileName, FileMode.Open); 
    System.IO.BinaryReader reader = new System.IO.BinaryReader(fs); 
    reader.BaseStream.Position = 0;
    // ReadBytes takes an int count, so the length cast limits this path to files under 2 GB. The
    // bytes are copied into str so the package can be edited without touching the file.
    byte[] bytearray = reader.ReadBytes((int)fs.Length);
    str.Write(bytearray, 0, (int)fs.Length);

	Package pkg = null;
	try {
        // The package is opened on the in-memory copy with read/write access. If the bytes are not
        // a valid package, the file is closed and -9 is returned with nothing changed.
        pkg = Package.Open(str, FileMode.Open, FileAccess.ReadWrite);
	} catch (Exception) {
        fs.Close();
        return -9;
	}

    if (pkg != null)
    {
        // if printer exists
        Uri PathForPrinterBinPart = new Uri(PptxWindows.PptxOfficeResource.PrinterBinPart, UriKind.Relative);
        // The deletion below is attempted only when the printer part is present in the package.
        bool printerExists = pkg.PartExists(PathForPrinterBinPart);
        if (printerExists)
        {
            Uri uri = new Uri(PptxWindows.PptxOfficeResource.PrinterPart, UriKind.RelativeOrAbsolute); 
            // GetPart is outside any try. If PrinterPart is missing from a package that does hold
            // the printer part, its exception leaves this method and nothing is written back.
            PackagePart prtSrvDefPart = pkg.GetPart(uri); 
            PackageRelationship printerPrinterPartRelationship = null;

            // remove Part
            foreach (PackageRelationship targetRelationship in prtSrvDefPart.GetRelationshipsByType(PptxWindows.PptxOfficeResource.PrinterRelationshipType))
            {
                printerPrinterPartRelationship = targetRelationship;
            }

            // Without a printer relationship nothing is deleted: the package and file are closed
            // and 0 is returned, leaving the file as it was.
            if (null == printerPrinterPartRelationship)
            {
                pkg.Close();
                fs.Close();
                return 0;
            }

            // The relationship is deleted before the part, so no relationship is left pointing at
            // a removed part when the package is saved.
            prtSrvDefPart.DeleteRelationship(printerPrinterPartRelationship.Id); 
            pkg.DeletePart(PathForPrinterBinPart);
        }

        // Closing the package flushes its changes into str. This must happen before str.ToArray
        // below, or the buffer would still hold the original bytes.
        pkg.Close();

        // reset the buffer
		fs.Close(); 
		// The original path is deleted and then recreated with FileMode.Create. The pointer form
		// of the name goes to the Win32 call and the managed string to FileStream.
		DeleteFileW(pszFileName);
		System.IO.FileStream myfs = new System.IO.FileStream(InFileName, FileMode.Create, FileAccess.ReadWrite);
		myfs.Seek(0, System.IO.SeekOrigin.Begin);
		// The whole buffer is written from offset 0. Its length fits an int because the input was
		// read through an int-sized array.
		myfs.Write(str.ToArray(), 0, (int)str.Length);
		myfs.Close();
    }
	
	return 1;
}

/// <summary>
/// Fills the total slide count, pixel size and bit depth of a presentation without rendering it.
/// Width and height come from the caller's page size when slot 0 of the option block is nonzero,
/// and otherwise from the presentation's slide size. Bit depth is 24 whenever it is requested.
/// Returns -9 if the file cannot be opened or anything later throws, else 1.
/// </summary>
internal static unsafe int GetInformation(_INFODISPATCH* pDispatch, char* pszFileName, PptxWindows._PPTXOPTIONS* pLoadOptions, int* pnWidth, int* pnHeight, int* pnTotalPages, int* pnBitsPerPixel)
{
    PptxWindows.Pptx _PptxObj = new PptxWindows.Pptx();

    try {
        _PptxObj.PptxDoc = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(new string(pszFileName), false);
    } catch (Exception) {
        return -9;
    }

    // bFromInfo = 1 together with pInfoDispatch marks this object as serving an information
    // request; LoadFile sets 0 and a load dispatch instead.
    _PptxObj.bFromInfo = 1;
    _PptxObj.pInfoDispatch = pDispatch;

    try
    {
        // Options are copied first because the resolutions used below come from them. pLoadOptions
        // must be non-null here, since slot 0 is read directly below even though SetPassedOptions
        // alone would accept null.
        SetPassedOptions(_PptxObj.Options, pLoadOptions);

        // Get total number of pages
        *pnTotalPages = _PptxObj.PptxDoc.PresentationPart.Presentation.SlideIdList.ChildElements.Count;

        // Get dimensions
        if (((int*)pLoadOptions)[0] != 0)
        {
            *pnWidth = (int)((_PptxObj.Options.uXResolution) * ((double*)pLoadOptions)[1] + 0.5);
            *pnHeight = (int)((_PptxObj.Options.uYResolution) * ((double*)pLoadOptions)[2] + 0.5);
        }
        else
        {
            // Slide size is in EMU, 914400 per inch, so at 96 dpi a 9144000 by 5143500 slide gives
            // 960 by 540 pixels; these casts truncate. The enabled branch above instead multiplies
            // page width and height by the resolution and rounds by adding 0.5, so 10.0 at 96
            // gives 960.
            long lOffset;				// Slide Offsets

            lOffset = _PptxObj.PptxDoc.PresentationPart.Presentation.SlideSize.Cx.Value;
            *pnWidth = (int)((_PptxObj.Options.uXResolution) * lOffset / 914400.0);
            lOffset = _PptxObj.PptxDoc.PresentationPart.Presentation.SlideSize.Cy.Value;
            *pnHeight = (int)((_PptxObj.Options.uYResolution) * lOffset / 914400.0);
        }

        // Bit depth is optional, so a null pointer is skipped; the other out pointers must be
        // valid.
        if (pnBitsPerPixel != null)
        {
            *pnBitsPerPixel = 24;
        }

        // The document is closed on both the success path and the exception path so the file is
        // not left open.
        _PptxObj.PptxDoc.Close();
    }
    catch (Exception)
    {
        _PptxObj.PptxDoc.Close();
        return -9;
    }

    return 1;
}

/// <summary>
/// Renders one slide into pOutBitmap. The slide number sits in int slot 6 of the option block and
/// is 1-based, so page 1 selects the first entry of the slide id list. An out-of-range number
/// throws inside the try and yields -9. After the slide, layout and master parts are bound and the
/// pixel size computed, SetUpSlideObject gathers placeholders and ConvertSlideToBitmap does the
/// drawing.
/// </summary>
internal static unsafe int LoadFile(_LOADDISPATCH* pDispatch, char* pszFileName, PptxWindows._PPTXOPTIONS* pLoadOptions, _BITMAPHANDLE* pOutBitmap, int bUseDispathEngine)
{
    PptxWindows.Pptx _PptxObj = new PptxWindows.Pptx();
    int nRet;

    try {
        _PptxObj.PptxDoc = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(new string(pszFileName), false);
    } catch (Exception) {
        return -9;
    }

    _PptxObj.bFromInfo = 0;
    _PptxObj.pLoadDispatch = pDispatch;

    try
    {
        SetPassedOptions(_PptxObj.Options, pLoadOptions);

        // A slide id entry carries only a relationship id; GetPartById resolves it to the slide
        // part through the presentation part's relationships.
        _PptxObj.MyPptxSlide.PptxSlidePart = (DocumentFormat.OpenXml.Packaging.SlidePart)_PptxObj.PptxDoc.PresentationPart.GetPartById(((DocumentFormat.OpenXml.Presentation.SlideId)_PptxObj.PptxDoc.PresentationPart.Presentation.SlideIdList.ChildElements[((int*)pLoadOptions)[6] - 1]).RelationshipId);
        // The slide master is the one the slide's layout belongs to.
        _PptxObj.MyPptxSlide.PptxSlideMasterPart = _PptxObj.MyPptxSlide.PptxSlidePart.SlideLayoutPart.SlideMasterPart;

        long lOffset;				// Slide Offsets

        lOffset = _PptxObj.PptxDoc.PresentationPart.Presentation.SlideSize.Cx.Value;
        // Width and height are truncated EMU-to-pixel conversions; for example, a slide 12192000
        // EMU wide at 96 dpi gives 1280.
        _PptxObj.MyPptxSlide.nWidth = (int)((_PptxObj.Options.uXResolution) * lOffset / 914400.0);
        lOffset = _PptxObj.PptxDoc.PresentationPart.Presentation.SlideSize.Cy.Value;
        _PptxObj.MyPptxSlide.nHeight = (int)((_PptxObj.Options.uYResolution) * lOffset / 914400.0);

        // SetUpSlideObject reads the slide's layout and master parts, so it must follow the
        // assignments above.
        SetUpSlideObject(_PptxObj, _PptxObj.MyPptxSlide);

        nRet = ConvertSlideToBitmap(_PptxObj, pOutBitmap, bUseDispathEngine);

        // The document stays open through ConvertSlideToBitmap, since rendering reads its parts,
        // and is closed only afterwards.
        _PptxObj.PptxDoc.Close();
    }
    catch (Exception)
    {
        _PptxObj.PptxDoc.Close();
        return -9;
    }

    // nRet is whatever ConvertSlideToBitmap returned, negative codes included.
    return nRet;
}

/// <summary>
/// Copies the native option block into DestOptions by fixed slots. An int enable flag sits at byte
/// 0 and page width and height are doubles at bytes 8 and 16. Page number, x resolution and y
/// resolution are ints at bytes 24, 28 and 32. A null block gives the defaults disabled, page 1 and
/// 96 by 96 dpi, and page width and height then keep whatever DestOptions already held.
/// </summary>
internal static unsafe void SetPassedOptions(PptxWindows.PptxOptions DestOptions, PptxWindows._PPTXOPTIONS* pSrcOptions)
{
    if (pSrcOptions != null)
    {
        DestOptions.bEnabled = ((int*)pSrcOptions)[0];
        DestOptions.dPageWidth = ((double*)pSrcOptions)[1];
        DestOptions.dPageHeight = ((double*)pSrcOptions)[2];
        // Page number and resolutions are stored as uint, so a negative int in the block becomes a
        // very large value.
        DestOptions.uPageNumber = (uint)(((int*)pSrcOptions)[6]);
        DestOptions.uXResolution = (uint)(((int*)pSrcOptions)[7]);
        DestOptions.uYResolution = (uint)(((int*)pSrcOptions)[8]);
    }
    else
    {
        DestOptions.bEnabled = 0;
        DestOptions.uPageNumber = 1;
        DestOptions.uXResolution = 96;
        DestOptions.uYResolution = 96;
    }
}

/// <summary>
/// Copies the package's core properties into fixed wide-character fields of the metadata block. The
/// fields are title, subject, creator, keywords, revision, last-modified-by, then created and
/// modified times. Each is 128 chars (256 bytes), starting at byte 4, so title is at 4, subject at
/// 260 and modified at 1796. Properties that are null leave their field untouched, and an exception
/// from opening the file is not caught here.
/// </summary>
internal static unsafe int GetPPTXMetaData(PptxWindows._METADATA* pMetadata, string fileName)
{
    System.IO.Packaging.PackageProperties RootProperties;
    // bNotEmpty stays true; comparing it with HasValue simply tests that a date is present.
    bool bNotEmpty = true;

    DocumentFormat.OpenXml.Packaging.PresentationDocument presentationDocument = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(fileName, false);
    if (null != presentationDocument)
    {
        RootProperties = presentationDocument.PackageProperties;
        string time;
        if (null != RootProperties)
        {
            if (null != RootProperties.Title)
            {
                // The full source length is passed, but ConvertToWideChars stops at 127 characters
                // plus a terminator, so longer values are cut.
                ConvertToWideChars((char*)((byte*)pMetadata + 4), 128, RootProperties.Title, RootProperties.Title.Length);
            }

            if (null != RootProperties.Subject)
            {
                ConvertToWideChars((char*)((byte*)pMetadata + 260), 128, RootProperties.Subject, RootProperties.Subject.Length);
            }

            if (null != RootProperties.Creator)
            {
                ConvertToWideChars((char*)((byte*)pMetadata + 516), 128, RootProperties.Creator, RootProperties.Creator.Length);
            }

            if (null != RootProperties.Keywords)
            {
                ConvertToWideChars((char*)((byte*)pMetadata + 772), 128, RootProperties.Keywords, RootProperties.Keywords.Length);
            }

            if (null != RootProperties.Revision)
            {
                ConvertToWideChars((char*)((byte*)pMetadata + 1028), 128, RootProperties.Revision, RootProperties.Revision.Length);
            }

            if (null != RootProperties.LastModifiedBy)
            {
                ConvertToWideChars((char*)((byte*)pMetadata + 1284), 128, RootProperties.LastModifiedBy, RootProperties.LastModifiedBy.Length);
            }

            if (bNotEmpty == RootProperties.Created.HasValue)
            {
                // Dates are converted to local time and formatted with the current culture's
                // default pattern, so the text depends on the machine running the code.
                time = RootProperties.Created.Value.ToLocalTime().ToString();
                ConvertToWideChars((char*)((byte*)pMetadata + 1540), 128, time, time.Length);
            }

            if (bNotEmpty == RootProperties.Modified.HasValue)
            {
                time = RootProperties.Modified.Value.ToLocalTime().ToString();
                ConvertToWideChars((char*)((byte*)pMetadata + 1796), 128, time, time.Length);
            }
        }
        // The document is closed on the normal path; the -9 branch below is reached only if Open
        // returned null.
        presentationDocument.Close();
    }
    else
    {
        return -9;
    }

    return 1;
}

/// <summary>
/// Converts a shape's xfrm offset and extents from EMU to pixels at the option resolutions, writing
/// left, top, width and height into double slots 0 to 3. For example, an x offset of 457200 at 96
/// dpi gives 48 pixels. Transform2D with its offset and extents must be present.
/// </summary>
internal static unsafe void GetRect2DimensionsFromSpPr(PptxWindows.Pptx Pptx, PptxWindows._PPTXRECT2* rcDimensions, DocumentFormat.OpenXml.Presentation.ShapeProperties SpProperties)
{
    long lOffset, lExtentY, lExtentX;	// Shape Offsets and Extents

    lOffset = DocumentFormat.OpenXml.Int64Value.ToInt64(SpProperties.Transform2D.Offset.Y);
    ((double*)rcDimensions)[1] = ((int)Pptx.Options.uYResolution) * lOffset / 914400.0;
    lOffset = DocumentFormat.OpenXml.Int64Value.ToInt64(SpProperties.Transform2D.Offset.X);
    ((double*)rcDimensions)[0] = ((int)Pptx.Options.uXResolution) * lOffset / 914400.0;
    lExtentX = DocumentFormat.OpenXml.Int64Value.ToInt64(SpProperties.Transform2D.Extents.Cx);			// EMU
    ((double*)rcDimensions)[2] = ((int)Pptx.Options.uXResolution) * lExtentX / 914400.0;			// pixels
    lExtentY = DocumentFormat.OpenXml.Int64Value.ToInt64(SpProperties.Transform2D.Extents.Cy);			// EMU
    ((double*)rcDimensions)[3] = ((int)Pptx.Options.uYResolution) * lExtentY / 914400.0;			// pixels;
}

/// <summary>
/// Maps a rectangle given in a group's child coordinate space into the group's own space. Each
/// position is shifted by the child offset, scaled by extent over child extent, and shifted by the
/// group offset. Example: with group left 100 and width 200, and child left 0 and width 400, a
/// child at 100 that is 40 wide lands at 150 and is 20 wide. Zero child extents make the results
/// infinite or NaN, as this is double division.
/// </summary>
internal static unsafe void GetRect2DimensionsFromGrpSpPr(PptxWindows._PPTXRECT2* rcDimensions, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions)
{
    ((double*)rcDimensions)[1] = (((double*)rcDimensions)[1] - GrpSpChDimensions.Top) / GrpSpChDimensions.Height * GrpSpDimensions.Height + GrpSpDimensions.Top;
    ((double*)rcDimensions)[0] = (((double*)rcDimensions)[0] - GrpSpChDimensions.Left) / GrpSpChDimensions.Width * GrpSpDimensions.Width + GrpSpDimensions.Left;
    ((double*)rcDimensions)[2] = ((double*)rcDimensions)[2] / GrpSpChDimensions.Width * GrpSpDimensions.Width;
    ((double*)rcDimensions)[3] = ((double*)rcDimensions)[3] / GrpSpChDimensions.Height * GrpSpDimensions.Height;
}

/// <summary>
/// Handles a group shape that is not being read from a layout. It fills GrpSpDimensions with the
/// group's offset and extents and GrpSpChDimensions with its child offset and extents, all
/// converted from EMU to pixels, and returns 1. Any other element, a layout call, or a group
/// without both child offset and child extents returns 0 and leaves both rectangles as they were.
/// </summary>
internal static int GetGroupSpDimensions(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.OpenXmlElement Element, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsLayout)
{
    if ((Element as DocumentFormat.OpenXml.Presentation.GroupShape) != null && bIsLayout == 0)
    {
        DocumentFormat.OpenXml.Presentation.GroupShapeProperties GrpSpprops = Element.GetFirstChild<DocumentFormat.OpenXml.Presentation.GroupShapeProperties>();

        if (GrpSpprops.TransformGroup.ChildOffset != null && GrpSpprops.TransformGroup.ChildExtents != null)
        {
            long lOffset, lExtentY, lExtentX;	// Shape Offsets and Extents

            lOffset = DocumentFormat.OpenXml.Int64Value.ToInt64(GrpSpprops.TransformGroup.Offset.Y);
            GrpSpDimensions.Top = ((int)Pptx.Options.uYResolution) * lOffset / 914400.0;			// pixels;
            lOffset = DocumentFormat.OpenXml.Int64Value.ToInt64(GrpSpprops.TransformGroup.Offset.X);
            GrpSpDimensions.Left = ((int)Pptx.Options.uXResolution) * lOffset / 914400.0;			// pixels;
            lExtentX = DocumentFormat.OpenXml.Int64Value.ToInt64(GrpSpprops.TransformGroup.Extents.Cx);				// EMU	
            GrpSpDimensions.Width = ((int)Pptx.Options.uXResolution) * lExtentX / 914400.0;			// pixels;
            lExtentY = DocumentFormat.OpenXml.Int64Value.ToInt64(GrpSpprops.TransformGroup.Extents.Cy);			// EMU
            GrpSpDimensions.Height = ((int)Pptx.Options.uYResolution) * lExtentY / 914400.0;			// pixels;

            DocumentFormat.OpenXml.OpenXmlAttribute prop;
            // The child values are read by raw attribute name and parsed with Convert.ToInt64
            // instead of through typed properties. The units and the pixel conversion are the same
            // as for the group's own offset.
            prop = GrpSpprops.TransformGroup.ChildOffset.GetAttribute("y", "");
            lOffset = Convert.ToInt64(prop.Value);
            GrpSpChDimensions.Top = ((int)Pptx.Options.uYResolution) * lOffset / 914400.0;			// pixels;

            prop = GrpSpprops.TransformGroup.ChildOffset.GetAttribute("x", "");
            lOffset = Convert.ToInt64(prop.Value);
            GrpSpChDimensions.Left = ((int)Pptx.Options.uXResolution) * lOffset / 914400.0;			// pixels;

            prop = GrpSpprops.TransformGroup.ChildExtents.GetAttribute("cx", "");
            lExtentX = Convert.ToInt64(prop.Value);				// EMU
            GrpSpChDimensions.Width = ((int)Pptx.Options.uXResolution) * lExtentX / 914400.0;			// pixels;

            prop = GrpSpprops.TransformGroup.ChildExtents.GetAttribute("cy", "");
            lExtentY = Convert.ToInt64(prop.Value);			// EMU
            GrpSpChDimensions.Height = ((int)Pptx.Options.uYResolution) * lExtentY / 914400.0;			// pixels;

            return 1;
        }
    }
    return 0;
}

/// <summary>
/// Picks the part that CurrentPart refers to: the master, the slide's layout, or, for any other
/// value, the slide itself.
/// </summary>
internal static DocumentFormat.OpenXml.Packaging.OpenXmlPart GetCurrentPart(PptxWindows.Pptx Pptx)
{
	switch (Pptx.CurrentPart)
	{
		case PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_MASTER:
			return Pptx.MyPptxSlide.PptxSlideMasterPart;
		case PptxWindows._PPTXCURRENTPART.PPTXCURRENTPART_LAYOUT:
			return Pptx.MyPptxSlide.PptxSlidePart.SlideLayoutPart;
		default:
			return Pptx.MyPptxSlide.PptxSlidePart;
	}
}

/// <summary>
/// Writes a placeholder's rectangle into pMyShape as doubles in slots 5 to 8 (left, top, width,
/// height; bytes 40 to 71). For a typed placeholder, the size found on the layout is used when
/// bSizeFound is set. Otherwise GetSizeFromMaster is tried for title, body and subtitle, and last,
/// fixed fractions of the slide size apply. Untyped placeholders are matched to phOthers by index,
/// and types without a case here leave the rectangle as it was.
/// </summary>
internal static unsafe void GetPlaceHolderAttributes(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, PptxWindows.PptxManagedRect GrpSpDimensions, PptxWindows.PptxManagedRect GrpSpChDimensions, int bIsGroupShape)
{
	PptxWindows.MyPlaceholder pMyPlaceholder = null;

	// A placeholder with a type goes through the switch; one without a type is matched by index in
	// the else branch.
	if (Pptx.CurrentPlaceholder.Type != null)
	{
		switch (Pptx.CurrentPlaceholder.Type.Value)
		{
		// Title fallback on a 960 by 540 slide: left 51.84, width 856.32, top 22.14, height 92.88.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Title:
			pMyPlaceholder = Pptx.MyPptxSlide.Placeholders.PhTitle;
			// The title takes the stored layout rectangle as found, without the GetSizeFromLayout
			// step the body case uses.
			if (pMyPlaceholder != null && pMyPlaceholder.bSizeFound != 0)
			{
				((double*)pMyShape)[5] = pMyPlaceholder.Left;
				((double*)pMyShape)[6] = pMyPlaceholder.Top;
				((double*)pMyShape)[7] = pMyPlaceholder.Width;
				((double*)pMyShape)[8] = pMyPlaceholder.Height;
				return;
			}
			// GetSizeFromMaster returning 1 means the master supplied the size.
			if (GetSizeFromMaster(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 1)
				return;
			((double*)pMyShape)[5] = Pptx.MyPptxSlide.nWidth * 0.054;
			((double*)pMyShape)[7] = Pptx.MyPptxSlide.nWidth * 0.892;
			((double*)pMyShape)[6] = Pptx.MyPptxSlide.nHeight * 0.041;
			((double*)pMyShape)[8] = Pptx.MyPptxSlide.nHeight * 0.172;
			break;
		// When the layout gave a body size, GetSizeFromLayout is tried first and the stored layout
		// rectangle is only a fallback. Without a layout size the master is tried, then fixed
		// fractions, which on a 960 by 540 slide give left 51.84, top 130.14, width 856.32 and
		// height 367.2.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body:
			pMyPlaceholder = Pptx.MyPptxSlide.Placeholders.PhBody;
			if (pMyPlaceholder != null && pMyPlaceholder.bSizeFound != 0)
			{
				if (GetSizeFromLayout(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 1)
					return;
				((double*)pMyShape)[5] = pMyPlaceholder.Left;
				((double*)pMyShape)[6] = pMyPlaceholder.Top;
				((double*)pMyShape)[7] = pMyPlaceholder.Width;
				((double*)pMyShape)[8] = pMyPlaceholder.Height;
				return;
			}
			if (GetSizeFromMaster(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 1)
				return;
			((double*)pMyShape)[5] = Pptx.MyPptxSlide.nWidth * 0.054;
			((double*)pMyShape)[7] = Pptx.MyPptxSlide.nWidth * 0.892;
			((double*)pMyShape)[6] = Pptx.MyPptxSlide.nHeight * 0.241;
			((double*)pMyShape)[8] = Pptx.MyPptxSlide.nHeight * 0.68;
			break;
		// The centered title never consults the master. With a layout size it also copies the
		// layout shape's rotation, given in 60000ths of a degree, into float slot 35 (byte 140) as
		// degrees, so 5400000 becomes 90.0. Without a layout size, fixed fractions apply.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.CenteredTitle:
			PptxWindows.MySlide MyPptxSlide = Pptx.MyPptxSlide;
			pMyPlaceholder = MyPptxSlide.Placeholders.PhCenterTitle;
			DocumentFormat.OpenXml.Presentation.Shape LayoutShape;
			if (pMyPlaceholder != null && pMyPlaceholder.bSizeFound != 0)
			{
				((double*)pMyShape)[5] = pMyPlaceholder.Left;
				((double*)pMyShape)[6] = pMyPlaceholder.Top;
				((double*)pMyShape)[7] = pMyPlaceholder.Width;
				((double*)pMyShape)[8] = pMyPlaceholder.Height;

				LayoutShape = pMyPlaceholder.LayoutShape;
				// Rotation is copied only when every link from the layout shape down to its
				// rotation exists; otherwise the rotation slot keeps its prior value.
				if (LayoutShape == null || LayoutShape.ShapeProperties == null
					|| pMyPlaceholder.LayoutShape.ShapeProperties.Transform2D == null
					|| pMyPlaceholder.LayoutShape.ShapeProperties.Transform2D.Rotation == null)
				{
					break;
				}
				((float*)pMyShape)[35] = (float)(DocumentFormat.OpenXml.Int32Value.ToInt32(pMyPlaceholder.LayoutShape.ShapeProperties.Transform2D.Rotation) / 60000.0);
				break;
			}
			((double*)pMyShape)[5] = MyPptxSlide.nWidth * 0.075;
			((double*)pMyShape)[7] = MyPptxSlide.nWidth * 0.85;
			((double*)pMyShape)[6] = MyPptxSlide.nHeight * 0.31;
			((double*)pMyShape)[8] = MyPptxSlide.nHeight * 0.22;
			break;
		// A subtitle follows the title's order: layout rectangle, then master, then fixed
		// fractions. On 960 by 540 these give left 144, width 672, top 302.4 and height 140.4.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SubTitle:
			pMyPlaceholder = Pptx.MyPptxSlide.Placeholders.PhSubTitle;
			if (pMyPlaceholder != null && pMyPlaceholder.bSizeFound != 0)
			{
				((double*)pMyShape)[5] = pMyPlaceholder.Left;
				((double*)pMyShape)[6] = pMyPlaceholder.Top;
				((double*)pMyShape)[7] = pMyPlaceholder.Width;
				((double*)pMyShape)[8] = pMyPlaceholder.Height;
				return;
			}
			if (GetSizeFromMaster(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) == 1)
				return;
			((double*)pMyShape)[5] = Pptx.MyPptxSlide.nWidth * 0.15;
			((double*)pMyShape)[7] = Pptx.MyPptxSlide.nWidth * 0.7;
			((double*)pMyShape)[6] = Pptx.MyPptxSlide.nHeight * 0.56;
			((double*)pMyShape)[8] = Pptx.MyPptxSlide.nHeight * 0.26;
			break;
		// Date and time uses a fixed 87 by 40 pixel box placed 5% across and 92.6% down, whatever
		// the layout says.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.DateAndTime:
			PptxWindows.MySlide pptxSlide = Pptx.MyPptxSlide;
			((double*)pMyShape)[5] = pptxSlide.nWidth * 0.05;
			((double*)pMyShape)[7] = 87;
			((double*)pMyShape)[6] = pptxSlide.nHeight * 0.926;
			((double*)pMyShape)[8] = 40;
			break;
		// A quarter-size slide number spans 32% of the width from 48% across, with a height of 5%
		// of the slide. Any other size is a fixed 35 by 40 box at 91.6% across. Both sit 92.6%
		// down.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SlideNumber:
			if (Pptx.CurrentPlaceholder.Size != null && Pptx.CurrentPlaceholder.Size.Value == DocumentFormat.OpenXml.Presentation.PlaceholderSizeValues.Quarter)
			{
				PptxWindows.MySlide MyPptxSlide2 = Pptx.MyPptxSlide;
				((double*)pMyShape)[5] = MyPptxSlide2.nWidth * 0.48;
				((double*)pMyShape)[7] = MyPptxSlide2.nWidth * 0.32;
				((double*)pMyShape)[6] = MyPptxSlide2.nHeight * 0.926;
				((double*)pMyShape)[8] = MyPptxSlide2.nHeight * 0.05;
			}
			else
			{
				PptxWindows.MySlide MyPptxSlide3 = Pptx.MyPptxSlide;
				((double*)pMyShape)[5] = MyPptxSlide3.nWidth * 0.916;
				((double*)pMyShape)[7] = 35;
				((double*)pMyShape)[6] = MyPptxSlide3.nHeight * 0.926;
				((double*)pMyShape)[8] = 40;
			}
			break;
		// The footer is a fixed 110 by 40 box at 44.2% across and 92.6% down.
		case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Footer:
			PptxWindows.MySlide MyPptxSlide4 = Pptx.MyPptxSlide;
			((double*)pMyShape)[5] = MyPptxSlide4.nWidth * 0.442;
			((double*)pMyShape)[7] = 110;
			((double*)pMyShape)[6] = MyPptxSlide4.nHeight * 0.926;
			((double*)pMyShape)[8] = 40;
			break;
		}
		// Breaks and early returns both end here; types without a case, such as a header, write
		// nothing.
		return;
	}
    else
    {
        // The untyped search scans all of phOthers and keeps the last entry whose index equals the
        // current placeholder's. Entries or placeholders without an index never match.
        int i = 0;
        if (0 < Pptx.MyPptxSlide.Placeholders.phOthers.Count)
        {
            // The count test above keeps this do-while from indexing an empty list.
            do
            {
                if (Pptx.MyPptxSlide.Placeholders.phOthers[i].Placeholder.Index != null
                    && Pptx.CurrentPlaceholder.Index != null
                    && Pptx.MyPptxSlide.Placeholders.phOthers[i].Placeholder.Index.Value == Pptx.CurrentPlaceholder.Index.Value)
                {
                    pMyPlaceholder = Pptx.MyPptxSlide.Placeholders.phOthers[i];
                }

                ++i;
            }
            while (i < Pptx.MyPptxSlide.Placeholders.phOthers.Count);
        }

        // A matched entry with a size wins. Otherwise the master is tried and, failing that, the
        // body fractions are used.
        if (pMyPlaceholder != null && pMyPlaceholder.bSizeFound != 0)
        {
            ((double*)pMyShape)[5] = pMyPlaceholder.Left;
            ((double*)pMyShape)[6] = pMyPlaceholder.Top;
            ((double*)pMyShape)[7] = pMyPlaceholder.Width;
            ((double*)pMyShape)[8] = pMyPlaceholder.Height;
        }
        else if (GetSizeFromMaster(Pptx, pMyShape, GrpSpDimensions, GrpSpChDimensions, bIsGroupShape) != 1)
        {
            ((double*)pMyShape)[5] = Pptx.MyPptxSlide.nWidth * 0.054;
            ((double*)pMyShape)[7] = Pptx.MyPptxSlide.nWidth * 0.892;
            ((double*)pMyShape)[6] = Pptx.MyPptxSlide.nHeight * 0.241;
            ((double*)pMyShape)[8] = Pptx.MyPptxSlide.nHeight * 0.68;
        }
    }
}

/// <summary>
/// Reads placeholder data for the current slide from its layout and then its master through
/// ParsePlaceholders, passing 0 with the layout and 1 with the master. Both parts must already be
/// set on MyPptxSlide, as LoadFile does. A missing layout or master element is skipped.
/// </summary>
internal static void SetUpSlideObject(PptxWindows.Pptx Pptx, PptxWindows.MySlide MyPptxSlide)
{
	DocumentFormat.OpenXml.Presentation.SlideMaster SlideMaster;
	DocumentFormat.OpenXml.Presentation.SlideLayout SlideLayout = MyPptxSlide.PptxSlidePart.SlideLayoutPart.SlideLayout;
	SlideMaster = MyPptxSlide.PptxSlideMasterPart.SlideMaster;

	DocumentFormat.OpenXml.Presentation.CommonSlideData commSldData;

	if (null != SlideLayout)
	{
		commSldData = SlideLayout.CommonSlideData;
		ParsePlaceholders(Pptx, MyPptxSlide, commSldData, 0);
	}

	if (null != SlideMaster)
	{
		commSldData = SlideMaster.CommonSlideData;
		ParsePlaceholders(Pptx, MyPptxSlide, commSldData, 1);
	}
}

/// <summary>
/// Applies a picture's blip effects to an already loaded bitmap: luminance brightness and contrast
/// first, then grayscale at depth 8, then auto binary for a bilevel effect. It returns 1 unless a
/// called routine reports a negative code, which is returned at once. The binary step runs only
/// when L_IsSupportLocked(0) is 0, and its result then becomes the return value.
/// </summary>
internal static unsafe int ProcessPicture(DocumentFormat.OpenXml.Presentation.Picture Pict, _BITMAPHANDLE* pBitmap)
{
    int nRet;

    nRet = 1;

    DocumentFormat.OpenXml.Drawing.LuminanceEffect lumEff;
    lumEff = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.LuminanceEffect>();

    DocumentFormat.OpenXml.Drawing.Grayscale gray;
    gray = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.Grayscale>();

    DocumentFormat.OpenXml.Drawing.BiLevel bilevel;
    bilevel = Pict.BlipFill.Blip.GetFirstChild<DocumentFormat.OpenXml.Drawing.BiLevel>();

    int nCont = 0, nBrig = 0;
    int bHasEffect = 0;
    if (lumEff != null)
    {
        if (lumEff.Brightness != null)
        {
            // Brightness and contrast come in thousandths of a percent, -100000 to 100000, and are
            // mapped linearly to -1000 to 1000. For example, 20000 gives 120000 * 2000 / 200000 -
            // 1000 = 200. The largest product, 400000000, still fits in an int.
            nBrig = ((DocumentFormat.OpenXml.Int32Value.ToInt32(lumEff.Brightness) + 100000) * 2000 / 200000 - 1000);
            bHasEffect = 1;
        }
        if (lumEff.Contrast != null)
        {
            nCont = ((DocumentFormat.OpenXml.Int32Value.ToInt32(lumEff.Contrast) + 100000) * 2000 / 200000 - 1000);
            bHasEffect = 1;
        }
        // The call is made only when at least one value was present; a missing value passes 0 for
        // that adjustment.
        if (bHasEffect != 0)
        {
            nRet = L_ContBrightIntBitmap(pBitmap, nCont, nBrig, 0, 0);
            if (nRet < 0)
            {
                return nRet;
            }
        }
    }

    if (gray != null)
    {
        nRet = L_GrayScaleBitmap(pBitmap, 8);
        if (nRet < 0)
        {
            return nRet;
        }
    }

    if (bilevel != null)
    {
        // When support is locked, the bilevel effect is skipped and nRet keeps the previous
        // result.
        if (L_IsSupportLocked(0) == 0)
        {
            nRet = L_AutoBinaryBitmap(pBitmap, 0);
        }
    }

    return nRet;
}

/// <summary>
/// Scales an angle in degrees for an ellipse with radii xRadius and yRadius: the tangent of the
/// result is the input tangent times xRadius / yRadius, kept in the input's quadrant. With radii 2
/// and 1, 45 gives 63.43. For 135, atan(-2) = -63.43; adding 90 for the negative result and 90 for
/// the quadrant gives 116.57.
/// </summary>
internal static double GetEllipseAngle(double xRadius, double yRadius, double dAngle)
{
	double dCompareAngle;
	double dRetAngle;
	double dOffset;

	dCompareAngle = dAngle;

	dOffset = 0.0;
	// The angle is first reduced into [0, 360) while dOffset counts the whole turns removed. So
	// 400 is compared as 40, and an offset of 360 is added back at the end.
	while (dCompareAngle < 0)
	{
		dCompareAngle += 360;
		dOffset -= 360;
	}

	while (dCompareAngle >= 360)
	{
		dCompareAngle -= 360;
		dOffset += 360;
	}

	// Angles within 0.0001 of a quarter turn, where the tangent is 0 or unbounded, are returned
	// exactly as given, whole turns included.
	if (System.Math.Abs(dCompareAngle) > 0.0001 &&
		System.Math.Abs(dCompareAngle - 90) > 0.0001 &&
		System.Math.Abs(dCompareAngle - 180) > 0.0001 &&
		System.Math.Abs(dCompareAngle - 270) > 0.0001)
	{
		// The value passes through float twice, so the result carries only single precision, about
		// seven significant digits.
		dRetAngle = ((float)(System.Math.Atan(System.Math.Tan((double)((float)(dCompareAngle * System.Math.PI / 180.0))) * (xRadius / yRadius)) * 180.0 / System.Math.PI));
		// Atan returns -90 to 90. A negative result gets 90 added, then the quadrant of the
		// reduced angle adds 90, 180 or 270; for example, 300 with radii 2 and 1 gives -73.9 + 90
		// + 270 = 286.1.
		if (dRetAngle < 0)
			dRetAngle += 90;

		if (dCompareAngle > 270)
			dRetAngle += 270;
		else if (dCompareAngle > 180)
			dRetAngle += 180;
		else if (dCompareAngle > 90)
			dRetAngle += 90;

		dRetAngle += dOffset;
	}
	else
	{
		dRetAngle = dAngle;
	}
	return dRetAngle;
}

/// <summary>
/// Reads a shape guide formula of the form "val N" and returns N; any other leading word returns
/// -1. The string is split on single spaces, so "val" must be followed by exactly one space and an
/// integer, and a bare "val" throws when index 1 is read.
/// </summary>
internal static unsafe int ParseFormulaValue(PptxWindows.Pptx Pptx, PptxWindows._MYSHAPE* pMyShape, string FormulaString)
{
	string[] stringArray;
	char[] charArray = new char[1];
	charArray[0] = ' ';
	stringArray = FormulaString.Split(charArray);

	if (stringArray[0] == "val")
	{
		return System.Convert.ToInt32(stringArray[1]);
	}

	return -1;
}

/// <summary>
/// Resolves a group's own fill into the brush, read as ints. Slot 0 holds a pattern background
/// colour, slot 1 the mode (0 colour fill, 1 no fill, 2 pattern), slot 2 the colour and slot 3 a
/// pattern style. Slot 4 is set after a shape's style fill and slot 5 for a gradient. Fills are
/// tried as none, solid, pattern, gradient, then the style fill reference unless the preset
/// geometry is an arc. If none applies, the colour becomes -1 with mode 0.
/// </summary>
internal static unsafe void GetBrushFromSpPr(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Presentation.GroupShapeProperties grpSpPr, PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	DocumentFormat.OpenXml.Presentation.ShapeStyle Style;
	Style = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeStyle>();
	DocumentFormat.OpenXml.Drawing.PresetGeometry PrstGeom;
	PrstGeom = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Drawing.PresetGeometry>();
	DocumentFormat.OpenXml.Drawing.NoFill NoFilling;
	NoFilling = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Drawing.NoFill>();
	DocumentFormat.OpenXml.Drawing.PatternFill PatFilling;
	PatFilling = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Drawing.PatternFill>();
	DocumentFormat.OpenXml.Drawing.SolidFill SolidFilling;
	SolidFilling = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();
	DocumentFormat.OpenXml.Drawing.GradientFill GradFilling;
	GradFilling = grpSpPr.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>();
	
	if (NoFilling != null)
	{
		((int*)pMyPptxBrush)[1] = 1;
	}
	else
	{
		if (SolidFilling != null)
		{
			DrawFromSolidFilling(Pptx, SolidFilling, null, pMyPptxBrush);
		}
		else
		{
			if (PatFilling != null)
			{
				DrawFromPatFilling(Pptx, PatFilling, pMyPptxBrush);
			}
			else
			{
				if (GradFilling != null)
				{
					DrawFromGradFilling(Pptx, GradFilling, null, pMyPptxBrush);
				}
				else
				{
					// The style and preset geometry are looked up as direct children of the group
					// properties. The style path needs both to be present, and an arc never takes
					// the style fill.
					if (Style != null && Style.FillReference != null && PrstGeom != null && PrstGeom.Preset.Value != DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Arc)
					{
						GetBrushFromFillRef(Pptx, Style.FillReference, pMyPptxBrush);
					}
					else
					{
						((int*)pMyPptxBrush)[2] = -1;
						((int*)pMyPptxBrush)[1] = 0;
					}
				}
			}
		}
	}
}

/// <summary>
/// Uses the same fill order as the group version for a connector's shape properties, with one
/// addition: a group fill defers to the enclosing group's properties when grpSpPr is given. The
/// last fallback here is mode 1, no fill, rather than colour -1.
/// </summary>
internal static unsafe void GetBrushFromSpPr(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Presentation.ConnectionShape Sp, PptxWindows._MYPPTXBRUSH* pMyPptxBrush, DocumentFormat.OpenXml.Presentation.GroupShapeProperties grpSpPr)
{
	DocumentFormat.OpenXml.Presentation.ShapeProperties ShapeProperty = Sp.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeProperties>();
	DocumentFormat.OpenXml.Presentation.ShapeStyle Style;
	Style = Sp.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeStyle>();
	DocumentFormat.OpenXml.Drawing.PresetGeometry PrstGeom;
	PrstGeom = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.PresetGeometry>();
	DocumentFormat.OpenXml.Drawing.NoFill NoFilling;
	NoFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.NoFill>();
	DocumentFormat.OpenXml.Drawing.PatternFill PatFilling;
	PatFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.PatternFill>();
	DocumentFormat.OpenXml.Drawing.SolidFill SolidFilling;
	SolidFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();
	DocumentFormat.OpenXml.Drawing.GradientFill GradFilling;
	GradFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>();
	DocumentFormat.OpenXml.Drawing.GroupFill GroupFilling;
	GroupFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.GroupFill>();
	
	// A group fill with no grpSpPr falls through to the checks below on the connector's own
	// properties.
	if (GroupFilling != null && grpSpPr != null)
	{
		GetBrushFromSpPr(Pptx, grpSpPr, pMyPptxBrush);
	}
	else
	{
		if (NoFilling != null)
		{
			((int*)pMyPptxBrush)[1] = 1;
		}
		else
		{
			if (SolidFilling != null)
			{
				DrawFromSolidFilling(Pptx, SolidFilling, null, pMyPptxBrush);
			}
			else
			{
				if (PatFilling != null)
				{
					DrawFromPatFilling(Pptx, PatFilling, pMyPptxBrush);
				}
				else
				{
					if (GradFilling != null)
					{
						DrawFromGradFilling(Pptx, GradFilling, null, pMyPptxBrush);
					}
					else
					{
						if (Style != null && Style.FillReference != null && PrstGeom != null && PrstGeom.Preset.Value != DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Arc)
						{
							GetBrushFromFillRef(Pptx, Style.FillReference, pMyPptxBrush);
						}
						else
						{
							((int*)pMyPptxBrush)[1] = 1;
						}
					}
				}
			}
		}
	}
}

/// <summary>
/// Resolves a shape's fill into the brush. Like the connector version, it honours a group fill
/// first, then none, solid, pattern and gradient. Next, a shape marked to use the background fill
/// takes the master's background style reference and then the slide's; the slide's is applied
/// second, so it overrides. Otherwise the style's fill reference is used, here also when there is
/// no preset geometry, and slot 4 is set to 1.
/// </summary>
internal static unsafe void GetBrushFromSpPr(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Presentation.Shape Sp, PptxWindows._MYPPTXBRUSH* pMyPptxBrush, DocumentFormat.OpenXml.Presentation.GroupShapeProperties grpSpPr)
{
	bool bUseBgFill = true;

	DocumentFormat.OpenXml.Presentation.ShapeStyle Style;
	DocumentFormat.OpenXml.Presentation.ShapeProperties ShapeProperty = Sp.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeProperties>();
	Style = Sp.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeStyle>();
	DocumentFormat.OpenXml.Drawing.PresetGeometry PrstGeom;
	PrstGeom = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.PresetGeometry>();
	DocumentFormat.OpenXml.Drawing.NoFill NoFilling;
	NoFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.NoFill>();
	DocumentFormat.OpenXml.Drawing.PatternFill PatFilling;
	PatFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.PatternFill>();
	DocumentFormat.OpenXml.Drawing.SolidFill SolidFilling;
	SolidFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.SolidFill>();
	DocumentFormat.OpenXml.Drawing.GradientFill GradFilling;
	GradFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>();
	DocumentFormat.OpenXml.Drawing.GroupFill GroupFilling;
	GroupFilling = ShapeProperty.GetFirstChild<DocumentFormat.OpenXml.Drawing.GroupFill>();
					
	if (GroupFilling != null && grpSpPr != null)
	{
		GetBrushFromSpPr(Pptx, grpSpPr, pMyPptxBrush);
	}
	else
	{
		if (NoFilling != null)
		{
			((int*)pMyPptxBrush)[1] = 1;
		}
		else
		{
			if (SolidFilling != null)
			{
				DrawFromSolidFilling(Pptx, SolidFilling, null, pMyPptxBrush);
			}
			else
			{
				if (PatFilling != null)
				{
					DrawFromPatFilling(Pptx, PatFilling, pMyPptxBrush);
				}
				else
				{
					if (GradFilling != null)
					{
						DrawFromGradFilling(Pptx, GradFilling, null, pMyPptxBrush);
					}
					else
					{
						// UseBackgroundFill is a BooleanValue compared with true. If it is set but
						// neither master nor slide has a background style reference, the brush is
						// left unchanged.
						if (Sp.UseBackgroundFill != null && bUseBgFill == Sp.UseBackgroundFill)
						{
							if (Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.CommonSlideData != null
								&& Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.CommonSlideData.Background != null
								&& Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.CommonSlideData.Background.BackgroundStyleReference != null)
							{
								GetBrushFromBGFillRef(Pptx, Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.CommonSlideData.Background.BackgroundStyleReference, pMyPptxBrush);
							}

							if (Pptx.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData != null
								&& Pptx.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData.Background != null
								&& Pptx.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData.Background.BackgroundStyleReference != null)
							{
								GetBrushFromBGFillRef(Pptx, Pptx.MyPptxSlide.PptxSlidePart.Slide.CommonSlideData.Background.BackgroundStyleReference, pMyPptxBrush);
							}
						}
						else
						{
							// Unlike the group and connector versions, a missing preset geometry
							// does not block the style fill; only an arc does.
							if (Style != null && Style.FillReference != null &&
								(PrstGeom == null || PrstGeom.Preset.Value != DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Arc))
							{
								GetBrushFromFillRef(Pptx, Style.FillReference, pMyPptxBrush);
								((int*)pMyPptxBrush)[4] = 1;
							}
							else
							{
								((int*)pMyPptxBrush)[1] = 1;
							}
						}
					}
				}
			}
		}
	}
}

/// <summary>
/// Fills the brush from a background style reference. Index 0 or 1000 means no fill (mode 1). An
/// index from 1 to 999 selects that 1-based entry of the theme's fill style list and sets slot 5
/// when it is a gradient; other indices only set mode 0. The reference's own colour child, checked
/// as HSL, preset, hex, percentage, scheme, then system, sets slot 2; without one, slot 2 is
/// untouched.
/// </summary>
internal static unsafe void GetBrushFromBGFillRef(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Presentation.BackgroundStyleReference BgFillRef, PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	((int*)pMyPptxBrush)[1] = 0;
	if (BgFillRef.Index != null)
	{
		if (BgFillRef.Index.Value == 0 || BgFillRef.Index.Value == 1000)
		{
			((int*)pMyPptxBrush)[1] = 1;
		}
		else if (BgFillRef.Index.Value > 0 && BgFillRef.Index.Value < 1000)
		{
			if (Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList != null)
			{
				DocumentFormat.OpenXml.OpenXmlElement element;
				element = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
				
				// i counts entries from 1 to line up with the 1-based index. An index past the end
				// of the list matches nothing and sets no gradient mark.
				uint i = 0;
				while (null != element)
				{
					++i;
					if (i == BgFillRef.Index.Value)
					{
						if ((element as DocumentFormat.OpenXml.Drawing.GradientFill) != null)
						{
							((int*)pMyPptxBrush)[5] = 1;
						}
						break;
					}
					element = element.NextSibling();
				}
			}
		}
	}

	if (BgFillRef.HslColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromHSLValues(
						DocumentFormat.OpenXml.Int32Value.ToInt32(BgFillRef.HslColor.HueValue),
						DocumentFormat.OpenXml.Int32Value.ToInt32(BgFillRef.HslColor.SatValue),
						DocumentFormat.OpenXml.Int32Value.ToInt32(BgFillRef.HslColor.LumValue),
						1);
	else if (BgFillRef.PresetColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetColorFromPresetList(BgFillRef.PresetColor); // DWORD
	else if (BgFillRef.RgbColorModelHex != null)
	{
		// Hex colours are parsed as RRGGBB and repacked with red in the low byte and 0xFF on top,
		// so "FF8000" becomes 0xFF0080FF.
		uint colorTemp = (uint)(int.Parse((string)(BgFillRef.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier));
		((int*)pMyPptxBrush)[2] = (int)((((((byte)colorTemp | 0xFFFFFF00) << 8) | (byte)(colorTemp >> 8)) << 8) | (byte)(colorTemp >> 16));
	}
	else if (BgFillRef.RgbColorModelPercentage != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromPercentage(BgFillRef.RgbColorModelPercentage); // DWORD
	else if (BgFillRef.SchemeColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromSchemeColorName(Pptx, BgFillRef.SchemeColor, BgFillRef.SchemeColor); // DWORD
	else if (BgFillRef.SystemColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetSysColor(System.Convert.ToInt32(BgFillRef.SystemColor.Val.Value)); // DWORD
}

/// <summary>
/// Applies the same rules as GetBrushFromBGFillRef to a shape style's fill reference. Index 0 or
/// 1000 gives no fill, 1 to 999 may set the gradient mark from the theme fill style list, and the
/// reference's colour child sets slot 2.
/// </summary>
internal static unsafe void GetBrushFromFillRef(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.FillReference FillRef, PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	((int*)pMyPptxBrush)[1] = 0;
	if (FillRef.Index != null)
	{
		if (FillRef.Index.Value == 0 || FillRef.Index.Value == 1000)
		{
			((int*)pMyPptxBrush)[1] = 1;
		}
		else if (FillRef.Index.Value > 0 && FillRef.Index.Value < 1000)
		{
			if (Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList != null)
			{
				DocumentFormat.OpenXml.OpenXmlElement element = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();
                
                uint i = 0;
                while (null != element)
                {
                    ++i;
                    // An index of 3, for example, stops on the third child of the fill style list.
                    if (i == FillRef.Index.Value)
                    {
                        if ((element as DocumentFormat.OpenXml.Drawing.GradientFill) != null)
                        {
                            ((int*)pMyPptxBrush)[5] = 1;
                        }
                        break;
                    }
                    element = element.NextSibling();
                }
			}
		}
	}

	if (FillRef.HslColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromHSLValues(
						DocumentFormat.OpenXml.Int32Value.ToInt32(FillRef.HslColor.HueValue),
						DocumentFormat.OpenXml.Int32Value.ToInt32(FillRef.HslColor.SatValue),
						DocumentFormat.OpenXml.Int32Value.ToInt32(FillRef.HslColor.LumValue),
						1);
	else if (FillRef.PresetColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetColorFromPresetList(FillRef.PresetColor); // DWORD
	else if (FillRef.RgbColorModelHex != null)
	{
		// Same RRGGBB repacking as in the background version: blue and green move up, red goes to
		// the low byte and 0xFF to the top.
		uint colorTemp = (uint)(int.Parse((string)(FillRef.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier));
		((int*)pMyPptxBrush)[2] = (int)((((((byte)colorTemp | 0xFFFFFF00) << 8) | (byte)(colorTemp >> 8)) << 8) | (byte)(colorTemp >> 16));
	}
	else if (FillRef.RgbColorModelPercentage != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromPercentage(FillRef.RgbColorModelPercentage);
	else if (FillRef.SchemeColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromSchemeColorName(Pptx, FillRef.SchemeColor, FillRef.SchemeColor);
	else if (FillRef.SystemColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetSysColor(System.Convert.ToInt32(FillRef.SystemColor.Val.Value));
}

/// <summary>
/// Reads an a:alpha child of element into *AlphaVal, scaled so that 100000 becomes 255 and 50000
/// gives 127. It rewrites *rgb, keeping the low three bytes and clearing the top byte. *AlphaVal is
/// left alone when there is no alpha child, and a null element returns before anything is written.
/// The result is 1 on every path.
/// </summary>
internal static unsafe int GetSolidFillAlpha(DocumentFormat.OpenXml.OpenXmlElement element, uint* rgb, byte* AlphaVal)
{					
	if (element == null)
	{
		return 1;
	}
	DocumentFormat.OpenXml.Drawing.Alpha SolidAlpha;
	uint colorTemp = *rgb;
	byte Blueramy = (byte)colorTemp;
	byte Greenramy = (byte)(colorTemp >> 8);
	byte redramy = ((byte*)rgb)[2];
	SolidAlpha = element.GetFirstChild<DocumentFormat.OpenXml.Drawing.Alpha>();
	if (SolidAlpha != null)
	{
        *AlphaVal = (byte)(DocumentFormat.OpenXml.Int32Value.ToInt32(SolidAlpha.Val) / 100000.0 * 255.0);
	}

    *((int*)rgb) = ((((redramy << 8) | Greenramy) << 8) | Blueramy);
	
	return 1;
}

/// <summary>
/// Uses a gradient fill as a single-colour brush: slot 5 marks the gradient and slot 2 receives the
/// colour of the first stop. That colour is resolved as HSL, preset, hex, percentage, scheme, then
/// system, and schColor is handed to the scheme colour lookup. With no stops, the mode becomes 1,
/// no fill.
/// </summary>
internal static unsafe void DrawFromGradFilling(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.GradientFill GradFilling, DocumentFormat.OpenXml.Drawing.SchemeColor schColor, PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	((int*)pMyPptxBrush)[5] = 1;
	DocumentFormat.OpenXml.Drawing.GradientStop gradStop;
	// Only the first stop is read; later stops do not affect this brush.
	gradStop = GradFilling.GradientStopList.GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientStop>();
	if (gradStop != null)
	{
		((int*)pMyPptxBrush)[1] = 0;
		if (gradStop.HslColor != null)
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromHSLValues(
				DocumentFormat.OpenXml.Int32Value.ToInt32(gradStop.HslColor.HueValue),
				DocumentFormat.OpenXml.Int32Value.ToInt32(gradStop.HslColor.SatValue),
				DocumentFormat.OpenXml.Int32Value.ToInt32(gradStop.HslColor.LumValue),
				1);
		else if (gradStop.PresetColor != null)
			((int*)pMyPptxBrush)[2] = (int)GetColorFromPresetList(gradStop.PresetColor); // DWORD
		else if (gradStop.RgbColorModelHex != null)
		{
			uint colorTemp = (uint)(int.Parse((string)(gradStop.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier));
			((int*)pMyPptxBrush)[2] = (int)((((((byte)colorTemp | 0xFFFFFF00) << 8) | (byte)(colorTemp >> 8)) << 8) | (byte)(colorTemp >> 16));
		}
		else if (gradStop.RgbColorModelPercentage != null)
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromPercentage(gradStop.RgbColorModelPercentage); // DWORD
		else if (gradStop.SchemeColor != null)
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromSchemeColorName(Pptx, gradStop.SchemeColor, schColor); // DWORD
		else if (gradStop.SystemColor != null)
			((int*)pMyPptxBrush)[2] = (int)GetSysColor(System.Convert.ToInt32(gradStop.SystemColor.Val.Value)); // DWORD
	}
	else {
		((int*)pMyPptxBrush)[1] = 1;
	}
}

/// <summary>
/// Finds the gradient for a shape and passes its stops to DrawGradientStops, returning that result,
/// or 0 when the shape has no gradient. The shape's own gradient fill wins. Otherwise a style fill
/// reference with index 1 to 999 is looked up in the theme fill style list. If that entry is a
/// gradient, it is used, and the reference's scheme colour is passed along as schColor.
/// </summary>
internal static unsafe int DrawShapeGradient(PptxWindows.Pptx Pptx, ltdrw.Engine* engineDispatch, DocumentFormat.OpenXml.OpenXmlElement shapeElement, PptxWindows._MYSHAPE* pMyShape)
{
	DocumentFormat.OpenXml.Drawing.SchemeColor schColor = null;
	DocumentFormat.OpenXml.Drawing.GradientFill GradFilling;
	GradFilling = shapeElement.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeProperties>().GetFirstChild<DocumentFormat.OpenXml.Drawing.GradientFill>();

	if (null == GradFilling)
	{
		DocumentFormat.OpenXml.Presentation.ShapeStyle Style;
		Style = shapeElement.GetFirstChild<DocumentFormat.OpenXml.Presentation.ShapeStyle>();
		// A style gradient is used only when int slot 8 says the shape's fill came from its style,
		// so shapes with a fill of their own skip the theme lookup.
		if (null != Style && Style.FillReference != null && ((int*)pMyShape)[8] != 0
			&& Style.FillReference.Index.Value > 0 && Style.FillReference.Index.Value < 1000
			&& Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList != null)
		{
			DocumentFormat.OpenXml.OpenXmlElement element = Pptx.MyPptxSlide.PptxSlideMasterPart.ThemePart.Theme.ThemeElements.FormatScheme.FillStyleList.GetFirstChild<DocumentFormat.OpenXml.OpenXmlElement>();

			// The theme list is searched by 1-based position, the same way as in
			// GetBrushFromFillRef.
			uint i = 0;
			while (null != element)
			{
				++i;
				if (i == Style.FillReference.Index.Value)
				{
					// as yields null for an entry that is not a gradient, so a solid or pattern
					// style fill leaves GradFilling null and 0 is returned below.
					DocumentFormat.OpenXml.Drawing.GradientFill tempGradFill = element as DocumentFormat.OpenXml.Drawing.GradientFill;
					if (tempGradFill != null)
					{
						GradFilling = tempGradFill;
						schColor = Style.FillReference.SchemeColor;
					}
					break;
				}
				element = element.NextSibling();
			}
		}

		if (null == GradFilling)
		{
			return 0;
		}
	}

	// gradStops holds all children of the stop list, in document order, for DrawGradientStops.
	DocumentFormat.OpenXml.OpenXmlElementList gradStops = GradFilling.GradientStopList.ChildElements;
	DocumentFormat.OpenXml.Drawing.LinearGradientFill linearFill;
	linearFill = GradFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.LinearGradientFill>();
	// The linear angle is stored in 60000ths of a degree and goes into double slot 89 (byte 712)
	// in degrees, so 2700000 becomes 45.0. Without a linear element that slot is left unchanged.
	if (null != linearFill)
	{
		((double*)pMyShape)[89] = (int)linearFill.Angle / 60000.0;
	}

	return DrawGradientStops(Pptx, engineDispatch, pMyShape, gradStops, schColor);
}

/// <summary>
/// Fills the brush from a pattern fill. Slot 0 gets the background colour, slot 1 becomes 2 for a
/// pattern, and slot 2 gets the foreground colour. Slot 3 gets a style code by pattern family:
/// horizontal 0, vertical 1, upward diagonal 2, downward diagonal 3, grid-like 4, diagonal cross 5.
/// Every other preset uses code 0, the same as horizontal.
/// </summary>
internal static unsafe void DrawFromPatFilling(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.PatternFill PatFill,  PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	((uint*)pMyPptxBrush)[0] = (uint)GetRGBFromColorType(Pptx, PatFill.BackgroundColor);
	// Preset must be set. Its value chooses only the style code; both colours are resolved the
	// same way for every pattern.
	switch (PatFill.Preset.Value)
	{
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.LightHorizontal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DarkHorizontal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.Trellis:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 0;
			break;
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.LightVertical:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DarkVertical:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DashedVertical:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 1;
			break;
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.Cross:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.SmallGrid:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.LargeGrid:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DotGrid:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 4;
			break;
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.LightDownwardDiagonal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DarkDownwardDiagonal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DashedDownwardDiagonal:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 3;
			break;
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.LightUpwardDiagonal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DarkUpwardDiagonal:
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DashedUpwardDiagonal:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 2;
			break;
		case DocumentFormat.OpenXml.Drawing.PresetPatternValues.DiagonalCross:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 5;
			break;
		default:
			((int*)pMyPptxBrush)[1] = 2;
			((int*)pMyPptxBrush)[2] = (int)GetRGBFromColorType(Pptx, PatFill.ForegroundColor);
			((int*)pMyPptxBrush)[3] = 0;
			break;
	}
}

/// <summary>
/// Turns a DrawingML colour element into a packed value with red in the low byte. It tries HSL,
/// preset, hex, percentage, scheme and system colour in that order and takes the first present;
/// with none, the slide's clBackColor is returned.
/// </summary>
internal static uint GetRGBFromColorType(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.ColorType ClrType)
{
	if (ClrType.HslColor != null)
		return GetRGBFromHSLValues(
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.HueValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.SatValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.LumValue),
			1);

	if (ClrType.PresetColor != null)
		return GetColorFromPresetList(ClrType.PresetColor);

	if (ClrType.RgbColorModelHex != null)
	{
		// Hex RRGGBB is repacked with red low and 0xFF on top, so "336699" becomes 0xFF996633.
		uint colorTemp = (uint)int.Parse((string)(ClrType.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier);
		return (((((byte)colorTemp | 0xFFFFFF00) << 8) | (byte)(colorTemp >> 8)) << 8) | (byte)(colorTemp >> 16);
	}

	if (ClrType.RgbColorModelPercentage != null)
		return GetRGBFromPercentage(ClrType.RgbColorModelPercentage);

	if (ClrType.SchemeColor != null)
		return GetRGBFromSchemeColorName(Pptx, ClrType.SchemeColor, ClrType.SchemeColor);

	// The system colour enum's underlying number is passed to GetSysColor as the index, so the
	// result depends on the running machine's colour settings.
	if (ClrType.SystemColor != null)
		return GetSysColor(System.Convert.ToInt32(ClrType.SystemColor.Val.Value));

	return Pptx.MyPptxSlide.clBackColor;
}

/// <summary>
/// Fills the brush colour from a solid fill element, trying HSL, preset, hex, percentage, scheme
/// and system children in that order after setting mode slot 1 to 0. Only the hex path reads an
/// a:alpha child into the top byte. If no colour child matches, slot 2 keeps its earlier value.
/// </summary>
internal static unsafe void DrawFromSolidFilling(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.OpenXmlCompositeElement SolidFilling, DocumentFormat.OpenXml.Drawing.SchemeColor schColor, PptxWindows._MYPPTXBRUSH* pMyPptxBrush)
{
	((int*)pMyPptxBrush)[1] = 0;
	
	DocumentFormat.OpenXml.Drawing.HslColor HSLColor;
	HSLColor = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.HslColor>();
	if (HSLColor != null)
		((int*)pMyPptxBrush)[2] = (int)GetRGBFromHSLValues(
			DocumentFormat.OpenXml.Int32Value.ToInt32(HSLColor.HueValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(HSLColor.SatValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(HSLColor.LumValue),
			1);
	else
	{
		DocumentFormat.OpenXml.Drawing.PresetColor PresetColor;
		PresetColor = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.PresetColor>();

		if (PresetColor != null)
		{
			((int*)pMyPptxBrush)[2] = (int)GetColorFromPresetList(PresetColor);
		}
		else
		{
			uint rgbColor;
			double alpha;
			DocumentFormat.OpenXml.Drawing.RgbColorModelHex RGBHex;
			RGBHex = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.RgbColorModelHex>();
			if (RGBHex != null)
			{
				rgbColor = (uint)int.Parse((string)(RGBHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier);
				alpha = 1.0;
				DocumentFormat.OpenXml.Drawing.Alpha a;
				a = RGBHex.GetFirstChild<DocumentFormat.OpenXml.Drawing.Alpha>();
				if (a != null)
				{
					// Alpha is in thousandths of a percent: 40000 gives 0.4, and 0.4 * 255 = 102
					// goes into the top byte, so "FF0000" at 40% becomes 0x660000FF.
					alpha = (int)a.Val / 100000.0;
				}
								
				((int*)pMyPptxBrush)[2] = (((
					((((int)((byte)(alpha * 255.0))) << 8)
					| (byte)rgbColor) << 8)
					| (byte)(rgbColor >> 8)) << 8)
					| (byte)(rgbColor >> 16);
			}
			else
			{
				DocumentFormat.OpenXml.Drawing.RgbColorModelPercentage RGBPer;
				RGBPer = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.RgbColorModelPercentage>();
				if (RGBPer != null)
				{
					((int*)pMyPptxBrush)[2] = (int)GetRGBFromPercentage(RGBPer);
				}
				else
				{
					DocumentFormat.OpenXml.Drawing.SchemeColor SchemeColor;
					SchemeColor = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.SchemeColor>();
					if (SchemeColor != null)
					{
						// When the caller passes no scheme colour, the fill's own colour is used
						// for both arguments of GetRGBFromSchemeColorName.
						if (null == schColor)
							schColor = SchemeColor;
                        ((int*)pMyPptxBrush)[2] = (int)GetRGBFromSchemeColorName(Pptx, schColor, SchemeColor);

					}
					else
					{
						DocumentFormat.OpenXml.Drawing.SystemColor syColor;
						syColor = SolidFilling.GetFirstChild<DocumentFormat.OpenXml.Drawing.SystemColor>();
						if (syColor != null)
						{
							((int*)pMyPptxBrush)[2] = (int)GetSysColor(System.Convert.ToInt32(syColor.Val.Value));
						}
					}
				}
			}
		}
	}
}

internal static uint GetRGBFromHSLValues(double H, double S, double L, double A)
{
	// The raw attribute values are scaled to 0..1: hue from 60000ths of a degree (0 to 21600000),
	// saturation and lightness from thousandths of a percent (0 to 100000).
	H = H / 21600000;
	S = S / 100000;
	L = L / 100000;

	double temp1, temp2;
	double tempR = L;
	double tempG = L;
	double tempB = L;

	// temp2 is the largest channel and temp1, below, the smallest. For lightness up to one half,
	// temp2 is L * (1 + S); above it, temp2 is L + S - L * S.
	if (L <= 0.5)
		temp2 = (S + 1) * L;
	else
		temp2 = L + S - (L * S);

	// When temp2 is 0, as for L of 0, the branch is skipped and the colour stays black.
	if (temp2 > 0)
	{
		double horIndex, fract, vsf;

		temp1 = L + L - temp2;

		H = H * 6;

		// The integer part of H*6 picks one of the six hue sectors. A value of 6, a full turn, is
		// the first sector again; more matches no case, so the grey value L is kept.
		horIndex = (int)H;

		// vsf * temp2 reduces to temp2 - temp1, so fract rises linearly from 0 to the full spread
		// across a sector; midVal1 climbs from temp1 while midVal2 falls from temp2.
		vsf = (temp2 - temp1) / temp2;
		fract = vsf * temp2 * (H - horIndex);
		double midVal1 = fract + temp1;
		double midVal2 = temp2 - fract;

		// Worked case: pure red, with H 0, S 100000 and L 50000, gives temp2 1, temp1 0 and sector
		// 0. That makes R 1, G 0, B 0, packed below as 0xFF0000FF.
		switch ((int)horIndex)
		{
			case 0:
			case 6:
				tempR = temp2;
				tempG = midVal1;
				tempB = temp1;
				break;
			case 1:
				tempR = midVal2;
				tempG = temp2;
				tempB = temp1;
				break;
			case 2:
				tempR = temp1;
				tempG = temp2;
				tempB = midVal1;
				break;
			case 3:
				tempR = temp1;
				tempG = midVal2;
				tempB = temp2;
				break;
			case 4:
				tempR = midVal1;
				tempG = temp1;
				tempB = temp2;
				break;
			case 5:
				tempR = temp2;
				tempG = temp1;
				tempB = midVal2;
				break;
		}
	}

	// Each channel is scaled to 0..255, truncated and masked, then packed with 0xFF in the top
	// byte, blue in the third byte and red in the low byte.
	return (uint)(((((((int)(tempB * 255.0) & 0xFF) | 0xFFFFFF00) << 8)
		| ((int)(tempG * 255.0) & 0xFF)) << 8)
		| ((int)(tempR * 255.0) & 0xFF));
}

/// <summary>
/// Turns a percentage colour into a packed value by integer scaling; each portion is in thousandths
/// of a percent, with 100000 as full. For example, 50000 gives 50000 * 255 / 100000 = 127. The
/// result has 0xFF on top and red in the low byte.
/// </summary>
internal static uint GetRGBFromPercentage(DocumentFormat.OpenXml.Drawing.RgbColorModelPercentage pSCRGB)
{
	int redramy = ((DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.RedPortion) * 255) / 100000);
	int greenramy = ((DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.GreenPortion) * 255) / 100000);
	int blueramy = ((DocumentFormat.OpenXml.Int32Value.ToInt32(pSCRGB.BluePortion) * 255) / 100000);

	return (((((byte)blueramy | 0xFFFFFF00) << 8) | (byte)greenramy) << 8) | (byte)redramy;
}

/// <summary>
/// Resolves a scheme colour name through the slide master's colour map. bg1, tx1, bg2, tx2, the six
/// accents and both hyperlink names are replaced by the theme name the map assigns them, as read by
/// GetSchemeColorValue. phClr is replaced by StyleSchemeColor's value when one is given. dk1, lt1,
/// dk2, lt2 and any other name are returned unchanged.
/// </summary>
internal static DocumentFormat.OpenXml.Drawing.SchemeColorValues GetActualSchemeColorValue(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.SchemeColor SchemColor, DocumentFormat.OpenXml.Drawing.SchemeColor StyleSchemeColor)
{
	DocumentFormat.OpenXml.Drawing.SchemeColorValues colVal = SchemColor.Val;
	switch (SchemColor.Val.Value)
	{
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Background1:
			// InnerText of each map attribute is its XML token, such as "lt1"; the master must
			// have a colour map with that attribute set.
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Background1.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Text1:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Text1.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Background2:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Background2.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Text2:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Text2.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent1:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent1.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent2:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent2.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent3:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent3.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent4:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent4.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent5:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent5.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent6:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Accent6.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Hyperlink:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.Hyperlink.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.FollowedHyperlink:
			colVal = GetSchemeColorValue(Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.ColorMap.FollowedHyperlink.InnerText);
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor:
			if (StyleSchemeColor != null)
				colVal = StyleSchemeColor.Val;
			else
				colVal = SchemColor.Val;
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Dark1:
			colVal = SchemColor.Val;
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Light1:
			colVal = SchemColor.Val;
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Dark2:
			colVal = SchemColor.Val;
			break;
		case DocumentFormat.OpenXml.Drawing.SchemeColorValues.Light2:
			colVal = SchemColor.Val;
			break;
	}

	return colVal;
}

/// <summary>
/// Maps a colour map token to a scheme colour value. Tokens not listed here, "dk1" among them, and
/// null leave the Text1 default.
/// </summary>
internal static DocumentFormat.OpenXml.Drawing.SchemeColorValues GetSchemeColorValue(string StrColor)
{
	DocumentFormat.OpenXml.Drawing.SchemeColorValues colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Text1;

	if (StrColor == "bg1")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Background1;
	}
	else if (StrColor == "tx1")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Text1;
	}
	else if (StrColor == "lt1")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Light1;
	}
	else if (StrColor == "bg2")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Background2;
	}
	else if (StrColor == "dk2")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Dark2;
	}
	else if (StrColor == "tx2")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Text2;
	}
	else if (StrColor == "lt2")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Light2;
	}
	else if (StrColor == "accent1")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent1;
	}
	else if (StrColor == "accent2")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent2;
	}
	else if (StrColor == "accent3")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent3;
	}
	else if (StrColor == "accent4")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent4;
	}
	else if (StrColor == "accent5")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent5;
	}
	else if (StrColor == "accent6")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Accent6;
	}
	else if (StrColor == "hlink")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.Hyperlink;
	}
	else if (StrColor == "folHlink")
	{
		colorVal = DocumentFormat.OpenXml.Drawing.SchemeColorValues.FollowedHyperlink;
	}
	return colorVal;
}

/// <summary>
/// Converts a packed colour with red in the low byte into hue, saturation and lightness, each from
/// 0 to 1, with hue as a fraction of a full turn. Black gives all zeros, and greys give saturation
/// and hue of 0. For example, R 255, G 128, B 0 gives L 0.5, S 1 and hue (1 - 0.498) / 6 = 0.0837,
/// about 30 degrees. Pure red comes out as hue 1.0, a full turn, rather than 0.
/// </summary>
internal static unsafe void ConvertRGBtoHSL(uint rgb, double* pH, double* pS, double* pL)
{
	double min, max, delta;
	// Channels are taken from the low byte up: red, green, blue.
	double rVal = ((byte)(rgb)) / 255.0;
	double gVal = ((byte)((rgb) >> 8)) / 255.0;
	double bVal = ((byte)((rgb) >> 16)) / 255.0;
	*pH = 0;
	*pS = 0;
	*pL = 0;

	max = (rVal > gVal) ? rVal : gVal;
	max = (max > bVal) ? max : bVal;

	min = (rVal < gVal) ? rVal : gVal;
	min = (min < bVal) ? min : bVal;

	*pL = ((double)(max + min) * 0.5);

	if (*pL > 0)
	{
		delta = max - min;
		*pS = delta;
		if (*pS > 0)
		{
			double temp;
			// Saturation divides the spread by max + min when lightness is up to one half, and by
			// 2 - max - min above it.
			if (*pL <= 0.5)
				temp = max + min;
			else
			{
				temp = 2 - max - min;
			}
			*pS = delta / temp;

			double bDist = (max - bVal) / delta;
			double gDist = (max - gVal) / delta;
			double rDist = (max - rVal) / delta;

			// The hue sector is chosen by which channel is largest and which is smallest. Each
			// distance is that channel's gap from the maximum as a fraction of the spread, giving
			// a value from 0 to 6 before the division by 6.
			if (rVal == max)
			{
				if (gVal == min)
				{
					*pH = 5 + bDist;
				}
				else
				{
					*pH = 1 - gDist;
				}
			}
			else if (gVal == max)
			{
				if (bVal == min)
				{
					*pH = 1 + rDist;
				}
				else
				{
					*pH = 3 - bDist;
				}
			}
			else
			{
				if (rVal == min)
				{
					*pH = 3 + gDist;
				}
				else
				{
					*pH = 5 - rDist;
				}
			}
			*pH /= 6;
		}
	}
}

/// <summary>
/// Turns a theme colour entry into a packed value with red in the low byte. It tries HSL, preset,
/// hex, percentage and system colour in that order, and otherwise returns the slide's clBackColor.
/// For a system colour, the stored LastColor hex is used rather than GetSysColor, so the result
/// matches the value saved in the file.
/// </summary>
internal static uint GetRGBFromThemeColor(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.Color2Type Clr2Type)
{
	if (Clr2Type.HslColor != null)
		return GetRGBFromHSLValues(
					DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.HueValue),
					DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.SatValue),
					DocumentFormat.OpenXml.Int32Value.ToInt32(Clr2Type.HslColor.LumValue),
					1);
						
	if (Clr2Type.PresetColor != null)
		return GetColorFromPresetList(Clr2Type.PresetColor);
				
	if (Clr2Type.RgbColorModelHex != null)
	{
		uint rgbHex = (uint)int.Parse((string)(Clr2Type.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier);
		// The shifts move green to the second byte, put blue with 0xFF above it in the top two
		// bytes, and put red in the low byte, so "123456" becomes 0xFF563412.
		uint newRGB = (byte)(rgbHex >> 8);
		newRGB = newRGB << 8;
		uint temp = ((byte)(rgbHex));
		temp = ((temp | 0xFFFFFF00) << 16);
		uint opaqueBlueramy = (uint)(((byte)(rgbHex >> 16))) | newRGB | temp;
		return opaqueBlueramy;
	}
	
	if (Clr2Type.RgbColorModelPercentage != null)
		return GetRGBFromPercentage(Clr2Type.RgbColorModelPercentage);
	
	if (Clr2Type.SystemColor != null)
	{
		// LastColor is parsed as hex and packed the same way as in the hex branch; a missing
		// LastColor makes int.Parse throw.
		uint copyCol = (uint)int.Parse((string)(Clr2Type.SystemColor.LastColor), System.Globalization.NumberStyles.AllowHexSpecifier);
		uint copyColRev = (byte)(copyCol >> 8);
		copyColRev = copyColRev << 8;
		uint tempCol = ((byte)(copyCol));
		tempCol = ((tempCol | 0xFFFFFF00) << 16);
		uint transCol = (uint)(((byte)(copyCol >> 16))) | copyColRev | tempCol;
		return transCol;
	}

	return Pptx.MyPptxSlide.clBackColor;
}

/// <summary>
/// Same order, packing and fallback as GetRGBFromColorType above.
/// </summary>
internal static uint GetRGBFromClrType(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Drawing.ColorType ClrType)
{
	if (ClrType.HslColor != null)
		return GetRGBFromHSLValues(
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.HueValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.SatValue),
			DocumentFormat.OpenXml.Int32Value.ToInt32(ClrType.HslColor.LumValue),
			1);

	if (ClrType.PresetColor != null)
		return GetColorFromPresetList(ClrType.PresetColor);

	if (ClrType.RgbColorModelHex != null)
	{
		uint colorTemp = (uint)int.Parse((string)(ClrType.RgbColorModelHex.Val), System.Globalization.NumberStyles.AllowHexSpecifier);
		return (((((byte)colorTemp | 0xFFFFFF00) << 8) | (byte)(colorTemp >> 8)) << 8) | (byte)(colorTemp >> 16);
	}

	if (ClrType.RgbColorModelPercentage != null)
		return GetRGBFromPercentage(ClrType.RgbColorModelPercentage);

	if (ClrType.SchemeColor != null)
		return GetRGBFromSchemeColorName(Pptx, ClrType.SchemeColor, ClrType.SchemeColor);

	if (ClrType.SystemColor != null)
		return GetSysColor(System.Convert.ToInt32(ClrType.SystemColor.Val.Value));

	return Pptx.MyPptxSlide.clBackColor;
}

/// <summary>
/// Builds paragraph properties for the current level (nCurrentParagraphLevel, 1 to 9) by layering
/// sources with CopyParagraphProperties, so each later layer takes precedence. Non-placeholder
/// shapes start from the presentation's default text style. Placeholders take the master's title
/// style (title, centered title) or body style (body or untyped). The layout placeholder's list
/// style follows, then the master placeholder's list style when the layout's has no entry for the
/// level.
/// </summary>
internal static void SetParagraphProperty(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Presentation.Shape PptxShape, PptxWindows.MyParagraphProperties MyParagProp)
{
	DocumentFormat.OpenXml.Drawing.TextParagraphPropertiesType ParagProperties;
	DocumentFormat.OpenXml.Drawing.ListStyle ListStyl;

	DocumentFormat.OpenXml.Presentation.Presentation Preps = Pptx.PptxDoc.PresentationPart.Presentation;
	ParagProperties = null;
	ListStyl = null;
	
	// Only non-placeholder shapes use the presentation default text style; placeholders begin from
	// the master text styles below.
	if (Pptx.bIsPlaceholder == 0)
	{
		if (Preps.DefaultTextStyle != null)
		{
			// Levels are 1-based. A level outside 1 to 9 matches no case, so ParagProperties stays
			// null, which CopyParagraphProperties ignores.
			switch (Pptx.nCurrentParagraphLevel - 1)
			{
				case 0:
					ParagProperties = Preps.DefaultTextStyle.Level1ParagraphProperties;
					break;
				case 1:
					ParagProperties = Preps.DefaultTextStyle.Level2ParagraphProperties;
					break;
				case 2:
					ParagProperties = Preps.DefaultTextStyle.Level3ParagraphProperties;
					break;
				case 3:
					ParagProperties = Preps.DefaultTextStyle.Level4ParagraphProperties;
					break;
				case 4:
					ParagProperties = Preps.DefaultTextStyle.Level5ParagraphProperties;
					break;
				case 5:
					ParagProperties = Preps.DefaultTextStyle.Level6ParagraphProperties;
					break;
				case 6:
					ParagProperties = Preps.DefaultTextStyle.Level7ParagraphProperties;
					break;
				case 7:
					ParagProperties = Preps.DefaultTextStyle.Level8ParagraphProperties;
					break;
				case 8:
					ParagProperties = Preps.DefaultTextStyle.Level9ParagraphProperties;
					break;
			}

			CopyParagraphProperties(MyParagProp, ParagProperties);	 //copy 'Default Text Styles' to MyElPpt
		}
	}
					
	// get from slide master
	if (Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.TextStyles != null)
	{
		DocumentFormat.OpenXml.Presentation.TextListStyleType ListStyleTemp = null;

		// Title and centered-title placeholders use the title style, and body and untyped
		// placeholders use the body style; other placeholder types and non-placeholders get no
		// master text style.
		if (Pptx.bIsPlaceholder != 0 && Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.TextStyles.TitleStyle != null
			&& Pptx.CurrentPlaceholder.Type != null
			&& (Pptx.CurrentPlaceholder.Type.Value == DocumentFormat.OpenXml.Presentation.PlaceholderValues.Title
				|| Pptx.CurrentPlaceholder.Type.Value == DocumentFormat.OpenXml.Presentation.PlaceholderValues.CenteredTitle))
		{
			ListStyleTemp = Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.TextStyles.TitleStyle;
		}
		else if (Pptx.bIsPlaceholder != 0 && 
			(Pptx.CurrentPlaceholder.Type == null || Pptx.CurrentPlaceholder.Type.Value == DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body) &&
			Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.TextStyles.BodyStyle != null)
		{
			ListStyleTemp = Pptx.MyPptxSlide.PptxSlideMasterPart.SlideMaster.TextStyles.BodyStyle;
		}

		if (ListStyleTemp != null)
		{
			switch (Pptx.nCurrentParagraphLevel - 1)
			{
				case 0:
					ParagProperties = ListStyleTemp.Level1ParagraphProperties;
					break;
				case 1:
					ParagProperties = ListStyleTemp.Level2ParagraphProperties;
					break;
				case 2:
					ParagProperties = ListStyleTemp.Level3ParagraphProperties;
					break;
				case 3:
					ParagProperties = ListStyleTemp.Level4ParagraphProperties;
					break;
				case 4:
					ParagProperties = ListStyleTemp.Level5ParagraphProperties;
					break;
				case 5:
					ParagProperties = ListStyleTemp.Level6ParagraphProperties;
					break;
				case 6:
					ParagProperties = ListStyleTemp.Level7ParagraphProperties;
					break;
				case 7:
					ParagProperties = ListStyleTemp.Level8ParagraphProperties;
					break;
				case 8:
					ParagProperties = ListStyleTemp.Level9ParagraphProperties;
					break;
			}

			CopyParagraphProperties(MyParagProp, ParagProperties);	//copy master slide text styles to MyEl
                        
			DocumentFormat.OpenXml.Drawing.DefaultRunProperties runProp;
			// The master's default run properties are kept so shape and layout runs can inherit
			// them. A level the style does not hold gives none.
			runProp = ParagProperties == null ? null : ParagProperties.GetFirstChild<DocumentFormat.OpenXml.Drawing.DefaultRunProperties>();	//Properties passed on from master slide text styles to Layout > to Shape
			if (null != runProp)
			{
				MyParagProp.DefRunProp = runProp;
			}
		}
	}
					
	int bUseMasterListStyle = 0;
	DocumentFormat.OpenXml.Presentation.Shape LayoutShape;

	// The layout placeholder of the same type supplies its list style. Types without a case here
	// leave ListStyl null, and nothing more is applied.
	if (Pptx.bIsPlaceholder != 0 && Pptx.CurrentPlaceholder.Type != null)
	{
		switch (Pptx.CurrentPlaceholder.Type.Value)
		{
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Title:
                LayoutShape = Pptx.MyPptxSlide.Placeholders.PhTitle.LayoutShape;
				if(LayoutShape != null && LayoutShape.TextBody != null  && Pptx.MyPptxSlide.Placeholders.PhTitle.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhTitle.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body:
                LayoutShape = Pptx.MyPptxSlide.Placeholders.PhBody.LayoutShape;
                if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.PhBody.LayoutShape.TextBody.ListStyle != null)
				{
					// A body placeholder prefers the list style returned by GetLayoutListStyleByIndex and
					// falls back to the layout's body list style.
					ListStyl = GetLayoutListStyleByIndex(Pptx, PptxShape);
					if (ListStyl == null)
					{
						ListStyl = Pptx.MyPptxSlide.Placeholders.PhBody.LayoutShape.TextBody.ListStyle;
					}
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.CenteredTitle:
				DocumentFormat.OpenXml.Presentation.Shape CenterTitleLayoutShape;
                CenterTitleLayoutShape = Pptx.MyPptxSlide.Placeholders.PhCenterTitle.LayoutShape;
                if (CenterTitleLayoutShape != null && CenterTitleLayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.PhCenterTitle.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhCenterTitle.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SubTitle:
				DocumentFormat.OpenXml.Presentation.Shape SubTitleLayoutShape;
                SubTitleLayoutShape = Pptx.MyPptxSlide.Placeholders.PhSubTitle.LayoutShape;
				if (SubTitleLayoutShape != null && SubTitleLayoutShape.TextBody != null  && Pptx.MyPptxSlide.Placeholders.PhSubTitle.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhSubTitle.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.DateAndTime:
				DocumentFormat.OpenXml.Presentation.Shape DateTimeLayoutShape;
                DateTimeLayoutShape = Pptx.MyPptxSlide.Placeholders.PhDateTime.LayoutShape;
                if (DateTimeLayoutShape != null && DateTimeLayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.PhDateTime.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhDateTime.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SlideNumber:
				DocumentFormat.OpenXml.Presentation.Shape SlideNumberLayoutShape;
                SlideNumberLayoutShape = Pptx.MyPptxSlide.Placeholders.PhSlideNumber.LayoutShape;
                if (SlideNumberLayoutShape != null && SlideNumberLayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.PhSlideNumber.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhSlideNumber.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Footer:
				DocumentFormat.OpenXml.Presentation.Shape FooterLayoutShape;
                FooterLayoutShape = Pptx.MyPptxSlide.Placeholders.PhFooter.LayoutShape;
                if (FooterLayoutShape != null && FooterLayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.PhFooter.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.PhFooter.LayoutShape.TextBody.ListStyle;
				}
				break;
			case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Header:
				DocumentFormat.OpenXml.Presentation.Shape HeaderLayoutShape;
                HeaderLayoutShape = Pptx.MyPptxSlide.Placeholders.phHeader.LayoutShape;
                if (HeaderLayoutShape != null && HeaderLayoutShape.TextBody != null && Pptx.MyPptxSlide.Placeholders.phHeader.LayoutShape.TextBody.ListStyle != null)
				{
					ListStyl = Pptx.MyPptxSlide.Placeholders.phHeader.LayoutShape.TextBody.ListStyle;
				}
				break;
		}

		if (ListStyl != null)
		{   
			switch (Pptx.nCurrentParagraphLevel - 1)
			{
				case 0:
					ParagProperties = ListStyl.Level1ParagraphProperties;
					break;
				case 1:
					ParagProperties = ListStyl.Level2ParagraphProperties;
					break;
				case 2:
					ParagProperties = ListStyl.Level3ParagraphProperties;
					break;
				case 3:
					ParagProperties = ListStyl.Level4ParagraphProperties;
					break;
				case 4:
					ParagProperties = ListStyl.Level5ParagraphProperties;
					break;
				case 5:
					ParagProperties = ListStyl.Level6ParagraphProperties;
					break;
				case 6:
					ParagProperties = ListStyl.Level7ParagraphProperties;
					break;
				case 7:
					ParagProperties = ListStyl.Level8ParagraphProperties;
					break;
				case 8:
					ParagProperties = ListStyl.Level9ParagraphProperties;
					break;
			}
						
			// bUseMasterListStyle becomes 1 when the layout list style has no properties for this
			// level, which sends the lookup on to the master placeholder below.
			if(ParagProperties != null)
				bUseMasterListStyle = 0;			
			else
				bUseMasterListStyle = 1;

			CopyParagraphProperties(MyParagProp, ParagProperties);							// copy placeholder list style from layout
                // The master lookup reuses ListStyl. If the master placeholder has no list style,
                // the layout's style stays, and since it lacks this level, nothing more is copied.
                if(bUseMasterListStyle == 1 && Pptx.bIsPlaceholder != 0 && Pptx.CurrentPlaceholder.Type != null)
                {
                    switch (Pptx.CurrentPlaceholder.Type.Value)
                    {
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Title:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhTitle.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhTitle.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhTitle.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Body:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhBody.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhBody.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = GetLayoutListStyleByIndex(Pptx, PptxShape);
                                if (ListStyl == null)
                                {
                                    ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhBody.LayoutShape.TextBody.ListStyle;
                                }
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.CenteredTitle:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhCenterTitle.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhCenterTitle.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhCenterTitle.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SubTitle:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhSubTitle.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhSubTitle.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhSubTitle.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.DateAndTime:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhDateTime.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhDateTime.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhDateTime.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.SlideNumber:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhSlideNumber.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhSlideNumber.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhSlideNumber.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Footer:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.PhFooter.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.PhFooter.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.PhFooter.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                        case DocumentFormat.OpenXml.Presentation.PlaceholderValues.Header:
                            LayoutShape = Pptx.MyPptxSlide.MasterPlaceholders.phHeader.LayoutShape;
                            if (LayoutShape != null && LayoutShape.TextBody != null && Pptx.MyPptxSlide.MasterPlaceholders.phHeader.LayoutShape.TextBody.ListStyle != null)
                            {
                                ListStyl = Pptx.MyPptxSlide.MasterPlaceholders.phHeader.LayoutShape.TextBody.ListStyle;
                            }
                            break;
                    }

                    if (ListStyl != null)
                    {
                        switch (Pptx.nCurrentParagraphLevel - 1)
                        {
                            case 0:
                                ParagProperties = ListStyl.Level1ParagraphProperties;
                                break;
                            case 1:
                                ParagProperties = ListStyl.Level2ParagraphProperties;
                                break;
                            case 2:
                                ParagProperties = ListStyl.Level3ParagraphProperties;
                                break;
                            case 3:
                                ParagProperties = ListStyl.Level4ParagraphProperties;
                                break;
                            case 4:
                                ParagProperties = ListStyl.Level5ParagraphProperties;
                                break;
                            case 5:
                                ParagProperties = ListStyl.Level6ParagraphProperties;
                                break;
                            case 6:
                                ParagProperties = ListStyl.Level7ParagraphProperties;
                                break;
                            case 7:
                                ParagProperties = ListStyl.Level8ParagraphProperties;
                                break;
                            case 8:
                                ParagProperties = ListStyl.Level9ParagraphProperties;
                                break;
                        }
                    
                            CopyParagraphProperties(MyParagProp, ParagProperties);	// copy placeholder list style from master
                    }

                }
                
                
            }          
	}
}

/// <summary>
/// Overlays the set attributes and bullet children of SrcPfProp onto MyPfProp. Attributes the
/// source leaves unset keep their earlier values, and a null source changes nothing. Most attribute
/// values are cloned before assignment.
/// </summary>
internal static void CopyParagraphProperties(PptxWindows.MyParagraphProperties MyPfProp, DocumentFormat.OpenXml.Drawing.TextParagraphPropertiesType SrcPfProp)
{
	if (SrcPfProp == null)
		return;
    if (SrcPfProp.Alignment != null)
        MyPfProp.ParagProp.Alignment = SrcPfProp.Alignment;
    if (SrcPfProp.DefaultTabSize != null)
        MyPfProp.ParagProp.DefaultTabSize = (DocumentFormat.OpenXml.Int32Value)SrcPfProp.DefaultTabSize.Clone();
    if (SrcPfProp.EastAsianLineBreak != null)
        MyPfProp.ParagProp.EastAsianLineBreak = (DocumentFormat.OpenXml.BooleanValue)SrcPfProp.EastAsianLineBreak.Clone();
    if (SrcPfProp.FontAlignment != null)
        MyPfProp.ParagProp.FontAlignment = SrcPfProp.FontAlignment;
    if (SrcPfProp.Height != null)
        MyPfProp.ParagProp.Height = (DocumentFormat.OpenXml.BooleanValue)SrcPfProp.Height.Clone();
    if (SrcPfProp.Indent != null)
        MyPfProp.ParagProp.Indent = (DocumentFormat.OpenXml.Int32Value)SrcPfProp.Indent.Clone();
    if (SrcPfProp.LatinLineBreak != null)
        MyPfProp.ParagProp.LatinLineBreak = (DocumentFormat.OpenXml.BooleanValue)SrcPfProp.LatinLineBreak.Clone();
    if (SrcPfProp.LeftMargin != null)
        MyPfProp.ParagProp.LeftMargin = (DocumentFormat.OpenXml.Int32Value)SrcPfProp.LeftMargin.Clone();
    if (SrcPfProp.Level != null)
        MyPfProp.ParagProp.Level = (DocumentFormat.OpenXml.Int32Value)SrcPfProp.Level.Clone();
    if (SrcPfProp.LineSpacing != null)
        MyPfProp.ParagProp.LineSpacing = (DocumentFormat.OpenXml.Drawing.LineSpacing)SrcPfProp.LineSpacing.Clone();
    if (SrcPfProp.RightMargin != null)
        MyPfProp.ParagProp.RightMargin = (DocumentFormat.OpenXml.Int32Value)SrcPfProp.RightMargin.Clone();				
    if (SrcPfProp.RightToLeft != null)
        MyPfProp.ParagProp.RightToLeft = (DocumentFormat.OpenXml.BooleanValue)SrcPfProp.RightToLeft.Clone();				
    if (SrcPfProp.SpaceAfter != null)
        MyPfProp.ParagProp.SpaceAfter = (DocumentFormat.OpenXml.Drawing.SpaceAfter)SrcPfProp.SpaceAfter.Clone();
    if (SrcPfProp.SpaceBefore != null)
        MyPfProp.ParagProp.SpaceBefore = (DocumentFormat.OpenXml.Drawing.SpaceBefore)SrcPfProp.SpaceBefore.Clone();

    DocumentFormat.OpenXml.Drawing.AutoNumberedBullet AutoNumBullet;
    DocumentFormat.OpenXml.Drawing.BulletSizePercentage BulletSizePer;
    DocumentFormat.OpenXml.Drawing.BulletSizePoints BulletSizeP;
    DocumentFormat.OpenXml.Drawing.BulletColorText BulletCT;
    DocumentFormat.OpenXml.Drawing.BulletColor BulletC;
    DocumentFormat.OpenXml.Drawing.BulletFontText BulletFT;
    DocumentFormat.OpenXml.Drawing.BulletFont BulletF;
    DocumentFormat.OpenXml.Drawing.CharacterBullet CharBullet;
    DocumentFormat.OpenXml.Drawing.NoBullet NoBul;
    NoBul = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.NoBullet>();
    CharBullet = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.CharacterBullet>();
    BulletF = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletFont>();
    BulletFT = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletFontText>();
    BulletC = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletColor>();
    BulletCT = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletColorText>();
    BulletSizeP = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletSizePoints>();
    BulletSizePer = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.BulletSizePercentage>();
    AutoNumBullet = SrcPfProp.GetFirstChild<DocumentFormat.OpenXml.Drawing.AutoNumberedBullet>();
    // Bullet children are only ever set here, never cleared, so a bullet setting from an earlier
    // layer survives unless a later layer supplies the same kind.
    if (NoBul != null)
        MyPfProp.NoBullet = NoBul;
    if (CharBullet != null)
        MyPfProp.CharacterBullet = CharBullet;
    if (BulletF != null)
        MyPfProp.BulletFont = BulletF;
    if (BulletFT != null)
        MyPfProp.BulletFontText = BulletFT;
    if (BulletC != null)
        MyPfProp.BulletColor = BulletC;
    if (BulletCT != null)
        MyPfProp.BulletColorText = BulletCT;
    if (BulletSizeP != null)
        MyPfProp.BulletSizePoints = BulletSizeP;
    if (BulletSizePer != null)
        MyPfProp.BulletSizePercentage = BulletSizePer;
    if (AutoNumBullet != null)
        MyPfProp.BulletAutoNum = AutoNumBullet;
}

/// <summary>
/// Returns 1 when there is no NoBullet and at least one of these is set: character bullet, bullet
/// font, bullet font text, bullet colour or bullet colour text. Bullet size or auto-numbering alone
/// gives 0, as does a null argument.
/// </summary>
internal static int DoesBulletExist(PptxWindows.MyParagraphProperties MyParagProperties)
{
	if (MyParagProperties != null)
	{
		if (MyParagProperties.NoBullet == null &&
			(MyParagProperties.CharacterBullet != null ||
			MyParagProperties.BulletFont != null ||
			MyParagProperties.BulletFontText != null ||
			MyParagProperties.BulletColor != null ||
			MyParagProperties.BulletColorText != null))
		{
			return 1;
		}
	}
	return 0;
}

/// <summary>
/// Builds bit flags for a cell's position in an nTotalRows by nTotalCols table, with rows and
/// columns counted from 0. The flags are 64 first row, 256 last row, 32 first column and 128 last
/// column, plus 2 or 8 for an even or odd row and 1 or 4 for an even or odd column. Corner bits are
/// 1024 top-left, 512 top-right, 4096 bottom-left and 2048 bottom-right. For example, cell (0, 0)
/// of a 2 by 2 table gives 64 | 32 | 2 | 1 | 1024 = 1123, and in a single-row table every cell has
/// both 64 and 256.
/// </summary>
internal static uint GetTableMatrixCellBorders(DocumentFormat.OpenXml.Drawing.TableCell TblCell, int nRow, int nCol, int nTotalRows, int nTotalCols)
{
	uint dwBorders = 0;
	dwBorders |= (nRow == 0 ? 64u : 0u);
	dwBorders |= (nRow == (nTotalRows - 1) ? 256u : 0u);
	dwBorders |= (nCol == 0 ? 32u : 0u);
	dwBorders |= (nCol == (nTotalCols - 1) ? 128u : 0u);
			
	dwBorders |= (nRow % 2 == 0 ? 2u : 8u);
	dwBorders |= (nCol % 2 == 0 ? 1u : 4u);
				
	if (nRow == 0)
	{
		if (nCol == (nTotalCols - 1))
			dwBorders |= 512u;
		if (nCol == 0)
			dwBorders |= 1024u;
	}

	if (nCol == 0 && nRow == (nTotalRows - 1))
		dwBorders |= 4096u;

	if (nCol == (nTotalCols - 1) && nRow == (nTotalRows - 1))
		dwBorders |= 2048u;
				
	return dwBorders;
}

/// <summary>
/// Classifies a slide element: a shape sets PPTX_ELEMENT_SHAPE and a connection shape sets
/// PPTX_ELEMENT_CONNECTOR, each returning 1. Anything else returns 0 and leaves *ElementType
/// unchanged.
/// </summary>
internal static unsafe int GetLEADBaseElementType(DocumentFormat.OpenXml.OpenXmlElement Element, PptxWindows._PPTX_ELEMENT_TYPE* ElementType)
{
	if ((Element as DocumentFormat.OpenXml.Presentation.Shape) != null)
	{
		*ElementType = PptxWindows._PPTX_ELEMENT_TYPE.PPTX_ELEMENT_SHAPE;
		return 1;
	}

	if ((Element as DocumentFormat.OpenXml.Presentation.ConnectionShape) != null)
	{
		*ElementType = PptxWindows._PPTX_ELEMENT_TYPE.PPTX_ELEMENT_CONNECTOR;
		return 1;
	}
	return 0;
}

/// <summary>
/// Rotates a point in place about (cx, cy) by an angle in radians, the unit Math.Sin and Math.Cos
/// take. With y growing downward, as in pixel coordinates, a positive angle turns clockwise on
/// screen: (1, 0) rotated about the origin by pi / 2 becomes about (0, 1). Intermediate values are
/// rounded to float.
/// </summary>
internal static unsafe void rotatePoint(double cx, double cy, float angle, L_POINTD* point)
{
	/* calculate
	 * x1 = cosB * (x - cx) - sinB * (y - cy) + cx;
	 * y1 =  sinB * (x - cx) + cosB * (y - cy) + cy;
	 */

	double _x, _y;
	float s, cs;

	s = (float)System.Math.Sin(angle);
	cs = (float)System.Math.Cos(angle);

	_x = ((double*)point)[0] - cx;
	_y = ((double*)point)[1] - cy;

	// Both new coordinates come from the saved offsets _x and _y, so writing x first does not
	// affect y.
	double tempY = (float)(cs * _y + s * _x);
	((double*)point)[0] = (float)(cs * _x - s * _y) + cx;
	((double*)point)[1] = tempY + cy;
}

/// <summary>
/// Writes a 3 by 3 identity matrix, row by row, into the first nine doubles of matrix; the caller
/// must supply at least nine.
/// </summary>
internal static unsafe void initializeIdentityMatrix(double* matrix)
{
	matrix[0] = 1.000000;
	matrix[1] = matrix[2] = matrix[3] = 0.0;
	matrix[4] = 1.000000;
	matrix[5] = matrix[6] = matrix[7] = 0.0;
	matrix[8] = 1.000000;
} 

/// <summary>
/// Copies at most nDstLen - 1 characters of StrSource into pszDest and always writes a terminating
/// zero after them. With nDstLen 128 and a 200-character source, 127 are copied and the zero goes
/// at index 127; with nSrcLength 0, only the zero is written. nSrcLength must not exceed
/// StrSource.Length, and nDstLen should be at least 1.
/// </summary>
internal static unsafe void ConvertToWideChars(char* pszDest, int nDstLen, string StrSource, int nSrcLength)
{
	int i = 0;
	if (0 < nSrcLength)
	{
		int IndexEnd = nDstLen - 1;
		while (i < IndexEnd)
		{
			*(char*)(i * 2 + ((byte*)pszDest)) = StrSource[i];
			++i;
			if (i >= nSrcLength)
				break;
		}
	}
	*(short*)(i * 2 + ((byte*)pszDest)) = 0;
}
    
/// <summary>
/// Returns the part's XML as an XDocument, parsing it once and caching it as an annotation on the
/// part. Later calls return the cached tree, so edits made to the part's stream afterwards are not
/// seen.
/// </summary>
internal static System.Xml.Linq.XDocument getXDoc(DocumentFormat.OpenXml.Packaging.OpenXmlPart part)
{
    System.Xml.Linq.XDocument xdoc = part.Annotation<System.Xml.Linq.XDocument>();
    if (xdoc != null)
        return xdoc;
    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(part.GetStream()))
    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(streamReader))
        xdoc = System.Xml.Linq.XDocument.Load(xmlReader);
    part.AddAnnotation(xdoc);
    return xdoc;
}

/// <summary>
/// Appends the text of each run in the part's shape tree to Pptx.AllRunTexts, in document order. It
/// matches elements by local name only: the first cSld under the root, its spTree, each sp directly
/// in the tree, that shape's txBody, each p, and each r. An r element's Value joins all its
/// descendant text. Shapes nested inside groups, and text outside r elements, are not visited.
/// </summary>
internal static void GetAllTextValue(PptxWindows.Pptx Pptx, DocumentFormat.OpenXml.Packaging.OpenXmlPart part)
{
	System.Xml.Linq.XElement _cSldLst;
	System.Xml.Linq.XElement _spTreeLst;
	System.Xml.Linq.XElement _spLst;
	System.Xml.Linq.XElement _txBodyLst;
	System.Xml.Linq.XElement _pLst;
	System.Xml.Linq.XElement _rLst;

	System.Xml.Linq.XDocument doc = getXDoc(part);

	// A root whose first node is not an element ends the walk with nothing added.
	if (doc.Root.FirstNode as System.Xml.Linq.XElement != null)
	{
		_cSldLst = (System.Xml.Linq.XElement)doc.Root.FirstNode;
		while (_cSldLst != null && _cSldLst.Name.LocalName != "cSld")
		{
			_cSldLst = (System.Xml.Linq.XElement)_cSldLst.NextNode;
		}

		if (_cSldLst != null)
		{
			_spTreeLst = (System.Xml.Linq.XElement)_cSldLst.FirstNode;
			while (_spTreeLst != null && _spTreeLst.Name.LocalName != "spTree")
			{
				_spTreeLst = (System.Xml.Linq.XElement)_spTreeLst.NextNode;
			}

			if (_spTreeLst != null)
			{
				_spLst = (System.Xml.Linq.XElement)_spTreeLst.FirstNode;
				while (_spLst != null)
				{
					if (_spLst.Name.LocalName == "sp")
					{
						_txBodyLst = (System.Xml.Linq.XElement)_spLst.FirstNode;
						while (_txBodyLst != null && _txBodyLst.Name.LocalName != "txBody")
						{
							_txBodyLst = (System.Xml.Linq.XElement)_txBodyLst.NextNode;
						}

						if (_txBodyLst != null)
						{
							_pLst = (System.Xml.Linq.XElement)_txBodyLst.FirstNode;
							while (_pLst != null)
							{
								if (_pLst.Name.LocalName == "p")
								{
									_rLst = (System.Xml.Linq.XElement)_pLst.FirstNode;
									while (_rLst != null)
									{
										if (_rLst.Name.LocalName == "r")
										{
											Pptx.AllRunTexts.Add(_rLst.Value);
										}
										_rLst = (System.Xml.Linq.XElement)_rLst.NextNode;
									}
								}
								_pLst = (System.Xml.Linq.XElement)_pLst.NextNode;
							}
						}
					}
					_spLst = (System.Xml.Linq.XElement)_spLst.NextNode;
				}
			}
		}
	}
}

/// <summary>
/// Copies count bytes from src to dest through L_MemoryCopy; both regions must hold at least count
/// bytes.
/// </summary>
internal static unsafe void memcpy(PptxWindows._MYRUNPROPERTIES* dest, PptxWindows._MYRUNPROPERTIES* src, uint count)
{
    L_MemoryCopy(dest, src, count);
}

// The host functions this part calls. Each keeps its native signature and forwards to the
// stand-in of the same name in stubs/.
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void* L_MemoryCopy(void* p0, void* p1, uint size) => HostKernel.L_MemoryCopy(p0, p1, size);

/// <summary>
/// OnAssemblyResolve calls this and reads the returned pointer as a zero-terminated string,
/// treating null as no directory.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe char* L_IntGetResourceDirectory(L_LEADResourceDirectory directory) => HostKernel.L_IntGetResourceDirectory(directory);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe ltdrw.Pen* SetDrawPen(ltdrw.Engine* p0, uint color, uint p2, int p3, ltdrw.Pen** p4) => ltdrw.DrawingEngine.SetDrawPen(p0, color, p2, p3, p4);

/// <summary>
/// PPTRemovePrinterPart calls this before recreating the file; DeleteFileW returns nonzero on
/// success.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int DeleteFileW(char* lpFileName) => Win32.DeleteFileW(lpFileName);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static uint GetSysColor(int index) => Win32.GetSysColor(index);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void FreeDrawPen(ltdrw.Engine* p0, ltdrw.Pen* p1, ltdrw.Pen** p2) => ltdrw.DrawingEngine.FreeDrawPen(p0, p1, p2);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawLine(ltdrw.Engine* p0, ltdrw.Pen* pen, double p2, double p3, double p4, double p5) => ltdrw.DrawingEngine.AddDrawLine(p0, pen, p2, p3, p4, p5);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawRectangle(ltdrw.Engine* p0, ltdrw.Pen* p1, ltdrw.Brush* p2, double p3, double p4, double p5, double p6) => ltdrw.DrawingEngine.AddDrawRectangle(p0, p1, p2, p3, p4, p5, p6);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void InitEngine(ltdrw.Engine* obj) => ltdrw.DrawingEngine.InitEngine(obj);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawPolyDraw(ltdrw.Engine* p0, ltdrw.Pen* pen, ltdrw.Brush* brush, L_POINTD* points, byte* types, int count, int p6) => ltdrw.DrawingEngine.AddDrawPolyDraw(p0, pen, brush, points, types, count, p6);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawPolygon(ltdrw.Engine* p0, ltdrw.Pen* pen, ltdrw.Brush* brush, L_POINTD* points, int count, int p5) => ltdrw.DrawingEngine.AddDrawPolygon(p0, pen, brush, points, count, p5);

/// <summary>
/// ProcessPicture calls this with depth 8 for a grayscale effect.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_GrayScaleBitmap(_BITMAPHANDLE* p0, int depth) => HostKernel.L_GrayScaleBitmap(p0, depth);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_FlipBitmap(_BITMAPHANDLE* p0) => HostKernel.L_FlipBitmap(p0);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_ReverseBitmap(_BITMAPHANDLE* p0) => HostKernel.L_ReverseBitmap(p0);

/// <summary>
/// ProcessPicture passes contrast and brightness in the range -1000 to 1000, with step and flags of
/// 0.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_ContBrightIntBitmap(_BITMAPHANDLE* p0, int nCont, int nBrig, int nStep, uint flags) => HostKernel.L_ContBrightIntBitmap(p0, nCont, nBrig, nStep, flags);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawPolyLine(ltdrw.Engine* p0, ltdrw.Pen* pen, L_POINTD* points, int count) => ltdrw.DrawingEngine.AddDrawPolyLine(p0, pen, points, count);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void L_FreeBitmap(_BITMAPHANDLE* p0) => HostKernel.L_FreeBitmap(p0);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe ltdrw.Brush* SetDrawBrush(ltdrw.Engine* p0, uint color, uint p2, uint p3, ltdrw.Brush** p4) => ltdrw.DrawingEngine.SetDrawBrush(p0, color, p2, p3, p4);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_Drw_FromBitmap(ltdrw.EngineType type, ltdrw.Engine** p1, _BITMAPHANDLE* p2) => ltdrw.DrawingEngine.L_Drw_FromBitmap(type, p1, p2);

/// <summary>
/// ProcessPicture calls this with flags 0 for a bilevel effect, and only when L_IsSupportLocked(0)
/// returns 0.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_AutoBinaryBitmap(_BITMAPHANDLE* p0, uint flags) => HostKernel.L_AutoBinaryBitmap(p0, flags);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void FreeDrawClipRgn(ltdrw.Engine* p0, int p1) => ltdrw.DrawingEngine.FreeDrawClipRgn(p0, p1);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawText(ltdrw.Engine* p0, char* p1, int length, tagLOGFONTW* lf, double p4, double p5, double p6, double p7, uint corlor1, uint color2, ltdrw.Alignment alignment) => ltdrw.DrawingEngine.AddDrawText(p0, p1, length, lf, p4, p5, p6, p7, corlor1, color2, alignment);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawImage(ltdrw.Engine* p0, _BITMAPHANDLE* hBitmap, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9) => ltdrw.DrawingEngine.AddDrawImage(p0, hBitmap, p2, p3, p4, p5, p6, p7, p8, p9);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int SetDrawClipRgn(ltdrw.Engine* p0, double left, double top, double right, double bottom) => ltdrw.DrawingEngine.SetDrawClipRgn(p0, left, top, right, bottom);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void FreeDrawBrush(ltdrw.Engine* p0, ltdrw.Brush* brush, ltdrw.Brush** p3) => ltdrw.DrawingEngine.FreeDrawBrush(p0, brush, p3);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe void EndEngine(ltdrw.Engine* obj) => ltdrw.DrawingEngine.EndEngine(obj);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_Drw_Destroy(ltdrw.Engine* p0) => ltdrw.DrawingEngine.L_Drw_Destroy(p0);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static ltdrw.EngineType L_Drw_GetDefaultEngine() => ltdrw.DrawingEngine.L_Drw_GetDefaultEngine();

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawArc(ltdrw.Engine* p0, ltdrw.Pen* pen, double left, double top, double right, double bottom, double xStartArc, double yStartArc, double xEndArc, double yEndArc) => ltdrw.DrawingEngine.AddDrawArc(p0, pen, left, top, right, bottom, xStartArc, yStartArc, xEndArc, yEndArc);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawEllipse(ltdrw.Engine* p0, ltdrw.Pen* pen, ltdrw.Brush* brush, double left, double top, double right, double bottom) => ltdrw.DrawingEngine.AddDrawEllipse(p0, pen, brush, left, top, right, bottom);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int GetDrawTextExtent(ltdrw.Engine* p0, char* text, int length, tagLOGFONTW* lf, tagSIZE* extent) => ltdrw.DrawingEngine.GetDrawTextExtent(p0, text, length, lf, extent);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int L_SizeBitmap(_BITMAPHANDLE* p0, int desiredWidth, int desiredHeight, uint options) => HostKernel.L_SizeBitmap(p0, desiredWidth, desiredHeight, options);

/// <summary>
/// ProcessPicture treats a zero result as permission to run the binary conversion.
/// </summary>
[System.Security.SuppressUnmanagedCodeSecurity]
internal static int L_IsSupportLocked(uint p0) => HostKernel.L_IsSupportLocked(p0);

[System.Security.SuppressUnmanagedCodeSecurity]
internal static unsafe int AddDrawRoundRect(ltdrw.Engine* p0, ltdrw.Pen* pen, ltdrw.Brush* brush, double left, double top, double right, double bottom, double width, double height) => ltdrw.DrawingEngine.AddDrawRoundRect(p0, pen, brush, left, top, right, bottom, width, height);
}
