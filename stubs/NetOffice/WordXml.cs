// Stand-in for NetOffice.WordApi (file side): reads WordprocessingML bodies (flat-OPC packages,
// .docx packages, w:document XML) into the in-memory document and writes them back out. Content
// controls and bookmarks are saved by position in a part of the stand-in's own. No COM anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal static class WordXml
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        internal static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        internal static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";
        internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        internal static readonly XNamespace WP = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        internal static readonly XNamespace SO = "urn:netoffice-standin";
        private const string MainType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
        private const string OfficeDocumentRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string CustomXmlRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";
        private const string AnchorsRel = "urn:netoffice-standin:anchors";

        /// <summary>What a file or XML string holds: the document body and the parts around it.</summary>
        private class Source
        {
            internal XElement Body;
            internal Func<string, byte[]> Image = id => null;
            internal List<string> CustomXml = new List<string>();
            internal XElement Anchors;
        }

        #region reading
        internal static void Load(Document doc, string path)
        {
            Source source = ReadFile(path);
            doc.Text.Clear();
            if (source.Body != null)
                new Reader(doc, 0, source.Image, WOf(source.Body)) { KeepMarks = source.Anchors != null }.Blocks(source.Body.Elements(), false);
            else
                doc.Text.Append(Document.Clean(File.ReadAllText(path)));
            if (doc.Text.Length == 0 || doc.Text[doc.Text.Length - 1] != '\r')
                doc.Text.Append('\r');
            foreach (string xml in source.CustomXml)
            {
                var x = new XmlDocument { XmlResolver = null };
                x.LoadXml(xml);
                doc.CustomXMLParts.AddLoaded(x);
            }
            if (source.Anchors != null)
            {
                foreach (XElement cc in source.Anchors.Elements("cc"))
                {
                    var control = new ContentControl(doc, (WdContentControlType)(int)cc.Attribute("type"),
                        doc.NewAnchor((int)cc.Attribute("start"), false), doc.NewAnchor((int)cc.Attribute("end"), false));
                    control.Tag = (string)cc.Attribute("tag");
                    control.Title = (string)cc.Attribute("title");
                    control.BuildingBlockType = (WdBuildingBlockTypes)(int)cc.Attribute("bb");
                    doc.Controls.Add(control);
                }
                foreach (XElement b in source.Anchors.Elements("bookmark"))
                    doc.Marks.Add(new Bookmark(doc, (string)b.Attribute("name"), (int)b.Attribute("start"), (int)b.Attribute("end")));
            }
        }

        /// <summary>Inserts the body of the XML at the position; returns the position after it.</summary>
        internal static int Insert(Document doc, int pos, string xml)
        {
            Source source = ReadXml(XDocument.Parse(xml));
            if (source.Body == null)
                throw new ArgumentException("The XML holds no document body.");
            var reader = new Reader(doc, pos, source.Image, WOf(source.Body));
            reader.Blocks(source.Body.Elements(), true);
            return reader.Pos;
        }

        private static XNamespace WOf(XElement body) { return body.Name.Namespace; }

        private static Source ReadFile(string path)
        {
            byte[] head = new byte[2];
            using (var f = File.OpenRead(path))
                f.Read(head, 0, 2);
            if (head[0] == 'P' && head[1] == 'K')
                return ReadPackage(path);
            try
            {
                return ReadXml(XDocument.Load(path));
            }
            catch (XmlException)
            {
                return new Source();
            }
        }

        private static Source ReadPackage(string path)
        {
            var source = new Source();
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                PackageRelationship main = package.GetRelationshipsByType(OfficeDocumentRel).FirstOrDefault();
                if (main == null)
                    return source;
                PackagePart part = package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), main.TargetUri));
                XDocument document;
                using (Stream s = part.GetStream())
                    document = XDocument.Load(s);
                source.Body = document.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "body");
                var images = new Dictionary<string, byte[]>();
                foreach (PackageRelationship rel in part.GetRelationships())
                {
                    if (rel.TargetMode != TargetMode.Internal)
                        continue;
                    Uri uri = PackUriHelper.ResolvePartUri(part.Uri, rel.TargetUri);
                    if (!package.PartExists(uri))
                        continue;
                    PackagePart target = package.GetPart(uri);
                    using (Stream s = target.GetStream())
                    {
                        var mem = new MemoryStream();
                        s.CopyTo(mem);
                        if (rel.RelationshipType == CustomXmlRel)
                            source.CustomXml.Add(Encoding.UTF8.GetString(mem.ToArray()).TrimStart('\uFEFF'));
                        else if (rel.RelationshipType == AnchorsRel)
                            source.Anchors = XElement.Parse(Encoding.UTF8.GetString(mem.ToArray()).TrimStart('\uFEFF'));
                        else
                            images[rel.Id] = mem.ToArray();
                    }
                }
                source.Image = id => images.ContainsKey(id) ? images[id] : null;
            }
            return source;
        }

        private static Source ReadXml(XDocument xml)
        {
            var source = new Source();
            XElement root = xml.Root;
            if (root.Name == Pkg + "package")
            {
                var parts = root.Elements(Pkg + "part").ToDictionary(p => (string)p.Attribute(Pkg + "name"), StringComparer.OrdinalIgnoreCase);
                string mainName = "/word/document.xml";
                XElement rootRels;
                if (parts.TryGetValue("/_rels/.rels", out rootRels))
                {
                    XElement r = rootRels.Descendants(Rel + "Relationship").FirstOrDefault(x => (string)x.Attribute("Type") == OfficeDocumentRel);
                    if (r != null)
                        mainName = "/" + ((string)r.Attribute("Target")).TrimStart('/');
                }
                XElement mainPart;
                if (!parts.TryGetValue(mainName, out mainPart))
                    return source;
                XElement document = mainPart.Element(Pkg + "xmlData").Elements().First();
                source.Body = document.Elements().FirstOrDefault(e => e.Name.LocalName == "body");
                string folder = mainName.Substring(0, mainName.LastIndexOf('/') + 1);
                XElement rels;
                var targets = new Dictionary<string, XElement>();
                if (parts.TryGetValue(folder + "_rels/" + mainName.Substring(folder.Length) + ".rels", out rels))
                {
                    foreach (XElement r in rels.Descendants(Rel + "Relationship"))
                    {
                        string target = (string)r.Attribute("Target");
                        string name = target.StartsWith("/") ? target : folder + target;
                        name = new Uri(new Uri("http://x"), name).AbsolutePath;
                        XElement part;
                        if ((string)r.Attribute("TargetMode") == "External" || !parts.TryGetValue(name, out part))
                            continue;
                        string type = (string)r.Attribute("Type");
                        if (type == CustomXmlRel)
                            source.CustomXml.Add(part.Element(Pkg + "xmlData").Elements().First().ToString(SaveOptions.DisableFormatting));
                        else if (type == AnchorsRel)
                            source.Anchors = part.Element(Pkg + "xmlData").Elements().First();
                        else
                            targets[(string)r.Attribute("Id")] = part;
                    }
                }
                source.Image = id =>
                {
                    XElement part;
                    if (!targets.TryGetValue(id, out part) || part.Element(Pkg + "binaryData") == null)
                        return null;
                    return Convert.FromBase64String(new string(((string)part.Element(Pkg + "binaryData")).Where(c => !char.IsWhiteSpace(c)).ToArray()));
                };
            }
            else if (root.Name.LocalName == "document")
                source.Body = root.Elements().FirstOrDefault(e => e.Name.LocalName == "body");
            else if (root.Name.LocalName == "body")
                source.Body = root;
            return source;
        }

        /// <summary>Writes body elements into the document at a moving position.</summary>
        private class Reader
        {
            private readonly Document _doc;
            private readonly Func<string, byte[]> _image;
            private readonly XNamespace _w;
            private readonly Dictionary<string, Tuple<string, int>> _bookmarks = new Dictionary<string, Tuple<string, int>>();
            internal int Pos;
            /// <summary>Content-control marks in the text are kept (a file saved here, with its anchors).</summary>
            internal bool KeepMarks;

            internal Reader(Document doc, int pos, Func<string, byte[]> image, XNamespace w)
            {
                _doc = doc;
                Pos = pos;
                _image = image;
                _w = w;
            }

            private void Put(string s)
            {
                _doc.InsertRaw(Pos, s);
                Pos += s.Length;
            }

            /// <summary>
            /// Paragraphs end with a paragraph mark (a section break ends with '\f'). Inserted as a
            /// fragment, the last paragraph's mark is left out unless a table comes before it.
            /// </summary>
            internal void Blocks(IEnumerable<XElement> elements, bool fragment)
            {
                XName lastKind = null, beforeLast = null;
                foreach (XElement e in elements)
                {
                    string name = e.Name.LocalName;
                    if (name == "p")
                        Paragraph(e, e.Attribute(SO + "open") != null ? null : e.Elements(_w + "pPr").Elements(_w + "sectPr").Any() ? "\f" : "\r");
                    else if (name == "tbl")
                        Table(e);
                    else if (name == "sdt")
                        Control(e, true);
                    else if (name == "customXml" || name == "smartTag")
                        Blocks(e.Elements(), false);
                    else
                    {
                        Mark(e);
                        continue;
                    }
                    beforeLast = lastKind;
                    lastKind = e.Name;
                }
                if (fragment && lastKind != null && lastKind.LocalName == "p" && (beforeLast == null || beforeLast.LocalName != "tbl")
                    && Pos > 0 && _doc.Text[Pos - 1] == '\r')
                {
                    _doc.RemoveRaw(Pos - 1, Pos);
                    Pos--;
                }
            }

            private void Mark(XElement e)
            {
                if (e.Name == _w + "bookmarkStart")
                {
                    string name = (string)e.Attribute(_w + "name");
                    if (name != null && name != "_GoBack")
                        _bookmarks[(string)e.Attribute(_w + "id") ?? name] = Tuple.Create(name, Pos);
                }
                else if (e.Name == _w + "bookmarkEnd")
                {
                    Tuple<string, int> start;
                    string id = (string)e.Attribute(_w + "id") ?? "";
                    if (_bookmarks.TryGetValue(id, out start))
                    {
                        _bookmarks.Remove(id);
                        _doc.Marks.RemoveAll(b => b.Name == start.Item1);
                        _doc.Marks.Add(new Bookmark(_doc, start.Item1, start.Item2, Pos));
                    }
                }
            }

            private void Paragraph(XElement p, string terminator)
            {
                Inline(p.Elements());
                if (terminator != null)
                    Put(terminator);
            }

            private void Inline(IEnumerable<XElement> elements)
            {
                foreach (XElement e in elements)
                {
                    string name = e.Name.LocalName;
                    // A simple field (fldSimple) is read as its result runs only, and the field
                    // codes of complex fields (instrText, fldChar) are skipped in Run, so fields
                    // become plain text here, unlike Word, which keeps them as fields.
                    if (name == "r")
                        Run(e);
                    else if (name == "sdt")
                        Control(e, false);
                    else if (name == "hyperlink" || name == "ins" || name == "smartTag" || name == "fldSimple" || name == "customXml")
                        Inline(e.Elements());
                    else
                        Mark(e);
                }
            }

            private void Run(XElement r)
            {
                foreach (XElement e in r.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "t":
                            Put(KeepMarks ? e.Value : Document.Clean(e.Value));
                            break;
                        case "tab":
                            Put("\t");
                            break;
                        case "br":
                            Put((string)e.Attribute(_w + "type") == "page" ? "\f" : "\v");
                            break;
                        case "cr":
                            Put("\v");
                            break;
                        // A non-breaking hyphen becomes a plain '-' in this stub, unlike Word,
                        // whose document text holds it as character 30.
                        case "noBreakHyphen":
                            Put("-");
                            break;
                        case "drawing":
                            Picture(e);
                            break;
                        case "shape":
                            if (e.Name.Namespace == SO)
                                OwnShape(e);
                            break;
                    }
                }
            }

            private void Picture(XElement drawing)
            {
                // Only a drawing with an embedded a:blip picture becomes a shape. Drawings without
                // one, such as charts and text boxes, are dropped here, unlike Word, which keeps
                // them.
                XElement blip = drawing.Descendants(A + "blip").FirstOrDefault();
                byte[] data = blip == null ? null : _image((string)blip.Attribute(R + "embed") ?? "");
                if (data == null)
                    return;
                var shape = new InlineShape(_doc, InlineShapeKind.Picture) { Data = data };
                XElement extent = drawing.Descendants(WP + "extent").FirstOrDefault();
                if (extent != null)
                {
                    shape.Width = (long)extent.Attribute("cx") / 12700f;
                    shape.Height = (long)extent.Attribute("cy") / 12700f;
                }
                Shape(shape);
            }

            private void OwnShape(XElement e)
            {
                var shape = new InlineShape(_doc, (InlineShapeKind)Enum.Parse(typeof(InlineShapeKind), (string)e.Attribute("kind")))
                {
                    Width = (float)e.Attribute("w"),
                    Height = (float)e.Attribute("h"),
                    ClassType = (string)e.Attribute("class"),
                    SourceName = (string)e.Attribute("name")
                };
                XElement data = e.Element(SO + "data");
                if (data != null)
                    shape.Data = Convert.FromBase64String(data.Value);
                if (shape.ChartModel != null)
                    ReadChart(shape.ChartModel, e);
                Shape(shape);
            }

            private void Shape(InlineShape shape)
            {
                _doc.InsertRaw(Pos, Document.ShapeMark.ToString());
                shape.Place(_doc.NewAnchor(Pos, false));
                _doc.Shapes.Add(shape);
                Pos++;
            }

            private void Control(XElement sdt, bool block)
            {
                XElement pr = sdt.Element(_w + "sdtPr");
                int start = Pos;
                XElement content = sdt.Element(_w + "sdtContent");
                if (content != null)
                {
                    if (block)
                        Blocks(content.Elements(), false);
                    else
                        Inline(content.Elements());
                }
                // Only picture, building-block and plain-text properties set a type here, so combo
                // box, drop-down list, date and check box controls come in as rich text in this
                // stub, unlike Word, which keeps each of those types.
                var type = WdContentControlType.wdContentControlRichText;
                if (pr != null)
                {
                    if (pr.Element(_w + "picture") != null)
                        type = WdContentControlType.wdContentControlPicture;
                    else if (pr.Element(_w + "docPartList") != null || pr.Element(_w + "docPartObj") != null)
                        type = WdContentControlType.wdContentControlBuildingBlockGallery;
                    else if (pr.Element(_w + "text") != null)
                        type = WdContentControlType.wdContentControlText;
                }
                ContentControl cc = _doc.AddControl(type, start, Pos, false);
                Pos += 2;
                if (pr != null)
                {
                    cc.Tag = (string)pr.Elements(_w + "tag").Attributes(_w + "val").FirstOrDefault();
                    cc.Title = (string)pr.Elements(_w + "alias").Attributes(_w + "val").FirstOrDefault();
                }
            }

            private void Table(XElement tbl)
            {
                var spec = new TableSpec
                {
                    Properties = Clone(tbl.Element(_w + "tblPr")),
                    Grid = Clone(tbl.Element(_w + "tblGrid"))
                };
                foreach (XElement tr in tbl.Elements(_w + "tr"))
                {
                    var row = new RowSpec { Properties = Clone(tr.Element(_w + "trPr")) };
                    foreach (XElement tc in tr.Elements(_w + "tc"))
                    {
                        XElement cell = tc;
                        XElement firstP = cell.Elements(_w + "p").FirstOrDefault();
                        row.Cells.Add(new CellSpec
                        {
                            Properties = Clone(cell.Element(_w + "tcPr")),
                            ParagraphProperties = firstP == null ? null : Clone(firstP.Element(_w + "pPr")),
                            RunProperties = firstP == null ? null : Clone(firstP.Descendants(_w + "rPr").FirstOrDefault(x => x.Parent.Name == _w + "r")),
                            Content = (d, p) =>
                            {
                                Pos = p;
                                CellContent(cell);
                                return Pos;
                            }
                        });
                    }
                    if (row.Cells.Count > 0)
                        spec.Rows.Add(row);
                }
                if (spec.Rows.Count == 0)
                    return;
                Table table = NetOffice.WordApi.Table.Create(_doc, Pos, spec);
                Pos = table.End;
            }

            /// <summary>A cell's paragraphs, separated by paragraph marks; the cell's end mark ends the last.</summary>
            private void CellContent(XElement tc)
            {
                int start = Pos;
                // A nested table is flattened into the cell as plain paragraphs in this stub,
                // unlike Word, which keeps it as a table inside the cell.
                foreach (XElement e in tc.Elements())
                {
                    if (e.Name == _w + "p")
                        Paragraph(e, "\r");
                    else if (e.Name == _w + "tbl")
                        foreach (XElement p in e.Descendants(_w + "p"))
                            Paragraph(p, "\r");
                    else if (e.Name == _w + "sdt")
                        Control(e, true);
                    else
                        Mark(e);
                }
                if (Pos > start && _doc.Text[Pos - 1] == '\r')
                {
                    _doc.RemoveRaw(Pos - 1, Pos);
                    Pos--;
                }
            }
        }

        private static XElement Clone(XElement e) { return e == null ? null : new XElement(e); }

        internal static XElement WriteChartXml(ChartModel chart)
        {
            return WriteChart(chart, new XElement(SO + "shape", new XAttribute(XNamespace.Xmlns + "so", SO.NamespaceName)));
        }

        internal static void ReadChartXml(ChartModel chart, XElement e) { ReadChart(chart, e); }

        private static void ReadChart(ChartModel chart, XElement e)
        {
            chart.ChartType = (int?)e.Attribute("chartType") ?? (int)XlChartType.xlColumnClustered;
            chart.PlotBy = (int?)e.Attribute("plotBy") ?? 0;
            chart.SourceData = (string)e.Attribute("source");
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)chart.Workbook.Sheets[1];
            sheet.Name = (string)e.Attribute("sheet") ?? sheet.Name;
            foreach (XElement c in e.Elements(SO + "cell"))
            {
                object value = (string)c.Attribute("t") == "n" ? (object)double.Parse(c.Value, System.Globalization.CultureInfo.InvariantCulture) : c.Value;
                sheet.Cells[(int)c.Attribute("r"), (int)c.Attribute("c")].Value2 = value;
            }
            if (chart.SourceData != null)
                chart.Refresh();
        }

        private static XElement WriteChart(ChartModel chart, XElement e)
        {
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)chart.Workbook.Sheets[1];
            e.Add(new XAttribute("chartType", chart.ChartType), new XAttribute("plotBy", chart.PlotBy), new XAttribute("sheet", sheet.Name));
            if (chart.SourceData != null)
                e.Add(new XAttribute("source", chart.SourceData));
            foreach (var kv in sheet.Values)
            {
                bool number = kv.Value is double || kv.Value is int || kv.Value is float || kv.Value is decimal || kv.Value is long;
                e.Add(new XElement(SO + "cell", new XAttribute("r", kv.Key.Item1), new XAttribute("c", kv.Key.Item2),
                    new XAttribute("t", number ? "n" : "s"),
                    number ? Convert.ToDouble(kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value)));
            }
            return e;
        }
        #endregion

        #region writing
        /// <summary>
        /// The body of [start, end): paragraphs and tables. With keepMarks the content-control marks
        /// stay in the text, so that positions saved beside it still fit when it is read back.
        /// </summary>
        internal static XElement Body(Document doc, int start, int end, bool keepMarks)
        {
            var body = new XElement(W + "body");
            if (keepMarks)
                body.Add(new XAttribute(XNamespace.Xmlns + "so", SO.NamespaceName));
            var runs = new List<object>();
            var text = new StringBuilder();
            // Runs outside tables are written with no w:rPr, and paragraphs with no w:pPr, so
            // character and paragraph formatting is not saved in this stub, unlike Word.
            Action flushText = () =>
            {
                if (text.Length > 0)
                    runs.Add(new XElement(W + "r", new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text.ToString())));
                text.Clear();
            };
            Action<bool?> flush = section =>
            {
                flushText();
                var p = new XElement(W + "p");
                if (section == true)
                    p.Add(new XElement(W + "pPr", new XElement(W + "sectPr")));
                if (section == null && keepMarks)
                    p.Add(new XAttribute(SO + "open", 1));
                p.Add(runs.ToArray());
                body.Add(p);
                runs.Clear();
            };
            for (int i = start; i < end; i++)
            {
                char c = doc.Text[i];
                Table table;
                if (c == Document.TableStart && (table = doc.TableList.FirstOrDefault(t => t.Start == i)) != null)
                {
                    if (text.Length > 0 || runs.Count > 0)
                        flush(null);
                    body.Add(TableXml(table, keepMarks));
                    i = table.End - 1;
                }
                else if (c == '\r' || c == Document.CellMark)
                    flush(false);
                else if (c == '\f')
                    flush(true);
                else
                    Char(doc, i, c, keepMarks, text, runs, flushText, null);
            }
            if (text.Length > 0 || runs.Count > 0)
                flush(null);
            return body;
        }

        private static void Char(Document doc, int i, char c, bool keepMarks, StringBuilder text, List<object> runs, Action flushText, XElement rPr)
        {
            if (c == Document.ShapeMark)
            {
                InlineShape shape = doc.Shapes.FirstOrDefault(s => s.Pos == i);
                if (shape != null)
                {
                    flushText();
                    runs.Add(new XElement(W + "r", Clone(rPr), ShapeXml(shape)));
                }
            }
            else if (c == '\t' || c == '\v')
            {
                flushText();
                runs.Add(new XElement(W + "r", Clone(rPr), new XElement(W + (c == '\t' ? "tab" : "br"))));
            }
            else if (c == Document.TableStart || ((c == Document.CcStart || c == Document.CcEnd) && !keepMarks) || c < ' ')
            {
            }
            else
                text.Append(c);
        }

        private static XElement ShapeXml(InlineShape shape)
        {
            // Pictures and charts are written as this stub's own so:shape element, with base64
            // data inside the run. Word writes a w:drawing linked to a media or chart part
            // instead, so other WordprocessingML readers see no picture here.
            var e = new XElement(SO + "shape", new XAttribute(XNamespace.Xmlns + "so", SO.NamespaceName),
                new XAttribute("kind", shape.Kind.ToString()), new XAttribute("w", shape.Width), new XAttribute("h", shape.Height));
            if (shape.ClassType != null)
                e.Add(new XAttribute("class", shape.ClassType));
            if (shape.SourceName != null)
                e.Add(new XAttribute("name", shape.SourceName));
            if (shape.Data != null)
                e.Add(new XElement(SO + "data", Convert.ToBase64String(shape.Data)));
            if (shape.ChartModel != null)
                WriteChart(shape.ChartModel, e);
            return e;
        }

        private static XElement TableXml(Table table, bool keepMarks)
        {
            Document doc = table.Document;
            int columns = table.RowList.Max(r => r.CellList.Sum(c => Span(c.Properties)));
            XElement grid = table.Grid;
            if (grid == null || grid.Elements(W + "gridCol").Count() != columns)
                grid = new XElement(W + "tblGrid", Enumerable.Range(0, columns).Select(i => new XElement(W + "gridCol", new XAttribute(W + "w", 9000 / Math.Max(1, columns)))));
            var tbl = new XElement(W + "tbl", Clone(table.Properties) ?? new XElement(W + "tblPr", new XElement(W + "tblW", new XAttribute(W + "w", 0), new XAttribute(W + "type", "auto"))), new XElement(grid));
            foreach (Row row in table.RowList)
            {
                var tr = new XElement(W + "tr", Clone(row.Properties));
                foreach (Cell cell in row.CellList)
                {
                    var tc = new XElement(W + "tc", Clone(cell.Properties) ?? new XElement(W + "tcPr", new XElement(W + "tcW", new XAttribute(W + "w", 0), new XAttribute(W + "type", "auto"))));
                    var runs = new List<object>();
                    var text = new StringBuilder();
                    XElement rPr = cell.RunProperties;
                    Action flushText = () =>
                    {
                        if (text.Length > 0)
                            runs.Add(new XElement(W + "r", Clone(rPr), new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text.ToString())));
                        text.Clear();
                    };
                    Action flush = () =>
                    {
                        flushText();
                        tc.Add(new XElement(W + "p", Clone(cell.ParagraphProperties), runs.ToArray()));
                        runs.Clear();
                    };
                    for (int i = cell.ContentStart; i < cell.ContentEnd; i++)
                    {
                        char c = doc.Text[i];
                        if (c == '\r' || c == '\f')
                            flush();
                        else
                            Char(doc, i, c, keepMarks, text, runs, flushText, rPr);
                    }
                    flush();
                    tr.Add(tc);
                }
                tbl.Add(tr);
            }
            return tbl;
        }

        private static int Span(XElement tcPr)
        {
            XElement span = tcPr == null ? null : tcPr.Element(W + "gridSpan");
            return span == null ? 1 : (int)span.Attribute(W + "val");
        }

        /// <summary>Cell properties with a column span (0 leaves it) and a vertical merge (null leaves it).</summary>
        internal static XElement WithMerge(XElement tcPr, int span, string vMerge)
        {
            XElement pr = tcPr == null ? new XElement(W + "tcPr") : new XElement(tcPr);
            if (span > 1)
            {
                pr.Elements(W + "gridSpan").Remove();
                pr.Add(new XElement(W + "gridSpan", new XAttribute(W + "val", span)));
            }
            if (vMerge != null)
            {
                pr.Elements(W + "vMerge").Remove();
                pr.Add(new XElement(W + "vMerge", vMerge == "continue" ? null : new XAttribute(W + "val", vMerge)));
            }
            return pr;
        }

        private static XElement AnchorsXml(Document doc)
        {
            return new XElement("anchors",
                doc.Controls.Select(c => new XElement("cc", new XAttribute("type", (int)c.Type), new XAttribute("start", c.StartMark), new XAttribute("end", c.EndMark),
                    new XAttribute("tag", c.Tag ?? ""), new XAttribute("title", c.Title ?? ""), new XAttribute("bb", (int)c.BuildingBlockType))),
                doc.Marks.Select(b => new XElement("bookmark", new XAttribute("name", b.Name), new XAttribute("start", b.Start), new XAttribute("end", b.End))));
        }

        private static XElement Xml(string text) { return XDocument.Parse(text).Root; }

        /// <summary>A flat-OPC package of [start, end); the whole document also carries its custom XML and anchors.</summary>
        internal static string FlatOpc(Document doc, int start, int end, bool whole)
        {
            // Word's WordOpenXML package also holds styles, settings, font and theme parts. This
            // one holds only the relationships and the document, plus the custom XML and anchors
            // parts for the whole document.
            var parts = new List<XElement>();
            Func<string, string, object, XElement> part = (name, type, content) =>
                new XElement(Pkg + "part", new XAttribute(Pkg + "name", name), new XAttribute(Pkg + "contentType", type), new XElement(Pkg + "xmlData", content));
            var documentRels = new XElement(Rel + "Relationships");
            parts.Add(part("/_rels/.rels", "application/vnd.openxmlformats-package.relationships+xml",
                new XElement(Rel + "Relationships", new XElement(Rel + "Relationship", new XAttribute("Id", "rId1"), new XAttribute("Type", OfficeDocumentRel), new XAttribute("Target", "word/document.xml")))));
            parts.Add(part("/word/document.xml", MainType,
                new XElement(W + "document", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName), new XAttribute(XNamespace.Xmlns + "r", R.NamespaceName), Body(doc, start, end, whole))));
            if (whole)
            {
                int n = 0;
                foreach (NetOffice.OfficeApi.CustomXMLPart custom in doc.CustomXMLParts.Parts)
                {
                    n++;
                    parts.Add(part("/customXml/item" + n + ".xml", "application/xml", Xml(custom.XML)));
                    documentRels.Add(new XElement(Rel + "Relationship", new XAttribute("Id", "rId" + (100 + n)), new XAttribute("Type", CustomXmlRel), new XAttribute("Target", "../customXml/item" + n + ".xml")));
                }
                parts.Add(part("/standin/anchors.xml", "application/xml", AnchorsXml(doc)));
                documentRels.Add(new XElement(Rel + "Relationship", new XAttribute("Id", "rId99"), new XAttribute("Type", AnchorsRel), new XAttribute("Target", "../standin/anchors.xml")));
                parts.Add(part("/word/_rels/document.xml.rels", "application/vnd.openxmlformats-package.relationships+xml", documentRels));
            }
            var package = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""),
                new XElement(Pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", Pkg.NamespaceName), parts));
            return package.Declaration + Environment.NewLine + package.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>A .docx package: the body, each custom XML part, and the anchors.</summary>
        internal static void SavePackage(Document doc, string path)
        {
            // Content controls and bookmarks are saved as positions in /standin/anchors.xml, not
            // as w:sdt and w:bookmarkStart in the body as Word saves them. No styles or settings
            // parts are written either, so Word and other readers do not see those controls and
            // bookmarks.
            using (Package package = Package.Open(path, FileMode.Create))
            {
                PackagePart main = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), MainType, CompressionOption.Normal);
                Write(main, new XElement(W + "document", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName), new XAttribute(XNamespace.Xmlns + "r", R.NamespaceName),
                    Body(doc, 0, doc.Text.Length, true)));
                package.CreateRelationship(main.Uri, TargetMode.Internal, OfficeDocumentRel, "rId1");
                int n = 0;
                foreach (NetOffice.OfficeApi.CustomXMLPart custom in doc.CustomXMLParts.Parts)
                {
                    PackagePart part = package.CreatePart(new Uri("/customXml/item" + (++n) + ".xml", UriKind.Relative), "application/xml", CompressionOption.Normal);
                    Write(part, Xml(custom.XML));
                    main.CreateRelationship(part.Uri, TargetMode.Internal, CustomXmlRel);
                }
                PackagePart anchors = package.CreatePart(new Uri("/standin/anchors.xml", UriKind.Relative), "application/xml", CompressionOption.Normal);
                Write(anchors, AnchorsXml(doc));
                main.CreateRelationship(anchors.Uri, TargetMode.Internal, AnchorsRel);
            }
        }

        private static void Write(PackagePart part, XElement content)
        {
            using (Stream s = part.GetStream(FileMode.Create))
            using (XmlWriter w = XmlWriter.Create(s, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                content.Save(w);
        }
        #endregion
    }
}
