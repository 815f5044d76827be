/*
 * Builds a presentation package with the Open XML SDK. Create adds the parts and links them by
 * fixed relationship ids, then fills each part from a markup string built by the small XML
 * helpers. It saves every root element and sets the core properties. After the SDK package is
 * closed, it can reopen the file through System.IO.Packaging to add a binary printer-settings
 * part. Png builds the embedded picture from scratch: raw scanlines, zlib compression, then chunks
 * written by WriteChunk with checksums from Crc32 and big-endian integers from WriteBigEndian. The
 * markup properties share the namespace constants and TableStyleId, so the slide table and the
 * table style list agree.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Tests
{
    /// <summary>
    /// Builds a small but complete .pptx (one master, two layouts, two slides, a theme,
    /// a table style, a picture and core properties) for the PowerPoint tests.
    /// </summary>
    internal static class SampleDeck
    {
        /// <summary>
        /// AddPrinterPart uses these three values for the extra part: its name, its content type
        /// and the relationship type that links it from the presentation part.
        /// </summary>
        const string PrinterSettingsUri = "/ppt/printerSettings/printerSettings1.bin";
        const string PrinterSettingsContentType = "application/vnd.openxmlformats-officedocument.presentationml.printerSettings";
        const string PrinterSettingsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings";
        /// <summary>
        /// The slide table's a:tableStyleId in Slide2Xml uses this value, and so do the def and
        /// styleId attributes in TableStylesXml, so one change keeps the table bound to the only
        /// style in the list.
        /// </summary>
        const string TableStyleId = "{5C22544A-7EE6-4342-B048-85BDC9FD1C3A}";

        /// <summary>
        /// These namespace declarations are spliced into each root start tag. The theme and the
        /// table style list use only DrawingML, so they take NsA alone, while PresentationML roots
        /// take Ns, which adds the r: and p: prefixes.
        /// </summary>
        private const string NsA = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
        private const string Ns = NsA
            + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\""
            + " xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";

        /// <summary>
        /// withPrinterPart defaults to true, so a caller must pass false to get a package without
        /// the printer-settings part.
        /// </summary>
        public static void Create(string path, bool withPrinterPart = true)
        {
            // The SDK package must be disposed before AddPrinterPart reopens the same file, which
            // is why the printer part is added after this block.
            using (PresentationDocument doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
            {
                PresentationPart pres = doc.AddPresentationPart();
                // The ids rId1 to rId3 here must match the r:id values in PresentationXml's
                // sldMasterIdLst and sldIdLst, which reference only these three.
                SlideMasterPart master = pres.AddNewPart<SlideMasterPart>("rId1");
                SlidePart slide1 = pres.AddNewPart<SlidePart>("rId2");
                SlidePart slide2 = pres.AddNewPart<SlidePart>("rId3");
                TableStylesPart tableStyles = pres.AddNewPart<TableStylesPart>("rId4");
                ThemePart theme = pres.AddNewPart<ThemePart>("rId5");

                // These layout ids match the master's sldLayoutIdLst, so slide 1 ends up on the
                // title layout and slide 2 on the title-and-content layout.
                SlideLayoutPart layout1 = master.AddNewPart<SlideLayoutPart>("rId1");
                SlideLayoutPart layout2 = master.AddNewPart<SlideLayoutPart>("rId2");
                // The presentation and the master share one theme part; it is related from both,
                // not added twice.
                master.AddPart(theme, "rId3");
                // Each layout points back to the master, and each slide to its own layout, through
                // rId1 in its own relationships.
                layout1.AddPart(master, "rId1");
                layout2.AddPart(master, "rId1");
                slide1.AddPart(layout1, "rId1");
                slide2.AddPart(layout2, "rId1");
                // The picture's a:blip r:embed in Slide2Xml resolves to this rId2 on the second
                // slide.
                ImagePart image = slide2.AddImagePart(ImagePartType.Png, "rId2");
                // The image is 4 by 3 pixels, which matches the descr text given to the picture
                // shape.
                using (MemoryStream png = new MemoryStream(Png(4, 3)))
                    image.FeedData(png);

                // Each root element is built from its outer XML string and attached to its part by
                // these assignments; the Save calls below write each one into its part.
                pres.Presentation = new P.Presentation(PresentationXml);
                theme.Theme = new A.Theme(ThemeXml);
                master.SlideMaster = new P.SlideMaster(MasterXml);
                layout1.SlideLayout = new P.SlideLayout(Layout1Xml);
                layout2.SlideLayout = new P.SlideLayout(Layout2Xml);
                slide1.Slide = new P.Slide(Slide1Xml);
                slide2.Slide = new P.Slide(Slide2Xml);
                tableStyles.TableStyleList = new A.TableStyleList(TableStylesXml);

                pres.Presentation.Save();
                theme.Theme.Save();
                master.SlideMaster.Save();
                layout1.SlideLayout.Save();
                layout2.SlideLayout.Save();
                slide1.Slide.Save();
                slide2.Slide.Save();
                tableStyles.TableStyleList.Save();

                // The core properties get fixed values, and both timestamps carry the UTC kind.
                var props = doc.PackageProperties;
                props.Title = "Quarterly Review";
                props.Subject = "Finance";
                props.Creator = "A. Author";
                props.Keywords = "q3;board";
                props.Revision = "7";
                props.LastModifiedBy = "B. Editor";
                props.Created = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                props.Modified = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            }

            // This runs only after the using block has closed the SDK package, because the file is
            // reopened here for read-write access.
            if (withPrinterPart)
                AddPrinterPart(path);
        }

        /// <summary>A valid PNG (8-bit RGB, one solid colour) of the given size.</summary>
        public static byte[] Png(int width, int height)
        {
            // Zero or negative sizes are rejected; when both are bad, width is named first.
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));

            // Each scanline is one filter byte followed by three bytes per pixel, so Png(4, 3)
            // needs 3 * (1 + 4 * 3) = 39 bytes.
            byte[] raw = new byte[height * (1 + width * 3)];
            // i runs across the whole buffer, row after row, and ends equal to raw.Length.
            for (int y = 0, i = 0; y < height; y++)
            {
                raw[i++] = 0; // filter type None
                for (int x = 0; x < width; x++)
                {
                    // Every pixel gets the same red, green and blue bytes, so the image is a
                    // single colour.
                    raw[i++] = 0x33; raw[i++] = 0x66; raw[i++] = 0x99;
                }
            }

            // The IDAT payload must be a zlib stream, with its header and Adler-32 trailer, which
            // ZLibStream writes; bare deflate data would not be valid PNG.
            byte[] idat;
            using (MemoryStream compressed = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable once the ZLibStream is disposed, and
                // disposing the ZLibStream flushes the last block, so ToArray must come after this
                // inner using.
                using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, leaveOpen: true))
                    z.Write(raw, 0, raw.Length);
                idat = compressed.ToArray();
            }

            // IHDR is 13 bytes: width and height as big-endian 32-bit values, then five
            // single-byte fields.
            byte[] ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, (uint)width);
            WriteBigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 2;  // colour type: truecolour RGB
            ihdr[10] = 0; // compression
            ihdr[11] = 0; // filter
            ihdr[12] = 0; // interlace

            using (MemoryStream png = new MemoryStream())
            {
                // This is the fixed eight-byte signature that begins every PNG file.
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                // PNG requires IHDR to be the first chunk and IEND the last.
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", idat);
                WriteChunk(png, "IEND", Array.Empty<byte>());
                return png.ToArray();
            }
        }

        /// <summary>
        /// Reopens the written file, adds a binary part to it and relates that part from the
        /// presentation part.
        /// </summary>
        private static void AddPrinterPart(string path)
        {
            // FileMode.Open needs the file that Create has just written; disposing the package
            // writes the new part and relationship back to disk.
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                Uri printerUri = new Uri(PrinterSettingsUri, UriKind.Relative);
                // This is the part name under which the SDK stores the presentation part; GetPart
                // throws if the package has no part with this name.
                Uri presUri = new Uri("/ppt/presentation.xml", UriKind.Relative);
                PackagePart printer = package.CreatePart(printerUri, PrinterSettingsContentType, CompressionOption.Normal);
                // A fixed payload written as it is; the relationship below uses rId100, an id
                // clear of rId1 to rId5, which the presentation part already uses.
                byte[] bytes = { 0x50, 0x52, 0x4E, 0x54, 0x00, 0x01, 0x02, 0x03, 0xFE, 0xFF };
                using (Stream s = printer.GetStream(FileMode.Create, FileAccess.Write))
                    s.Write(bytes, 0, bytes.Length);
                package.GetPart(presUri).CreateRelationship(
                    PackUriHelper.GetRelativeUri(presUri, printerUri), TargetMode.Internal, PrinterSettingsRelType, "rId100");
            }
        }

        /// <summary>
        /// Writes one PNG chunk: a 4-byte big-endian data length, a 4-byte ASCII type, the data,
        /// then a CRC over the type and data but not the length. For IEND the length is 0, so only
        /// the header and the CRC are written.
        /// </summary>
        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] header = new byte[8];
            WriteBigEndian(header, 0, (uint)data.Length);
            // type must have at least four characters, and only the first four are encoded.
            Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
            s.Write(header, 0, 8);
            s.Write(data, 0, data.Length);
            // The CRC starts from all ones, covers the type bytes, continues over the data and is
            // inverted once at the end, as PNG's CRC-32 requires.
            uint crc = Crc32(header, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        /// <summary>
        /// A bitwise CRC-32 with the reflected polynomial 0xEDB88320. It takes a running value so
        /// that one checksum can span several buffers, and the caller does the initial and final
        /// inversion.
        /// </summary>
        private static uint Crc32(byte[] data, int offset, int count, uint crc)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                // Each byte takes eight shift steps, and the polynomial is XORed in whenever the
                // bit shifted out is 1.
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        /// <summary>
        /// Stores value most significant byte first at offset through offset + 3, as PNG lengths,
        /// sizes and CRCs need; for example, 200 becomes 00 00 00 C8.
        /// </summary>
        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        // ---- XML building blocks -------------------------------------------------------------

        private static string Xfrm(long x, long y, long cx, long cy, string prefix = "a") =>
            $"<{prefix}:xfrm><a:off x=\"{x}\" y=\"{y}\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></{prefix}:xfrm>";

        /// <summary>
        /// These are small DrawingML string builders that callers nest; for example,
        /// Solid(Scheme("tx1")) gives a solid fill holding a scheme colour.
        /// </summary>
        private static string Solid(string colour) => $"<a:solidFill>{colour}</a:solidFill>";
        /// <summary>
        /// With no children Scheme emits a self-closing element; otherwise it wraps modifiers such
        /// as tint, shade or satMod.
        /// </summary>
        private static string Scheme(string val, string children = "") =>
            children.Length == 0 ? $"<a:schemeClr val=\"{val}\"/>" : $"<a:schemeClr val=\"{val}\">{children}</a:schemeClr>";
        private static string Rgb(string val) => $"<a:srgbClr val=\"{val}\"/>";
        /// <summary>
        /// Geom always adds an empty avLst, so each preset keeps its default adjust values.
        /// </summary>
        private static string Geom(string prst) => $"<a:prstGeom prst=\"{prst}\"><a:avLst/></a:prstGeom>";

        /// <summary>
        /// An empty text yields a paragraph with only end-of-paragraph run properties and no run.
        /// pPr goes before the run and rPr inside it, and text is inserted unescaped, so it must
        /// not contain markup characters.
        /// </summary>
        private static string Para(string text, string pPr = "", string rPr = "<a:rPr lang=\"en-US\" dirty=\"0\"/>") =>
            text.Length == 0
                ? $"<a:p>{pPr}<a:endParaRPr lang=\"en-US\"/></a:p>"
                : $"<a:p>{pPr}<a:r>{rPr}<a:t>{text}</a:t></a:r></a:p>";

        /// <summary>
        /// prefix lets the same body serve shapes as p:txBody and table cells as a:txBody.
        /// </summary>
        private static string TxBody(string paragraphs, string lstStyle = "<a:lstStyle/>", string prefix = "p") =>
            $"<{prefix}:txBody><a:bodyPr/>{lstStyle}{paragraphs}</{prefix}:txBody>";

        /// <summary>
        /// Builds the p:sp children in schema order: non-visual properties, then shape properties,
        /// then rest, which is a text body, a style or nothing.
        /// </summary>
        private static string Sp(int id, string name, string nvPr, string spPr, string rest, string cNvSpPr = "<p:cNvSpPr/>") =>
            $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"{name}\"/>{cNvSpPr}<p:nvPr>{nvPr}</p:nvPr></p:nvSpPr>"
            + $"<p:spPr>{spPr}</p:spPr>{rest}</p:sp>";

        /// <summary>A placeholder shape; <paramref name="ph"/> holds the p:ph attributes.</summary>
        private static string Ph(int id, string name, string ph, string xfrm, string paragraphs, string lstStyle = "<a:lstStyle/>") =>
            Sp(id, name, $"<p:ph {ph}/>", xfrm, TxBody(paragraphs, lstStyle), "<p:cNvSpPr><a:spLocks noGrp=\"1\"/></p:cNvSpPr>");

        /// <summary>
        /// Wraps shapes in p:cSld after the group root with id 1 and an all-zero transform.
        /// MasterXml and the layouts patch these opening tags with string Replace, so the literal
        /// "&lt;p:cSld&gt;&lt;p:spTree&gt;" text must stay as it is.
        /// </summary>
        private static string SpTree(string shapes) =>
            "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr>"
            + "<p:grpSpPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"0\" cy=\"0\"/><a:chOff x=\"0\" y=\"0\"/><a:chExt cx=\"0\" cy=\"0\"/></a:xfrm></p:grpSpPr>"
            + shapes + "</p:spTree></p:cSld>";

        /// <summary>
        /// sz is in hundredths of a point, so DefRPr(1800) means 18 pt text in the tx1 colour.
        /// </summary>
        private static string DefRPr(int sz) => $"<a:defRPr sz=\"{sz}\">{Solid(Scheme("tx1"))}</a:defRPr>";

        /// <summary>
        /// Layouts and slides append this element so that they keep the master's colour mapping.
        /// </summary>
        private const string ClrMapOvr = "<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr>";

        // ---- Parts ---------------------------------------------------------------------------

        private static string PresentationXml =>
            $"<p:presentation {Ns} saveSubsetFonts=\"1\">"
            + "<p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>"
            + "<p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/><p:sldId id=\"257\" r:id=\"rId3\"/></p:sldIdLst>"
            + "<p:sldSz cx=\"9144000\" cy=\"6858000\" type=\"screen4x3\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/>"
            + $"<p:defaultTextStyle><a:lvl1pPr marL=\"0\" algn=\"l\">{DefRPr(1800)}</a:lvl1pPr></p:defaultTextStyle>"
            + "</p:presentation>";

        /// <summary>
        /// A getter lets local helpers build the repeated pieces; each of the four style lists in
        /// fmtScheme gets three entries.
        /// </summary>
        private static string ThemeXml
        {
            get
            {
                // Clr wraps a colour in its scheme slot element, such as a:accent1.
                string Clr(string name, string inner) => $"<a:{name}>{inner}</a:{name}>";
                string Grad() =>
                    "<a:gradFill rotWithShape=\"1\"><a:gsLst>"
                    + $"<a:gs pos=\"0\">{Scheme("phClr", "<a:tint val=\"50000\"/><a:satMod val=\"300000\"/>")}</a:gs>"
                    + $"<a:gs pos=\"100000\">{Scheme("phClr", "<a:shade val=\"30000\"/><a:satMod val=\"200000\"/>")}</a:gs>"
                    + "</a:gsLst><a:lin ang=\"5400000\" scaled=\"0\"/></a:gradFill>";
                string Ln(int w) =>
                    $"<a:ln w=\"{w}\" cap=\"flat\" cmpd=\"sng\" algn=\"ctr\">{Solid(Scheme("phClr"))}<a:prstDash val=\"solid\"/></a:ln>";
                string Font(string face) => $"<a:latin typeface=\"{face}\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
                // phClr stands for the colour that a shape referencing the style supplies.
                string phFill = Solid(Scheme("phClr"));
                const string effect = "<a:effectStyle><a:effectLst/></a:effectStyle>";
                // The colour scheme slots must appear in the schema's fixed order, dk1 through
                // folHlink.
                return $"<a:theme {NsA} name=\"Office Theme\"><a:themeElements>"
                    + "<a:clrScheme name=\"Office\">"
                    + Clr("dk1", "<a:sysClr val=\"windowText\" lastClr=\"000000\"/>")
                    + Clr("lt1", "<a:sysClr val=\"window\" lastClr=\"FFFFFF\"/>")
                    + Clr("dk2", Rgb("1F497D")) + Clr("lt2", Rgb("EEECE1"))
                    + Clr("accent1", Rgb("4F81BD")) + Clr("accent2", Rgb("C0504D")) + Clr("accent3", Rgb("9BBB59"))
                    + Clr("accent4", Rgb("8064A2")) + Clr("accent5", Rgb("4BACC6")) + Clr("accent6", Rgb("F79646"))
                    + Clr("hlink", Rgb("0000FF")) + Clr("folHlink", Rgb("800080"))
                    + "</a:clrScheme>"
                    + $"<a:fontScheme name=\"Office\"><a:majorFont>{Font("Calibri Light")}</a:majorFont>"
                    + $"<a:minorFont>{Font("Calibri")}</a:minorFont></a:fontScheme>"
                    + "<a:fmtScheme name=\"Office\">"
                    + $"<a:fillStyleLst>{phFill}{Grad()}{Grad()}</a:fillStyleLst>"
                    + $"<a:lnStyleLst>{Ln(9525)}{Ln(25400)}{Ln(38100)}</a:lnStyleLst>"
                    + $"<a:effectStyleLst>{effect}{effect}{effect}</a:effectStyleLst>"
                    + $"<a:bgFillStyleLst>{phFill}{phFill}{phFill}</a:bgFillStyleLst>"
                    + "</a:fmtScheme></a:themeElements><a:objectDefaults/><a:extraClrSchemeLst/></a:theme>";
            }
        }

        /// <summary>
        /// The master has five placeholders with positions in EMUs. The background is inserted by
        /// replacing SpTree's opening tags because p:bg must precede p:spTree inside p:cSld. The
        /// layout ids differ from the master id used in PresentationXml.
        /// </summary>
        private static string MasterXml =>
            $"<p:sldMaster {Ns}>"
            + SpTree(
                Ph(2, "Title Placeholder 1", "type=\"title\"", Xfrm(457200, 274638, 8229600, 1143000), Para("Click to edit Master title style"))
                + Ph(3, "Text Placeholder 2", "type=\"body\" idx=\"1\"", Xfrm(457200, 1600200, 8229600, 4525963), Para("Click to edit Master text styles"))
                + Ph(4, "Date Placeholder 3", "type=\"dt\" sz=\"half\" idx=\"2\"", Xfrm(457200, 6356350, 2133600, 365125), Para(""))
                + Ph(5, "Footer Placeholder 4", "type=\"ftr\" sz=\"quarter\" idx=\"3\"", Xfrm(3124200, 6356350, 2895600, 365125), Para(""))
                + Ph(6, "Slide Number Placeholder 5", "type=\"sldNum\" sz=\"quarter\" idx=\"4\"", Xfrm(6553200, 6356350, 2133600, 365125), Para("")))
                .Replace("<p:cSld><p:spTree>", $"<p:cSld><p:bg><p:bgRef idx=\"1001\">{Scheme("bg1")}</p:bgRef></p:bg><p:spTree>")
            + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\""
            + " accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
            + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/><p:sldLayoutId id=\"2147483650\" r:id=\"rId2\"/></p:sldLayoutIdLst>"
            + "<p:txStyles>"
            + $"<p:titleStyle><a:lvl1pPr algn=\"ctr\"><a:buNone/>{DefRPr(4400)}</a:lvl1pPr></p:titleStyle>"
            + "<p:bodyStyle>"
            + $"<a:lvl1pPr marL=\"342900\" indent=\"-342900\"><a:buFont typeface=\"Arial\"/><a:buChar char=\"•\"/>{DefRPr(3200)}</a:lvl1pPr>"
            + $"<a:lvl2pPr marL=\"742950\" indent=\"-285750\"><a:buFont typeface=\"Arial\"/><a:buChar char=\"–\"/>{DefRPr(2800)}</a:lvl2pPr>"
            + "</p:bodyStyle>"
            + $"<p:otherStyle><a:lvl1pPr>{DefRPr(1800)}</a:lvl1pPr></p:otherStyle>"
            + "</p:txStyles></p:sldMaster>";

        /// <summary>
        /// The Replace adds a name attribute to p:cSld, which SpTree has no parameter for.
        /// </summary>
        private static string Layout1Xml =>
            $"<p:sldLayout {Ns} type=\"title\" preserve=\"1\">"
            + SpTree(
                Ph(2, "Title 1", "type=\"ctrTitle\"", Xfrm(685800, 2130425, 7772400, 1470025), Para("Click to edit Master title style"))
                + Ph(3, "Subtitle 2", "type=\"subTitle\" idx=\"1\"", Xfrm(1371600, 3886200, 6400800, 1752600),
                    Para("Click to edit Master subtitle style"),
                    "<a:lstStyle><a:lvl1pPr marL=\"0\" indent=\"0\" algn=\"ctr\"><a:buNone/></a:lvl1pPr></a:lstStyle>"))
                .Replace("<p:cSld>", "<p:cSld name=\"Title Slide\">")
            + ClrMapOvr + "</p:sldLayout>";

        /// <summary>
        /// The title placeholder has an empty transform, so it takes its position from the master's
        /// title placeholder; the content placeholder has idx 1 and no type.
        /// </summary>
        private static string Layout2Xml =>
            $"<p:sldLayout {Ns} type=\"obj\" preserve=\"1\">"
            + SpTree(
                Ph(2, "Title 1", "type=\"title\"", "", Para("Click to edit Master title style"))
                + Ph(3, "Content Placeholder 2", "idx=\"1\"", Xfrm(457200, 1600200, 8229600, 4525963), Para("Click to edit Master text styles")))
                .Replace("<p:cSld>", "<p:cSld name=\"Title and Content\">")
            + ClrMapOvr + "</p:sldLayout>";

        /// <summary>
        /// Neither placeholder has a transform, so both take their positions from the matching
        /// ctrTitle and subTitle placeholders of the title layout.
        /// </summary>
        private static string Slide1Xml =>
            $"<p:sld {Ns}>"
            + SpTree(
                Ph(2, "Title 1", "type=\"ctrTitle\"", "", Para("Quarterly Review"))
                + Ph(3, "Subtitle 2", "type=\"subTitle\" idx=\"1\"", "", Para("Prepared for the board")))
            + ClrMapOvr + "</p:sld>";

        private static string Slide2Xml
        {
            get
            {
                // Title and body inherit their positions from the second layout; the middle body
                // paragraph is indented one level by lvl 1.
                string title = Ph(2, "Title 1", "type=\"title\"", "", Para("Results"));
                string body = Ph(3, "Content Placeholder 2", "idx=\"1\"", "",
                    Para("Revenue grew") + Para("Mostly abroad", "<a:pPr lvl=\"1\"/>") + Para("Costs fell"));
                // The box sets its fill and outline directly in spPr, while the ellipse below gets
                // both from theme references.
                string box = Sp(4, "Box", "",
                    Xfrm(457200, 5029200, 1828800, 914400) + Geom("rect") + Solid(Rgb("FF0000"))
                    + $"<a:ln w=\"12700\">{Solid(Rgb("000000"))}</a:ln>",
                    TxBody(Para("Boxed", "", "<a:rPr lang=\"en-US\" sz=\"1400\" b=\"1\" dirty=\"0\"/>")));
                // spPr has no fill, so the lnRef and fillRef indexes into the theme's style lists
                // decide the ellipse's look, coloured with accent1.
                string ellipse = Sp(5, "Ellipse", "",
                    Xfrm(2743200, 5029200, 914400, 914400) + Geom("ellipse"),
                    $"<p:style><a:lnRef idx=\"1\">{Scheme("accent1")}</a:lnRef><a:fillRef idx=\"1\">{Scheme("accent1")}</a:fillRef>"
                    + $"<a:effectRef idx=\"0\"/><a:fontRef idx=\"minor\">{Scheme("lt1")}</a:fontRef></p:style>");
                // A zero-height transform gives a horizontal straight line.
                string connector =
                    "<p:cxnSp><p:nvCxnSpPr><p:cNvPr id=\"6\" name=\"Connector\"/><p:cNvCxnSpPr/><p:nvPr/></p:nvCxnSpPr>"
                    + $"<p:spPr>{Xfrm(3886200, 5029200, 1371600, 0)}{Geom("straightConnector1")}"
                    + $"<a:ln w=\"19050\">{Solid(Rgb("0000FF"))}</a:ln></p:spPr></p:cxnSp>";
                // The child extents are twice the group's own extents, so the inner 1828800 by
                // 914400 rectangle draws at 914400 by 457200, which is half size.
                string group =
                    "<p:grpSp><p:nvGrpSpPr><p:cNvPr id=\"7\" name=\"Group\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr>"
                    + "<p:grpSpPr><a:xfrm><a:off x=\"5486400\" y=\"5029200\"/><a:ext cx=\"914400\" cy=\"457200\"/>"
                    + "<a:chOff x=\"0\" y=\"0\"/><a:chExt cx=\"1828800\" cy=\"914400\"/></a:xfrm></p:grpSpPr>"
                    + Sp(8, "Inner", "", Xfrm(0, 0, 1828800, 914400) + Geom("rect") + Solid(Rgb("00FF00")), "")
                    + "</p:grpSp>";
                // r:embed rId2 is the image relationship that Create adds to the second slide.
                string picture =
                    "<p:pic><p:nvPicPr><p:cNvPr id=\"9\" name=\"Picture\" descr=\"Solid 4x3 PNG\"/>"
                    + "<p:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></p:cNvPicPr><p:nvPr/></p:nvPicPr>"
                    + "<p:blipFill><a:blip r:embed=\"rId2\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>"
                    + $"<p:spPr>{Xfrm(6629400, 1600200, 1828800, 1371600)}{Geom("rect")}</p:spPr></p:pic>";
                // Cells use the a: text body prefix, and tcPr must follow the text body.
                string Cell(string text, string tcPr = "<a:tcPr/>") =>
                    $"<a:tc>{TxBody(Para(text), "<a:lstStyle/>", "a")}{tcPr}</a:tc>";
                // The frame's transform uses the p: prefix. The width of 5486400 equals the two
                // 2743200 grid columns, and the height of 1097280 equals the two 548640 rows.
                string table =
                    "<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"10\" name=\"Table\"/>"
                    + "<p:cNvGraphicFramePr><a:graphicFrameLocks noGrp=\"1\"/></p:cNvGraphicFramePr><p:nvPr/></p:nvGraphicFramePr>"
                    + Xfrm(457200, 3429000, 5486400, 1097280, "p")
                    + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/table\"><a:tbl>"
                    + $"<a:tblPr firstRow=\"1\" bandRow=\"1\"><a:tableStyleId>{TableStyleId}</a:tableStyleId></a:tblPr>"
                    + "<a:tblGrid><a:gridCol w=\"2743200\"/><a:gridCol w=\"2743200\"/></a:tblGrid>"
                    + $"<a:tr h=\"548640\">{Cell("Region", $"<a:tcPr>{Solid(Rgb("4F81BD"))}</a:tcPr>")}{Cell("Sales")}</a:tr>"
                    + $"<a:tr h=\"548640\">{Cell("North")}{Cell("42")}</a:tr>"
                    + "</a:tbl></a:graphicData></a:graphic></p:graphicFrame>";
                // Shapes are listed in drawing order, so later ones draw on top; their ids run
                // from 2 to 10 without repeats.
                return $"<p:sld {Ns}>" + SpTree(title + body + box + ellipse + connector + group + picture + table)
                    + ClrMapOvr + "</p:sld>";
            }
        }

        /// <summary>
        /// The list holds one style, which is also the list default. Its wholeTbl, band1H and
        /// firstRow sections match the firstRow and bandRow flags on the slide table.
        /// </summary>
        private static string TableStylesXml
        {
            get
            {
                string Fill(string colour) => $"<a:fill>{Solid(colour)}</a:fill>";
                // Inside gives a white lt1 line for the inside horizontal or vertical borders.
                string Inside(string side) => $"<a:{side}><a:ln w=\"12700\">{Solid(Scheme("lt1"))}</a:ln></a:{side}>";
                return $"<a:tblStyleLst {NsA} def=\"{TableStyleId}\">"
                    + $"<a:tblStyle styleId=\"{TableStyleId}\" styleName=\"Medium Style 2 - Accent 1\">"
                    + $"<a:wholeTbl><a:tcTxStyle><a:fontRef idx=\"minor\"><a:prstClr val=\"black\"/></a:fontRef>{Scheme("dk1")}</a:tcTxStyle>"
                    + $"<a:tcStyle><a:tcBdr>{Inside("insideH")}{Inside("insideV")}</a:tcBdr>"
                    + $"{Fill(Scheme("accent1", "<a:tint val=\"20000\"/>"))}</a:tcStyle></a:wholeTbl>"
                    + $"<a:band1H><a:tcStyle><a:tcBdr/>{Fill(Scheme("accent1", "<a:tint val=\"40000\"/>"))}</a:tcStyle></a:band1H>"
                    + $"<a:firstRow><a:tcTxStyle b=\"on\">{Scheme("lt1")}</a:tcTxStyle>"
                    + $"<a:tcStyle><a:tcBdr/>{Fill(Scheme("accent1"))}</a:tcStyle></a:firstRow>"
                    + "</a:tblStyle></a:tblStyleLst>";
            }
        }
    }
}
