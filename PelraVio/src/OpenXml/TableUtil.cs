/*
 * Builds and edits WordprocessingML table content through the Open XML SDK. It creates cells whose
 * text becomes one paragraph per line, rewrites a cell's text while keeping the formatting of its
 * first paragraph and run, and finds cells by 1-based position in a row. It also marks header
 * rows, draws a diagonal cell border, restyles the runs of a cell, and embeds base64 images as
 * inline pictures. Creating a cell and setting its text share one path: DoSetCellText splits the
 * lines, AppendParagraph builds each paragraph, and CreateRun builds the run. Every row-based
 * method finds its cell through GetCell, which returns null for an index it cannot match. The
 * class holds no state, and an image paragraph is only returned, so the caller must still insert
 * it into the document.
 */
using System;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using System.IO;
using System.Drawing;

namespace PelraVio.OpenXml
{
    /// <summary>
    /// Stateless helpers; each method works only on the elements and parts passed to it.
    /// </summary>
    static class TableUtil
    {
        #region CreateCell...
        /// <summary>
        /// The cell gets vertically centred cell properties first, and its paragraphs come after
        /// them, which is the order the schema needs for a table cell. A null or empty text still
        /// yields one empty paragraph, so the cell always has the block content WordprocessingML
        /// requires.
        /// </summary>
        public static TableCell CreateCell(string text)
        {
            TableCell tableCell = new TableCell();
            TableCellProperties tableCellProperties = new TableCellProperties();
            tableCell.Append(tableCellProperties);

            TableCellVerticalAlignment tableCellVerticalAlignment = new TableCellVerticalAlignment() { Val = TableVerticalAlignmentValues.Center };

            tableCellProperties.Append(tableCellVerticalAlignment);

            DoSetCellText(text, tableCell);
            return tableCell;
        }

        /// <summary>
        /// Splitting on the character array breaks on every single CR or LF, not on the CRLF pair.
        /// For example, "a\r\nb" gives "a", "", "b", so it becomes three paragraphs with an empty
        /// one in the middle, while "a\nb" gives two.
        /// </summary>
        static void DoSetCellText(string text, TableCell c,ParagraphProperties parProp=null,RunProperties runProp=null)
        {
            string[] lines;
            if (text == null)
            {
                // A null text still produces one paragraph, so the cell is never left without
                // content.
                lines = new string[] { "" };
            }
            else
            {
                lines = text.Split("\r\n".ToCharArray());
            }
            foreach (string line in lines)
            {
                AppendParagraph(c, line, parProp, runProp);
            }
        }

        /// <summary>
        /// The paragraph is attached to the cell before it is filled, so the paragraphs keep the
        /// order of the lines.
        /// </summary>
        private static void AppendParagraph(TableCell c, string text, ParagraphProperties parProp, RunProperties runProp)
        {
            Paragraph p = new Paragraph();
            c.Append(p);


            if (parProp != null)
            {
                // An Open XML element can have only one parent, and the same properties are
                // applied to every line. Each paragraph therefore gets its own clone; appending
                // the shared instance a second time would throw.
                p.Append(parProp.Clone() as ParagraphProperties);
            }
            // With no run properties given, CreateRun supplies its default font hint. Otherwise
            // the run gets its own clone, for the same single-parent reason as the paragraph
            // properties.
            Run run = CreateRun(text ?? "", runProp != null ? runProp.Clone() as RunProperties : null);
            p.Append(run);
        }

        /// <summary>
        /// The bold flag sets bold on the paragraph mark and on the text run. The whole text goes
        /// into a single run, so line breaks are not split into separate paragraphs.
        /// </summary>
        public static TableCell CreateCellCenter(string text,bool bold)
        {
            TableCell cell=new TableCell();
            
            TableCellProperties tableCellProperties = new TableCellProperties();
            cell.Append(tableCellProperties);

            TableCellVerticalAlignment tableCellVerticalAlignment = new TableCellVerticalAlignment() { Val = TableVerticalAlignmentValues.Center };
            tableCellProperties.Append(tableCellVerticalAlignment);

            Paragraph paragraph = new Paragraph();

            ParagraphProperties paragraphProperties = new ParagraphProperties();
            Justification justification1 = new Justification() { Val = JustificationValues.Center };
            paragraphProperties.Append(justification1);

            if (bold)
            {
                ParagraphMarkRunProperties paragraphMarkRunProperties = new ParagraphMarkRunProperties();
                Bold bold1 = new Bold();
                paragraphMarkRunProperties.Append(bold1);
                paragraphProperties.Append(paragraphMarkRunProperties);
            }
            paragraph.Append(paragraphProperties);
            cell.Append(paragraph);

            // CreateRun is called without properties, so the run always gets a fresh
            // RunProperties. That is why GetFirstChild below never returns null here.
            Run run = CreateRun(text);
            if (bold)
            {
                // Bold is appended after the RunFonts that CreateRun created, which keeps the
                // schema order of the run properties.
                run.GetFirstChild<RunProperties>().Append(new Bold());
            }
            paragraph.Append(run);
            return cell;
        }
        #endregion CreateCell...

