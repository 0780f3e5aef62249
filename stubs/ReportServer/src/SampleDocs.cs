// Stand-in for the documents kept on the report server (the real server cannot be had here): makes the
// sample Word and PowerPoint files that catalog.json describes (a title and lines of text), with
// OpenXML.
using System.IO;
using System.Security;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ReportServer
{
    public static class SampleDocs
    {
        public static byte[] Make(string orgname, string title, string[] lines)
        {
            var ms = new MemoryStream();
            if (orgname.EndsWith(".pptx"))
            {
                MakePresentation(ms, title, lines);
            }
            else
            {
                using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                {
                    var body = new W.Body(new W.Paragraph(new W.Run(new W.RunProperties(new W.Bold(), new W.FontSize { Val = "32" }), new W.Text(title))));
                    foreach (string line in lines)
                    {
                        body.AppendChild(new W.Paragraph(new W.Run(new W.Text(line) { Space = SpaceProcessingModeValues.Preserve })));
                    }
                    doc.AddMainDocumentPart().Document = new W.Document(body);
                }
            }
            return ms.ToArray();
        }

        private const string P = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        private const string Tree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";

        /// <summary>One slide: the title, then the lines as a text box.</summary>
        private static void MakePresentation(Stream stream, string title, string[] lines)
        {
            using (var doc = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
            {
                PresentationPart pres = doc.AddPresentationPart();
                SlideMasterPart master = pres.AddNewPart<SlideMasterPart>("rId1");
                SlidePart slide = pres.AddNewPart<SlidePart>("rId2");
                ThemePart theme = master.AddNewPart<ThemePart>("rId2");
                SlideLayoutPart layout = master.AddNewPart<SlideLayoutPart>("rId1");
                layout.AddPart(master, "rId1");
                slide.AddPart(layout, "rId1");
                Feed(pres, "<p:presentation " + P + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>"
                    + "<p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/></p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                Feed(master, "<p:sldMaster " + P + "><p:cSld><p:spTree>" + Tree + "</p:spTree></p:cSld>"
                    + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                    + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>");
                Feed(layout, "<p:sldLayout " + P + " type=\"blank\"><p:cSld name=\"Blank\"><p:spTree>" + Tree + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
                var text = new StringBuilder("<a:p><a:r><a:rPr lang=\"en-US\" sz=\"3200\" b=\"1\"/><a:t>" + SecurityElement.Escape(title) + "</a:t></a:r></a:p>");
                foreach (string line in lines)
                {
                    text.Append("<a:p><a:r><a:rPr lang=\"en-US\" sz=\"1800\"/><a:t>" + SecurityElement.Escape(line) + "</a:t></a:r></a:p>");
                }
                Feed(slide, "<p:sld " + P + "><p:cSld><p:spTree>" + Tree + "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>"
                    + "<p:spPr><a:xfrm><a:off x=\"457200\" y=\"457200\"/><a:ext cx=\"8229600\" cy=\"5943600\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>"
                    + "<p:txBody><a:bodyPr wrap=\"square\"/><a:lstStyle/>" + text + "</p:txBody></p:sp></p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
                var colors = new StringBuilder();
                string[] names = { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" };
                string[] values = { "000000", "FFFFFF", "1F497D", "EEECE1", "4F81BD", "C0504D", "9BBB59", "8064A2", "4BACC6", "F79646", "0000FF", "800080" };
                for (int i = 0; i < names.Length; i++)
                {
                    colors.Append("<a:" + names[i] + "><a:srgbClr val=\"" + values[i] + "\"/></a:" + names[i] + ">");
                }
                string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
                string line3 = "<a:ln w=\"9525\">" + fill + "</a:ln>";
                string effect = "<a:effectStyle><a:effectLst/></a:effectStyle>";
                Feed(theme, "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements>"
                    + "<a:clrScheme name=\"Office\">" + colors + "</a:clrScheme>"
                    + "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>"
                    + "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>"
                    + "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + fill + fill + fill + "</a:fillStyleLst><a:lnStyleLst>" + line3 + line3 + line3 + "</a:lnStyleLst>"
                    + "<a:effectStyleLst>" + effect + effect + effect + "</a:effectStyleLst><a:bgFillStyleLst>" + fill + fill + fill + "</a:bgFillStyleLst></a:fmtScheme>"
                    + "</a:themeElements></a:theme>");
            }
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            using (var s = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                part.FeedData(s);
            }
        }
    }
}
