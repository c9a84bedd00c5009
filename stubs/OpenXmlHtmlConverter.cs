// Stand-in for OpenXmlPowerTools (not served by the package registry here): a small .docx to XHTML
// converter. Body paragraphs (also those in tables) become <p> with their runs' text, bold/italic as
// <b>/<i>, breaks as <br/>; inline images (w:drawing -> a:blip r:embed -> ImagePart) are handed to
// HtmlConverterSettings.ImageHandler as a Bitmap and the returned element is put in the paragraph.
// No CSS is generated: FabricateCssClasses, CssClassPrefix and the Restrict* flags are accepted but unused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OpenXmlPowerTools
{
    public static class Xhtml
    {
        public static readonly XNamespace xhtml = "http://www.w3.org/1999/xhtml";
        public static readonly XName html = xhtml + "html", head = xhtml + "head", title = xhtml + "title",
            body = xhtml + "body", div = xhtml + "div", p = xhtml + "p",
            br = xhtml + "br", b = xhtml + "b", i = xhtml + "i", img = xhtml + "img";
    }

    public static class NoNamespace
    {
        public static readonly XName src = "src", alt = "alt", style = "style";
    }

    public class ImageInfo
    {
        public Bitmap Bitmap { get; set; }
        public string ContentType { get; set; }
        public XAttribute ImgStyleAttribute { get; set; }
        public string AltText { get; set; }
    }

    public class HtmlConverterSettings
    {
        public string PageTitle { get; set; } = "";
        public bool FabricateCssClasses { get; set; }
        public string CssClassPrefix { get; set; }
        public bool RestrictToSupportedLanguages { get; set; }
        public bool RestrictToSupportedNumberingFormats { get; set; }
        public Func<ImageInfo, XElement> ImageHandler { get; set; }
    }

    public static class HtmlConverter
    {
        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, HtmlConverterSettings settings)
        {
            var mainPart = wordDoc.MainDocumentPart;
            var div = new XElement(Xhtml.div);
            var body = mainPart?.Document?.Body;
            if (body != null)
                foreach (var para in body.Descendants<Paragraph>().Where(p => !InFallback(p, body)))
                    div.Add(ConvertParagraph(para, mainPart, settings));
            var html = new XElement(Xhtml.html,
                new XElement(Xhtml.head, new XElement(Xhtml.title, settings.PageTitle ?? "")),
                new XElement(Xhtml.body, div));
            // Explicit end tags (<p></p>, not <p/>) so that the result also reads right as HTML.
            foreach (var e in html.DescendantsAndSelf().Where(e => e.IsEmpty && e.Name != Xhtml.br && e.Name != Xhtml.img).ToList())
                e.Add("");
            return html;
        }

        // mc:AlternateContent holds the same content twice; keep only the Choice.
        private static bool InFallback(OpenXmlElement e, OpenXmlElement stop)
        {
            for (var a = e.Parent; a != null && a != stop; a = a.Parent)
                if (a is AlternateContentFallback) return true;
            return false;
        }

        private static XElement ConvertParagraph(Paragraph para, MainDocumentPart mainPart, HtmlConverterSettings settings)
        {
            var p = new XElement(Xhtml.p);
            // Runs directly in this paragraph, also inside hyperlinks, insertions, fields etc.,
            // but not those of text boxes (their paragraphs are converted on their own).
            var runs = para.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().First() == para && !InFallback(r, para));
            foreach (var run in runs)
            {
                var content = new List<object>();
                foreach (var child in run.ChildElements)
                {
                    switch (child)
                    {
                        case Text t: content.Add(t.Text); break;
                        case TabChar _: content.Add("\t"); break;
                        case Break _: case CarriageReturn _: content.Add(new XElement(Xhtml.br)); break;
                        case NoBreakHyphen _: content.Add("-"); break;
                        case Drawing d: content.Add(ConvertDrawing(d, mainPart, settings)); break;
                    }
                }
                if (content.Count == 0) continue;
                object node = content;
                if (IsOn(run.RunProperties?.Italic)) node = new XElement(Xhtml.i, node);
                if (IsOn(run.RunProperties?.Bold)) node = new XElement(Xhtml.b, node);
                p.Add(node);
            }
            return p;
        }

        private static bool IsOn(OnOffType flag) => flag != null && (flag.Val == null || flag.Val.Value);

        private static XElement ConvertDrawing(Drawing drawing, MainDocumentPart mainPart, HtmlConverterSettings settings)
        {
            var relId = drawing.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
            if (settings.ImageHandler == null || string.IsNullOrEmpty(relId)) return null;
            if (!(mainPart.GetPartById(relId) is ImagePart imagePart)) return null;

            var extent = drawing.Descendants<WP.Extent>().FirstOrDefault();
            XAttribute style = null;
            if (extent?.Cx != null && extent.Cy != null)   // EMU: 914400 per inch
                style = new XAttribute(NoNamespace.style, string.Format(CultureInfo.InvariantCulture,
                    "width: {0:0.###}in; height: {1:0.###}in", extent.Cx.Value / 914400.0, extent.Cy.Value / 914400.0));
            var docPr = drawing.Descendants<WP.DocProperties>().FirstOrDefault();
            var alt = docPr?.Description?.Value;
            if (string.IsNullOrEmpty(alt)) alt = docPr?.Title?.Value;

            using (var ms = new MemoryStream())
            {
                using (var s = imagePart.GetStream(FileMode.Open, FileAccess.Read)) s.CopyTo(ms);
                ms.Position = 0;
                Bitmap bitmap;
                try { bitmap = new Bitmap(ms); }
                catch (ArgumentException) { return null; }   // a format GDI+ cannot read
                using (bitmap)
                    return settings.ImageHandler(new ImageInfo
                    {
                        Bitmap = bitmap,
                        ContentType = imagePart.ContentType,
                        ImgStyleAttribute = style,
                        AltText = string.IsNullOrEmpty(alt) ? null : alt,
                    });
            }
        }
    }
}