        #region SetCellText
        /// <summary>
        /// The formatting is read from the first paragraph and its first run only, and every new
        /// line reuses it. Formatting on later paragraphs or runs is lost. If the cell has no
        /// paragraph, the new runs get CreateRun's default font hint and no paragraph properties.
        /// </summary>
        public static void SetCellText(TableCell cell, string text)
        {
            Paragraph p = cell.GetFirstChild<Paragraph>();
            ParagraphProperties prop = null;
            RunProperties runProp = null;
            if (p != null)
            {
                prop = p.GetFirstChild<ParagraphProperties>();
                Run run = p.GetFirstChild<Run>();
                if (run != null)
                {
                    runProp = run.GetFirstChild<RunProperties>();
                }
            }
            // Only direct paragraph children are removed, so the cell properties and any nested
            // tables stay, and the new paragraphs are appended after them. The captured property
            // elements still belong to the removed paragraphs, which is why AppendParagraph clones
            // them rather than moving them.
            cell.RemoveAllChildren<Paragraph>();
            DoSetCellText(text, cell, prop, runProp);
        }
        #endregion SetCellText

        #region GetCellText
        /// <summary>
        /// InnerText joins the text of all paragraphs with no separator between them. A cell
        /// written with "a\nb" therefore reads back as "ab". The cell must not be null.
        /// </summary>
        public static string GetCellText(TableCell cell)
        {
            return cell.InnerText;
        }

        /// <summary>
        /// The index is 1-based and counts only direct TableCell children, skipping elements such
        /// as TableRowProperties. For example, with children trPr, tc, tc and cell = 2, k becomes 1
        /// at the first tc and 2 at the second, which is returned. An index of 0 or less, or one
        /// past the last cell, yields null.
        /// </summary>
        public static TableCell GetCell(TableRow row, int cell)
        {
            int k = 0;
            for (int i = 0; i < row.ChildElements.Count; i++)
            {
                if (row.ChildElements[i] is TableCell)
                {
                    k++;
                }
                // The check runs after the increment, so a match always happens on the cell that
                // just raised k to the requested index. The cast then never turns a cell into
                // null.
                if (k == cell)
                {
                    return row.ChildElements[i] as TableCell;
                }
            }
            return null;
        }

        /// <summary>
        /// An index that GetCell cannot match leaves the row unchanged without any error.
        /// </summary>
        public static void SetCellText(TableRow row, int cell, string text)
        {
            TableCell c=GetCell(row, cell);
            if (c != null)
            {
                SetCellText(c, text);
            }
        }
        #endregion GetCellText

        #region CreateRun
        /// <summary>
        /// The run properties are appended before the text, because the schema requires rPr to be
        /// the first child of a run. When no properties are passed, the default only adds an
        /// EastAsia font hint.
        /// </summary>
        public static Run CreateRun(string text,RunProperties runProperties=null)
        {
            Run run = new Run();

            Text runText = new Text();
            runText.Text = text;

            if (runProperties==null)
            {
                runProperties = new RunProperties();
                RunFonts runFonts = new RunFonts() { Hint = FontTypeHintValues.EastAsia };

                runProperties.Append(runFonts);
            }

            run.Append(runProperties);
            run.Append(runText);

            return run;
        }
        #endregion CreateRun

