// Stand-in for Microsoft Office (Microsoft.Office.Core), which cannot run on this platform. It also
// holds what the Word, PowerPoint and Excel stand-ins share: reading a source file as text and
// writing that text as a PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoFalse, msoTriStateMixed }

    /// <summary>
    /// There is no COM here, so there is nothing to release.
    /// </summary>
    public static class Marshal
    {
        public static int ReleaseComObject(object o) => 0;
    }

    internal static class OfficeFile
    {
        /// <summary>
        /// The file's entries by name when it is a zip package, else null. A missing file throws.
        /// </summary>
        public static Dictionary<string, XElement> ReadPackage(string path)
        {
            using var stream = File.OpenRead(path);
            var signature = new byte[4];
            if (stream.Read(signature) < 4 || signature[0] != 'P' || signature[1] != 'K' || signature[2] != 3 || signature[3] != 4)
            {
                return null;
            }
            stream.Position = 0;
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
            return zip.Entries.Where(e => e.FullName.EndsWith(".xml"))
                .ToDictionary(e => e.FullName, e => { using var s = e.Open(); return XElement.Load(s); });
        }

        /// <summary>
        /// One line per paragraph element named p (and h, ODF's heading), with the text of its
        /// descendants named t, or all its text where it has none of those (ODF).
        /// </summary>
        public static List<string> Paragraphs(XElement root) =>
            root.Descendants().Where(e => e.Name.LocalName is "p" or "h")
                .Select(p => p.Descendants().Any(e => e.Name.LocalName == "t") ? Text(p) : p.Value)
                .ToList();

        /// <summary>The text of the descendants named t, as in a run or a shared string.</summary>
        public static string Text(XElement element) =>
            string.Concat(element.Descendants().Where(e => e.Name.LocalName == "t").Select(e => e.Value));

        /// <summary>
        /// Writes each section from the top of a new A4 page, a line each, in 11 pt Helvetica,
        /// going on to another page when one is full.
        /// </summary>
        public static void WritePdf(string path, IEnumerable<List<string>> sections)
        {
            const double fontSize = 11, lineHeight = 14, margin = 50;
            using var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var section in sections)
            {
                var page = builder.AddPage(PageSize.A4);
                var y = page.PageSize.Height - margin;
                foreach (var line in section)
                {
                    if (y < margin)
                    {
                        page = builder.AddPage(PageSize.A4);
                        y = page.PageSize.Height - margin;
                    }
                    // Standard 14 fonts hold few characters: one that Helvetica lacks becomes '?'. So
                    // do U+0080 to U+00FF, which PdfPig writes as codes that mean other glyphs there.
                    var text = string.Concat(line.Select(c => char.IsWhiteSpace(c) ? ' ' : Writable(page, font, c) ? c : '?'));
                    if (text.Trim().Length > 0)
                    {
                        page.AddText(text, fontSize, new PdfPoint(margin, y), font);
                    }
                    y -= lineHeight;
                }
            }
            File.WriteAllBytes(path, builder.Build());
        }

        private static bool Writable(PdfPageBuilder page, PdfDocumentBuilder.AddedFont font, char c)
        {
            if (c is >= '\u0080' and <= '\u00FF')
            {
                return false;
            }
            try
            {
                page.MeasureText(c.ToString(), 1, default, font);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
