/*
 * Helpers for laying out and drawing VML content in a Word document: they place pictures, read
 * text-path styles and VML booleans, map points inside shape groups, draw arcs, measure text
 * boxes, tokenize path data, evaluate shapetype formulas, draw page borders, resolve theme fonts
 * and unscramble embedded font bytes. Most methods read and update the shared DocxInfo, above all
 * its controls cursor, current section and render flags, and hand results back through pointer
 * arguments or by filling caller-owned objects. Shapetype formulas follow a fixed order:
 * ReadFormulas fills the table, EvaluateFormulas computes each formulaValue, and only then can
 * ReadPathParameters resolve "@n" references against those values.
 */
using System;
using System.Collections.Generic;
using W = DocumentFormat.OpenXml.Wordprocessing;
using V = DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml;

using DocxWindows;

    partial class Module1 {
    /// <summary>
    /// Writes the picture's top-left corner to xPos and yPos in one of three modes. Absolute mode
    /// works out an offset for each axis from what it is relative to (margin, page area or
    /// otherwise the section margins), and a named alignment then overrides that offset. Relative
    /// (inline) mode takes x from the current line and y from the flow cursor. Any other mode uses
    /// the style's left/top plus its margins. In relative mode xPos is written only while rendering
    /// or drawing shapes, so otherwise the caller's value stays as it was.
    /// </summary>
    internal static unsafe void GetPicturePosition(DocxInfo docxInfo, DocxPictureStyle pictStyle, DocxPrgShapes docxPrgShapes, DocxDrawing docxDrawing, double* xPos, double* yPos)
    {
     DocxPrgPr docxPrgPr;
     DocxControls controls;
     DocxPrgLinePr docxPrgLinePr;
     MsoPositionHorizontal eMsoPositionHorizontal;
     MsoPositionVertical eMsoPositionVertical;
     MsoPositionRelative eMsoPositionRelative;
     MsoPosition eMsoPosition = pictStyle.position; 
     if (eMsoPosition == MsoPosition.msoPositionAbsolute) {
      eMsoPositionRelative = pictStyle.positionVer;
      // Margin-relative: the offset adds to the current flow y plus the section's top margin. In a
      // header, a percentage top is measured against the header height instead.
      if (eMsoPositionRelative == MsoPositionRelative.msoRelativePositionMargin) {
       *yPos = docxInfo.controls.yPos + docxInfo.curSectPr.marginTop + pictStyle.marginTop;
       if (docxInfo.bodyType == DocxBodyType.type_Header && pictStyle.bTopPercent == (int)enumBoolean.enumTrue) {
        *yPos = docxInfo.curSectPr.headerHeight * pictStyle.topPercent + pictStyle.marginTop;
       }
      } else if (eMsoPositionRelative == MsoPositionRelative.msoRelativePositionPageArea) {
       *yPos = pictStyle.marginTop;
       // Percent positions scale the full page height. For example, topPercent 0.25 on a page 1000
       // high with marginTop 10 gives 260.
       if (pictStyle.bTopPercent == (int)enumBoolean.enumTrue) {
        *yPos = docxInfo.curSectPr.pageHeight * pictStyle.topPercent + pictStyle.marginTop;
       }
      } else {
       *yPos = docxInfo.curSectPr.marginTop + pictStyle.marginTop;
       // In this fallback the percentage is taken of the logical page height and is offset by the
       // section top margin only.
       if (pictStyle.bTopPercent == (int)enumBoolean.enumTrue) {
        *yPos = docxInfo.controls.pageLogicalHeight * pictStyle.topPercent + docxInfo.curSectPr.marginTop;
       }
      }
      eMsoPositionVertical = pictStyle.positionVerRel;
      // Center, bottom and top alignment replace the offset computed above, so GetPictureTop
      // decides the final y.
      if (eMsoPositionVertical == MsoPositionVertical.msoPositionCenter || eMsoPositionVertical == MsoPositionVertical.msoPositionBottom || eMsoPositionVertical == MsoPositionVertical.msoPositionTop) {
       *yPos = GetPictureTop(docxInfo, pictStyle);
      }
      eMsoPositionRelative = pictStyle.positionHorRel;
      if (eMsoPositionRelative == MsoPositionRelative.msoRelativePositionMargin) {
       // With an open line, x comes from that line's width and the position already used on it.
       // Without one, the full logical page width is used, starting from position 0.
       docxPrgLinePr = docxInfo.docxPrgLinePr.curr;
       if (docxPrgLinePr != null) {
        docxPrgPr = docxInfo.docxPrgPr;
        *xPos = GetXInLine(docxInfo, docxPrgPr, docxPrgLinePr.lineWidth, docxPrgLinePr.curPos, pictStyle.width, docxInfo.controls.xPos, 1, docxPrgPr.textDirection ? 1 : 0) + pictStyle.marginLeft;
       } else {
        docxPrgPr = docxInfo.docxPrgPr;
        controls = docxInfo.controls;
        *xPos = GetXInLine(docxInfo, docxPrgPr, controls.pageLogicalWidth, 0, pictStyle.width, controls.xPos, 1, docxPrgPr.textDirection ? 1 : 0) + pictStyle.marginLeft;
       }
      } else if (eMsoPositionRelative == MsoPositionRelative.msoRelativePositionPageArea) {
       *xPos = pictStyle.marginLeft;
       // Like the vertical case: leftPercent 0.5 on a page width of 800 with marginLeft 20 gives
       // 420.
       if (pictStyle.bLeftPercent == (int)enumBoolean.enumTrue) {
        *xPos = docxInfo.curSectPr.pageWidth * pictStyle.leftPercent + pictStyle.marginLeft;
       }
      } else {
       *xPos = docxInfo.curSectPr.marginLeft + pictStyle.marginLeft;
       if (pictStyle.bLeftPercent == (int)enumBoolean.enumTrue) {
        *xPos = docxInfo.controls.pageLogicalWidth * pictStyle.leftPercent + docxInfo.curSectPr.marginLeft + pictStyle.marginLeft;
       }
      }
      eMsoPositionHorizontal = pictStyle.positionHor;
      // Center, right and left alignment override every offset computed above and hand the final x
      // to GetPictureLeft.
      if (eMsoPositionHorizontal == MsoPositionHorizontal.msoPositionCenter || eMsoPositionHorizontal == MsoPositionHorizontal.msoPositionRight || eMsoPositionHorizontal == MsoPositionHorizontal.msoPositionLeft) {
       *xPos = GetPictureLeft(docxInfo, pictStyle);
      }
     } else if (eMsoPosition == MsoPosition.msoPositionRelative) {
      // x is placed with the width the drawing already has. The style's width and height are
      // copied into the drawing only further down.
      if (docxInfo.flags.isRender == (int)enumBoolean.enumTrue || docxPrgShapes.drawShapes) {
       docxPrgLinePr = docxInfo.docxPrgLinePr.curr;
       if (docxPrgLinePr != null) {
        docxPrgPr = docxInfo.docxPrgPr;
        *xPos = GetXInLine(docxInfo, docxPrgPr, docxPrgLinePr.lineWidth, docxPrgLinePr.curPos, docxDrawing.width, docxInfo.controls.xPos, 1, docxPrgPr.textDirection ? 1 : 0);
       } else {
        docxPrgPr = docxInfo.docxPrgPr;
        controls = docxInfo.controls;
        *xPos = GetXInLine(docxInfo, docxPrgPr, controls.pageLogicalWidth, 0, docxDrawing.width, controls.xPos, 1, docxPrgPr.textDirection ? 1 : 0);
       }
      }
      // Inline pictures sit at the current flow position, so y is the start of the flow plus how
      // far it has advanced.
      controls = docxInfo.controls;
      *yPos = controls.yStartPos + controls.yPos;
      // Records the size and relative mode on the drawing so that later steps can advance the line
      // by this width.
      docxDrawing.width = pictStyle.width;
      docxDrawing.height = pictStyle.height;
      docxDrawing.position = MsoPosition.msoPositionRelative;
     } else {
      *xPos = pictStyle.left + pictStyle.marginLeft;
      *yPos = pictStyle.top + pictStyle.marginTop;
     }
    }
 
    /// <summary>
    /// Splits a CSS-like style string on ";" into entries and each entry on ":" into a key and a
    /// value, then copies the values it recognises into textPathStyle. Keys are lower-cased before
    /// they are compared, but values are matched case-sensitively. Unknown keys are ignored, and
    /// the result is always 1.
    /// </summary>
    internal static int ParseTextPathStyle(DocxInfo docxInfo, string styleValue, DocxTextPathStyle textPathStyle)
    {
     var parameters = SplitValue(styleValue, ";");
     for (int index = 0; index < parameters.Length; ++index) {
      var aprameters = SplitValue(parameters[index], ":");
      aprameters[0] = aprameters[0].ToLower();
      if (aprameters[0].Equals("font")) {
       textPathStyle.font = aprameters[1];
      } else if (aprameters[0].Equals("font-family")) {
       // Only the first piece left after splitting on double quotes is kept as the family name.
       var pgrtFonts = SplitValue(aprameters[1], "\"");
       textPathStyle.fontFamily = pgrtFonts[0];
      } else if (aprameters[0].Equals("font-size")) {
       // Sizes go through MeasureToPixels, and the result is truncated to whole pixels.
       textPathStyle.fontSize = (int)MeasureToPixels(docxInfo, aprameters[1]);
      } else if (aprameters[0].Equals("font-style")) {
       // Every font-style value except "normal" counts as italic, "oblique" among them.
       if (aprameters[1].Equals("normal")) {
        textPathStyle.italic = (int)enumBoolean.enumFalse;
       } else {
        textPathStyle.italic = (int)enumBoolean.enumTrue;
       }
      } else if (aprameters[0].Equals("font-variant")) {
       if (aprameters[1].Equals("small-caps")) {
        textPathStyle.smallCaps = (int)enumBoolean.enumTrue;
       } else {
        textPathStyle.smallCaps = (int)enumBoolean.enumFalse;
       }
      } else if (aprameters[0].Equals("font-weight")) {
       // Keywords map to CSS-style weights. Any other text is parsed as a number by StringToInt.
       if (aprameters[1].Equals("normal")) {
        textPathStyle.fontWeight = 400;
       } else if (aprameters[1].Equals("bold")) {
        textPathStyle.fontWeight = 700;
       } else if (aprameters[1].Equals("bolder")) {
        textPathStyle.fontWeight = 800;
       } else if (aprameters[1].Equals("lighter")) {
        textPathStyle.fontWeight = 100;
       } else {
        textPathStyle.fontWeight = StringToInt(aprameters[1]);
       }
      } else if (aprameters[0].Equals("text-decoration")) {
       // Underline can only be switched on here. Any other decoration value leaves the earlier
       // setting as it is.
       if (aprameters[1].Equals("underline")) {
        textPathStyle.underLine = (int)enumBoolean.enumTrue;
       }
      } else if (aprameters[0].Equals("v-text-align")) {
       textPathStyle.vTextAlign = aprameters[1];
      } else if (aprameters[0].Equals("v-text-spacing")) {
       textPathStyle.vTextSpacing = StringToInt(aprameters[1]);
      }
     }
     return 1;
    }
 
    /// <summary>
    /// Maps a VML boolean string to 1 or 0. "t", "true", "True" and "1" give 1. Any other text,
    /// including "f" or "TRUE", gives 0.
    /// </summary>
    internal static int ParseVmlBool(string value)
    {
      if (!value.Equals("t") && !value.Equals("true") && !value.Equals("True") && value != "1") {
       return 0;
      }
      return 1;
    }
 
    /// <summary>
    /// Copies the attributes of a VML textpath element into textPath. The element must be a
    /// V.TextPath, or the cast throws. Attributes that are absent leave the matching fields at
    /// their current values, and the style string is passed on to ParseTextPathStyle. The result is
    /// always 1.
    /// </summary>
    internal static int ReadTextPath(DocxInfo docxInfo, OpenXmlElement element, DocxTextPath textPath)
    {
     var item = (V.TextPath)element;
     if (item.FitPath != null) {
      textPath.fitPath = ParseVmlBool(item.FitPath);
     }
     if (item.FitShape != null) {
      textPath.fitShape = ParseVmlBool(item.FitShape);
     }
     if (item.Id != null) {
      textPath.id = item.Id;
     }
     if (item.On != null) {
      textPath.on = ParseVmlBool(item.On);
     }
     if (item.String != null) {
      textPath.textPathString = item.String;
     }
     if (item.Style != null) {
      ParseTextPathStyle(docxInfo, item.Style, textPath.textPathStyle);
     }
     return 1;
    }
 
    /// <summary>
    /// Maps a point given in a group's coordinate space onto the group's own box. With both origin
    /// and size present, the point is shifted by the origin and scaled by the ratio of box size to
    /// coordinate size. For example, CoordX 100, CoordWidth 1000, width 200, left 50 and point left
    /// 600 give (600-100)/1000*200+50 = 150. Without an origin, the origin is taken as 0. When the
    /// origin flag is true but the size flag is not, neither output is written.
    /// </summary>
    internal static unsafe void MapGroupPoint(double* xPos, double* yPos, double left, double top, DocxWindows.VmlGroupPrp groupPrp)
    {
     int hasOrigin = groupPrp.bCoordOrigin;
     if (hasOrigin == (int)enumBoolean.enumTrue && groupPrp.bCoordSize == (int)enumBoolean.enumTrue) {
      *yPos = (top - groupPrp.CoordY) / groupPrp.CoordHeight * groupPrp.height + groupPrp.top;
      *xPos = (left - groupPrp.CoordX) / groupPrp.CoordWidth * groupPrp.width + groupPrp.left;
     } else if (hasOrigin == (int)enumBoolean.enumFalse) {
      // A zero coordinate on an axis maps straight to the group's edge. Without a coordinate size,
      // both axes fall back to the group's top-left corner.
      if (((top != 0.0) || (left != 0.0)) && groupPrp.bCoordSize == (int)enumBoolean.enumTrue) {
       *yPos = top != 0.0 ? top / groupPrp.CoordHeight * groupPrp.height + groupPrp.top : groupPrp.top;
       *xPos = left != 0.0 ? left / groupPrp.CoordWidth * groupPrp.width + groupPrp.left : groupPrp.left;
      } else {
       *yPos = groupPrp.top;
       *xPos = groupPrp.left;
      }
     }
    }
 
    /// <summary>
    /// Lays out and draws a VML arc. Its start and end angles default to 0 and 90 when the
    /// attributes are missing. The position style is parsed first, so that inline arcs can hand
    /// their size to the drawing. Failure codes from DrawVmlArc are returned unchanged. Otherwise
    /// the result is 1.
    /// </summary>
    internal static int LayoutVmlArc(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, DocxDrawing docxDrawing, int drawBehindText)
    {
     int adj1 = 0;
     int adj2 = 90;
     var arc = (V.Arc)element;
     if (arc.StartAngle != null) {
      adj1 = (int)arc.StartAngle.Value;
     }
     if (arc.EndAngle != null) {
      adj2 = (int)arc.EndAngle.Value;
     }
     DocxPictureStyle docxPictStyle = new DocxPictureStyle();
     if (arc.Style != null) {
      ParsePictureStyle(docxInfo, docxPrgShapes, arc.Style.Value, element, docxPictStyle, 0);
     }
     if (docxPictStyle.position == MsoPosition.msoPositionRelative) {
      docxDrawing.width = docxPictStyle.width;
      docxDrawing.height = docxPictStyle.height;
      docxDrawing.position = MsoPosition.msoPositionRelative;
     }
     // The drawing keeps the style's own z-index. The behind-text override below changes only the
     // local copy that decides whether to draw.
     docxDrawing.zIndex = docxPictStyle.zIndex;
     if (drawBehindText == 1) {
      docxPictStyle.zIndex = 1L;
     }
     // && binds tighter than ||, so the arc is drawn either when it is in front (z-index 0 or
     // more) and shapes are being drawn, or when it is inline during rendering. Hidden (vanish)
     // runs are never drawn.
     if (docxPictStyle.zIndex >= 0L && docxPrgShapes.drawShapes || docxPictStyle.position == MsoPosition.msoPositionRelative && docxInfo.flags.isRender != 0) {
      if (docxPrgShapes != null && !docxInfo.docxRunPr.vanish) {
       int ret = DrawVmlArc(docxInfo, docxPictStyle.left, docxPictStyle.top, docxPictStyle.width, docxPictStyle.height, adj1, adj2);
       if (ret != 1) {
        return ret;
       }
       // Only inline arcs use up space in the line, so the x cursor moves on by the drawing's
       // width after drawing.
       if (docxPictStyle.position == MsoPosition.msoPositionRelative && docxInfo.flags.isRender != 0) {
        AdvanceXPos(docxInfo, docxDrawing.width);
       }
      }
     }
     return 1;
    }
 
    /// <summary>
    /// Measures how tall a text box's content is, for use when the shape has to fit its text. It
    /// looks for the first TextBoxContent child and parses the textbox's own style for the name of
    /// a linked next box and the fit-to-text flag. fitShapeToText is only ever set to 1 here, so
    /// the caller must set it first. Measuring runs only when that flag is non-zero; -100 from
    /// LayoutTextBox is passed up, and the result is otherwise 1.
    /// </summary>
    internal static unsafe int MeasureTextBox(DocxInfo docxInfo, OpenXmlElement element, DocxPrgShapes docxPrgShapes, double* contentHeight, double shapeWidth, DocxPictureStyle pictStyle, int* fitShapeToText)
    {
     bool fitShape = true;
     V.TextBox textBox = (V.TextBox)element;
     OpenXmlElement firstElem = textBox.GetFirstChild<OpenXmlElement>();
     while (firstElem != null) {
      if (firstElem is W.TextBoxContent) {
       break;
      }
      firstElem = firstElem.NextSibling();
     }
     string nextTextbox = null;
     if (textBox.Style != null) {
      DocxPictureStyle pictStyle1 = new DocxPictureStyle();
      ParsePictureStyle(docxInfo, docxPrgShapes, textBox.Style.Value, element, pictStyle1, 1);
      if (pictStyle1.nextTextbox != null) {
       nextTextbox = pictStyle1.nextTextbox;
      }
      if (pictStyle1.fitShapeToText == fitShape) {
       *fitShapeToText = 1;
      }
     }
     W.TextBoxContent textBoxContent = null;
     // Empty content counts as missing, so layout gets a null first element.
     if (firstElem != null && firstElem.HasChildren) {
      textBoxContent = (W.TextBoxContent)firstElem;
     }
     OpenXmlElement nextElement = null;
     if (textBoxContent != null) {
      nextElement = textBoxContent.GetFirstChild<OpenXmlElement>();
     }
     if (*fitShapeToText != 0) {
      // LayoutTextBox moves the shared y cursor as it measures, so the cursor is saved here and
      // restored afterwards, leaving the flow where it was.
      double yPos = docxInfo.controls.yPos;
      if (LayoutTextBox(docxInfo, nextElement, docxPrgShapes, shapeWidth, pictStyle, nextTextbox, contentHeight, 1) == -100) {
       return -100;
      }
      docxInfo.controls.yPos = yPos;
     }
     return 1;
    }
 
    /// <summary>
    /// These three tests check bounds first, so an index past the end gives false rather than
    /// throwing.
    /// </summary>
    internal static bool IsPathSeparator(char[] path, int index)
    {
     return index < path.Length && ", ".IndexOf(path[index]) != -1;
    }
 
    internal static bool IsPathCommand(char[] path, int index)
    {
     return index < path.Length && "mlcxetrvnawq".IndexOf(path[index]) != -1;
    }
 
    /// <summary>
    /// Matches a unit's first letter. "c" and "e" count only when an "m" follows them, so a bare
    /// "c" or "e" is left for IsPathCommand as a command letter.
    /// </summary>
    internal static bool IsPathUnit(char[] path, int index)
    {
     if (index < path.Length) {
      foreach (char @char in "%cmipe".ToCharArray()) {
       if (path[index] == @char) {
        switch (path[index]) {
        case 'c':
        case 'e':
         int ind = index + 1;
         return ind < path.Length && path[ind] == 'm';
        default:
         return true;
        }
       }
      }
     }
     return false;
    }
 
    /// <summary>
    /// Reads nParamerters values from path, starting at curIndex, and returns the index just past
    /// what it consumed. Each token runs until a separator, which is consumed, or a command letter,
    /// which is left for the caller. A token that starts with "@" is looked up as an index into
    /// docxFormulas. Any other token goes through MeasureToPixels. A slot whose token is empty
    /// keeps its earlier value. For example, "10,20l" with two parameters fills 10 and 20 and
    /// returns the index of "l".
    /// </summary>
    internal static int ReadPathParameters(DocxInfo docxInfo, char[] path, int curIndex, int nParamerters, double[] paramerters, DocxWindows.DocxFormulas[] docxFormulas)
    {
     int nCurIndex = curIndex;
     for (int inParIndex = 0; inParIndex < nParamerters; ++inParIndex) {
      int isNumber = 0;
      double isFormulaRef = 0;
      string operationString=null;
      while (nCurIndex < path.Length) {
       if (IsPathSeparator(path, nCurIndex)) {
        ++nCurIndex;
        isNumber = 1;
        break;
       }
       if (IsPathCommand(path, nCurIndex)) {
        isNumber = 1;
        break;
       }
       // A unit takes two characters, its letter and the one after it, and both are added to the
       // token.
       if (IsPathUnit(path, nCurIndex)) {
        operationString += path[nCurIndex];
        char ch1 = path[++nCurIndex];
        operationString += ch1;
        ++nCurIndex;
        isNumber = 1;
       } else if (path[nCurIndex] == '@') {
        // "@" may only begin a token. A second "@", or one after digits, ends the current token so
        // that the next parameter starts from it.
        if (isFormulaRef == 0 && (operationString == null || (operationString != null && operationString.Equals("")))) {
         operationString += path[nCurIndex];
         ++nCurIndex;
         isFormulaRef = 1;
         isNumber = 1;
        } else {
         break;
        }
       } else {
        operationString += path[nCurIndex];
        ++nCurIndex;
        isNumber = 1;
       }
      }
      // The characters after "@" are parsed as a formula index, and an index outside the table
      // leaves the parameter unchanged.
      if (docxFormulas != null && operationString != null && operationString.Length > 0 && operationString[0] == '@') {
       char[] valueArray = new char[20];
       int valueLen = operationString.Length;
       if (valueLen - 1 <= valueArray.Length) {
        operationString.CopyTo(1, valueArray, 0, valueLen-1);
        var index = Convert.ToInt32(new string(valueArray));
        if (index >= 0 && docxFormulas.Length > index) {
         paramerters[inParIndex] = docxFormulas[index].formulaValue;
        }
       }
      } else if (isNumber == 1 && operationString != null) {
       paramerters[inParIndex] = MeasureToPixels(docxInfo, operationString);
      }
     }
     return nCurIndex;
    }
 
    /// <summary>
    /// Adds a text box to the end of the singly linked list kept in docxInfo.docxTextBox. first and
    /// last are kept in step: the first node added is both first and last. Each node stores the
    /// element and the name of its linked next box, and the result is always 1.
    /// </summary>
    internal static int AddTextBox(DocxInfo docxInfo, OpenXmlElement element, string nextTextbox)
    {
     if (docxInfo.docxTextBox.first == null) {
      DocxTextBox docxTextBox = new DocxTextBox();
      docxInfo.docxTextBox.last = docxTextBox;
      docxInfo.docxTextBox.first = docxTextBox;
      docxInfo.docxTextBox.last.next = null;
     } else {
      docxInfo.docxTextBox.last.next = new DocxTextBox();
      docxInfo.docxTextBox.last = docxInfo.docxTextBox.last.next;
     }
     docxInfo.docxTextBox.last.id = nextTextbox;
     docxInfo.docxTextBox.last.element = element;
     return 1;
    }
 
    /// <summary>
    /// Returns a point on an ellipse-like curve around (x, y) for an angle in degrees. The angle is
    /// folded into 0–90 and its quadrant is remembered. The radius is a straight-line blend from
    /// majorAxes at 0° to minorAxes at 90°, and the folded offsets are then signed by quadrant. For
    /// example, 135° folds to 45° in area 2, which gives radius (major+minor)/2, with x to the
    /// right of the center and y above it.
    /// </summary>
    internal static unsafe void GetEllipsePoint(double ang, double x, double y, double majorAxes, double minorAxes, L_POINTD* centerPoint)
    {
     int insertArea = 1;
     double angle = ang;
     if (ang >= 0.0) {
      if (ang > 90.0 && ang <= 180.0) {
       angle = 180.0 - ang;
       insertArea = 2;
      } else if (ang > 180.0 && ang < 270.0) {
       angle = ang - 180.0;
       insertArea = 3;
      } else if (ang >= 270.0 && ang < 360.0) {
       angle = 360.0 - ang;
       insertArea = 4;
      }
     } else {
      ang += 360.0;
      angle = ang;
      if (ang > 90.0 && ang < 180.0) {
       angle = 180.0 - ang;
       insertArea = 2;
      } else if (ang > 180.0 && ang < 270.0) {
       angle = ang - 180.0;
       insertArea = 3;
      } else if (ang > 270.0 && ang < 360.0) {
       angle = 360.0 - ang;
       insertArea = 4;
      }
     }
     // xAngle comes out as radius times |cos(angle)|, so the point always lies exactly newAxes
     // away from the center.
     double newAxes = majorAxes - (majorAxes - minorAxes) / 90.0 * angle;
     double yAngle = Math.Sin(angle * 0.0174532925) * newAxes;
     double xAngle = Math.Sqrt(Math.Pow(newAxes, 2) - Math.Pow(yAngle, 2));
     if (insertArea == 1) {
      centerPoint->x = x - xAngle;
      centerPoint->y = y - yAngle;
     } else if (insertArea == 3) {
      centerPoint->x = xAngle + x;
      centerPoint->y = yAngle + y;
     } else if (insertArea == 2) {
      centerPoint->x = xAngle + x;
      centerPoint->y = y - yAngle;
     } else if (insertArea == 4) {
      centerPoint->x = x - xAngle;
      centerPoint->y = yAngle + y;
     }
    }
 
    /// <summary>
    /// Truncated length of a 3-component vector. For example, (3, 4, 0) gives 5.
    /// </summary>
    internal static int VectorLength(int v, int p1, int p2)
    {
     return (int)Math.Sqrt(Math.Pow(v, 2) + Math.Pow(p1, 2) + Math.Pow(p2, 2));
    }
 
    /// <summary>
    /// Computes p2 * sqrt(1 - (v/p1)²), truncated. For example, v 3, p1 5, p2 10 gives 10 * 0.8 =
    /// 8. A zero p1 returns 0 instead of dividing by zero.
    /// </summary>
    internal static int EllipseFormula(int v, int p1, int p2)
    {
     if (p1 == 0) {
      return 0;
     }
     return (int)(Math.Sqrt(1 - Math.Pow(v / (double)p1, 2)) * p2);
    }
 
    /// <summary>
    /// Works out every formula of the shapetype in table order. Operands are resolved by
    /// GetFormulaOperand against the shape size, position, adjust values and the formula table
    /// itself, so a formula can use the results of earlier ones. Missing operands count as 0.
    /// Angles are fixed-point degrees scaled by 65536, and results are truncated to int. The result
    /// is always 1.
    /// </summary>
    internal static int EvaluateFormulas(DocxInfo docxInfo, DocxShapeProp shapeProp, DocxShapeType shapeType, double width, double height, double x, double y)
    {
     for (int i = 0; i < shapeType.formulasCount; ++i) {
      int v = 0;
      int p1 = 0;
      int p2 = 0;
      if (shapeType.formulasStruct[i].v != null) {
       v = GetFormulaOperand(docxInfo, shapeType.formulasStruct[i].v, width, height, x, y, shapeProp, shapeType.adjustArray, shapeType.formulasStruct);
      }
      if (shapeType.formulasStruct[i].p1 != null) {
       p1 = GetFormulaOperand(docxInfo, shapeType.formulasStruct[i].p1, width, height, x, y, shapeProp, shapeType.adjustArray, shapeType.formulasStruct);
      }
      if (shapeType.formulasStruct[i].p2 != null) {
       p2 = GetFormulaOperand(docxInfo, shapeType.formulasStruct[i].p2, width, height, x, y, shapeProp, shapeType.adjustArray, shapeType.formulasStruct);
      }
      DocxFormulas fomula = shapeType.formulasStruct[i];
      switch (fomula.operation) {
      case (int)enumOperation.enumOperationVal:
       fomula.formulaValue = v;
       break;
      case (int)enumOperation.enumOperationSum:
       fomula.formulaValue = p1 - p2 + v;
       break;
      // prod computes p1*v/p2 in floating point and then truncates, for example 10*3/4 = 7.5
      // becomes 7. A zero divisor gives 0.
      case (int)enumOperation.enumOperationProd:
       double formulaProd = 0.0;
       if (p2 != 0) {
        formulaProd = p1 * v / (double)p2;
       }
       fomula.formulaValue = (int)formulaProd;
       break;
      case (int)enumOperation.enumOperationMid:
       fomula.formulaValue = (p1 + v) / 2;
       break;
      case (int)enumOperation.enumOperationAbs:
       int fa;
       if (v < 0) {
        fa = -v;
       } else {
        fa = v;
       }
       fomula.formulaValue = fa;
       break;
      case (int)enumOperation.enumOperationMin:
       int fmin;
       if (v >= p1) {
        fmin = p1;
       } else {
        fmin = v;
       }
       fomula.formulaValue = fmin;
       break;
      case (int)enumOperation.enumOperationMax:
       int fmax;
       if (v <= p1) {
        fmax = p1;
       } else {
        fmax = v;
       }
       fomula.formulaValue = fmax;
       break;
      // if picks p2 when v is zero or negative and p1 otherwise.
      case (int)enumOperation.enumOperationIf:
       int fi;
       if (v <= 0) {
        fi = p2;
       } else {
        fi = p1;
       }
       fomula.formulaValue = fi;
       break;
      case (int)enumOperation.enumOperationMod:
       shapeType.formulasStruct[i].formulaValue = VectorLength(v, p1, p2);
       break;
      case (int)enumOperation.enumOperationAtan2:
       // atan2 turns radians into degrees and then into the 65536-per-degree fixed-point form, so
       // 45° becomes 2949120.
       fomula.formulaValue = (int)(Math.Atan2(p1, v) / 0.017453292519943295 * 65536);
       break;
      case (int)enumOperation.enumOperationSin:
       fomula.formulaValue = (int)(Math.Sin(p1 / 65536 * 0.017453292519943295) * v);
       break;
      case (int)enumOperation.enumOperationCos:
       fomula.formulaValue = (int)(Math.Cos(p1 / 65536 * 0.017453292519943295) * v);
       break;
      case (int)enumOperation.enumOperationCosAtan2:
       fomula.formulaValue = (int)(Math.Cos(Math.Atan2(p2, p1)) * v);
       break;
      case (int)enumOperation.enumOperationSinAtan2:
       fomula.formulaValue = (int)(Math.Sin(Math.Atan2(p2, p1)) * v);
       break;
      case (int)enumOperation.enumOperationSqrt:
       fomula.formulaValue = (int)Math.Sqrt(v);
       break;
      case (int)enumOperation.enumOperationSumAngle:
       fomula.formulaValue = (p1 - p2) * 65536 + v;
       break;
      case (int)enumOperation.enumOperationEllipse:
       shapeType.formulasStruct[i].formulaValue = EllipseFormula(v, p1, p2);
       break;
      case (int)enumOperation.enumOperationTan:
       fomula.formulaValue = (int)(Math.Tan(p1 / 65536 * 0.017453292519943295) * v);
       break;
      // Unknown operations, including those ParseFormulaOperation could not name, give 0.
      default:
       fomula.formulaValue = 0;
       break;
      }
     }
     return 1;
    }
 
    /// <summary>
    /// Maps a VML formula keyword to its enumOperation code. The match is exact and case-sensitive,
    /// and any unmatched word returns enumOperationUnknown.
    /// </summary>
    internal static int ParseFormulaOperation(string operationString)
    {
     if (operationString.Equals("val")) {
      return (int)enumOperation.enumOperationVal;
     }
     if (operationString.Equals("sum")) {
      return (int)enumOperation.enumOperationSum;
     }
     if (operationString.Equals("prod")) {
      return (int)enumOperation.enumOperationProd;
     }
     if (operationString.Equals("mid")) {
      return (int)enumOperation.enumOperationMid;
     }
     if (operationString.Equals("abs")) {
      return (int)enumOperation.enumOperationAbs;
     }
     if (operationString.Equals("min")) {
      return (int)enumOperation.enumOperationMin;
     }
     if (operationString.Equals("max")) {
      return (int)enumOperation.enumOperationMax;
     }
     if (operationString.Equals("if")) {
      return (int)enumOperation.enumOperationIf;
     }
     if (operationString.Equals("mod")) {
      return (int)enumOperation.enumOperationMod;
     }
     if (operationString.Equals("atan2")) {
      return (int)enumOperation.enumOperationAtan2;
     }
     if (operationString.Equals("sin")) {
      return (int)enumOperation.enumOperationSin;
     }
     if (operationString.Equals("cos")) {
      return (int)enumOperation.enumOperationCos;
     }
     if (operationString.Equals("cosatan2")) {
      return (int)enumOperation.enumOperationCosAtan2;
     }
     if (operationString.Equals("sinatan2")) {
      return (int)enumOperation.enumOperationSinAtan2;
     }
     if (operationString.Equals("sqrt")) {
      return (int)enumOperation.enumOperationSqrt;
     }
     if (operationString.Equals("sumangle")) {
      return (int)enumOperation.enumOperationSumAngle;
     }
     if (operationString.Equals("ellipse")) {
      return (int)enumOperation.enumOperationEllipse;
     }
     return operationString.Equals("tan") ? (int)enumOperation.enumOperationTan : (int)enumOperation.enumOperationUnknown;
    }
 
    /// <summary>
    /// Gives the shapetype a new table of 128 empty formula entries. Each f element's equation is
    /// then split on spaces into an operation and up to three operands, v, p1 and p2, stored as
    /// text for EvaluateFormulas. Entries are written at formulasCount, which goes up by one per
    /// formula. Formulas beyond the table's size are skipped, and other child elements are ignored.
    /// </summary>
    internal static int ReadFormulas(DocxShapeType shapeType, OpenXmlElement element)
    {
     OpenXmlElement firstElem = element.FirstChild;
     shapeType.formulasStruct = new DocxFormulas[128];
     for (int i = 0; i < 128; ++i) {
      shapeType.formulasStruct[i] = new DocxFormulas();
     }
     if (shapeType.formulasStruct == null) {
      return -1;
     }
     while (firstElem != null) {
      if (firstElem is V.Formula && shapeType.formulasCount < shapeType.formulasStruct.Length) {
       string[] formula = SplitValue(((V.Formula)firstElem).Equation.Value, " ");
       if (formula.Length >= 1) {
        shapeType.formulasStruct[shapeType.formulasCount].operation = ParseFormulaOperation(formula[0]);
       }
       if (formula.Length >= 2) {
        shapeType.formulasStruct[shapeType.formulasCount].v = formula[1];
       }
       if (formula.Length >= 3) {
        shapeType.formulasStruct[shapeType.formulasCount].p1 = formula[2];
       }
       if (formula.Length >= 4) {
        shapeType.formulasStruct[shapeType.formulasCount].p2 = formula[3];
       }
       ++shapeType.formulasCount;
      }
      firstElem = firstElem.NextSibling();
     }
     return 1;
    }
 
    internal static void ReadShapeTypes(DocxInfo docxInfo)
    {
     // Only shapetypes under the main document body are read. Headers, footers and other parts are
     // not scanned here.
     IEnumerable<V.Shapetype> shapeTypes = docxInfo.docPart.Document.Body.Descendants<V.Shapetype>();
     // The descendants are copied into a list first, so ReadShapeType runs over a fixed set instead of a live
     // query of the tree.
     foreach (OpenXmlElement item in new List<V.Shapetype>(shapeTypes)) {
      ReadShapeType(docxInfo, item);
     }
    }
 
    /// <summary>
    /// Comparator for ints behind raw pointers. It returns a negative, zero or positive difference,
    /// the usual contract for sort callbacks.
    /// </summary>
    internal static unsafe int CompareInts(void* a, void* b)
    {
     return (*(int*)a - *(int*)b);
    }
 
    /// <summary>
    /// Draws the current section's page borders as four lines. Border spacing is in points and is
    /// turned into device units with MulDiv(space, DPI, 72). For example, 24 pt at 96 DPI is 32
    /// units. Here width and height stand for the right and bottom edge coordinates. Sides are
    /// drawn top, left, right, bottom, each only if it has a border, and -100 from any side stops
    /// the rest. Otherwise the result is 1.
    /// </summary>
    internal static unsafe int DrawPageBorder(DocxInfo docxInfo)
    {
     double height, width, x, y;
     DocxSectPr sectPr = docxInfo.curSectPr;
     width = sectPr.pageWidth;
     height = sectPr.pageHeight;
     // When pageSpace is set, spacing is measured inward from the page edge. Otherwise it is
     // measured outward from the text margins, for example marginLeft 96 minus 32 puts the left
     // border at 64.
     if (sectPr.pageBorders.pageSpace == (int)enumBoolean.enumTrue) {
      x = MulDiv(sectPr.pageBorders.left.space, docxInfo.pageDPI, 72.0);
      y = MulDiv(docxInfo.curSectPr.pageBorders.top.space, docxInfo.pageDPI, 72.0);
      width -= MulDiv(docxInfo.curSectPr.pageBorders.right.space, docxInfo.pageDPI, 72.0);
      height -= MulDiv(docxInfo.curSectPr.pageBorders.bottom.space, docxInfo.pageDPI, 72.0);
     } else {
      x = sectPr.marginLeft - MulDiv(sectPr.pageBorders.left.space, docxInfo.pageDPI, 72.0);
      DocxSectPr sectPr1 = docxInfo.curSectPr;
      y = sectPr1.marginTop - MulDiv(sectPr1.pageBorders.top.space, docxInfo.pageDPI, 72.0);
      DocxSectPr sectPr2 = docxInfo.curSectPr;
      width -= sectPr2.marginRight - MulDiv(sectPr2.pageBorders.right.space, docxInfo.pageDPI, 72.0);
      sectPr = docxInfo.curSectPr;
      height -= sectPr.marginBottom - MulDiv(sectPr.pageBorders.bottom.space, docxInfo.pageDPI, 72.0);
     }
     if (docxInfo.curSectPr.pageBorders.top.haveBorder != 0 && LfDrawDmBorder(docxInfo.engineDispatch, docxInfo.curSectPr.pageBorders.top, x, y, width, y, docxInfo, BorderSide.BorderTop) == -100) { // Top
      return -100;
     }
     if (docxInfo.curSectPr.pageBorders.left.haveBorder != 0 && LfDrawDmBorder(docxInfo.engineDispatch, docxInfo.curSectPr.pageBorders.left, x, y, x, height, docxInfo, BorderSide.BorderLeft) == -100) { // Left
      return -100;
     }
     if (docxInfo.curSectPr.pageBorders.right.haveBorder != 0 && LfDrawDmBorder(docxInfo.engineDispatch, docxInfo.curSectPr.pageBorders.right, width, y, width, height, docxInfo, BorderSide.BorderRight) == -100) { // Right
      return -100;
     }
     if (docxInfo.curSectPr.pageBorders.bottom.haveBorder != 0 && LfDrawDmBorder(docxInfo.engineDispatch, docxInfo.curSectPr.pageBorders.bottom, x, height, width, height, docxInfo, BorderSide.BorderBottom) == -100) { // Bottom
      return -100;
     }
     return 1;
    }
 
    /// <summary>
    /// Maps a theme font slot to a font name. Bidi and East Asian slots both give the theme's cs
    /// name, and ASCII and high-ANSI slots give its latin name. Any other value falls back to
    /// defFont.
    /// </summary>
    internal static string GetThemeFont(DocxInfo docxInfo, W.ThemeFontValues themeFontValue, string defFont)
    {
     switch (themeFontValue) {
     case W.ThemeFontValues.MajorBidi:
      return docxInfo.docxThemeFonts.major.cs;
     case W.ThemeFontValues.MajorEastAsia:
      return docxInfo.docxThemeFonts.major.cs;
     case W.ThemeFontValues.MajorAscii:
      return docxInfo.docxThemeFonts.major.latin;
     case W.ThemeFontValues.MajorHighAnsi:
      return docxInfo.docxThemeFonts.major.latin;
     case W.ThemeFontValues.MinorBidi:
      return docxInfo.docxThemeFonts.minor.cs;
     case W.ThemeFontValues.MinorEastAsia:
      return docxInfo.docxThemeFonts.minor.cs;
     case W.ThemeFontValues.MinorAscii:
      return docxInfo.docxThemeFonts.minor.latin;
     case W.ThemeFontValues.MinorHighAnsi:
      return docxInfo.docxThemeFonts.minor.latin;
     default:
      return defFont;
     }
    }
 
    /// <summary>
    /// Reverses the byte scrambling of an embedded font in place. The key string loses its hyphens
    /// and braces and is read as 32 hex digits, which make 16 key bytes. The first 32 bytes of
    /// fontData are XORed with those key bytes taken from last to first, twice over: byte 0 uses
    /// key byte 15, byte 15 uses key byte 0, and byte 16 uses key byte 15 again. fontData must hold
    /// at least 32 bytes.
    /// </summary>
    internal static void UnscrambleFont(byte[] fontData, string guid)
    {
     guid = guid.Replace("-", "");
     guid = guid.Replace("}", "");
     guid = guid.Replace("{", "");
     byte[] bytes = new byte[16];
     for (int j = 0; j < bytes.Length; j++) {
      bytes[j] = Convert.ToByte(guid.Substring(j * 2, 2), 16);
     }
     for (int i = 0; i < 32; i++) {
      int guidOffset = bytes.Length;
      fontData[i] = (byte) ((uint) bytes[guidOffset - i % guidOffset - 1] ^ fontData[i]);
     }
    }
    }