        #region SetTableHead
        /// <summary>
        /// The TableHeader element marks the row as a header row that Word repeats at the top of
        /// each page the table spans. Existing row properties and an existing TableHeader are
        /// reused, so calling this again changes nothing.
        /// </summary>
        public static void SetTableHead(TableRow row)
        {
            TableRowProperties rp = row.GetFirstChild<TableRowProperties>();
            if (rp == null)
            {
                rp = new TableRowProperties();
                // The row properties go before the cells, as the schema orders them.
                row.TableRowProperties = rp;
            }

            TableHeader th = rp.GetFirstChild<TableHeader>();
            if (th == null)
            {
                th = new TableHeader();
                rp.Append(th);
            }
        }
        #endregion SetTableHead

        #region TopRightToBottomLeftCell

        /// <summary>
        /// Draws a single diagonal line from the cell's top-right corner to its bottom-left corner.
        /// The column index is 1-based as in GetCell, and an unmatched index does nothing.
        /// </summary>
        public static void TopRightToBottomLeftCell(TableRow row, int col)
        {
            TableCell cell = GetCell(row, col);
            if (cell != null)
            {
                TableCellProperties tcp = cell.GetFirstChild<TableCellProperties>();
                if (tcp == null)
                {
                    tcp = new TableCellProperties();
                    // Setting the properties through the typed property places them first in the
                    // cell, ahead of its paragraphs, as the schema orders them.
                    cell.TableCellProperties = tcp;
                }

                // An existing border container is reused, so calling this twice on the same cell
                // replaces the diagonal rather than adding a second borders element. A new one
                // takes its place in schema order, before properties such as vertical alignment.
                TableCellBorders borders = tcp.GetFirstChild<TableCellBorders>();
                if (borders == null)
                {
                    borders = new TableCellBorders();
                    tcp.TableCellBorders = borders;
                }
                // Any earlier diagonal is removed, so the cell ends up with exactly one after each
                // call.
                borders.RemoveAllChildren<TopRightToBottomLeftCellBorder>();

                // Border size is measured in eighths of a point, so a size of 4 gives a half-point
                // line. A space of 0 puts the line flush with the cell edge, and the color auto
                // leaves the line color to the application.
                TopRightToBottomLeftCellBorder topRightToBottomLeftCellBorder1 =
                    new TopRightToBottomLeftCellBorder() { Val = BorderValues.Single,Color="auto",Size=4,Space=0 };
                borders.Append(topRightToBottomLeftCellBorder1);
            }
        }
        #endregion TopRightToBottomLeftCell

        /// <summary>
        /// GetCell returns null for an unmatched index, so n must name an existing cell.
        /// GetCellText reads InnerText from the cell it is given.
        /// </summary>
        public static string GetCellText(TableRow tableRow, int n)
        {
            return GetCellText(GetCell(tableRow, n));
        }

        /// <summary>
        /// Every run found directly in the cell's direct paragraphs gets Times New Roman italic.
        /// Runs inside hyperlinks or nested tables are not reached.
        /// </summary>
        public static void SetTestValCell(TableRow tableRow, int col)
        {
            TableCell cell = GetCell(tableRow, col);

            if (cell != null)
            {
                foreach (Paragraph p in cell.Elements<Paragraph>())
                {
                    foreach (Run r in p.Elements<Run>())
                    {
                        RunProperties rp = r.GetFirstChild<RunProperties>();
                        if (rp == null)
                        {
                            rp = new RunProperties();
                            // The new properties are prepended because rPr must come before the
                            // run's text.
                            r.PrependChild(rp);
                        }
                        // All earlier run formatting is cleared, including bold, size and the East
                        // Asia hint, so only the font and italic remain. The font is set for the
                        // Ascii and HighAnsi ranges only, so East Asian text keeps its inherited
                        // font.
                        rp.RemoveAllChildren();
                        RunFonts runFonts = new RunFonts() { Ascii = "Times New Roman",HighAnsi= "Times New Roman", };
                        Italic italic1 = new Italic();
                        rp.Append(runFonts);
                        rp.Append(italic1);
                    }
                }
            }
        }

        #region CreateImageParagraph
        // Adds the image as an ImagePart and returns a paragraph showing it.
        public static Paragraph CreateImageParagraph(MainDocumentPart mainPart,string imageBase64Data,int w,int h)
        {
            // The base64 text is decoded once here only to find the image format. Invalid base64
            // throws a FormatException, and data that System.Drawing cannot read as an image makes
            // FromStream throw.
            MemoryStream imageStream = new MemoryStream(Convert.FromBase64String(imageBase64Data));
            Image img=Image.FromStream(imageStream);

            // A format that matches none of the branches below is stored as a PNG part.
            ImagePartType type=ImagePartType.Png;
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                type = ImagePartType.Jpeg;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                type = ImagePartType.Jpeg;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
            {
                type = ImagePartType.Png;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
            {
                type = ImagePartType.Gif;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
            {
                type = ImagePartType.Bmp;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf))
            {
                type = ImagePartType.Emf;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
            {
                type = ImagePartType.Tiff;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Icon))
            {
                type = ImagePartType.Icon;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
            {
                type = ImagePartType.Wmf;
            }

            // Adding the part also creates its relationship from the main part, and that
            // relationship id is what the picture later refers to.
            ImagePart imagePart = mainPart.AddImagePart(type);

            // The bytes are decoded again into a fresh stream at position 0. The first stream is
            // left to the Image, which has already read from it.
            MemoryStream dataStream = new MemoryStream(Convert.FromBase64String(imageBase64Data));
            imagePart.FeedData(dataStream);

            // Converts points to EMUs: 914400 EMUs per inch and 72 points per inch, so 1 point is
            // 12700 EMUs. A 100-point width gives 100 * 914400 / 72 = 1270000. The product is
            // computed in long before division, so a size above about 2348 points does not overflow.
            int wEmus = (int)(w * 914400L / 72);
            int hEmus = (int)(h * 914400L / 72);

            // The relationship id from the main part is what the blip embeds, which links the
            // drawing to the image bytes. The count of image parts gives each drawing its own id.
            return GenerateImageParagraph(mainPart.GetIdOfPart(imagePart), wEmus, hEmus, string.Empty, (uint)mainPart.ImageParts.Count());
            
        }

        // Builds a centred paragraph holding the inline picture.
        private static Paragraph GenerateImageParagraph(string relationshipId, int w,int h, string picName, uint id)
        {
            // The rsid attributes are fixed values that are the same for every image paragraph
            // built here.
            Paragraph paragraph = new Paragraph() { RsidParagraphAddition = "000719A4", RsidRunAdditionDefault = "00E830B5" };

            ParagraphProperties paragraphProperties = new ParagraphProperties();

            // Centre justification puts the picture in the middle of the paragraph.
            Justification justification1 = new Justification() { Val = JustificationValues.Center };

            paragraphProperties.Append(justification1);

            Run run = new Run();

            RunProperties runProperties = new RunProperties();
            NoProof noProof1 = new NoProof();

            runProperties.Append(noProof1);

            Drawing drawing1 = new Drawing();

            // An inline drawing sits in the text line like a character, with no wrapping
            // distances.
            DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline inline1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline() { DistanceFromTop = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)0U, DistanceFromRight = (UInt32Value)0U };
            // The extent here and the Extents in the shape transform below carry the same EMU
            // size. This is the size the picture is shown at.
            DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent() { Cx = w, Cy = h };
            DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent effectExtent1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent() { LeftEdge = 0L, TopEdge = 0L, RightEdge = 2540L, BottomEdge = 0L };
            // Each picture is given its own drawing id.
            DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties docProperties2 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties() { Id = (UInt32Value)id, Name = picName };

            DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties nonVisualGraphicFrameDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties();

            // NoChangeAspect asks the editing application to keep the aspect ratio when the
            // picture is resized.
            DocumentFormat.OpenXml.Drawing.GraphicFrameLocks graphicFrameLocks1 = new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks() { NoChangeAspect = true };
            graphicFrameLocks1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            nonVisualGraphicFrameDrawingProperties1.Append(graphicFrameLocks1);

            DocumentFormat.OpenXml.Drawing.Graphic graphic1 = new DocumentFormat.OpenXml.Drawing.Graphic();
            graphic1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // This URI tells readers that the graphic data holds a pic:pic element.
            DocumentFormat.OpenXml.Drawing.GraphicData graphicData1 = new DocumentFormat.OpenXml.Drawing.GraphicData() { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" };

            DocumentFormat.OpenXml.Drawing.Pictures.Picture picture1 = new DocumentFormat.OpenXml.Drawing.Pictures.Picture();
            picture1.AddNamespaceDeclaration("pic", "http://schemas.openxmlformats.org/drawingml/2006/picture");

            DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties nonVisualPictureProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties();
            // The inner picture id and name are the same for every picture. Only the DocProperties
            // id above differs between drawings.
            DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties nonVisualDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties() { Id = (UInt32Value)0U, Name = "topRight.png" };
            DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties nonVisualPictureDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties();

            nonVisualPictureProperties1.Append(nonVisualDrawingProperties1);
            nonVisualPictureProperties1.Append(nonVisualPictureDrawingProperties1);
            DocumentFormat.OpenXml.Drawing.Pictures.BlipFill blipFill1 = new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill();
            // Embed holds the relationship id of the image part, so the picture shows the bytes
            // fed into that part.
            DocumentFormat.OpenXml.Drawing.Blip blip1 = new DocumentFormat.OpenXml.Drawing.Blip() { Embed = relationshipId };

            DocumentFormat.OpenXml.Drawing.BlipExtensionList blipExtensionList1 = new DocumentFormat.OpenXml.Drawing.BlipExtensionList();

            DocumentFormat.OpenXml.Drawing.BlipExtension blipExtension1 = new DocumentFormat.OpenXml.Drawing.BlipExtension() { Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}" };

            // The UseLocalDpi extension is written with the value false.
            DocumentFormat.OpenXml.Office2010.Drawing.UseLocalDpi useLocalDpi1 = new DocumentFormat.OpenXml.Office2010.Drawing.UseLocalDpi() { Val = false };
            useLocalDpi1.AddNamespaceDeclaration("a14", "http://schemas.microsoft.com/office/drawing/2010/main");

            blipExtension1.Append(useLocalDpi1);

            blipExtensionList1.Append(blipExtension1);

            blip1.Append(blipExtensionList1);
            // Stretch with FillRectangle scales the image to fill the frame. The w and h given
            // therefore decide the displayed size, whatever the image's own pixel dimensions are.
            DocumentFormat.OpenXml.Drawing.Stretch stretch1 = new DocumentFormat.OpenXml.Drawing.Stretch();
            DocumentFormat.OpenXml.Drawing.FillRectangle fillRectangle1 = new DocumentFormat.OpenXml.Drawing.FillRectangle();

            stretch1.Append(fillRectangle1);

            blipFill1.Append(blip1);
            blipFill1.Append(stretch1);

            DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties shapeProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties();

            DocumentFormat.OpenXml.Drawing.Transform2D transform2D1 = new DocumentFormat.OpenXml.Drawing.Transform2D();
            DocumentFormat.OpenXml.Drawing.Offset offset1 = new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L };
            DocumentFormat.OpenXml.Drawing.Extents extents1 = new DocumentFormat.OpenXml.Drawing.Extents() { Cx = w, Cy = h };

            transform2D1.Append(offset1);
            transform2D1.Append(extents1);

            // The picture is shaped as a plain rectangle with no adjust values.
            DocumentFormat.OpenXml.Drawing.PresetGeometry presetGeometry1 = new DocumentFormat.OpenXml.Drawing.PresetGeometry() { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle };
            DocumentFormat.OpenXml.Drawing.AdjustValueList adjustValueList1 = new DocumentFormat.OpenXml.Drawing.AdjustValueList();

            presetGeometry1.Append(adjustValueList1);

            shapeProperties1.Append(transform2D1);
            shapeProperties1.Append(presetGeometry1);

            // The picture's children go in the order the schema requires: non-visual properties,
            // then fill, then shape properties.
            picture1.Append(nonVisualPictureProperties1);
            picture1.Append(blipFill1);
            picture1.Append(shapeProperties1);

            graphicData1.Append(picture1);

            graphic1.Append(graphicData1);

            // The inline's children follow the same schema order: extent, effect extent, document
            // properties, frame properties, then the graphic.
            inline1.Append(extent1);
            inline1.Append(effectExtent1);
            inline1.Append(docProperties2);
            inline1.Append(nonVisualGraphicFrameDrawingProperties1);
            inline1.Append(graphic1);

            drawing1.Append(inline1);

            // Run properties go before the drawing, and paragraph properties before the run, as
            // the schema requires.
            run.Append(runProperties);
            run.Append(drawing1);

            paragraph.Append(paragraphProperties);
            paragraph.Append(run);

            return paragraph;
        }
        #endregion CreateImageParagraph
    }
}
